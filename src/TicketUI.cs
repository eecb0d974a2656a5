/*
 * Fills one ticket row with a serial number, a title and a description, and colours each non-empty
 * keyword in the description only.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class TicketUI : MonoBehaviour
{
    
    public Text MachinePrefix;
    public Text Title;
    public Text Desc;
    public Button View;

    public void Initialize(string serialNumber,string title, string desc, List<string> KeyWordsToHighlight)
    {
        MachinePrefix.text = serialNumber;
        Title.text = title;
        Desc.text = desc;

        // The lookbehind skips text inside tags, so tags added for earlier keywords are not
        // wrapped again.
        for (int c = 0; c < KeyWordsToHighlight.Count; c++)
        {
            if (string.IsNullOrEmpty(KeyWordsToHighlight[c]))
            {
                continue;
            }

            Desc.text = Regex.Replace(Desc.text, "(?<!<[^>]*)" + Regex.Escape(KeyWordsToHighlight[c]), "<color=blue>$0</color>");


        }


    }
    
}

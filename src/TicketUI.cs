using System.Collections.Generic;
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

        for (int c = 0; c < KeyWordsToHighlight.Count; c++)
        {
            if (string.IsNullOrEmpty(KeyWordsToHighlight[c]))
            {
                continue;
            }

            Desc.text = Desc.text.Replace(KeyWordsToHighlight[c], "<color=blue>" + KeyWordsToHighlight[c] + "</color>");


        }


    }
    
}

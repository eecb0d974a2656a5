/*
 * Holds one report entry's UI references (title, notes, image list, remove button) and its text
 * details, with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnguidedServiceServiceReportItem : MonoBehaviour {

    public Text title;
    public InputField notes;
    public ImagesListManager imagesList;
    public Button RemoveItem;

    public string titleString;
    public string mediaNumber;
    public string ie;
    public string SectionName;
    public string DateTime;
}

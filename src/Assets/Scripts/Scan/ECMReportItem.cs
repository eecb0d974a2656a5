/*
 * Holds one ECM report row's id, texts, compare toggle and delete button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ECMReportItem : MonoBehaviour
{   
    public string id;
    public Text name;
    public Text date;
    public Toggle selectedToCompare;
    public Button Delete;
    
}

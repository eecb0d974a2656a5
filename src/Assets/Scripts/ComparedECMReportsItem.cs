/*
 * Holds the id, name and date labels and delete button of one report row.
 */
using UnityEngine;
using UnityEngine.UI;
public class ComparedECMReportsItem : MonoBehaviour
{
    public string id;
    public Text name;
    public Text date;
    public Button Delete;
}

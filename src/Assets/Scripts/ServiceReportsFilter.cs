/*
 * Reads the service report filter inputs: the typed serial number and user id, and the label text
 * of the chosen report type and resolved status options. ResetSelection empties both fields and
 * selects each dropdown's first option.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServiceReportsFilter : MonoBehaviour
{
    public InputField SN;
    public InputField UserID;
    public Dropdown ReportType;
    public Dropdown IsItResolved;

    public string GetSN()
    {
        return SN.text;
    }

    public string GetUserID()
    {
        return UserID.text;
    }

    public string GetReportType()
    {
        return ReportType.options[ReportType.value].text;
    }

    public string GetResolvedStatus()
    {
        return IsItResolved.options[IsItResolved.value].text;
    }

    public void ResetSelection()
    {
        SN.text = "";
        UserID.text = "";
        ReportType.value = 0;
        IsItResolved.value = 0;
    }
}

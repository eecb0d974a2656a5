/*
 * Holds one file attachment as plain strings, linked to a report id and a step or action report
 * id.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ServiceReportAttachment
{  
    public string fileContent;
    public string fileName;
    public string fileType;
    public string ServiceReportId;
    public string StepOrActionReportId;
}

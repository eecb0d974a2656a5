/*
 * Maps one stored report row for the SQLite library, keyed by ID. The row keeps the report body as
 * a single string, next to flags for upload, local display, source and completion.
 */
using System;
using SQLite.Attribute;
using UnityEngine;

[Serializable]
public class ServiceReportLibrary2 
{
    [PrimaryKey]
    public string ID { get; set; }
    public string Report { get; set; }
    public bool UploadedToCDS { get; set; }
    public bool ShowLocally { get; set; }
    public bool CDSSource { get; set; }
    public string CreatedTime { get; set; }
    public string IDInCDS { get; set; }
    public bool Completed { get; set; }
    public string SerialNumber { get; set; }

    /// <summary>
    /// The parameter list puts serialNumber before completed, so callers that pass arguments by
    /// position must follow that order.
    /// </summary>
    public void SetValue(string id, string report, bool uploadedToCDS, bool showLocally, bool cdsSource, string createdTime, string iDInCDS, string serialNumber, bool completed)
    {
        ID = id;
        Report = report;
        UploadedToCDS = uploadedToCDS;
        ShowLocally = showLocally;
        CDSSource = cdsSource;
        CreatedTime = createdTime;
        IDInCDS = iDInCDS;
        Completed = completed;
        SerialNumber = serialNumber;
    }
}

/// <summary>
/// Header fields of a service report. ID holds a GUID as a string.
/// </summary>
public class ServiceReportTitle
{
    public string ID { get; set; }       //GUID for this Note.
    public string SerialNumber { get; set; } //Serial number for this report.
    public string Code { get; set; }     //Code for this Fault.
    public string CreatedBy { get; set; }     //User who created this item.
    public string ReportType { get; set; }    //Report Type.
    public bool Resolved { get; set; }       //Is This Report Resolved
}

/*
 * Declares plain data shapes for ECM reports and their comparison: a ReportContent holds header
 * strings and a list of IdentificationData, each of which groups parameter, configuration,
 * monitoring, calibration and code lists. Monitoring data nests three levels, going from system to
 * packet to qualification entries, plus one action entry per packet. Most leaf entries carry a
 * different flag beside their values. ComparedECMReports is a flat row keyed by ID that records a
 * pair of compared reports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ECMReport
{
    public string id;
    public string name;
    public string date;
    public string content;
    public bool isPrivate;
    /// <summary>
    /// dealerCode starts as an empty list, so callers can add codes without a null check.
    /// </summary>
    public List<string> dealerCode = new List<string>();

}

[Serializable]
public class IdentificationData
{

    public string description;
    /// <summary>
    /// Operating hours are kept as text, like the other value fields here, so any numeric use needs
    /// parsing first.
    /// </summary>
    public string TotalOperatingHours;
    public List<ParameterData> ParameterDataList = new List<ParameterData>();
    public List<ToolConfiguration> ToolConfigurationList = new List<ToolConfiguration>();
    
    public List<MonitoringSystemData> MonitoringSystemDataList = new List<MonitoringSystemData>();

    public List<CalibrationStatus> CalibrationStatusList = new List<CalibrationStatus>();

    /// <summary>
    /// Active events and active codes share the ActiveCodes shape, and logged events and logged
    /// codes share LoggedCodes.
    /// </summary>
    public List<ActiveCodes> ActiveEventsList = new List<ActiveCodes>();

    public List<ActiveCodes> ActiveCodesList = new List<ActiveCodes>();

    public List<LoggedCodes> LoggedEventsList = new List<LoggedCodes>();

    public List<LoggedCodes> LoggedCodesList = new List<LoggedCodes>();

}

[Serializable]

public class ParameterData
{
    public string description;
    public string value;
    public string unit;
    public bool different;
}

[Serializable]
public class LoggedCodes
{
    public string code;
    public string description;
    public string occurrenceCount;
    public string firstOccurrenceSHM;
    public string lastOccurrenceSHM;
    public bool different;

}

[Serializable]
public class ActiveCodes
{
    public string code;
    public string description;
    public bool different;

}

[Serializable]
public class CalibrationStatus
{
    public string description;
    public string status;
    public string lastSuccessfulCompletion;
    public bool different;

}

[Serializable]
public class MonitoringSystemData
{

    public string description;
    public bool different;
    public List<PacketMonitoringSystemData> PacketMonitoringSystemDataList = new List<PacketMonitoringSystemData>();


}

[Serializable]
public class PacketMonitoringSystemData
{
    public string description;
    public bool different;
    public List<QualificationMonitoringSystemData> QualificationMonitoringSystemDataList = new List<QualificationMonitoringSystemData>();
    /// <summary>
    /// Despite its name this holds one ActionMonitoringSystemData object, not a list, and it is
    /// created empty with each packet.
    /// </summary>
    public ActionMonitoringSystemData ActionMonitoringSystemDataList = new ActionMonitoringSystemData();

}

[Serializable]
public class QualificationMonitoringSystemData
{
    public string description;
    public string value;
    public string unit;
    public string delayTime;
    public string delayunit;
    public bool different;
}

[Serializable]
public class ActionMonitoringSystemData
{
    public string description;
    public bool different;

}

[Serializable]
public class ToolConfiguration
{
    public string description;
    public string value;
    public string unit;
    public bool different;



}

[Serializable]
public class ReportContent
{

    public string ID;
    public string SN;
    public string serviceToolVersionNumber;
    public string dataCreationLocaleTime;
    public List<IdentificationData> IdentificationDataList = new List<IdentificationData>();


}

[Serializable]
public class ComparedECMReports
{
    /// <summary>
    /// These are properties rather than fields so the SQLite mapping can see them; Unity's
    /// serializer handles fields only and will skip them.
    /// </summary>
    [SQLite.Attribute.PrimaryKeyAttribute]
    public string ID { get; set; }
    public string Content { get; set; }
    public string CreatedTime { get; set; }

    public string SN1 { get; set; }
    public string SN2 { get; set; }
    public string ComparedID1 { get; set; }
    public string ComparedID2 { get; set; }
    public string TimeDate1 { get; set; }
    public string TimeDate2 { get; set; }

    /// <summary>
    /// Copies each argument into its property. The argument order puts sn1 and sn2 before
    /// createdTime, unlike the property declaration order, so positional calls must follow this
    /// signature.
    /// </summary>
    public void SetValue(string id, string content, string sn1, string sn2, string createdTime, string comparedID1, string comparedID2, string timeDate1, string timeDate2)
    {
        ID = id;
        Content = content;
        this.CreatedTime = createdTime;
        this.SN1 = sn1;
        this.SN2 = sn2;
        this.ComparedID1 = comparedID1;
        this.ComparedID2 = comparedID2;
        this.TimeDate1 = timeDate1;
        this.TimeDate2 = timeDate2;
    }
}

/*
 * Defines a serializable record of one service report: identifying strings, a diagnostic code, and
 * lists of part resolutions, guided steps, unguided steps and file references. Each nested type
 * holds a few strings that its constructor sets. Guided and unguided steps also carry their own
 * file-reference lists, so a reference can belong to the whole report or to a single step. Every
 * list field starts as an empty list rather than null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;


[Serializable]
public class ServiceReport
{
    public string ServiceReportID;
    public string SerialNumber;
    public string DiagnosticDescription;
    public string RepairNotes;
    public string ViewerOption;
    public string Type;
    public string DealerCode;
    public string ReportTitle;
    public DiagnosticCodeClass DiagnosticCode;
    /// <summary>
    /// The list is created empty here, as are the other list fields, so entries can be added
    /// straight after construction without a null check.
    /// </summary>
    public List<PartResolutionClass> PartResolution = new List<PartResolutionClass>();
    public bool Guided;
    public List<GuidedStepsClass> GuidedSteps = new List<GuidedStepsClass>();
    public List<FileReferencesClass> FileReferences = new List<FileReferencesClass>();
    public string CreatedTime;
    public List<UnGuidedStepsClass> UnGuidedSteps = new List<UnGuidedStepsClass>();

    /// <summary>
    /// An unguided step stores all of its data as free strings, while a guided step refers to a
    /// step and its result by id.
    /// </summary>
    [Serializable] 
    public class UnGuidedStepsClass
    {
        public string MediaNumber;
        public string IE;
        public string IETitle;
        public string ActionNote;
        public string InfoType;
        /// <summary>
        /// The field is a string named DateTime, so inside this class the plain name DateTime means
        /// this field rather than System.DateTime.
        /// </summary>
        public string DateTime;
        public List<FileReferencesClass> FileReferences = new List<FileReferencesClass>();

        public UnGuidedStepsClass(string mediaNumber, string ie, string ieTitle, string actionNote, string infoType, string dateTime)
        {
            MediaNumber = mediaNumber;
            IE = ie;
            IETitle = ieTitle;
            ActionNote = actionNote;
            InfoType = infoType;
            DateTime = dateTime;
        }
    }

    [Serializable]
    public class DiagnosticCodeClass
    {
        public string MID;
        public string ComponentId;
        public string Failure;

        public DiagnosticCodeClass(string mid, string comp, string failure)
        {
            MID = mid;
            ComponentId = comp;
            Failure = failure;
        }
    }

    [Serializable]
    public class GuidedStepsClass
    {
        public string StepId;
        public string ResultId;
        public string Observed;
        public List<FileReferencesClass> FileReferences = new List<FileReferencesClass>();

        public GuidedStepsClass(string stepId, string resultId, string observed)
        {
            StepId = stepId;
            ResultId = resultId;
            Observed = observed;
        }

    }

    [Serializable]
    public class PartResolutionClass
    {
        public string Part;

        public PartResolutionClass(string name)
        {
            Part = name;
        }

    }

    /// <summary>
    /// The report and both step classes use this type, so one id form serves report-level and
    /// step-level references.
    /// </summary>
    [Serializable]
    public class FileReferencesClass
    {
        public string FileRefId;

        public FileReferencesClass(string id)
        {
            FileRefId = id;
        }

    }
}

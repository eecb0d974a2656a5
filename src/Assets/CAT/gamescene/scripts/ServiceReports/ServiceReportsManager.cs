/*
 * Manages service reports for the current machine. It builds an unguided report from a scrollable
 * list of step items and saves guided and unguided reports as JSON rows in a local SQLite table.
 * It uploads completed reports and their images to the CDS service, and it lists, searches, opens,
 * emails, exports or deletes stored reports. Unguided drafts go from the list items through
 * SaveUnguidedReportProcess into SaveReport, which keeps one incomplete row per serial number so
 * that later saves and UpdateUnfinishedUnguidedList reuse it. PushReportToCDS posts a report, then
 * uploads each image against the server step it matched, and Start retries rows whose upload
 * failed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using System.Text;
using UT;
using System.IO;
using System.Net;


public class ServiceReportsManager : MonoBehaviour {

    /// <summary>
    /// Supplies the token and cookie checks that gate the uploads in Start and SaveReport.
    /// </summary>
    public MachinesManagerModule MachinesManager = new MachinesManagerModule();

    List<ServiceReport> AllReports = new List<ServiceReport>();
    #region Unguided Report Unique Variables/Functions

    public GameObject AllReportsScrollList;
    public InputField SearchField;

    public GameObject ServiceReportsScreen;
    public GameObject WindowsBrowser;
    public GameObject MobileBrowser;
    public GameObject ReportViewer;
    public  Button EmailButton;
     public Button PdfDownloadButton;

    public GameObject UnguidedScrollList;
    /// <summary>
    /// Template cloned for each unguided step row; UnguidedItemsList holds the live clones in the
    /// order they were added, and saving walks that list.
    /// </summary>
    public UnguidedServiceServiceReportItem UnguidedItem = new UnguidedServiceServiceReportItem();
    List<UnguidedServiceServiceReportItem> UnguidedItemsList = new List<UnguidedServiceServiceReportItem>();

    public GameObject TheUnguidedReportHasBeenSavedMsg;
    public GameObject AreYouSureDeleteMsg;
    public Button YesDeleteReport;

    public Button SaveUnguidedReportButton;

    /// <summary>
    /// The unguided draft. Its UnGuidedSteps is rebuilt only when SaveUnguidedReportProcess runs,
    /// and Update reads that count to enable the save button, so added items count only after a
    /// save.
    /// </summary>
    ServiceReport UnguidedReport = new ServiceReport();


    /// <summary>
    /// Clones the item template into the unguided list, fills its label, notes, remove button and
    /// images from stored step values, and registers it in UnguidedItemsList so the next save
    /// includes it.
    /// </summary>
    public void AddNewItemToUnguiedList(string title, string ie, string mediaNumber, string section, string notes, List<ServiceReport.FileReferencesClass> FileReferences, string date)
    {
        UnguidedServiceServiceReportItem newItem = Instantiate(UnguidedItem, UnguidedScrollList.transform);

        // The raw values are stored before mediaNumber is decorated below, so a later save writes
        // back the plain number and not the parenthesised one.
        newItem.titleString = title;
        newItem.mediaNumber = mediaNumber;
        newItem.ie = ie;
        newItem.SectionName = section;

        // A media number that is blank or spaces only adds nothing. For example, title "Pump",
        // number "M1", section "Spec", ie "IE5" and date "d" give "Pump (M1) Spec (IE5) \nDate:d".
        if (mediaNumber.Replace(" ", "") != "")
        {
            mediaNumber = " (" + mediaNumber + ")";
        }

        newItem.title.text = title + mediaNumber + " " + section + " (" + ie + ") \nDate:" + date;
        // "---" is the placeholder SaveUnguidedReportProcess writes for blank notes. Stripping it
        // shows such notes as empty, and the next save turns them back into "---".
        newItem.notes.text = notes.Replace("---", "");

        // The lambda captures this clone, so each remove button deletes only its own row.
        newItem.RemoveItem.onClick.AddListener(() => {
            RemoveItemFromUnguidedReport(newItem);
        });

        newItem.DateTime = date;


        for (int i = 0; i < FileReferences.Count; i++)
        {
            // In locally stored reports FileRefId holds base64 image data, not a server reference.
            // Each image is decoded and added with an empty key.
            byte[] bytes = Convert.FromBase64String(FileReferences[i].FileRefId);

            newItem.imagesList.ReadImagesAndAddToList(new KeyValuePair<string, byte[]>("", bytes));
        }
        newItem.imagesList.AutoSave = true;

        // Added only after the item is fully filled, so a save never sees a half-built item.
        UnguidedItemsList.Add(newItem);
        newItem.gameObject.SetActive(true);
    }

    public GameObject LoadingPage;
    /// <summary>
    /// Restores the incomplete unguided row for the current serial number into the list when its
    /// time is under 7 days old, and deletes it otherwise.
    /// </summary>
    public void UpdateUnfinishedUnguidedList()
    {
        string sn = MachineInfo.prefix + MachineInfo.sn;
        ServiceReportLibrary2 unfinishedReport = Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => x.SerialNumber == sn && x.Completed == false).FirstOrDefault();

        if (unfinishedReport != null)
        {
            // The stored time string is parsed back into a DateTime. For example, a row saved 3
            // days ago is restored, while one saved 8 days ago is deleted.
            DateTime UnguidedCreatedTime = Convert.ToDateTime(unfinishedReport.CreatedTime);

            if ((DateTime.Now - UnguidedCreatedTime).TotalDays < 7)
            {
                if(unfinishedReport != null)
                {
                    ServiceReport unfinishedUnguidedReport = JsonUtility.FromJson<ServiceReport>(unfinishedReport.Report);

                    for (int j = 0; j < unfinishedUnguidedReport.UnGuidedSteps.Count; j++)
                    {
                        AddNewItemToUnguiedList(unfinishedUnguidedReport.UnGuidedSteps[j].IETitle, unfinishedUnguidedReport.UnGuidedSteps[j].IE, unfinishedUnguidedReport.UnGuidedSteps[j].MediaNumber, unfinishedUnguidedReport.UnGuidedSteps[j].InfoType, unfinishedUnguidedReport.UnGuidedSteps[j].ActionNote, unfinishedUnguidedReport.UnGuidedSteps[j].FileReferences, unfinishedUnguidedReport.UnGuidedSteps[j].DateTime);

                    }
                    // Saving as incomplete rebuilds UnguidedReport.UnGuidedSteps from the restored
                    // items, which lets Update enable the save button. The write goes to the same
                    // row because SaveReport reuses the unfinished row's ID.
                    SaveUnguidedReport(false);
                }
            }
            else
            {
                // Removing the expired draft means the next draft save finds no unfinished row and
                // creates a new ID.
                Login.SQLiteManager.db.Delete(unfinishedReport);
            }
        }
    }

    /// <summary>
    /// Polled every frame: the save button is usable only while the last rebuilt draft has at least
    /// one step.
    /// </summary>
    void Update()
    {

        if (UnguidedReport.UnGuidedSteps.Count == 0)
        {
            SaveUnguidedReportButton.interactable = false;
        }
        else
        {
            SaveUnguidedReportButton.interactable = true;
        }

    }

    /// <summary>
    /// The row is destroyed and unlisted before saving, so the rewritten draft no longer contains
    /// it.
    /// </summary>
    void RemoveItemFromUnguidedReport(UnguidedServiceServiceReportItem item)
    {
        Destroy(item.gameObject);
        UnguidedItemsList.Remove(item);

        SaveUnguidedReport(false);
    }

    public GameObject AskForUnguidedTitle;
    public InputField UnguidedTitle;

    /// <summary>
    /// Second stage of completing an unguided report. A title made only of spaces is ignored and
    /// the prompt stays open; otherwise the prompt closes and the completed save runs.
    /// </summary>
    public void CheckTitleForUnguided(InputField title)
    {
        if (title.text.Replace(" ", "") != "")
        {
            AskForUnguidedTitle.SetActive(false);
            SaveUnguidedReportProcess(true);
        }
    }

    /// <summary>
    /// Completing only opens the title prompt, and CheckTitleForUnguided then performs the save.
    /// Draft saves skip the prompt and run at once.
    /// </summary>
    public void SaveUnguidedReport(bool completed)
    {
        if (completed)
        {
            AskForUnguidedTitle.SetActive(true);
        }
        else
        {
            SaveUnguidedReportProcess(completed);
        }
    }
    /// <summary>
    /// Copies the list items into UnguidedReport and hands it to SaveReport as an unguided, locally
    /// shown, CDS-sourced report. On completion it clears the list for a new report.
    /// </summary>
    public void SaveUnguidedReportProcess(bool completed)
    {
        UnguidedReport.DealerCode = Token.dealerCode;
        UnguidedReport.ViewerOption = "Private";
        UnguidedReport.SerialNumber = MachineInfo.prefix + MachineInfo.sn;
        if (completed)
        {
            // The title is taken only on completion. Drafts keep whatever ReportTitle the draft
            // object already had.
            UnguidedReport.ReportTitle = UnguidedTitle.text;
        }

        UnguidedReport.RepairNotes = "---";

        // Steps are rebuilt from scratch on every save, so removed items disappear and steps are
        // never duplicated across saves.
        UnguidedReport.UnGuidedSteps.Clear();

        for (int i = 0; i < UnguidedItemsList.Count; i++)
        {

            ServiceReport.UnGuidedStepsClass newUnguidedStep = new ServiceReport.UnGuidedStepsClass(UnguidedItemsList[i].mediaNumber, UnguidedItemsList[i].ie, UnguidedItemsList[i].titleString, UnguidedItemsList[i].notes.text, UnguidedItemsList[i].SectionName, UnguidedItemsList[i].DateTime);

            // Notes made only of spaces are stored as "---", which AddNewItemToUnguiedList strips
            // again when loading.
            if(newUnguidedStep.ActionNote.Replace(" ","") == "")
            {
                newUnguidedStep.ActionNote = "---";
            }
            newUnguidedStep.DateTime = UnguidedItemsList[i].DateTime;
            for (int j = 0; j < UnguidedItemsList[i].imagesList.ImagesBytes.Count; j++)
            {
                // Images are re-encoded to base64 in FileRefId, the same form
                // AddNewItemToUnguiedList decodes and PushReportToCDS uploads.
                string ImgString = Convert.ToBase64String(UnguidedItemsList[i].imagesList.ImagesBytes[j].Bytes);
                ServiceReport.FileReferencesClass newImageToReport = new ServiceReport.FileReferencesClass(ImgString);
                newUnguidedStep.FileReferences.Add(newImageToReport);
            }
            UnguidedReport.UnGuidedSteps.Add(newUnguidedStep);

        }

        // Arguments are guided false, showLocally true, CDSSource true and completed as given.
        // Only a completed save tries to upload.
        SaveReport(UnguidedReport, false, true, true, completed);

        if (completed)
        {
            // After this, ClearUnguiedList swaps in a fresh ServiceReport, so UnGuidedSteps
            // becomes empty and Update disables the save button.
            TheUnguidedReportHasBeenSavedMsg.SetActive(true);
            // clear unguided
            ClearUnguiedList();
        }
    }

    /// <summary>
    /// Destroys every unguided row and starts a new empty draft object. The local database row is
    /// left untouched.
    /// </summary>
    public void ClearUnguiedList()
    {
        for (int i = 0; i < UnguidedItemsList.Count; i++)
        {
            Destroy(UnguidedItemsList[i].gameObject);
        }

        UnguidedItemsList.Clear();
        UnguidedReport = new ServiceReport();

    }

    #endregion

    /// <summary>
    /// Filters the report list by a case-insensitive substring of each row's label, skipping child
    /// 0, which is the hidden template. An empty search shows every row.
    /// </summary>
    public void SearchInReports(InputField textField)
    {
        for (int i = 1; i < AllReportsScrollList.transform.childCount; i++)
        {
            // The label includes rich-text tags, so a search for "sn" or "b" matches every row,
            // because "<b>SN:</b>" is part of each label.
            if (AllReportsScrollList.transform.GetChild(i).GetChild(0).GetComponent<Text>().text.ToLower().Contains(textField.text.ToLower()))
            {
                AllReportsScrollList.transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                AllReportsScrollList.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Starts the coroutine so the loading page can appear before the list is rebuilt.
    /// </summary>
    public void ListAllReports()
    {
        StartCoroutine(ListAllReportsIEnumerator());          
    }

    /// <summary>
    /// Shows the reports screen and loading page, rebuilds the list from local rows with
    /// half-second pauses before and after, then hides the loading page.
    /// </summary>
    public IEnumerator ListAllReportsIEnumerator()
    {
        ServiceReportsScreen.SetActive(true);

        LoadingPage.SetActive(true);

        yield return new WaitForSeconds(.5f);

        // Child 0 is the template and is kept. Destroy takes effect at the end of the frame, so
        // childCount stays stable while this loop runs.
        for (int j = 1; j < AllReportsScrollList.transform.childCount; j++)
        {
            Destroy(AllReportsScrollList.transform.GetChild(j).gameObject);
        }

        List<ServiceReportLibrary2> reports = new List<ServiceReportLibrary2>();

        try
        {
            // Only completed, locally shown rows are listed, newest-last rows first as
            // ReadReportLocally returns them.
            reports = ReadReportLocally();

            for (int i = 0; i < reports.Count; i++)
            {
                ServiceReport reportObj = JsonUtility.FromJson< ServiceReport>(reports[i].Report);
                GameObject obj = Instantiate(AllReportsScrollList.transform.GetChild(0).gameObject, AllReportsScrollList.transform);
                // A report with guided steps is labelled by diagnostic code and date, and one with
                // only unguided steps by title or date. A report with neither keeps the template's
                // text.
                if (reportObj.GuidedSteps.Count > 0)
                {
                    obj.transform.GetChild(0).GetComponent<Text>().text =
                                   "<b>SN:</b>" + reportObj.SerialNumber + "  <b>Code:</b>[" +
                                   reportObj.DiagnosticCode.MID + "-" + reportObj.DiagnosticCode.ComponentId + "-" + reportObj.DiagnosticCode.Failure +
                                    "]   <b>Date:</b>" + reportObj.CreatedTime;
                }
                else if (reportObj.UnGuidedSteps.Count > 0)
                {
                    // "-----" is treated like a missing title, so such reports are labelled by
                    // date instead.
                    if(reportObj.ReportTitle == "" || reportObj.ReportTitle == null || reportObj.ReportTitle == "-----")
                    {
                        obj.transform.GetChild(0).GetComponent<Text>().text =
                               "<b>SN:</b>" + reportObj.SerialNumber + "   <b>Date:</b>" + reportObj.CreatedTime;
                    }
                    else
                    {
                        obj.transform.GetChild(0).GetComponent<Text>().text =
                               "<b>SN:</b>" + reportObj.SerialNumber + "   <b>Title:</b>" + reportObj.ReportTitle;
                    }
                }

                // Row values are copied into locals first, because every iteration of the for loop
                // shares i and a lambda capturing reports[i] would read it after the loop ends.
                bool isSourceCDS = reports[i].CDSSource;
                obj.transform.GetComponent<Button>().onClick.AddListener
                    (() => OpenReport(reportObj, isSourceCDS));

                string id = reports[i].ID;
                obj.transform.GetChild(1).GetComponent<Button>().onClick.AddListener
                    (() => OpenDeleteReportScreen(id));
                obj.SetActive(true);
            }
        }
        catch { }
        
        // An exception while reading or parsing stops adding rows, but execution still reaches
        // this pause and hides the loading page.
        yield return new WaitForSeconds(.5f);

        LoadingPage.SetActive(false);
    }

    /// <summary>
    /// Points the confirm button at this report. Old listeners are removed first so only the latest
    /// chosen ID is deleted; the order is delete, hide the prompt, then relist.
    /// </summary>
    void OpenDeleteReportScreen(string ID)
    {
        Debug.Log(ID);
        AreYouSureDeleteMsg.SetActive(true);
        YesDeleteReport.onClick.RemoveAllListeners();
        YesDeleteReport.onClick.AddListener(() => DeleteReportLocally(ID));
        YesDeleteReport.onClick.AddListener(() => AreYouSureDeleteMsg.SetActive(false));
        YesDeleteReport.onClick.AddListener(() => ListAllReports());
    }


    /// <summary>
    /// Fills the report viewer for a guided or unguided report, rebuilds its step and image rows
    /// from templates, and rebinds the email and PDF buttons to this report.
    /// </summary>
    public void OpenReport(ServiceReport report ,bool IsSourceCDS)
    {
        Debug.Log(report.Guided);
        if (report.Guided)
        {
            // Fields are reactivated first because opening an unguided report hides them; the
            // checks below hide them again when they are empty.
            code.gameObject.SetActive(true);
            description.gameObject.SetActive(true);
            repairNotes.gameObject.SetActive(true);
            MainImages.gameObject.SetActive(true);
            partsList.gameObject.SetActive(true);
            MainImages.gameObject.SetActive(true);

            sn.text = "<b>Serial Number: </b>" + report.SerialNumber;

            code.text = "<b>Diagnostic Code: </b>" + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure;
            description.text = "<b>Diagnostic Description: </b>" + report.DiagnosticDescription;

            if (report.RepairNotes.Replace(" ", "") != "")
            {
                repairNotes.text = "<b>Repair Notes: </b>" + report.RepairNotes;
            }
            else
            {
                repairNotes.gameObject.SetActive(false);
            }

            MainImages.text = "<b>Attachments: </b>";

            string PartResolution = "";
            // Part names are joined with " , ", so parts A, B and C give "A , B , C".
            for (int i = 0; i < report.PartResolution.Count; i++)
            {
                PartResolution += report.PartResolution[i].Part;

                if (i != report.PartResolution.Count - 1)
                {
                    PartResolution += " , ";
                }
            }

            if (report.PartResolution.Count > 0)
            {
                partsList.text = "<b>Part(s) Resolution: </b>" + PartResolution;
            }
            else
            {
                partsList.gameObject.SetActive(false);
            }


            // Clear previois items
            for (int m = 1; m < StepObj.transform.parent.childCount; m++)
            {
                // Keeps the first child of StepObj's parent as the template and destroys every
                // earlier step row.
                Destroy(StepObj.transform.parent.GetChild(m).gameObject);
            }

            for (int i = 0; i < report.GuidedSteps.Count; i++)
            {
                GameObject step = Instantiate(StepObj, StepObj.transform.parent);
                step.SetActive(true);

                string stepString = report.GuidedSteps[i].StepId;
                string resultString = report.GuidedSteps[i].ResultId;

                // For CDS-sourced reports, StepId and ResultId are looked up in the local Steps
                // and Results tables. If no row matches, the ID itself is kept, and the text is
                // then URL-unescaped (for example, "%20" becomes a space).
                if (IsSourceCDS)
                {
                    stepString = Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == stepString).FirstOrDefault()?.step ?? stepString;
                    stepString = WWW.UnEscapeURL(stepString);

                    resultString = Login.SQLiteManager.db.Table<Results>().Where(x => x.ID == resultString).FirstOrDefault()?.Result ?? resultString;
                    resultString = WWW.UnEscapeURL(resultString);

                }

                try
                {
                    int index = 0;
                    // Keeps only the text before the first newline, so "Check fuse\nDetails"
                    // becomes "Check fuse". With no newline IndexOf gives -1, Substring throws,
                    // and the catch leaves the full string.
                    int indexLength = stepString.IndexOf("\n");

                    stepString = stepString.Substring(index, indexLength - index);
                }
                catch
                {

                }

                step.transform.GetComponent<Text>().text = "<b>Step: </b>" + stepString;
                // The "Result:" prefix is removed because the label already adds its own bold
                // "Result:".
                step.transform.GetComponent<Text>().text += "\n<b>Result: </b>" + resultString.Replace("Result:", "");
                step.transform.GetComponent<Text>().text += "\n<b>Observed: </b>" + report.GuidedSteps[i].Observed;
                step.transform.GetComponent<Text>().text += "\n<b>Step's Attachments: </b>";


                for (int j = 0; j < report.GuidedSteps[i].FileReferences.Count; j++)
                {
                    // Each attachment button is a clone of the first child under the step's first
                    // child. imageString is declared per iteration so each button opens its own
                    // image.
                    GameObject stepImgObj = Instantiate(step.transform.GetChild(0).GetChild(0).gameObject, step.transform.GetChild(0));
                    stepImgObj.SetActive(true);
                    string imageString = report.GuidedSteps[i].FileReferences[j].FileRefId;
                    stepImgObj.transform.GetComponent<Button>().onClick.AddListener
                        (() => ShowImage(imageString));
                }
            }

            // Clear main image 
            for (int j = 1; j < MainImages.transform.GetChild(0).childCount; j++)
            {
                // Keeps the template at index 0 under the attachments text and removes the earlier
                // image buttons.
                Destroy(MainImages.transform.GetChild(0).GetChild(j).gameObject);
            }

            for (int i = 0; i < report.FileReferences.Count; i++)
            {
                GameObject MainImg = Instantiate(MainImages.transform.GetChild(0).GetChild(0).gameObject, MainImages.transform.GetChild(0));
                MainImg.SetActive(true);
                string imageString = report.FileReferences[i].FileRefId;
                MainImg.transform.GetComponent<Button>().onClick.AddListener
                    (() => ShowImage(imageString));
            }
        }
        else
        {

            // Title "-----" is treated as missing, the same rule the list uses.
            if (report.ReportTitle != "" && report.ReportTitle != null && report.ReportTitle != "-----")
            {
                sn.text = "<b>Title: </b>" + report.ReportTitle + "\n";
                sn.text += "<b>Serial Number: </b>" + report.SerialNumber;
            }
            else
            {
                sn.text = "<b>Serial Number: </b>" + report.SerialNumber;
            }
            // The unguided view has no code, description, notes, parts or main images, so these
            // fields are hidden.
            code.gameObject.SetActive(false);
            description.gameObject.SetActive(false);
            repairNotes.gameObject.SetActive(false);
            MainImages.gameObject.SetActive(false);
            partsList.gameObject.SetActive(false);
            MainImages.gameObject.SetActive(false);

            // Clear previois items
            for (int m = 1; m < StepObj.transform.parent.childCount; m++)
            {
                Destroy(StepObj.transform.parent.GetChild(m).gameObject);
            }

            for (int i = 0; i < report.UnGuidedSteps.Count; i++)
            {
                GameObject step = Instantiate(StepObj, StepObj.transform.parent);


                // Steps are numbered from 1. For example, the second step reads "Step 2: Title M1
                // (IE5) Date: d".
                string infoIEPart = report.UnGuidedSteps[i].IETitle + " " + report.UnGuidedSteps[i].MediaNumber + " (" + report.UnGuidedSteps[i].IE + ") <b>Date: </b>" + report.UnGuidedSteps[i].DateTime;
                step.transform.GetComponent<Text>().text = "<b>Step " + (i + 1).ToString() + ": </b>" + infoIEPart;
                step.transform.GetComponent<Text>().text += "\n<b>Notes: </b>" + report.UnGuidedSteps[i].ActionNote;
                step.transform.GetComponent<Text>().text += "\n<b>Step's Attachments: </b>";

                // Attachmets
                for (int j = 0; j < report.UnGuidedSteps[i].FileReferences.Count; j++)
                {
                    GameObject stepImgObj = Instantiate(step.transform.GetChild(0).GetChild(0).gameObject, step.transform.GetChild(0));
                    stepImgObj.SetActive(true);
                    string imageString = report.UnGuidedSteps[i].FileReferences[j].FileRefId;
                    stepImgObj.transform.GetComponent<Button>().onClick.AddListener
                        (() => ShowImage(imageString));
                }

                step.SetActive(true);
            }
        }

        ReportViewer.SetActive(true);

        // Listeners are cleared before binding, so the email and PDF buttons always act on the
        // report opened last.
        EmailButton.onClick.RemoveAllListeners();   
        EmailButton.onClick.AddListener(() =>
        {
            SendReportByEmail(report, IsSourceCDS);
        });

        PdfDownloadButton.onClick.RemoveAllListeners();
        PdfDownloadButton.onClick.AddListener(() =>
        {
            GeneratePDF(report, IsSourceCDS);
        });
    }


    CreatePDF PDFManager = new CreatePDF();

    /// <summary>
    /// Hands the report and its source flag to the CreatePDF helper.
    /// </summary>
    void GeneratePDF(ServiceReport report, bool IsSourceCDS)
    {
        PDFManager.createPDFFromReport(report, IsSourceCDS);
    }
    /// <summary>
    /// Builds a plain-text body, writes every attached image as a PNG under
    /// SavePath/ServiceReportImages, attaches those files and opens a mail composer with the given
    /// chooser prompt.
    /// </summary>
    public void SendReportByEmail(ServiceReport report, bool IsSourceCDS)
    {
        string EmailText = "";
        var message = new MailMessage();


        string MessageSubject = report.SerialNumber + " Service Report";
        // endLine is a single space placed before each section's line breaks.
        string endLine = " ";

        EmailText += "Serial Number: " + report.SerialNumber;


        List<string> imagePaths = new List<string>();

        // The image folder is created on first use so File.WriteAllBytes has a folder to write
        // into.
        if (!Directory.Exists(Paths.SavePath + "/ServiceReportImages"))
        {
            Directory.CreateDirectory(Paths.SavePath + "/ServiceReportImages");
        }

        if (report.Guided)
        {
            EmailText += endLine + "\n\nDiagnostic Code: " + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure;
            EmailText += endLine + "\n\nDiagnostic Description: " + report.DiagnosticDescription;
            EmailText += endLine + "\n\nRepair Notes: " + report.RepairNotes;

            string PartResolution = "";
            for (int i = 0; i < report.PartResolution.Count; i++)
            {
                PartResolution += report.PartResolution[i].Part;

                if (i != report.PartResolution.Count - 1)
                {
                    PartResolution += " , ";
                }
            }

            EmailText += endLine + "\n\nPart(s) Resolution: " + PartResolution;

            EmailText += "\n\n\n\n";

            for (int i = 0; i < report.GuidedSteps.Count; i++)
            {

                string stepString = report.GuidedSteps[i].StepId;

                string resultString = report.GuidedSteps[i].ResultId;

                // Step and result text are resolved and cut at the first newline the same way
                // OpenReport does, so the email matches the viewer.
                if (IsSourceCDS)
                {
                    stepString = Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == stepString).FirstOrDefault()?.step ?? stepString;
                    stepString = WWW.UnEscapeURL(stepString);

                    resultString = Login.SQLiteManager.db.Table<Results>().Where(x => x.ID == resultString).FirstOrDefault()?.Result ?? resultString;
                    resultString = WWW.UnEscapeURL(resultString);

                }

                try
                {
                    int index = 0;
                    int indexLength = stepString.IndexOf("\n");

                    stepString = stepString.Substring(index, indexLength - index);
                }
                catch
                {

                }

                EmailText += endLine + "\n\nStep: " + stepString;
                EmailText += endLine + "\n\nResult: " + resultString.Replace("Result:", "");
                EmailText += endLine + "\n\nObserved: " + report.GuidedSteps[i].Observed;
                EmailText += endLine + "\n\n";
                for (int j = 0; j < report.GuidedSteps[i].FileReferences.Count; j++)
                {
                    byte[] bytes = Convert.FromBase64String(report.GuidedSteps[i].FileReferences[j].FileRefId);
                    // The counter field is never reset and grows with every image written, so file
                    // names from earlier sends are not reused. For example, two images on step 1
                    // in the first send become "Step 1_1_1.png" and "Step 1_2_2.png".
                    string path = Paths.SavePath + "/ServiceReportImages/" + "Step " + (i + 1).ToString() + "_" + (j + 1).ToString() + "_" + counter + ".png";
                    File.WriteAllBytes(path, bytes);

                    imagePaths.Add(path);
                    counter++;
                }

            }
            
            // Report-level images are named "image j_counter.png" and come after the step images
            // in the attachment list.
            if (report.FileReferences.Count > 0)
            {
                for (int j = 0; j < report.FileReferences.Count; j++)
                {
                    byte[] bytes = Convert.FromBase64String(report.FileReferences[j].FileRefId);
                    string path = Paths.SavePath + "/ServiceReportImages/" + "image " + (j + 1).ToString() + "_" + counter + ".png";
                    File.WriteAllBytes(path, bytes);
                    imagePaths.Add(path);
                    counter++;
                }
            }
        }
        else
        {
            // Unguided steps are written with the same line layout as in OpenReport, but without
            // rich-text tags.
            for (int i = 0; i < report.UnGuidedSteps.Count; i++)
            {

                string infoIEPart = report.UnGuidedSteps[i].IETitle + " " + report.UnGuidedSteps[i].MediaNumber + " (" + report.UnGuidedSteps[i].IE + ") Date: " + report.UnGuidedSteps[i].DateTime;
                EmailText += endLine + "\n\nStep " + (i + 1).ToString() + ": " + infoIEPart;
                EmailText += endLine + "\n\nNotes: " + report.UnGuidedSteps[i].ActionNote;
                EmailText += endLine + "\n\n";

                // Attachmets
                for (int j = 0; j < report.UnGuidedSteps[i].FileReferences.Count; j++)
                {
                    byte[] bytes = Convert.FromBase64String(report.UnGuidedSteps[i].FileReferences[j].FileRefId);
                    string path = Paths.SavePath + "/ServiceReportImages/" + "Step " + (i + 1).ToString() + "_" + (j + 1).ToString() + "_" + counter + ".png";
                    File.WriteAllBytes(path, bytes);
                    imagePaths.Add(path);
                    counter++;
                }
            }
        }

        Debug.Log(counter);

        EmailText += endLine + "\n\n-----------------------------------------\n\n";

        // Attachments are added in the order the files were written: step images first, then
        // report images.
        for (int i = 0; i < imagePaths.Count; i++)
        {
            message.AddAttachment(imagePaths[i]);
        }

        message.SetSubject(report.SerialNumber + " Service Report");
        message.SetBody(EmailText);

        Mail.Compose(message, "Choose an app to send email");

    }


    /// <summary>
    /// Posts a JSON body to the CDS send-email endpoint with the bearer token. It returns the
    /// response text, or an empty string when the request reports an error.
    /// </summary>
    public string SendEmail(string JsonString)
    {
        Debug.Log(JsonString);

        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/common/SendEmail";

        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";

        // The loop spins on isDone until the request ends, so this method returns the result
        // synchronously.
        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { } ;

        if (w.error == null)
        {
            Debug.Log(w.text);

            return w.text;
        }
        else
        {
            Debug.Log(w.error);
            return "";
        }
    }

    public GameObject SeriveReportHTMLViewer;
    GameObject MobileWebviewObj;
    /// <summary>
    /// Shows a base64 image by loading an HTML page with a data URI into a fresh web view clone.
    /// The clone is kept in MobileWebviewObj so CloseImageViewer can hide and destroy it.
    /// </summary>
    public void ShowImage(string image)
    {
        Debug.Log("here");

        // The image is embedded in the page itself, so nothing is loaded from a file or URL.
        string localImage = string.Format("data:image;base64,{0}", image);

        string html = "<IMG SRC=" + localImage + " " + "width=\"100%\" height=\"100%\" " + ">";

        MobileWebviewObj = Instantiate(MobileBrowser);
        MobileWebviewObj.SetActive(true);
        MobileWebviewObj.GetComponent<UniWebView>().LoadHTMLString(html, "", false);
        MobileWebviewObj.GetComponent<UniWebView>().Show();
        ImagesViewer.SetActive(true);

    }

    /// <summary>
    /// Hides the image panel, then hides and destroys the web view created by the last ShowImage.
    /// </summary>
    public void CloseImageViewer()
    {
        ImagesViewer.SetActive(false);
        MobileWebviewObj.transform.GetComponent<UniWebView>().Hide();
        Destroy(MobileWebviewObj);
    }


    /// <summary>
    /// Viewer fields that OpenReport fills; StepObj and the first child under MainImages act as
    /// templates.
    /// </summary>
    public Text sn;
    public Text code;
    public Text description;
    public GameObject StepObj;
    public Text repairNotes;
    public Text partsList;
    public GameObject ImagesViewer;
    public Text MainImages;

    // Rest 

    public string AddServiceReport(string JsonString, bool Guided)
    {
        // Posts a report's JSON to the guided or unguided add endpoint. An empty return means
        // failure, and PushReportToCDS stops on it.
        string url = "";
        if (Guided)
        {
            url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/AddGuidedServiceReport";
        }
        else
        {
            url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/AddUnGuidedServiceReport";
        }

        Debug.Log(JsonString);
        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";

        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { } ;

        if (w.error == null)
        {
            Debug.Log(w.text);

            return w.text;
        }
        else
        {
            Debug.Log(w.error);
            return "";
        }
    }

    /// <summary>
    /// Posts a new viewer option for one server report and only logs the response or error.
    /// </summary>
    public void ModifyServiceReport(string ReportID, string viewerOption)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/ModifyServiceReport";

        // The JSON is built by concatenation, so the ID and option are inserted as given.
        string JsonString = "{ \"ServiceReportId\": \"" + ReportID + "\", \"ViewerOption\": \"" + viewerOption + "\" }";

        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";

        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { } ;

        if (w.error == null)
        {
            Debug.Log(w.text);
        }
        else
        {
            Debug.Log(w.error);
        }
    }

    /// <summary>
    /// Asks the server for reports of a dealer and returns their ServiceReportId values. The list
    /// is empty on error.
    /// </summary>
    public List<string> SearchServiceReport(string dealerCode)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/SearchServiceReport";

        string JsonString = "{\"DealerCode\": \"" + dealerCode + "\"}";

        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";

        List<string> reportIDs = new List<string>();

        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { };

        if (w.error == null)
        {
            Debug.Log(w.text);

            SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(w.text);

            // Reads the array at content.data.searchServiceReports; if the path is absent its
            // Count is 0 and the list stays empty.
            for (int i = 0; i < response["content"]["data"]["searchServiceReports"].Count; i++)
            {
                SimpleJSON.JSONNode theJson = response["content"]["data"]["searchServiceReports"][i];

                reportIDs.Add(theJson["ServiceReportId"]);

            }
        }
        else
        {
            Debug.Log(w.error);
        }

        return reportIDs; 
    }

    /// <summary>
    /// Requests removal of one server report by ID in the query string, with only the authorization
    /// header, and logs the outcome.
    /// </summary>
    public void DeleteReportFromCDS(string ID)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/ClearServiceReport?ServiceReportId=" + ID;


        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;


        WWW w = new WWW(url, null, headers);
        while (!w.isDone) { } ;

        if (w.error == null)
        {
            Debug.Log(w.text);
        }
        else
        {
            Debug.Log("error " + w.error);
        }
    }

    /// <summary>
    /// Fetches one report by ID and returns it, or null on error.
    /// </summary>
    public ServiceReport GetReport(string ID)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/FetchServiceReport?ServiceReportId=" + ID;

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;

        ServiceReport report = new ServiceReport();

        WWW w = new WWW(url, null, headers);

        while (!w.isDone) { };


        if (w.error == null)
        {
            SimpleJSON.JSONNode returnData = SimpleJSON.JSON.Parse(w.text);
            // The content.data node is turned back into a JSON string so JsonUtility can map it
            // onto ServiceReport.
            report = JsonUtility.FromJson<ServiceReport>(returnData["content"]["data"].ToString());

            return report;
        }
        else
        {
            Debug.Log("error " + w.error);
            return null;
        }
    }

    /// <summary>
    /// Uploads one report-level image and returns the server's fileRefId, or an empty string when
    /// the request fails.
    /// </summary>
    public string AddAttachment(string reportID,string fileName,string fileType,byte[] blob)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/UploadServiceReportAttachment";

        Dictionary<string, string> headers = new Dictionary<string, string>();

        // string.Join writes each byte as a decimal number, so bytes 1, 2 and 255 become the JSON
        // array [1,2,255].
        string JsonString = "{ \"ServiceReportId\": \"" + reportID + "\", \"FileName\": \"" + fileName + "\", " + "\"FileType\": \"" + fileType + "\", \"FileContentBase64\": " + "[" + string.Join(",", blob) + "]" + "}";

        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";

        Debug.Log(JsonString);

        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { };
        {
            // This braced block is an ordinary scope after the wait loop. Its return runs only on
            // success, and otherwise control falls through to the empty string.
            if (w.error == null)
            {
                Debug.Log(w.text);

                SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(w.text);

                string fileRefId = response["content"]["data"]["fileRefId"];

                return fileRefId;
            }
        }

        return "";
    }
    /// <summary>
    /// Same upload as AddAttachment, but the body also names the server step ID so the image is
    /// tied to that step.
    /// </summary>
    public string AddAttachmentToStep(string reportID, string stepReportID, string fileName, string fileType , byte[] blob)
    {
        string url = APIDomains.CDSDomain + "/CatDiagnosticServices/ServiceReport/UploadServiceReportAttachment";

        Dictionary<string, string> headers = new Dictionary<string, string>();
          string JsonString = "{ \"ServiceReportId\": \"" + reportID + "\", \"ServiceReportStepId\": \"" + stepReportID + "\", \"FileName\": \"" + fileName + "\", " + "\"FileType\": \"" + fileType + "\", \"FileContentBase64\": " + "[" + string.Join(",", blob) + "]" + "}";

        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";


        byte[] body = Encoding.UTF8.GetBytes(JsonString);

        WWW w = new WWW(url, body, headers);

        while (!w.isDone) { };

        if (w.error == null)
        {
            Debug.Log(w.text);

            SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(w.text);

            string fileRefId = response["content"]["data"]["fileRefId"];

            return fileRefId;
        }
        else
        {
            Debug.Log(w.error);
        }

        return "";
    }

    /// <summary>
    /// At startup, when the network is reachable and a valid or refreshed token with cookies is
    /// present, it uploads every completed CDS-sourced row not yet uploaded.
    /// </summary>
    void Start()
    {
        List<ServiceReport> TheReports = new List<ServiceReport>();
        // push unfinished (unsaved) reports to cds
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Because of short-circuiting, RefreshToken runs only when the current token or cookie
            // check fails.
            if (MachinesManager.CheckIfTokenValid() && MachinesManager.CheckCookies() ||
                     MachinesManager.RefreshToken() && MachinesManager.CheckCookies())
            {
                foreach (var unsavedReport in Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => x.CDSSource == true && x.UploadedToCDS == false && x.Completed == true))
                {
                    // The row is parsed anew, and PushReportToCDS replaces image data with server
                    // references only in this copy. The stored JSON is not rewritten.
                    ServiceReport ReportObj = JsonUtility.FromJson<ServiceReport>(unsavedReport.Report);
                    string id = PushReportToCDS(ReportObj, ReportObj.Guided, unsavedReport.ShowLocally);

                    // A failed push leaves UploadedToCDS false, so the row is tried again on the
                    // next start.
                    unsavedReport.UploadedToCDS = !string.IsNullOrEmpty(id);
                    unsavedReport.IDInCDS = id;
                    Login.SQLiteManager.InsertUpdate(unsavedReport);
                }
            }
        }
    }


    /// <summary>
    /// Stamps the report time, tries an upload when completed, picks the row ID and writes the
    /// report JSON and flags to the local table through InsertUpdate.
    /// </summary>
    public void SaveReport(ServiceReport reportObj, bool guided, bool showLocally, bool CDSSource, bool completed)
    {
        #region SaveInfoToLocalDataBase

        string theTime = System.DateTime.Now.ToString();

        reportObj.CreatedTime = theTime;

        // Serialised before any upload, so the stored JSON keeps the base64 images even though
        // PushReportToCDS overwrites FileRefId on the object afterwards.
        string jsonData = JsonUtility.ToJson(reportObj);


        bool UploadedToCDS = false;

        string IDInCDS = "";

        // Only completed, CDS-sourced reports are pushed, and only when the network is reachable
        // and a token check passes. Drafts and offline saves are stored with UploadedToCDS false.
        if (completed)
        {
            if (CDSSource && Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (MachinesManager.CheckIfTokenValid() && MachinesManager.CheckCookies() ||
                    (CDSSource && (MachinesManager.RefreshToken() && MachinesManager.CheckCookies())))
                {
                    IDInCDS = PushReportToCDS(reportObj, guided, showLocally);
                    UploadedToCDS = !string.IsNullOrEmpty(IDInCDS);
                }
            }
        }
        else
        {
            UploadedToCDS = false;
        }

        // Guided reports always get a new GUID. An unguided save reuses the ID of this serial
        // number's incomplete row, so repeated draft saves and the final completed save all target
        // one row.
        string ID = "";
        if (guided)
        {
            ID = System.Guid.NewGuid().ToString();
        }
        else
        {
            string sn = MachineInfo.prefix + MachineInfo.sn;
            // Once a save marks that row completed, this query no longer finds it, and the next
            // draft gets a new ID.
            ServiceReportLibrary2 unfinishedReport = Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => x.SerialNumber == sn && x.Completed == false).FirstOrDefault();

            if(unfinishedReport == null)
            {
                ID = Guid.NewGuid().ToString();
            }
            else
            {
                ID = unfinishedReport.ID;
            }
        }

        ServiceReportLibrary2 report = new ServiceReportLibrary2();
        report.SetValue(ID, jsonData, UploadedToCDS, showLocally, CDSSource, theTime, IDInCDS, MachineInfo.prefix + MachineInfo.sn,completed);
        Login.SQLiteManager.InsertUpdate(report);
        #endregion
    }

    /// <summary>
    /// Posts the report, reads the server report ID, uploads report images, then uploads step
    /// images matched to the server's step list. It returns the server ID, or an empty string when
    /// the first post fails.
    /// </summary>
    public string PushReportToCDS(ServiceReport reportObj, bool guided, bool showLocally)
    {
        string Json = JsonUtility.ToJson(reportObj);
        string Response = AddServiceReport(Json, guided);
        if (Response == "")
        {
            return "";
        }
        SimpleJSON.JSONNode ResponseObj = SimpleJSON.JSON.Parse(Response);

        // Image data is posted inside the report JSON first, and each image is then also uploaded
        // and replaced by the returned reference.
        string reportIDInCDS = (string)ResponseObj["content"]["data"]["ServiceReportId"];

        // Add Images

        for (int i = 0; i < reportObj.FileReferences.Count; i++)
        {
            // Each FileRefId is decoded from base64, uploaded, and overwritten with the server
            // reference.
            byte[] bytes = Convert.FromBase64String(reportObj.FileReferences[i].FileRefId);

            string MainImageRef = AddAttachment(reportIDInCDS, "---", "Image", bytes);
            reportObj.FileReferences[i].FileRefId = MainImageRef;

            Debug.Log(MainImageRef);
        }


        // Holds indexes of unguided steps already given images, so steps sharing a title map to
        // successive server steps.
        List<int> StepsWithImagesAdded = new List<int>();
        for (int i = 0; i < ResponseObj["content"]["data"]["Steps"].Count; i++)
        {
            SimpleJSON.JSONNode TheJSONObj = ResponseObj["content"]["data"]["Steps"][i];

            string cdsStepID = (string)TheJSONObj["ServiceReportStepId"];

            // Add Guided steps' Images
            if (guided)
            {
                string StepID = (string)TheJSONObj["StepId"];

                for (int k = 0; k < reportObj.GuidedSteps.Count; k++)
                {
                    // Guided steps are matched by StepId. Every local step with that ID uploads
                    // its images to this server step.
                    if (reportObj.GuidedSteps[k].StepId == StepID)
                    {
                        for (int j = 0; j < reportObj.GuidedSteps[k].FileReferences.Count; j++)
                        {
                            byte[] bytes = Convert.FromBase64String(reportObj.GuidedSteps[k].FileReferences[j].FileRefId);

                            string StepImageRef = AddAttachmentToStep(reportIDInCDS, cdsStepID, "---", "Image", bytes);
                            reportObj.GuidedSteps[k].FileReferences[j].FileRefId = StepImageRef;
                        }
                    }

                }
            }
            else // Add Unguided steps' Images
            {

                string InformationText = (string)TheJSONObj["IETitle"];

                for (int k = 0; k < reportObj.UnGuidedSteps.Count; k++)
                {
                    // Unguided steps are matched by IETitle, taking the first unused index. For
                    // example, two local steps titled "X" go to the first and second server steps
                    // titled "X" in order.
                    if (reportObj.UnGuidedSteps[k].IETitle == InformationText && !StepsWithImagesAdded.Contains(k))
                    {
                        StepsWithImagesAdded.Add(k);

                        for (int j = 0; j < reportObj.UnGuidedSteps[k].FileReferences.Count; j++)
                        {
                            byte[] bytes = Convert.FromBase64String(reportObj.UnGuidedSteps[k].FileReferences[j].FileRefId);

                            string StepImageRef = AddAttachmentToStep(reportIDInCDS, cdsStepID, "---", "Image", bytes);
                            reportObj.UnGuidedSteps[k].FileReferences[j].FileRefId = StepImageRef;
                        }
                        break;
                    }
                }
            }


        }

        return reportIDInCDS;
    }

    /// <summary>
    /// Returns completed, locally shown rows in the reverse of the order the query yields them;
    /// rows A, B, C come back as C, B, A.
    /// </summary>
    public List<ServiceReportLibrary2> ReadReportLocally()
    {
        List<ServiceReportLibrary2> reports = new List<ServiceReportLibrary2>();

        foreach (var report in Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => x.ShowLocally == true && x.Completed == true))
        {
            reports.Add(report);
        }

        List<ServiceReportLibrary2> reportsReveresed = new List<ServiceReportLibrary2>();

        for (int i = reports.Count - 1; i >= 0; i--)
        {
            reportsReveresed.Add(reports[i]);
        }

        return reportsReveresed;
    }

    /// <summary>
    /// Passes Delete a new row object that carries only the ID.
    /// </summary>
    public void DeleteReportLocally(string id)
    {
        ServiceReportLibrary2 report = new ServiceReportLibrary2();

        report.ID = id;

        Login.SQLiteManager.db.Delete(report);
    }

    /// <summary>
    /// Toggles the HTML viewer panel on or off.
    /// </summary>
    public void ShowHideServiceReportPanel()
    {
        SeriveReportHTMLViewer.SetActive(!SeriveReportHTMLViewer.active);
    }


    /// <summary>
    /// File-name counter for emailed images. It starts at 1 and only grows while this component
    /// exists.
    /// </summary>
    int counter = 1;
}

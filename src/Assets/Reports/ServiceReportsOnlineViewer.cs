/*
 * Finds service reports on a remote service, lists them as buttons, filters that list, and shows
 * one report with its attachment images. It can also send a report by email, make a PDF of it, or
 * export the filtered set as CSV. SearchInCDS checks the network and the session, then fills both
 * reports and NewSearch through SearchServiceReport, and ListAllReportsIEnumerator turns them into
 * rows. Clicking a row runs GetReportEnum, which calls GetReport and then OpenReport; OpenReport
 * binds the email and PDF buttons to that report. FilterResults narrows reports into NewSearch,
 * which ExportToExcelEnum fetches again one report at a time. Every HTTP call sends a bearer
 * header built from Token.UserToken and spins until its WWW request is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

using UT;

/// <summary>
/// Derives from MonoBehaviour because the class relies on StartCoroutine, Instantiate and Destroy,
/// and because its UI references are set on the component.
/// </summary>
public class ServiceReportsOnlineViewer : MonoBehaviour
{
    /// <summary>
    /// Child 0 of this list is the hidden row template that ListAllReportsIEnumerator clones. Every
    /// later child is a generated report row, so the loops over it start at index 1.
    /// </summary>
    public GameObject AllReportsScrollList;
    public GameObject WindowsBrowser,MobileBrowser;
    public GameObject ReportViewer;
    public Button EmailButton;
    public Button PdfDownloadButton;
    public Text sn,code,description,repairNotes, partsList;
    /// <summary>
    /// Template for one step row; generated rows are added as its siblings. Its first child's first
    /// child is the attachment-button template that is cloned for each step attachment.
    /// </summary>
    public GameObject StepObj;
    public GameObject ImagesViewer;
    /// <summary>
    /// Its first child holds the report-level attachment buttons, and child 0 of that holder is the
    /// button template.
    /// </summary>
    public Text MainImages;

    /// <summary>
    /// Set only by ShowImage and destroyed by CloseImageViewer. A second ShowImage call replaces
    /// the reference with the new instance.
    /// </summary>
    private GameObject MobileWebviewObj;

    public GameObject SessionMsg;
    public GameObject LoadingPage;
    public Text ReportTitle,fromDate,toDate;

    public ServiceReportsFilter Filter;
    public Text ExportingStatus;
    public GameObject ExportingStatusPanel;
    List<ServiceReport> AllReports = new List<ServiceReport>();

    CreatePDF PDFManager = new CreatePDF();

    /// <summary>
    /// Keeps increasing across emails, so each image file written by SendReportByEmail gets a
    /// suffix no earlier image has used. File names therefore differ even when step and attachment
    /// indexes repeat.
    /// </summary>
    int counter = 1;


    /// <summary>
    /// Filters on the row label text, ignoring case, and skips the template at index 0. An empty
    /// box matches every row, because Contains("") is true. For example, typing "ab1" shows a row
    /// labelled "SN:AB123" and hides one labelled "SN:XY9".
    /// </summary>
    public void SearchInReports(InputField textField)
    {
        for (int i = 1; i < AllReportsScrollList.transform.childCount; i++)
        {
            if (AllReportsScrollList.transform.GetChild(i).GetChild(0).GetComponent<Text>().text.ToLower().Contains(textField.text.ToLower()))
                AllReportsScrollList.transform.GetChild(i).gameObject.SetActive(true);
            else
                AllReportsScrollList.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the list rows from the given titles, then hides the loading page. Callers pass
    /// either the full search result or the filtered NewSearch.
    /// </summary>
    public IEnumerator ListAllReportsIEnumerator(List<ServiceReportTitle> AllReports)
    {
        // Removes the rows from the previous listing but keeps the template at index 0.
        for (int i = 1; i < AllReportsScrollList.transform.childCount; i++)
        {
            Destroy(AllReportsScrollList.transform.GetChild(i).gameObject);
        }

        try
        {
            for (int i = 0; i < AllReports.Count; i++)
            {
                // Clones the template row. A guided report ("ServiceReport") shows its serial
                // number and diagnostic code in the label; any other type shows only the serial
                // number.
                GameObject Item = Instantiate(AllReportsScrollList.transform.GetChild(0).gameObject, AllReportsScrollList.transform);
                if (AllReports[i].ReportType == "ServiceReport")
                    Item.transform.GetChild(0).GetComponent<Text>().text = "<b>SN:</b>" + AllReports[i].SerialNumber + "  <b>Code:</b>[" + AllReports[i].Code + "]";
                else
                    Item.transform.GetChild(0).GetComponent<Text>().text = "<b>SN:</b>" + AllReports[i].SerialNumber;
                // Copies the ID into a local first. Each listener then captures its own value;
                // capturing AllReports[i] directly would read the shared loop variable after the
                // loop had moved on.
                string ID = AllReports[i].ID;
                Item.transform.GetComponent<Button>().onClick.AddListener(delegate { 
                    StartCoroutine(GetReportEnum(ID));
                });
                Item.SetActive(true);
            }
        }
        catch (Exception e)
        {

        }
        // Waits briefly after building the rows before the loading page is hidden.
        yield return new WaitForSeconds(0.5f);

        LoadingPage.SetActive(false);

    }

    /// <summary>
    /// Fills the viewer panel from a report and shows it. The guided and unguided branches switch
    /// different text fields on and off, and each branch rebuilds the step rows and their
    /// attachment buttons. Attachment buttons hand FileRefId to ShowImage, which treats it as
    /// base64 image data, so the report should come from GetReport with WithImages set to true, as
    /// GetReportEnum does. IsSourceCDS is only passed on to the email and PDF actions.
    /// </summary>
    public void OpenReport(ServiceReport report,bool IsSourceCDS)
    {
        if (report.Guided)
        {
            Debug.Log(report.SerialNumber);
            Debug.Log(report.DiagnosticDescription);
            Debug.Log(report.RepairNotes);
            Debug.Log(report.CreatedTime);

            // A previous unguided report may have hidden these fields, so the guided branch turns
            // them all back on before it fills them.
            code.gameObject.SetActive(true);
            description.gameObject.SetActive(true);
            repairNotes.gameObject.SetActive(true);
            MainImages.gameObject.SetActive(true);
            partsList.gameObject.SetActive(true);
            MainImages.gameObject.SetActive(true);

            // The title and code use the MID-ComponentId-Failure format. For example, MID 1,
            // component 2 and failure 3 give "SN (1-2-3)".
            ReportTitle.text = report.SerialNumber + " (" + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure + ")";
            sn.text = "<b>Serial Number: </b>" + report.SerialNumber;
            code.text = "<b>Diagnostic Code: </b>" + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure;
            description.text = "<b>Diagnostic Description: </b>" + report.DiagnosticDescription;
            // Notes made only of spaces count as empty, and in that case the row is hidden.
            if(report.RepairNotes.Replace(" ", "") != "")
            repairNotes.text = "<b>Repair Notes: </b>" + report.RepairNotes;
            else
                repairNotes.gameObject.SetActive(false);

            MainImages.text = "<b>Attachments: </b>";




            // Joins the part names with " , ". For example, parts A and B give "A , B", and a
            // single part gets no separator.
            string PartResolution = "";
            for (int i = 0; i < report.PartResolution.Count; i++)
            {
                PartResolution += report.PartResolution[i].Part;
                if (i != report.PartResolution.Count - 1)
                    PartResolution += " , ";
            }
            if (report.PartResolution.Count > 0)
                partsList.text = "<b>Part(s) Resolution: </b>" + PartResolution;
            else
                partsList.gameObject.SetActive(false);

            // Deletes the step rows left from the last report, keeping the template at index 0.
            for (int i = 1; i < StepObj.transform.parent.childCount; i++)
            {
                Destroy(StepObj.transform.parent.GetChild(i).gameObject);
            }

            

            for (int i = 0; i < report.GuidedSteps.Count; i++)
            {
                GameObject Item = Instantiate(StepObj, StepObj.transform.parent);
                Item.SetActive(true);


                string stepString = report.GuidedSteps[i].StepId;
                string resultString = report.GuidedSteps[i].ResultId;
                // Step and result IDs come percent-encoded, so they are decoded before display.
                stepString = WWW.UnEscapeURL(stepString);
                resultString = WWW.UnEscapeURL(resultString);

                // Keeps only the text before the first newline; for example, "Check valve\nmore"
                // becomes "Check valve". With no newline, IndexOf returns -1 and Substring throws,
                // so the catch leaves the whole string as it is.
                try
                {
                    int startIndex = 0;
                    int endIndex = stepString.IndexOf("\n");
                    stepString = stepString.Substring(startIndex, endIndex - startIndex);
                }
                catch
                {

                }

                Item.transform.GetComponent<Text>().text = "<b>Step: </b>" + stepString;
               
                // Removes every "Result:" in the text, so the label does not repeat its bold
                // "Result:" prefix.
                Item.transform.GetComponent<Text>().text += "\n<b>Result: </b>" + resultString.Replace("Result:","");

                Item.transform.GetComponent<Text>().text += "\n<b>Observed: </b>" + report.GuidedSteps[i].Observed;

                Item.transform.GetComponent<Text>().text += "\n<b>Step's Attachments: </b>";

                // Adds one image button per step attachment, cloned from the nested button
                // template under the step row.
                for (int j = 0; j < report.GuidedSteps[i].FileReferences.Count; j++)
                {
                    GameObject Image = Instantiate(Item.transform.GetChild(0).GetChild(0).gameObject, Item.transform.GetChild(0));
                    Image.SetActive(true);


                    string imageString = report.GuidedSteps[i].FileReferences[j].FileRefId;
                    // Captures the per-iteration imageString, so each button opens its own
                    // attachment.
                    Image.transform.GetComponent<Button>().onClick.AddListener(delegate {
                        ShowImage(imageString);
                    });
                }

            }

            // Clears the report-level attachment buttons from the last report before new ones are
            // added.
            for (int i = 1; i < MainImages.transform.GetChild(0).childCount; i++)
            {
                Destroy(MainImages.transform.GetChild(0).GetChild(i).gameObject);
            }

            for (int i = 0; i < report.FileReferences.Count; i++)
            {
                GameObject Image = Instantiate(MainImages.transform.GetChild(0).GetChild(0).gameObject, MainImages.transform.GetChild(0));
                Image.SetActive(true);


                string imageString = report.FileReferences[i].FileRefId;
                Image.transform.GetComponent<Button>().onClick.AddListener(delegate {
                    ShowImage(imageString);
                });
            }
        }
        else//UNGUIDED
        {
            // An unguided report has no diagnostic code, parts or report-level attachments, so
            // only the title, serial number and step rows are used.
            Debug.Log(report.ReportTitle);

            // Falls back to the serial number when the title is empty, null or the "-----"
            // placeholder.
            if(report.ReportTitle != "" && report.ReportTitle != null && report.ReportTitle != "-----")
            ReportTitle.text = report.ReportTitle;
            else
                ReportTitle.text = report.SerialNumber;

            sn.text = "<b>Serial Number: </b>" + report.SerialNumber;


            code.gameObject.SetActive(false);
            description.gameObject.SetActive(false);
            repairNotes.gameObject.SetActive(false);
            MainImages.gameObject.SetActive(false);
            partsList.gameObject.SetActive(false);
            MainImages.gameObject.SetActive(false);

            // Removes the old step rows in the same way as the guided branch.
            for (int i = 1; i < StepObj.transform.parent.childCount; i++)
            {
                Destroy(StepObj.transform.parent.GetChild(i).gameObject);
            }

            for (int i = 0; i < report.UnGuidedSteps.Count; i++)
            {
                GameObject Item = Instantiate(StepObj, StepObj.transform.parent);

                // Each step line is numbered from 1 and built from its IETitle, MediaNumber, IE
                // and date.
                string step = report.UnGuidedSteps[i].IETitle + " " + report.UnGuidedSteps[i].MediaNumber + " (" + report.UnGuidedSteps[i].IE + ") <b>Date: </b>" + report.UnGuidedSteps[i].DateTime;
               
                Item.transform.GetComponent<Text>().text = "<b>Step " + (i+1) + ": </b>" + step;

               

                Item.transform.GetComponent<Text>().text += "\n<b>Notes: </b>" + report.UnGuidedSteps[i].ActionNote;

                Item.transform.GetComponent<Text>().text += "\n<b>Step's Attachments: </b>";

                for (int j = 0; j < report.UnGuidedSteps[i].FileReferences.Count; j++)
                {
                    GameObject Image = Instantiate(Item.transform.GetChild(0).GetChild(0).gameObject, Item.transform.GetChild(0));
                    Image.SetActive(true);


                    string imageString = report.UnGuidedSteps[i].FileReferences[j].FileRefId;
                    Image.transform.GetComponent<Button>().onClick.AddListener(delegate {
                        ShowImage(imageString);
                    });
                }

                Item.SetActive(true);
            }
        }


        ReportViewer.SetActive(true);

        // Clears old listeners so that each button acts only on the report now shown. Without
        // this, one click would also email or print every report opened before.
        EmailButton.onClick.RemoveAllListeners();
        EmailButton.onClick.AddListener(delegate {
            SendReportByEmail(report,IsSourceCDS);
        });

        PdfDownloadButton.onClick.RemoveAllListeners();
        PdfDownloadButton.onClick.AddListener(delegate {
            GeneratePDF(report, IsSourceCDS);
        });
    }
     
    /// <summary>
    /// Hands the report to the shared CreatePDF instance; the PDF is built there.
    /// </summary>
    void GeneratePDF(ServiceReport report,bool IsSourceCDS)
    {
        PDFManager.createPDFFromReport(report, IsSourceCDS);
    }
    /// <summary>
    /// Builds a plain-text email for the report and attaches its images as PNG files written under
    /// Paths.SavePath. The report's FileRefId values must hold base64 image data, as they do after
    /// GetReport with images. The finished message goes to Mail.Compose, which asks the user to
    /// pick a mail app.
    /// </summary>
    public void SendReportByEmail(ServiceReport report, bool IsSourceCDS)
    {
        string BODY="";
        string SUBJECT = report.SerialNumber + " " + LocalizationManager.GetTermTranslation("ServiceReport");
        // The "newline" is a single space, so each section starts with a space followed by two
        // line breaks.
        string newline = " ";

        BODY += "Serial Number: "+report.SerialNumber;
        List<string> imagePaths = new List<string>();





        // Makes sure the image folder exists before any File.WriteAllBytes call below writes into
        // it.
        if (!Directory.Exists(Paths.SavePath + "/ServiceReportImages"))
        {
            Directory.CreateDirectory(Paths.SavePath + "/ServiceReportImages");
        }

        MailMessage mailMessage = new MailMessage();



        if (report.Guided)
        {
            BODY += newline + "\n\nDiagnostic Code: " + report.DiagnosticCode.MID + "-" + report.DiagnosticCode.ComponentId + "-" + report.DiagnosticCode.Failure;
            BODY += newline + "\n\nDiagnostic Description: " + report.DiagnosticDescription;
            BODY += newline + "\n\nRepair Notes: " + report.RepairNotes;

            

            string PartResolution = "";
            for(int i = 0; i < report.PartResolution.Count; i++)
            {
                PartResolution += report.PartResolution[i].Part;
                if (i != report.PartResolution.Count - 1)
                    PartResolution += " , ";
            }
            BODY += newline + "\n\nPart(s) Resolution: " + PartResolution;

            BODY += "\n\n\n\n";


            for (int i = 0; i < report.GuidedSteps.Count; i++)
            {
                string stepString = report.GuidedSteps[i].StepId;
                string resultString = report.GuidedSteps[i].ResultId;

                // For reports from that source, the step and result IDs are looked up in the local
                // SQLite Steps and Results tables. When no row matches, the ?? keeps the raw ID,
                // and it is still decoded.
                if (IsSourceCDS)
                {
                    stepString = WWW.UnEscapeURL(Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == stepString).FirstOrDefault()?.step ?? stepString);
                    resultString = WWW.UnEscapeURL(Login.SQLiteManager.db.Table<Results>().Where(x => x.ID == resultString).FirstOrDefault()?.Result ?? resultString);
                }

                // Trims the step to its first line in the same way as OpenReport; if the text has
                // no newline, it stays whole.
                try
                {
                    int startIndex = 0; ;
                    int endIndex = stepString.IndexOf("\n");
                    stepString = stepString.Substring(startIndex, endIndex - startIndex);
                }
                catch
                {

                }

                BODY += newline + "\n\nStep: " + stepString;
                BODY += newline + "\n\nResult: " + resultString.Replace("Result:", "");
                BODY += newline + "\n\nObserved: " + report.GuidedSteps[i].Observed;

                BODY += newline + "\n\n";

                for (int j = 0; j < report.GuidedSteps[i].FileReferences.Count; j++)
                {
                    // Decodes the base64 attachment and writes it to disk so it can be attached.
                    // For example, the first attachment of step 2 with counter at 7 is saved as
                    // "Step 2_1_7.png".
                    byte[] Image = Convert.FromBase64String(report.GuidedSteps[i].FileReferences[j].FileRefId);
                    string path = Paths.SavePath + "/ServiceReportImages/Step " + (i + 1) + "_" + (j + 1) + "_"+counter+".png";

                    File.WriteAllBytes(path, Image);

                    imagePaths.Add(path);

                    counter++;
                }
            }
            if (report.FileReferences.Count > 0)
            {
                for (int i = 0; i < report.FileReferences.Count; i++)
                {
                    byte[] Image = Convert.FromBase64String(report.FileReferences[i].FileRefId);
                    // Report-level images are named "image N_counter.png" and share the same
                    // running counter as the step images.
                    string path = Paths.SavePath + "/ServiceReportImages/image " + (i + 1)+ "_" + counter +".png";

                    File.WriteAllBytes(path, Image);
                    imagePaths.Add(path);
                    counter++;
                }
            }
        }
        else //unguided
        {
            // Unguided steps carry their date inline, and their attachments are saved with the
            // same naming rule as guided steps.
            for (int i = 0; i < report.UnGuidedSteps.Count; i++)
            {
                string step = report.UnGuidedSteps[i].IETitle + " " + report.UnGuidedSteps[i].MediaNumber + " (" + report.UnGuidedSteps[i].IE + ") Date: " + report.UnGuidedSteps[i].DateTime;
                BODY += newline + "\n\nStep " + (i + 1) + ": " + step;
                BODY += newline + "\n\nNotes: " + report.UnGuidedSteps[i].ActionNote;
                BODY += newline + "\n\n";
                for (int j = 0; j < report.UnGuidedSteps[i].FileReferences.Count; j++)
                {
                    byte[] Image = Convert.FromBase64String(report.UnGuidedSteps[i].FileReferences[j].FileRefId);
                    string path = Paths.SavePath + "/ServiceReportImages/Step " + (i + 1) + "_" + (j + 1) + "_"+counter+".png";

                    File.WriteAllBytes(path, Image);

                    imagePaths.Add(path);
                    counter++;
                }
            }
        }

        Debug.Log(counter);

        BODY += newline + "\n\n-----------------------------------------\n\n";

        // Attaches the saved files in the order they were written: step images first, then report
        // images.
        for (int i = 0; i < imagePaths.Count; i++)
        {
            mailMessage.AddAttachment(imagePaths[i]);
        }


   
         mailMessage.SetSubject(SUBJECT);
        mailMessage.SetBody(BODY);

        Debug.Log("image counter " + counter);

        // Uses the localized "ChooseMailApp" term as the title of the app chooser.
        Mail.Compose(mailMessage,LocalizationManager.GetTermTranslation("ChooseMailApp"));
    }
    /// <summary>
    /// Posts the given JSON as the request body to the service's email endpoint, using the current
    /// bearer token. It returns the response text on success and an empty string on error.
    /// </summary>
    public string SendEmail(string JsonString)
    {
        Debug.Log(JsonString);
        
        string url = APIDomains.CDSDomain + "/DraveLin/common/SendEmail";

        var data = Encoding.UTF8.GetBytes(JsonString);

        Dictionary<string, string> Headers = new Dictionary<string, string>();

        Headers["Authorization"] = "Bearer " + Token.UserToken;
        Headers["Content-Type"] = "application/json";

        WWW www = new WWW(url, data, Headers);

                    // Spins until the request finishes, so the call returns only after the
                    // response or error is ready.
                    while (!www.isDone) { }

        if (www.error == null)
        {
            Debug.Log(www.text);
            return www.text;

        }
        else
        {
            Debug.Log(www.error);
            return "";
        }
    }
    /// <summary>
    /// Shows a base64 image by wrapping it in a data URI inside an HTML img tag scaled to 100%.
    /// That HTML is loaded into a newly created web view, and the image viewer panel is turned on.
    /// </summary>
    public void ShowImage(string image)
    {
        Debug.Log("here");

        var urlData = String.Format("data:image;base64,{0}", image);
            string html = "<IMG SRC=" + urlData + " width=\"100%\" height=\"100%\" >";
     

        // Creates a fresh web view instance for each image from the MobileBrowser prefab.
        // CloseImageViewer destroys it again.
        MobileWebviewObj = Instantiate(MobileBrowser);
        MobileWebviewObj.SetActive(true);

        MobileWebviewObj.GetComponent<UniWebView>().LoadHTMLString(html, "");
        MobileWebviewObj.GetComponent<UniWebView>().Show();

        ImagesViewer.SetActive(true);
    }
    /// <summary>
    /// Needs an earlier ShowImage call, because MobileWebviewObj is set only there.
    /// </summary>
    public void CloseImageViewer()
    {
        ImagesViewer.SetActive(false);
        MobileWebviewObj.GetComponent<UniWebView>().Hide();
        Destroy(MobileWebviewObj);
    }


    /// <summary>
    /// Asks the service for report titles between two dates and keeps only those the user's dealer
    /// code may see. Guided reports also get a resolved flag, which costs one extra request per
    /// guided report. On an HTTP error the method returns an empty list.
    /// </summary>
    public List<ServiceReportTitle> SearchServiceReport(string fromDate,string toDate)
    {
        string url = APIDomains.CDSDomain + "/DraveLin/ServiceReport/SearchServiceReport";

        // The date texts are placed into the JSON body exactly as typed.
        string body = "{\"FromDate\": \"" + fromDate + "\" , \"ToDate\": \"" + toDate + "\"}";
        Debug.Log(url);

        var data = Encoding.UTF8.GetBytes(body);

        Dictionary<string, string> Headers = new Dictionary<string, string>();

        Headers["Authorization"] = "Bearer " + Token.UserToken;
        Headers["Content-Type"] = "application/json";

        List<ServiceReportTitle> ServiceReports = new List<ServiceReportTitle>();

        WWW www = new WWW(url, data, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            var json = SimpleJSON.JSON.Parse(www.text);
            // Walks the array at content.data.searchServiceReports in the response.
            for (int i = 0; i < json["content"]["data"]["searchServiceReports"].Count; i++)
            {
                ServiceReportTitle sr = new ServiceReportTitle();
                var node = json["content"]["data"]["searchServiceReports"][i];



                // Keeps a report when its DealerCode matches the user's code, ignoring case. When
                // the user's own code equals the literal in this check, every report is kept.
                if(((string)node["DealerCode"]).ToUpper() == Token.dealerCode.ToUpper() || Token.dealerCode.ToUpper() == "CAT")
                {

                    sr.SerialNumber = (string)json["content"]["data"]["searchServiceReports"][i]["SerialNumber"];
                    sr.ID = (string)json["content"]["data"]["searchServiceReports"][i]["ServiceReportId"];
                    // Builds the code as MID-ComponentId-Failure, in the same format the viewer
                    // shows.
                    sr.Code =  (string)node["DiagnosticCode"]["MID"] + "-" + (string)node["DiagnosticCode"]["ComponentId"] + "-" + (string)node["DiagnosticCode"]["Failure"];
                    sr.CreatedBy = (string)node["CreatedBy"];
                    sr.ReportType = (string)node["ReportType"];

                    // Only guided reports get a resolved check, and that check fetches the full
                    // report through CheckIfItResolved.
                    if (sr.ReportType == "ServiceReport")
                    {
                        sr.Resolved = CheckIfItResolved(sr.ID);
                    }

                    ServiceReports.Add(sr);
                }
               

                
            }
        }
        else
        {
            Debug.Log(www.error);
        }

        return ServiceReports;
    }

    /// <summary>
    /// Shows the loading page, waits, then fetches the report with its images and opens it. The
    /// loading page is hidden whether or not the fetch worked.
    /// </summary>
    IEnumerator GetReportEnum(string ID)
    {
        LoadingPage.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        // Fetches with images set to true, so FileRefId holds base64 data that ShowImage and
        // SendReportByEmail can use directly.
        ServiceReport sr = GetReport(ID, true);
        if (sr != null)
        {

            Debug.Log("here");
            OpenReport(sr, true);

            yield return new WaitForSeconds(0.5f);

            LoadingPage.SetActive(false);
        }
        else
        {
            LoadingPage.SetActive(false);
        }
    }


    /// <summary>
    /// Resets the filter controls; SearchInCDSEnum calls this before each new search.
    /// </summary>
    void ClearFilter()
    {
        Filter.ResetSelection();
    }

    /// <summary>
    /// Holds the titles from the last search; FilterResults always filters from this full set.
    /// </summary>
    List<ServiceReportTitle> reports=new List<ServiceReportTitle>();
    /// <summary>
    /// Holds the titles currently listed; ExportToExcelEnum exports exactly these. Right after a
    /// search it is the same list object as reports.
    /// </summary>
    List<ServiceReportTitle> NewSearch=new List<ServiceReportTitle>();
    /// <summary>
    /// Filters reports by serial number and creator, each as a case-insensitive substring with
    /// spaces removed from the filter text. It also filters by type and resolved state. "Guided"
    /// keeps ReportType "ServiceReport", "UnGuided" keeps "ActionReport" and "ALL" skips the type
    /// check. For resolved state, "Resolved", "Not Resolved" and "ALL" are accepted, and any other
    /// filter value adds nothing. For example, SN " ab 12" becomes "ab12" and matches serial
    /// "XAB123".
    /// </summary>
    public void FilterResults()
    {
        string SN = Filter.GetSN().Replace(" ", "").ToLower();
        string UserId = Filter.GetUserID().Replace(" ", "").ToLower();
        string reportType = Filter.GetReportType();
        string ResolvedTypeString = Filter.GetResolvedStatus();
   

        // A new list is created instead of clearing the old one, because after a search NewSearch
        // and reports are the same object.
        NewSearch = new List<ServiceReportTitle>();

        for (int i = 0; i < reports.Count; i++)
        {
            if (reportType == "Guided")
            {
                if (reports[i].SerialNumber.ToLower().Contains(SN) &&
                   reports[i].CreatedBy.ToLower().Contains(UserId) &&
                   reports[i].ReportType == "ServiceReport")
                {
                    if(ResolvedTypeString == "Resolved" && reports[i].Resolved == true)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if(ResolvedTypeString == "Not Resolved" && reports[i].Resolved == false)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if(ResolvedTypeString == "ALL")
                    {
                        NewSearch.Add(reports[i]);
                    }
                  
                }
            }
            else if (reportType == "UnGuided")
            {
                if (reports[i].SerialNumber.ToLower().Contains(SN) &&
                   reports[i].CreatedBy.ToLower().Contains(UserId) &&
                   reports[i].ReportType == "ActionReport")
                {
                    if (ResolvedTypeString == "Resolved" && reports[i].Resolved == true)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if (ResolvedTypeString == "Not Resolved" && reports[i].Resolved == false)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if (ResolvedTypeString == "ALL")
                    {
                        NewSearch.Add(reports[i]);
                    }

                }
            }
            else if(reportType == "ALL")
            {
                if (reports[i].SerialNumber.ToLower().Contains(SN) &&
                 reports[i].CreatedBy.ToLower().Contains(UserId))
                {
                    if (ResolvedTypeString == "Resolved" && reports[i].Resolved == true)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if (ResolvedTypeString == "Not Resolved" && reports[i].Resolved == false)
                    {
                        NewSearch.Add(reports[i]);
                    }
                    else if (ResolvedTypeString == "ALL")
                    {
                        NewSearch.Add(reports[i]);
                    }
                }
            }
        }

        // Relists only the filtered titles; the template row and the search box stay in place.
        StartCoroutine(ListAllReportsIEnumerator(NewSearch));
    }


    /// <summary>
    /// Holds the CSV text being built; it is reset at the start of each export.
    /// </summary>
    string ExcelString = "";
    public void ExportToExcel()
    {
        StartCoroutine(ExportToExcelEnum());
    }
    /// <summary>
    /// Writes one CSV line per title in NewSearch, then saves the file in persistent data and opens
    /// it. Each report is fetched again without images, so the attachment columns list file IDs and
    /// not image data. Reports whose fetch fails are skipped.
    /// </summary>
    public IEnumerator ExportToExcelEnum()
    {
        LoadingPage.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        // The header has 11 columns, and each line appended in the loop fills them in the same
        // order.
        ExcelString = "Report ID,Created Time,Report Type,SN,DealerCode,Code,Code Description,Steps,Repair Notes,Parts Resolution,Resolved\n";

        ExportingStatusPanel.SetActive(true);
        for (int i = 0; i < NewSearch.Count; i++)
        {


            ExportingStatus.text = "Processing ("+(i+1)+"/" + NewSearch.Count + ")";

            // Yields after updating the progress text so that the new count can be drawn before
            // the next fetch.
            yield return new WaitForSeconds(0.5f);

            ServiceReport sr = GetReport(NewSearch[i].ID, false);
            if (sr == null)
                continue;

            // The defaults are "UnGuided", resolved "NO" and "---" for parts. Each one is replaced
            // only when the report gives a reason.
            string reportType = "UnGuided";
            string ResolvedString = "NO";
            string PartsResolution = "---";

            // Any part at all marks the report as resolved, which is the same rule
            // CheckIfItResolved uses. For example, parts X and Y give "X,Y" and "YES".
            for (int j = 0; j < sr.PartResolution.Count; j++)
            {
                if(j == 0)
                PartsResolution = "";

                PartsResolution += sr.PartResolution[j].Part;
                if (j+1 < sr.PartResolution.Count)
                    PartsResolution += ",";
                ResolvedString = "YES";
            }

            string stepsString = "";

            if (sr.Type == "ServiceReport")
            {
                reportType = "Guided";
                for (int j = 0; j < sr.GuidedSteps.Count; j++)
                {
                    long n;
                    // A numeric StepId is a paragraph ID and is replaced by the paragraph text
                    // from GetSpecificParagraph. Otherwise the decoded text is used, with every
                    // "1." and every newline removed.
                    bool isNumeric = long.TryParse(sr.GuidedSteps[j].StepId, out n);
                    string Step = WWW.UnEscapeURL(sr.GuidedSteps[j].StepId).Replace("1.","").Replace("\n", "");
                    string Result = WWW.UnEscapeURL(sr.GuidedSteps[j].ResultId);

                    if (isNumeric)
                    {
                        Step = GetSpecificParagraph(n.ToString());
                    }

                    // The result gets the same treatment: a numeric value is looked up as a
                    // paragraph, and any other value is kept as decoded.
                    if (long.TryParse(Result, out n)) { 
                        
                        Result = GetSpecificParagraph(n.ToString());
                    }

                    stepsString += "Step: " + Step + "\n";
                    stepsString += "Selected Result: " + Result + "\n";
                    stepsString += "Observed: " + sr.GuidedSteps[j].Observed + "\n";

                    string Attachments = "";

                    for (int k = 0; k < sr.GuidedSteps[j].FileReferences.Count; k++)
                    {
                        if (k != 0)
                            Attachments += ",";

                        Attachments += sr.GuidedSteps[j].FileReferences[k].FileRefId;

                    }

                    stepsString += "Attachments IDs: " + Attachments + "\n\n";
                }
            }
            else
            {
                // Unguided steps list IE, title and media number. Their attachment IDs are joined
                // with commas.
                for (int j = 0; j < sr.UnGuidedSteps.Count; j++)
                {
                    stepsString += "Step: "+ sr.UnGuidedSteps[j].IE  + " (" + sr.UnGuidedSteps[j].IETitle + ")\n";
                    stepsString += "Media#: "+ sr.UnGuidedSteps[j].MediaNumber+"\n";

                    string Attachments = "";

                    for(int k = 0; k < sr.UnGuidedSteps[j].FileReferences.Count; k++)
                    {
                        if (k != 0)
                            Attachments += ",";

                        Attachments += sr.UnGuidedSteps[j].FileReferences[k].FileRefId;
                       
                    }

                    stepsString += "Attachments IDs: " + Attachments + "\n\n";
                }
            }

            // Text fields are wrapped in double quotes, and the embedded quotes in description,
            // steps, notes and parts are doubled. That lets commas and line breaks stay inside one
            // CSV cell. The creator comes from the listed title, not from the fetched report.
            ExcelString += string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", sr.ServiceReportID, "\"" + sr.CreatedTime + "\"", "\"" + reportType + "\"", "\"" + sr.SerialNumber + "\"", "\"" + NewSearch[i].CreatedBy + "\"", "\"" + sr.DiagnosticCode.MID + "-" + sr.DiagnosticCode.ComponentId + "-" + sr.DiagnosticCode.Failure + "\"", "\"" + sr.DiagnosticDescription?.Replace("\"", "\"\"") + "\"", "\"" + stepsString.Replace("\"", "\"\"") + "\"", "\"" + sr.RepairNotes?.Replace("\"", "\"\"") + "\"", "\"" + PartsResolution.Replace("\"", "\"\"") + "\"", "\"" + ResolvedString + "\"");
            ExcelString += "\n";
        }

        int count = 1;
        // The file name is built from the current month, day and year plus a count. The loop
        // raises the count while a file with that name already exists, so earlier exports are not
        // overwritten.
        string filename = "Report_" + DateTime.Now.Month  +"-"+ DateTime.Now.Day+"-"+DateTime.Now.Year+"_______"+ count;

        while (File.Exists(Application.persistentDataPath + "/" + filename + ".csv"))
        {
            filename = "Report_" + DateTime.Now.Month + "-" + DateTime.Now.Day + "-" + DateTime.Now.Year + "_______" + count;
            count++;
        }

        File.WriteAllText(Application.persistentDataPath + "/" + filename + ".csv", ExcelString);

        Debug.Log("here");
        // Opens the saved CSV through its file path, so the platform can hand it to an app that
        // reads it.
        Application.OpenURL(Application.persistentDataPath + "/" + filename + ".csv");

        yield return new WaitForSeconds(0.5f);

        LoadingPage.SetActive(false);

        ExportingStatusPanel.SetActive(false);
    }

    /// <summary>
    /// Fetches the full report and treats it as resolved when its PartResolution array is not
    /// empty. An HTTP error counts as not resolved.
    /// </summary>
    public bool CheckIfItResolved(string ID)
    {
        

        string url = APIDomains.CDSDomain + "/DraveLin/ServiceReport/FetchServiceReport?ServiceReportId=" + ID;

        Dictionary<string, string> Headers = new Dictionary<string, string>();
        Headers["Authorization"] = "Bearer " + Token.UserToken;

        
        ServiceReport serviceReport = new ServiceReport();

        WWW www = new WWW(url, null, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            var json = SimpleJSON.JSON.Parse(www.text);


            var data = json["content"]["data"];

            if (data["PartResolution"].Count > 0)
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Fetches one report and maps content.data into a ServiceReport. A report type of
    /// "ServiceReport" becomes a guided report with Step, Result and Observed steps; any other type
    /// becomes an unguided report. It returns null on an HTTP error.
    /// </summary>
    public ServiceReport GetReport(string ID, bool WithImages)
    {
        string url = APIDomains.CDSDomain + "/DraveLin/ServiceReport/FetchServiceReport?ServiceReportId=" + ID;

        Dictionary<string, string> Headers = new Dictionary<string, string>();
        Headers["Authorization"] = "Bearer " + Token.UserToken;

        ServiceReport serviceReport = new ServiceReport();

        WWW www = new WWW(url, null, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            var json = SimpleJSON.JSON.Parse(www.text);

            var data = json["content"]["data"];

            serviceReport.ServiceReportID = data["ServiceReportId"];
            serviceReport.SerialNumber = data["SerialNumber"];
            serviceReport.ReportTitle = data["ReportTitle"];

            serviceReport.DiagnosticCode = new ServiceReport.DiagnosticCodeClass(data["DiagnosticCode"]["MID"], data["DiagnosticCode"]["ComponentId"], data["DiagnosticCode"]["Failure"]);

            serviceReport.DiagnosticDescription = data["DiagnosticDescription"];
            serviceReport.RepairNotes = data["RepairNotes"];

            for (int i = 0; i < data["PartResolution"].Count; i++)
            {
                serviceReport.PartResolution.Add(new ServiceReport.PartResolutionClass(data["PartResolution"][i]["Part"]));
            }


            for (int i = 0; i < data["FileReferences"].Count; i++)
            {
                // With images, each attachment is downloaded and stored as base64 in FileRefId,
                // and a failed download is skipped. Without images, FileRefId keeps the server's
                // file ID.
                if (WithImages)
                {
                    // DownloadAttachment returns null on error. The ?? turns that into an empty
                    // array, which encodes to "", and the check below drops it.
                    string FileBytes = Convert.ToBase64String(DownloadAttachment((string)data["FileReferences"][i]["FileRefId"]) ?? new byte[0]);
                    if (FileBytes != "")
                        serviceReport.FileReferences.Add(new ServiceReport.FileReferencesClass(FileBytes));
                }
                else
                {
                    serviceReport.FileReferences.Add(new ServiceReport.FileReferencesClass(data["FileReferences"][i]["FileRefId"]));
                }
            }

            serviceReport.Type = data["ReportType"];

            // The Guided flag set here decides which branch OpenReport and SendReportByEmail take.
            if (serviceReport.Type == "ServiceReport")
            {
                serviceReport.Guided = true;

                for (int i = 0; i < data["GuidedSteps"].Count; i++)
                {
                    ServiceReport.GuidedStepsClass guidedSteps = new ServiceReport.GuidedStepsClass(data["GuidedSteps"][i]["Step"], data["GuidedSteps"][i]["Result"], data["GuidedSteps"][i]["Observed"]);

                    for (int j = 0; j < data["GuidedSteps"][i]["FileReferences"].Count; j++)
                    {
                        if (WithImages)
                        {
                            string FileBytes = Convert.ToBase64String(DownloadAttachment((string)data["GuidedSteps"][i]["FileReferences"][j]["FileRefId"]) ?? new byte[0]);

                            if (FileBytes != "")
                                guidedSteps.FileReferences.Add(new ServiceReport.FileReferencesClass(FileBytes));
                        }
                        else
                        {
                            guidedSteps.FileReferences.Add( new ServiceReport.FileReferencesClass(data["GuidedSteps"][i]["FileReferences"][j]["FileRefId"]));
                        }
                    }

                    serviceReport.GuidedSteps.Add(guidedSteps);

                }

            }
            else
            {
                serviceReport.Guided = false;

                for (int i = 0; i < data["UnGuidedSteps"].Count; i++)
                {
                    // Passes MediaNumber, IE, IETitle, ActionNote, InfoType and DateTime to the
                    // constructor in that order.
                    ServiceReport.UnGuidedStepsClass unGuidedSteps = new ServiceReport.UnGuidedStepsClass(data["UnGuidedSteps"][i]["MediaNumber"], data["UnGuidedSteps"][i]["IE"], data["UnGuidedSteps"][i]["IETitle"], data["UnGuidedSteps"][i]["ActionNote"], data["UnGuidedSteps"][i]["InfoType"], data["UnGuidedSteps"][i]["DateTime"]);

                    for (int j = 0; j < data["UnGuidedSteps"][i]["FileReferences"].Count; j++)
                    {
                        if (WithImages)
                        {

                            string FileBytes = Convert.ToBase64String(DownloadAttachment((string)data["UnGuidedSteps"][i]["FileReferences"][j]["FileRefId"]) ?? new byte[0]);

                            if (FileBytes != "")
                                unGuidedSteps.FileReferences.Add(new ServiceReport.FileReferencesClass(FileBytes));
                        }
                        else
                        {
                            unGuidedSteps.FileReferences.Add( new ServiceReport.FileReferencesClass(data["UnGuidedSteps"][i]["FileReferences"][j]["FileRefId"]));
                        }
                    }
                    serviceReport.UnGuidedSteps.Add(unGuidedSteps);
                }
            }



            serviceReport.CreatedTime = data["CreatedTime"];
            return serviceReport;
        }
        else
        {
            Debug.Log("error " + www.error);
            return null;
        }
    }
    /// <summary>
    /// Fetches a paragraph's text by ID and percent-decodes it. Carriage returns are removed and
    /// line feeds become spaces, so the text fits a single CSV line. It returns an empty string on
    /// error.
    /// </summary>
    public string GetSpecificParagraph(string StepID)
    {
        Debug.Log(StepID);

        string url = APIDomains.CDSDomain + "/DraveLin/Paragraph/FetchParagraph?paragraphId=" + StepID;

        Dictionary<string, string> Headers = new Dictionary<string, string>();
        Headers["Authorization"] = "Bearer " + Token.UserToken;

        

        WWW www = new WWW(url, null, Headers);

        while (!www.isDone) { }

        string paragraphString = "";

        if (www.error == null)
        {
            var json = SimpleJSON.JSON.Parse(www.text);

            var data = json["content"]["data"];

             paragraphString = WWW.UnEscapeURL(data["paragraphDescription"]);

            paragraphString = paragraphString.Replace("\r", "").Replace("\n", " ");
        }
        else
        {
            Debug.Log(www.error);
        }


        

        return paragraphString;
    }
    /// <summary>
    /// Downloads one attachment, whose JSON response carries its content as base64 in fileContent,
    /// and returns the decoded bytes. It returns null on an HTTP error. GetReport encodes these
    /// bytes back to base64 for display and email.
    /// </summary>
    public byte[] DownloadAttachment(string ID)
    {
        string url = APIDomains.CDSDomain + "/DraveLin/ServiceReport/DownloadServiceReportAttachment?fileRefId=" + ID;

        Dictionary<string, string> Headers = new Dictionary<string, string>();
        Headers["Authorization"] = "Bearer " + Token.UserToken;

        WWW www = new WWW(url, null, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            ServiceReportAttachment serviceReportsAttachment = JsonUtility.FromJson<ServiceReportAttachment>(www.text);

            return Convert.FromBase64String(serviceReportsAttachment.fileContent);
        }
        else
        {
            return null;
        }
    }

    public void SearchInCDS()
    {
        StartCoroutine(SearchInCDSEnum());
    }
    /// <summary>
    /// Runs a new search when the device has a network connection. With no connection, the loading
    /// page is hidden and nothing else happens.
    /// </summary>
    IEnumerator SearchInCDSEnum()
    {
        LoadingPage.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        ClearFilter();
        List<ServiceReport> ServiceReports = new List<ServiceReport>();
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // && binds tighter than ||, so this reads (valid && cookies) || (refresh && cookies).
            // A refresh is tried only when the first pair fails, and the cookies are checked again
            // after it. If both pairs fail, the session message is shown.
            if (CheckIfTokenValid() && CheckCookies() || RefreshToken() && CheckCookies())
            {
                // Clearing reports also empties NewSearch, because the two share a list after the
                // last search; both are then pointed at the new result.
                reports.Clear();
                reports = SearchServiceReport(fromDate.text,toDate.text);

                NewSearch = reports;
                StartCoroutine(ListAllReportsIEnumerator(reports));
            }
            else
            {
                LoadingPage.SetActive(false);
                SessionMsg.SetActive(true);
            }

        }
        else
        {
            LoadingPage.SetActive(false);
        }
    }

    /// <summary>
    /// Exchanges the refresh token for a new access and refresh token using a form-encoded OAuth
    /// 2.0 refresh_token grant. On success it stores them in Token and saves them, with the user
    /// and cookies, to the local SQLite store. On failure it returns false and leaves Token
    /// unchanged.
    /// </summary>
    public bool RefreshToken()
    {
        Dictionary<string, string> Headers = new Dictionary<string, string>();
        Headers["Content-Type"] = "application/x-www-form-urlencoded";


        string url = Login.LoginDomain + "/as/token.oauth2";


        var data = Encoding.UTF8.GetBytes("grant_type=refresh_token&" +
        "refresh_token=" + Token.RefreshUserToken + "&" +
        "scope=openid%20profile");

        WWW www = new WWW(url, data, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            var json = SimpleJSON.JSON.Parse(www.text);

            Token.UserToken = (string)json["access_token"];
            Token.RefreshUserToken = (string)json["refresh_token"];

            Tokens myTokens = new Tokens();

            myTokens.CWSuser = Token.cwsUser;
            myTokens.token = Token.UserToken;
            myTokens.cookies = Token.cookies;
            myTokens.refreshToken = Token.RefreshUserToken;

            Login.SQLiteManager.InsertUpdate(myTokens);
            return true;
        }
        else
        {
            Debug.Log("RefreshToken error " + www.error);
            return false;
        }
    }

    /// <summary>
    /// Sends the stored SSO cookie with a request for a small image on the files domain. Any
    /// successful response counts as a valid cookie.
    /// </summary>
    public bool CheckCookies()
    {

        Debug.Log("CheckCookies");

        Dictionary<string, string> Headers = new Dictionary<string, string>();

        Headers["Cookie"] = "SSOCookie=" + Token.cookies;


        WWW www = new WWW(APIDomains.SISFilesDomain + "/sisfiles/sisweb/images/warn.gif", null, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            return true;
        }
        else
        {
            Debug.Log("here Not success ");
            Debug.Log("error " + www.error);
            return false;
        }
    }

    /// <summary>
    /// Calls the user validation endpoint with the bearer token. It returns true only when the body
    /// is "true" in any letter case; any other body or an HTTP error gives false.
    /// </summary>
    public bool CheckIfTokenValid()
    {
        string url = APIDomains.BackEndDomain + "/api/v1/generic/validateuser";

        Dictionary<string, string> Headers = new Dictionary<string, string>();

        Headers["Authorization"] = "Bearer " + Token.UserToken;


        WWW www = new WWW(url, null, Headers);

        while (!www.isDone) { }

        if (www.error == null)
        {
            if (www.text.ToLower() == "true")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
}

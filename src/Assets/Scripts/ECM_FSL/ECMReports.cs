/*
 * Looks up machine reports by serial number from a remote report service, shows one report as an
 * HTML page, and compares two reports side by side, whether both are fetched by id or both are
 * read from local XML files. UI buttons call the public methods, which check or refresh the bearer
 * token and then start coroutines that raise LoadingScreen, call synchronous web helpers and hide
 * it again. Fetched JSON goes through ConvertJsonStringToObj and local XML through
 * ConvertXMLToObj; both produce a ReportContent tree of sections holding parameters, codes and
 * events. CompareAtoB flags the differences on each side, and GenerateHTMLfromComparedReports
 * builds the side-by-side HTML in the shared content field, using AddedItemsIndexes and
 * AddedSubItemsIndexes to track what it has already placed. Saved comparisons live in a local
 * SQLite table of ComparedECMReports, reached through Login.SQLiteManager, and can be listed,
 * reopened or deleted.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ECMReportsManager : MonoBehaviour
{
    /// <summary>
    /// Used only at the end of SaveComparedReports, to confirm that a comparison was stored.
    /// </summary>
    public NotificationBarManager notificationBarManager = new NotificationBarManager();
    /// <summary>
    /// Read as date text by GetEcmReportsList; an empty field is replaced there by a default window
    /// running from six months back to today.
    /// </summary>
    public Text timeFrom, timeTo;
    /// <summary>
    /// Sent as the subscription-key header by GetEcmReportsList, GetReportContent and
    /// UploadToServerAsync; the token validation and refresh calls do not send it.
    /// </summary>
    public string Key;
    public GameObject LoadingScreen;
    /// <summary>
    /// Slot 0 holds the first file chosen for local comparison and slot 1 the second. An empty
    /// string marks a slot that has not been chosen yet, which is the value
    /// CheckIfTwoPathsPopulated tests for.
    /// </summary>
    string[] PathsToCompareLocally = new string[] { "", "" };
    public InputField SNField;
    public Text ErrorMsg;
    /// <summary>
    /// Set by EnableUploadFunction when the file browser returns a path, and read by
    /// UploadReportEnum when the upload starts.
    /// </summary>
    string FileToUpload = "";
    /// <summary>
    /// Template that ShowReportsList clones under ReportsListUI, once for each report. The clear
    /// loops start at child index 1, so the first child of each list container is kept across
    /// refreshes.
    /// </summary>
    public ECMReportItem ReportUIItem;
    public ComparedECMReportsItem ComparedECMReportsUIItem;
    public GameObject ReportsListUI;
    public GameObject ComparedReportsListUI;
    public GameObject SessionExpiredScreen;
    public Button UploadButton;
    public Text FilePath;
    public HTMLViewer htmlViewer;
    public FileBrowserSimple BrowserManager;
    public Text fromDateFilter, toDateFilter;
    public Button SaveComparedReportsButton;
    public Text path1, path2;
    public Button CompareLocallyButton, CompareButton, FilterButton;
    /// <summary>
    /// Full result of the latest search, rebuilt by SearchEnum through Parse. It stays unchanged
    /// while filtering, so clearing the date filter can show the whole list again.
    /// </summary>
    List<ECMReport> ECMReports = new List<ECMReport>();
    /// <summary>
    /// Subset of ECMReports whose generated time falls inside the filter dates; FilterReportsEnum
    /// empties and refills it on each filter run.
    /// </summary>
    List<ECMReport> ECMReportsFiltered = new List<ECMReport>();
    CreatePDF PDFManager = new CreatePDF();
    /// <summary>
    /// Indexes of report-2 sections that AddParametersFromReport2 matched while the first pass of
    /// GenerateHTMLfromComparedReports ran; the second pass skips these sections so none is
    /// rendered twice.
    /// </summary>
    List<int> AddedItemsIndexes = new List<int>();
    /// <summary>
    /// Indexes of parameters inside the matched report-2 section that already sit beside a report-1
    /// parameter. It is cleared for each report-1 section, and the parameters not in it are added
    /// afterwards as right-side-only rows.
    /// </summary>
    List<int> AddedSubItemsIndexes = new List<int>();
    /// <summary>
    /// Assigned by AssignCurrentDate; ClearDate empties whichever Text was assigned last, so
    /// AssignCurrentDate must run first.
    /// </summary>
    Text CurrentDateText;
    /// <summary>
    /// Shared HTML buffer. GenerateHTMLfromComparedReports resets it and AddParametersFromReport2
    /// appends cells to it, so these two must run in that order on the same instance. The local
    /// variable and parameter named content elsewhere in the class hide this field inside their own
    /// scope.
    /// </summary>
    string content = "";
    /// <summary>
    /// The || short-circuits, so RefreshToken runs only when validation fails. Both calls wait for
    /// their network reply before the search coroutine starts, and the session-expired screen
    /// appears only if both fail.
    /// </summary>
    public void Search()
    {
        if (CheckIfTokenValid() || RefreshToken())
        {
            StartCoroutine(SearchEnum());
        }
        else
        {
            SessionExpiredScreen.SetActive(true);
        }
    }
    /// <summary>
    /// The filter runs only when both date fields hold text; if either is empty, the full
    /// ECMReports list is shown again without filtering.
    /// </summary>
    public void FilterReports()
    {
        if (fromDateFilter.text != "" && toDateFilter.text != "")
        {
            
            StartCoroutine(FilterReportsEnum(fromDateFilter.text,toDateFilter.text));
        }
        else
        {
            ShowReportsList(ECMReports);
        }
    }
    /// <summary>
    /// Ids of the reports ticked for comparison, maintained by EnableDisableCompare and emptied at
    /// the start of each search. StartCompareProcessEnum fetches them in list order.
    /// </summary>
    List<string> ReportsToCompareList = new List<string>();
    /// <summary>
    /// Stores the HTML of one comparison. If a row already pairs these two report ids, in either
    /// order, its ID is reused so InsertUpdate replaces that row rather than adding a second one.
    /// Example: saving A against B and later B against A finds the first row and overwrites it; a
    /// new pair gets a fresh GUID.
    /// </summary>
    public IEnumerator SaveComparedReports(string content, ReportContent report1, ReportContent report2)
    {
        LoadingScreen.SetActive(true);

        // The short wait gives the frame time to draw the loading overlay before the database
        // lookup and write run.
        yield return new WaitForSeconds(0.1f);
            ComparedECMReports comparedECMReport = new ComparedECMReports();
            // The match is tested both ways round because the same two reports can be compared
            // with either one on the left.
            var result = Login.SQLiteManager.db.Table<ComparedECMReports>().Where(x =>( x.ComparedID1 == report1.ID && x.ComparedID2 == report2.ID)||(x.ComparedID1 == report2.ID && x.ComparedID2 == report1.ID)).FirstOrDefault();
            string ID = "";
        if (result != null)
        {
            ID = result.ID;
            Debug.Log(ID);
        }
        else
        {
            ID = Guid.NewGuid().ToString();
            Debug.Log(ID);
        }
            // Stores the serial numbers, the report ids and the two report creation times beside
            // the HTML, so the saved list can label each entry without parsing the HTML again. The
            // current local time is stored as text.
            comparedECMReport.SetValue(ID, content, report1.SN, report2.SN, DateTime.Now.ToString(), report1.ID, report2.ID, report1.dataCreationLocaleTime, report2.dataCreationLocaleTime);
            Login.SQLiteManager.InsertUpdate(comparedECMReport);

        // Keeps the overlay up for a further second after the write before hiding it and showing
        // the notification.
        yield return new WaitForSeconds(1);
            LoadingScreen.SetActive(false);
        notificationBarManager.ShowNotification("The Compared Reports Has Been Saved");

    }
    /// <summary>
    /// Opens the file browser; the chosen path comes back through EnableUploadFunction.
    /// </summary>
    public void BrowseForUpload()
    {
        BrowserManager.OpenBrowser(EnableUploadFunction);
    }
    /// <summary>
    /// Opens the file browser for the first local file; the result goes to PopulatePath1.
    /// </summary>
    public void BrowseForLocate1()
    {
        BrowserManager.OpenBrowser(PopulatePath1);
    }
    /// <summary>
    /// Opens the file browser for the second local file; the result goes to PopulatePath2.
    /// </summary>
    public void BrowseForLocate2()
    {
        BrowserManager.OpenBrowser(PopulatePath2);
    }
    /// <summary>
    /// Records the first local path, shows it, and rechecks whether both slots are filled.
    /// </summary>
    public void PopulatePath1(string path)
    {
        PathsToCompareLocally[0] = path;
        path1.text = PathsToCompareLocally[0];
        CheckIfTwoPathsPopulated();
    }
    /// <summary>
    /// Records the second local path, shows it, and rechecks whether both slots are filled.
    /// </summary>
    public void PopulatePath2(string path)
    {
        PathsToCompareLocally[1] = path;
        path2.text = PathsToCompareLocally[1];
        CheckIfTwoPathsPopulated();
    }
    /// <summary>
    /// Starts the local comparison coroutine so the loading overlay can draw before the file reads
    /// and parsing begin.
    /// </summary>
    public void CompareReportLocally()
    {
        
        

        StartCoroutine(CompareReportLocallyEnum());
    }
    /// <summary>
    /// Reads both chosen files as XML reports and compares them. Each report's ID is set to its
    /// file path, so SaveComparedReports identifies a local pair by the two paths. CompareAtoB runs
    /// in both directions, so each side has its own differences flagged before the HTML is built.
    /// </summary>
    IEnumerator CompareReportLocallyEnum()
    {
        LoadingScreen.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        Debug.Log("Start Comparing locally");

        string report1String = File.ReadAllText(PathsToCompareLocally[0]);

        string report2String = File.ReadAllText(PathsToCompareLocally[1]);

        var report1 = ConvertXMLToObj(report1String);
        var report2 = ConvertXMLToObj(report2String);
        // ConvertXMLToObj leaves ID unset, so the file path takes its place as the key for the
        // saved-pair lookup.
        report1.ID = PathsToCompareLocally[0];
        report2.ID = PathsToCompareLocally[1];


        List<ReportContent> ReportsToCompareObjsList = new List<ReportContent>();
        // CompareAtoB changes the flags on its first argument and returns that same object, so
        // these assignments keep the same references that go into the list below.
        report1 = CompareAtoB(report1, report2);

        report2 = CompareAtoB(report2, report1);
        ReportsToCompareObjsList.Add(report1);
        ReportsToCompareObjsList.Add(report2);
        // GenerateHTMLfromComparedReports takes report 1 from index 0 and report 2 from index 1,
        // so the order of the two Add calls sets which file appears on the left.
        string html = GenerateHTMLfromComparedReports(ReportsToCompareObjsList);
        ShowCompareResult(html);
        // Clearing the old listeners first means one click saves only this comparison; otherwise
        // each earlier comparison would add its own save handler and a single click would store
        // them all.
        SaveComparedReportsButton.onClick.RemoveAllListeners();
        SaveComparedReportsButton.onClick.AddListener(() =>
        {
            StartCoroutine(SaveComparedReports(html, report1, report2));

        });
        SaveComparedReportsButton.gameObject.SetActive(true);
        Debug.Log("Done Comparing locally");
        yield return new WaitForSeconds(0.1f);
        LoadingScreen.SetActive(false);
    }
    /// <summary>
    /// Enables the local compare button once both slots hold a path. Nothing here turns it off
    /// again.
    /// </summary>
    void CheckIfTwoPathsPopulated()
    {
        if (PathsToCompareLocally[0] != "" && PathsToCompareLocally[1] != "")
        {
            CompareLocallyButton.interactable = true;
            
        }
    }

    /// <summary>
    /// Rebuilds the list of saved comparisons. Unity's Destroy takes effect at the end of the
    /// frame, so childCount stays the same during the loop and GetChild(i) keeps pointing at the
    /// intended child.
    /// </summary>
    void ShowComparedReportsList(List<ComparedECMReports> comparedECMReports)
    {
        for (int i = 1; i < ComparedReportsListUI.transform.childCount; i++)
        {
            Destroy(ComparedReportsListUI.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < comparedECMReports.Count; i++)
        {
            // Copying the element into a variable declared inside the loop body gives each delete
            // handler its own row to remove.
            ComparedECMReports comparedReportsItem = comparedECMReports[i];
            ComparedECMReportsItem item = Instantiate(ComparedECMReportsUIItem, ComparedReportsListUI.transform);
            // Tries to show the stored creation times as parsed dates; if either string does not
            // parse, the catch shows both as they were stored.
            try
            {
                item.name.text = comparedReportsItem.SN1 + " (" + Convert.ToDateTime(comparedReportsItem.TimeDate1) + ")\n" + comparedReportsItem.SN2 + " (" + Convert.ToDateTime(comparedReportsItem.TimeDate2) + ")";

            }
            catch
            {
                item.name.text = comparedReportsItem.SN1 + " (" + comparedReportsItem.TimeDate1 + ")\n" + comparedReportsItem.SN2 + " (" + comparedReportsItem.TimeDate2 + ")";

            }
            item.Delete.onClick.AddListener(() =>
            {

                DeleteComparedReportItem(comparedReportsItem);
            });
            // A fresh local for each item, so each button opens its own stored HTML. It hides the
            // content field within this loop.
            string content = comparedReportsItem.Content;
            (item.transform.GetComponent<Button>()).onClick.AddListener(delegate () { ShowCompareResult(content); });
            item.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Rebuilds ECMReportsFiltered from ECMReports. The upper bound is midnight after the 'to' day,
    /// so whole days are included: a report generated at 18:00 on the 'to' day passes, and one at
    /// 00:00 on the next day does not.
    /// </summary>
    IEnumerator FilterReportsEnum(string from,string to)
    {
        ECMReportsFiltered.Clear();
        LoadingScreen.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        // Both filter strings and each report date are parsed with Convert.ToDateTime, which
        // follows the current culture's date rules.
        DateTime fromDate = Convert.ToDateTime(from);
        DateTime toDate = Convert.ToDateTime(to);
        foreach (var i in ECMReports)
        {
            
           DateTime reportDate = Convert.ToDateTime(i.date);
            if (reportDate >= fromDate && reportDate < toDate.AddDays(1))
            {
                ECMReportsFiltered.Add(i);
            }
        }
        ShowReportsList(ECMReportsFiltered);

        LoadingScreen.SetActive(false);
        yield return new WaitForSeconds(0.1f);
    }
    /// <summary>
    /// Clears the earlier results and selection, turns off Compare, then checks the serial field.
    /// Input that is blank or only spaces, or longer than 8 characters, shows an error and makes no
    /// request. Otherwise the list is fetched and parsed, and the filter button is enabled only
    /// when at least one report came back.
    /// </summary>
    IEnumerator SearchEnum()
    {
        ECMReports.Clear();
        ReportsToCompareList.Clear();
        CompareButton.interactable = false;
        LoadingScreen.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        var sn = SNField.text;
        if (sn.Replace(" ", "") == "" || sn.Length > 8)
        {
            ErrorMsg.text = "Please check SN";
            ErrorMsg.gameObject.SetActive(true);
        }
        else
        {

            // GetEcmReportsList returns the literal "error" on failure. Parse is skipped in that
            // case, and ShowReportsList then clears the UI list because ECMReports is still empty.
            string result = GetEcmReportsList();
            if (result != "error")
            {
                Parse(result);
            }
            ShowReportsList(ECMReports);
            if (ECMReports.Count > 0)
            {
                FilterButton.interactable = true;
            }
            else
            {
                FilterButton.interactable = false;
            }
           
        }
        yield return new WaitForSeconds(0.1f);

        LoadingScreen.SetActive(false);
    }

    

    /// <summary>
    /// Accepts the path returned by the file browser. A path that is empty or only spaces disables
    /// the upload button and leaves FileToUpload as it was.
    /// </summary>
    public void EnableUploadFunction(string path)
    {


        if (path.Replace(" ", "") != "")
        {
            FileToUpload = path;
            FilePath.text = path;
            UploadButton.interactable = true;
        }
        else
        {
            UploadButton.interactable = false;
        }
    }
    /// <summary>
    /// Reads the ecmReports array from the search reply into ECMReports, keeping the id, name,
    /// generatedTime, dealer codes and a private flag. The flag is set only for the exact value
    /// "Private"; any other privacy level, including a different letter case, counts as not
    /// private.
    /// </summary>
    void Parse(String jsonString)
    {

        JSONNode jsonObj = JSON.Parse(jsonString);
        for (int recordsCounter = 0; recordsCounter < jsonObj["ecmReports"].Count; recordsCounter++)
        {
            JSONNode jsonReportNode = jsonObj["ecmReports"][recordsCounter];
            String name = (string)jsonReportNode["name"];

            String id = (string)jsonReportNode["id"];
            String dateTime = (string)jsonReportNode["generatedTime"];
            String privacyLevel = (string)jsonReportNode["privacyLevel"];
            bool isPrivate = false;
            Debug.Log(privacyLevel);
            if (privacyLevel == "Private")
            {
                isPrivate = true;
            }
            List<string> dealerCode = new List<string>();
            for (int c = 0; c < jsonReportNode["dealerCode"].Count; c++)
            {
                String dlCode = (string)jsonReportNode["dealerCode"][c];
                dealerCode.Add(dlCode);
            }
            ECMReport ecmreport = new ECMReport();
            ecmreport.id = id;
            ecmreport.date = dateTime;
            ecmreport.name = name;
            ecmreport.dealerCode = dealerCode;
            ecmreport.isPrivate = isPrivate;
            ECMReports.Add(ecmreport);
        }
    }
    /// <summary>
    /// Shows the given reports, which may be the full or the filtered list. Each item's click
    /// starts GetReportContentEnum with the id and name copied into locals for that loop pass, so
    /// every button loads its own report.
    /// </summary>
    void ShowReportsList(List<ECMReport> ecmReports)
    {
        for (int i = 1; i < ReportsListUI.transform.childCount; i++)
        {
            Destroy(ReportsListUI.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < ecmReports.Count; i++)
        {
            ECMReportItem item = Instantiate(ReportUIItem, ReportsListUI.transform);
            item.name.text = ecmReports[i].name;
            // The stored generatedTime text is parsed and shown again in the default format of the
            // current culture.
            item.date.text = Convert.ToDateTime(ecmReports[i].date).ToString();
            string id = ecmReports[i].id;
            item.id = id;
            string title = ecmReports[i].name;
            (item.transform.GetComponent<Button>()).onClick.AddListener(delegate () { StartCoroutine(GetReportContentEnum(id, title)); });
            item.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Checks or refreshes the token, then fetches one report by id, parses the JSON and shows it
    /// in the HTML viewer under the report's name. If the session cannot be renewed, only the
    /// session-expired screen appears.
    /// </summary>
    IEnumerator GetReportContentEnum(string id, string name)
    {
        if (CheckIfTokenValid() || RefreshToken())
        {

            LoadingScreen.SetActive(true);

            yield return new WaitForSeconds(0.1f);
            string reportJsonstring = GetReportContent(id);
            Debug.Log(reportJsonstring);
            ReportContent report = ConvertJsonStringToObj(reportJsonstring);
            ShowReportContent(report, name);

            yield return new WaitForSeconds(0.1f);

            LoadingScreen.SetActive(false);
        }
        else
        {
            SessionExpiredScreen.SetActive(true);
        }


    }

    /// <summary>
    /// Maps the JSON reply onto a ReportContent. The header gives the version, creation time, id
    /// and serial number, and each entry in dataSource.ecm becomes one section. Diagnostic codes
    /// are keyed as "id-fmi", for example id 100 and fmi 3 give "100-3"; events are keyed as "E"
    /// plus the id plus the severity in brackets, so id 5 with severity 2 gives "E5(2)".
    /// CompareAtoB and the Arrange methods match entries by these strings.
    /// </summary>
    ReportContent ConvertJsonStringToObj(string jsonString)
    {
        ReportContent reportContent = new ReportContent();
        JSONNode jsonObj = JSON.Parse(jsonString);
        reportContent.serviceToolVersionNumber =( string)jsonObj["header"]["fileInfo"]["serviceToolVersionNumber"];
        reportContent.dataCreationLocaleTime = (string)jsonObj["header"]["fileInfo"]["dataCreationLocaleTime"];
        reportContent.ID = (string)jsonObj["header"]["fileInfo"]["id"];
        reportContent.SN = (string)jsonObj["header"]["fileInfo"]["serialNumber"];
        

        List<IdentificationData> IdentificationDataList = new List<IdentificationData>();
        for (int c = 0; c < jsonObj["dataSource"]["ecm"].Count; c++)
        {
            IdentificationData identificationData = new IdentificationData();
            JSONNode ecmJsonNode = jsonObj["dataSource"]["ecm"][c];
            identificationData.description = (string)ecmJsonNode["identification"]["description"];
            List<ParameterData> ParameterDataList = new List<ParameterData>();
            for (int a = 0; a < ecmJsonNode["parameterData"]["item"].Count; a++)
            {
                ParameterData parameterData = new ParameterData();
                parameterData.description = (string)ecmJsonNode["parameterData"]["item"][a]["description"];
                parameterData.value = (string)ecmJsonNode["parameterData"]["item"][a]["value"];
                ParameterDataList.Add(parameterData);
            }
            identificationData.ParameterDataList = ParameterDataList;

            // Each list below is assigned only when its JSON array has entries; otherwise the
            // section keeps whatever its IdentificationData constructor gives it.
            if (ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"].Count > 0)
            {

                // TotalOperatingHours is read only inside the logged-codes branch, so a section
                // with logged events but no logged codes leaves it unset, and ShowReportContent
                // prints it in both headings.
                identificationData.TotalOperatingHours = (string)ecmJsonNode["identification"]["ecmAttributes"]["diagnosticClockInformation"]["item"]["value"];
                List<LoggedCodes> LoggedCodesList = new List<LoggedCodes>();
                for (int a = 0; a < ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"].Count; a++)
                {
                    LoggedCodes loggedCodes = new LoggedCodes();
                    loggedCodes.code = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["id"] + "-" + (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["fmi"];
                    loggedCodes.description = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["description"];
                    loggedCodes.occurrenceCount = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["additionalDataItems"]["occurrenceCount"]["value"];
                    loggedCodes.firstOccurrenceSHM = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["additionalDataItems"]["firstOccurrenceSHM"]["value"];
                    loggedCodes.lastOccurrenceSHM = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedCodes"]["code"][a]["additionalDataItems"]["lastOccurrenceSHM"]["value"];
                    LoggedCodesList.Add(loggedCodes);
                }
                identificationData.LoggedCodesList = LoggedCodesList;
            }
            if (ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"].Count > 0)
            {

                // Logged events reuse the LoggedCodes type; only the key format differs, so the
                // comparison and rendering code handles both lists the same way.
                List<LoggedCodes> LoggedCodesList = new List<LoggedCodes>();
                for (int a = 0; a < ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"].Count; a++)
                {
                    LoggedCodes loggedCodes = new LoggedCodes();
                    loggedCodes.code = "E" + (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["id"]+"("+ (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["severity"]+")";
                    loggedCodes.description = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["description"];
                    loggedCodes.occurrenceCount = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["additionalDataItems"]["occurrenceCount"]["value"];
                    loggedCodes.firstOccurrenceSHM = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["additionalDataItems"]["firstOccurrenceSHM"]["value"];
                    loggedCodes.lastOccurrenceSHM = (string)ecmJsonNode["diagnosticTroubleCodes"]["loggedEvents"]["event"][a]["additionalDataItems"]["lastOccurrenceSHM"]["value"];
                    LoggedCodesList.Add(loggedCodes);
                }
                identificationData.LoggedEventsList = LoggedCodesList;
            }
            if (ecmJsonNode["diagnosticTroubleCodes"]["activeCodes"]["code"].Count > 0)
            {
                // Active codes carry just the key and description; no counts are read, so
                // CompareAtoB compares them by key alone.
                List<ActiveCodes> ActiveCodesList = new List<ActiveCodes>();
                for (int a = 0; a < ecmJsonNode["diagnosticTroubleCodes"]["activeCodes"]["code"].Count; a++)
                {
                    ActiveCodes activeCodes = new ActiveCodes();
                    activeCodes.code = (string)ecmJsonNode["diagnosticTroubleCodes"]["activeCodes"]["code"][a]["id"] + "-" + (string)ecmJsonNode["diagnosticTroubleCodes"]["activeCodes"]["code"][a]["fmi"];
                    activeCodes.description = (string)ecmJsonNode["diagnosticTroubleCodes"]["activeCodes"]["code"][a]["description"];
                    ActiveCodesList.Add(activeCodes);
                }
                identificationData.ActiveCodesList = ActiveCodesList;
            }
            if (ecmJsonNode["diagnosticTroubleCodes"]["activeEvents"]["event"].Count > 0)
            {
                List<ActiveCodes> ActiveEventsList = new List<ActiveCodes>();
                for (int a = 0; a < ecmJsonNode["diagnosticTroubleCodes"]["activeEvents"]["event"].Count; a++)
                {
                    ActiveCodes activeCodes = new ActiveCodes();
                    activeCodes.code = "E"+(string)ecmJsonNode["diagnosticTroubleCodes"]["activeEvents"]["event"][a]["id"]  +"("+ (string)ecmJsonNode["diagnosticTroubleCodes"]["activeEvents"]["event"][a]["severity"]+")" ;
                    activeCodes.description = (string)ecmJsonNode["diagnosticTroubleCodes"]["activeEvents"]["event"][a]["description"];
                    ActiveEventsList.Add(activeCodes);
                }
                identificationData.ActiveEventsList = ActiveEventsList;
            }
            if (ecmJsonNode["calibrationStatus"]["calibration"].Count > 0)
            {
                List<CalibrationStatus> CalibrationStatusList = new List<CalibrationStatus>();
                for (int a = 0; a < ecmJsonNode["calibrationStatus"]["calibration"].Count; a++)
                {
                    CalibrationStatus calibrationStaus = new CalibrationStatus();
                    calibrationStaus.description = (string)ecmJsonNode["calibrationStatus"]["calibration"][a]["description"];
                    calibrationStaus.status = (string)ecmJsonNode["calibrationStatus"]["calibration"][a]["status"];
                    calibrationStaus.lastSuccessfulCompletion = (string)ecmJsonNode["calibrationStatus"]["calibration"][a]["lastSuccessfulCompletion"];
                    CalibrationStatusList.Add(calibrationStaus);
                }
                identificationData.CalibrationStatusList = CalibrationStatusList;
            }
            // Builds three levels: packet groups contain packets, and packets contain
            // qualifications. Each packet also gets exactly one action object, from its action
            // description.
            if (ecmJsonNode["monitoringSystemData"]["packetGroup"].Count > 0)
            {
                List<MonitoringSystemData> MonitoringSystemDataList = new List<MonitoringSystemData>();
                for (int a = 0; a < ecmJsonNode["monitoringSystemData"]["packetGroup"].Count; a++)
                {
                    MonitoringSystemData monitoringSystemData = new MonitoringSystemData();
                    monitoringSystemData.description = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["description"];
                    MonitoringSystemDataList.Add(monitoringSystemData);
                    List<PacketMonitoringSystemData> PacketMonitoringSystemDataList = new List<PacketMonitoringSystemData>();
                    for (int l = 0; l < ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"].Count; l++)
                    {
                        PacketMonitoringSystemData packetMonitoringSystemData = new PacketMonitoringSystemData();
                        packetMonitoringSystemData.description = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["description"];
                        PacketMonitoringSystemDataList.Add(packetMonitoringSystemData);

                        List<QualificationMonitoringSystemData> QualificationMonitoringSystemDataList = new List<QualificationMonitoringSystemData>();
                        for (int h = 0; h < ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"].Count; h++)
                        {
                            QualificationMonitoringSystemData qualificationMonitoringSystemData = new QualificationMonitoringSystemData();
                            qualificationMonitoringSystemData.description = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"][h]["description"];
                            qualificationMonitoringSystemData.value = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"][h]["qualificationParameter"]["monitoringSystemItem"]["value"];
                            qualificationMonitoringSystemData.unit = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"][h]["qualificationParameter"]["monitoringSystemItem"]["unit"];
                            qualificationMonitoringSystemData.delayTime = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"][h]["qualificationDelayParameter"]["monitoringSystemItem"]["value"];
                            qualificationMonitoringSystemData.delayunit = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["qualification"][h]["qualificationDelayParameter"]["monitoringSystemItem"]["value"];
                            QualificationMonitoringSystemDataList.Add(qualificationMonitoringSystemData);
                        }
                        // The qualification list is attached to the packet after the packet was
                        // already added to its group list; the list holds the same object, so the
                        // attachment shows through.
                        packetMonitoringSystemData.QualificationMonitoringSystemDataList = QualificationMonitoringSystemDataList;
                        ActionMonitoringSystemData actionMonitoringSystemData = new ActionMonitoringSystemData();
                        actionMonitoringSystemData.description = (string)ecmJsonNode["monitoringSystemData"]["packetGroup"][a]["packet"][l]["action"]["description"];
                        packetMonitoringSystemData.ActionMonitoringSystemDataList = actionMonitoringSystemData;
                    }
                    monitoringSystemData.PacketMonitoringSystemDataList = PacketMonitoringSystemDataList;
                }
                identificationData.MonitoringSystemDataList = MonitoringSystemDataList;
            }
            // Items from every tool entry are flattened into a single list for the section, so the
            // tool grouping is not kept.
            if (ecmJsonNode["toolConfiguration"]["tool"].Count > 0)
            {
                List<ToolConfiguration> ToolConfigurationList = new List<ToolConfiguration>();
                for (int a = 0; a < ecmJsonNode["toolConfiguration"]["tool"].Count; a++)
                {
                    for (int b = 0; b < ecmJsonNode["toolConfiguration"]["tool"][a]["item"].Count; b++)
                    {
                        ToolConfiguration toolConfiguration = new ToolConfiguration();
                        toolConfiguration.description = (string)ecmJsonNode["toolConfiguration"]["tool"][a]["item"][b]["description"];
                        toolConfiguration.value = (string)ecmJsonNode["toolConfiguration"]["tool"][a]["item"][b]["value"];
                        toolConfiguration.unit = (string)ecmJsonNode["toolConfiguration"]["tool"][a]["item"][b]["unit"];
                        ToolConfigurationList.Add(toolConfiguration);
                    }
                }
                identificationData.ToolConfigurationList = ToolConfigurationList;
            }
            IdentificationDataList.Add(identificationData);
        }
       
        reportContent.IdentificationDataList = IdentificationDataList;

        return reportContent;
    }
    /// <summary>
    /// Maps an XML report onto the same ReportContent shape the JSON path uses. Only the header,
    /// section descriptions, parameters and the four code and event lists are read; calibration,
    /// tool configuration and operating hours are not. The serial number comes from the last
    /// parameter whose description contains "Engine Serial Number", and ID is left for the caller
    /// to set.
    /// </summary>
    ReportContent ConvertXMLToObj(string XMLstring)
    {
        ReportContent reportContent = new ReportContent();
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(XMLstring);
        XmlNodeList headerNodes = doc.GetElementsByTagName("Header");
        // If the document holds several Header elements, the values from the last one remain.
        foreach (XmlNode headerNode in headerNodes)
        {
            reportContent.serviceToolVersionNumber = headerNode["FileInfo"]["ServiceToolVersionNumber"].InnerText;
            reportContent.dataCreationLocaleTime = headerNode["FileInfo"]["DataCreationLocaleTime"].InnerText;
        }
        XmlNodeList ECMNodes = doc.GetElementsByTagName("ECM");
        List<IdentificationData> IdentificationDataList = new List<IdentificationData>();
        foreach (XmlNode ECMNode in ECMNodes)
        {
            IdentificationData identificationData = new IdentificationData();
            List<ParameterData> ParameterDataList = new List<ParameterData>();
            List<MonitoringSystemData> MonitoringSystemDataList = new List<MonitoringSystemData>();
            foreach (XmlNode ECMChildNode in ECMNode.ChildNodes)
            {
                if (ECMChildNode.Name == "Identification")
                {
                    foreach (XmlNode identificationNode in ECMChildNode.ChildNodes)
                    {
                        if (identificationNode.Name == "Description")
                        {
                            identificationData.description = identificationNode.InnerText;
                        }
                    }
                }
                else if (ECMChildNode.Name == "ParameterData")
                {
                    foreach (XmlNode parameterDataNode in ECMChildNode.ChildNodes)
                    {
                        if (parameterDataNode.Name == "Item")
                        {
                            ParameterData parameterData = new ParameterData();
                            parameterData.description = parameterDataNode["Description"].InnerText;
                            parameterData.value = parameterDataNode["Value"].InnerText;
                            // Substring match, so any parameter description containing the phrase
                            // sets SN, and a later match overwrites an earlier one.
                            if (parameterDataNode["Description"].InnerText.Contains("Engine Serial Number"))
                            {
                                reportContent.SN = parameterData.value;
                            }

                            ParameterDataList.Add(parameterData);
                        }
                    }
                }
                else if (ECMChildNode.Name == "DiagnosticTroubleCodes")
                {
                    foreach (XmlNode diagnosticTroubleCodesChildNode in ECMChildNode.ChildNodes)
                    {
                        if (diagnosticTroubleCodesChildNode.Name == "ActiveCodes")
                        {
                            List<ActiveCodes> ActiveCodesList = new List<ActiveCodes>();
                            foreach (XmlNode activeCodesChild in diagnosticTroubleCodesChildNode.ChildNodes)
                            {
                                if (activeCodesChild.Name == "Code"){
                                    ActiveCodes activeCodes = new ActiveCodes();
                                    // The key is assembled in the order the children appear: Id
                                    // sets the text and FMI appends "-fmi". If FMI came before Id,
                                    // the Id step would overwrite it and only the id would remain.
                                    string c = "";
                                    foreach (XmlNode codeChild in activeCodesChild)
                                    {
                                       if(codeChild.Name== "Description")
                                        {
                                            activeCodes.description = codeChild.InnerText;
                                        }
                                       else if (codeChild.Name == "Id")
                                        {
                                            c = codeChild.InnerText;
                                        }
                                       else if (codeChild.Name == "FMI")
                                       {
                                            c = c + "-" + codeChild.InnerText;
                                       }
                                    }
                                    activeCodes.code = c; 
                                    ActiveCodesList.Add(activeCodes);
                                }
                            }
                            identificationData.ActiveCodesList = ActiveCodesList;
                        }
                        else if (diagnosticTroubleCodesChildNode.Name == "ActiveEvents")
                        {

                            List<ActiveCodes> ActiveEventsList = new List<ActiveCodes>();
                            foreach (XmlNode activeCodesChild in diagnosticTroubleCodesChildNode.ChildNodes)
                            {
                                if (activeCodesChild.Name == "Event")
                                {
                                    ActiveCodes activeCodes = new ActiveCodes();
                                    string c = "";
                                    foreach (XmlNode codeChild in activeCodesChild)
                                    {
                                        if (codeChild.Name == "Description")
                                        {
                                            activeCodes.description = codeChild.InnerText;
                                        }
                                        else if (codeChild.Name == "Id")
                                        {
                                            c = codeChild.InnerText;
                                        }
                                        else if (codeChild.Name == "Severity")
                                        {
                                            // XML events are keyed as id followed by the severity
                                            // in brackets, with no "E" prefix, unlike the JSON
                                            // path, so keys from the two sources do not match each
                                            // other.
                                            c = c + "(" + codeChild.InnerText + ")";
                                        }
                                    }
                                    activeCodes.code = c;
                                    ActiveEventsList.Add(activeCodes);
                                }
                            }
                            identificationData.ActiveEventsList = ActiveEventsList;
                        
                        }
                        else if (diagnosticTroubleCodesChildNode.Name == "LoggedCodes")
                        {

                            List<LoggedCodes> LoggedCodesList = new List<LoggedCodes>();

                            foreach (XmlNode loggedCodesChild in diagnosticTroubleCodesChildNode.ChildNodes)
                            {
                                if (loggedCodesChild.Name == "Code")
                                {
                                    LoggedCodes loggedCodes = new LoggedCodes();
                                    string c = "";

                                    foreach (XmlNode codeNode in loggedCodesChild)
                                    {

                                        if (codeNode.Name == "Description")
                                        {
                                            loggedCodes.description = codeNode.InnerText;
                                        }
                                        else if (codeNode.Name == "Id")
                                        {

                                            c = codeNode.InnerText;
                                        }
                                        else if (codeNode.Name == "FMI")
                                        {
                                            c = c + "-" + codeNode.InnerText;

                                        }
                                        else if (codeNode.Name == "AdditionalDataItems")
                                        {
                                            // Only the Value child of each of the three named
                                            // additional items is read; other additional items are
                                            // ignored.
                                            foreach (XmlNode additionalDataItemsNode in codeNode)
                                            {

                                                if (additionalDataItemsNode.Name == "OccurrenceCount")
                                                {
                                                    loggedCodes.occurrenceCount = additionalDataItemsNode["Value"].InnerText;
                                                }
                                                else if (additionalDataItemsNode.Name == "FirstOccurrenceSHM")
                                                {
                                                    loggedCodes.firstOccurrenceSHM = additionalDataItemsNode["Value"].InnerText;
                                                }
                                                else if (additionalDataItemsNode.Name == "LastOccurrenceSHM")
                                                {
                                                    loggedCodes.lastOccurrenceSHM = additionalDataItemsNode["Value"].InnerText;
                                                }
                                            }
                                        }
                                    }


                                    loggedCodes.code = c;
                                    LoggedCodesList.Add(loggedCodes);
                                }
                            }
                            identificationData.LoggedCodesList = LoggedCodesList;

                        }

                        else if (diagnosticTroubleCodesChildNode.Name == "LoggedEvents")
                        {

                            List<LoggedCodes> LoggedEventsList = new List<LoggedCodes>();

                            foreach (XmlNode loggedCodesChild in diagnosticTroubleCodesChildNode.ChildNodes)
                            {
                                if (loggedCodesChild.Name == "Event")
                                {
                                    LoggedCodes loggedCodes = new LoggedCodes();
                                    string c = "";

                                    foreach (XmlNode codeNode in loggedCodesChild)
                                    {

                                        if (codeNode.Name == "Description")
                                        {
                                            loggedCodes.description = codeNode.InnerText;
                                        }
                                        else if (codeNode.Name == "Id")
                                        {

                                            c = codeNode.InnerText;
                                        }
                                        else if (codeNode.Name == "Severity")
                                        {
                                            c = c + "(" + codeNode.InnerText + ")";

                                        }
                                        else if (codeNode.Name == "AdditionalDataItems")
                                        {
                                            foreach (XmlNode additionalDataItemsNode in codeNode)
                                            {

                                                if (additionalDataItemsNode.Name == "OccurrenceCount")
                                                {
                                                    loggedCodes.occurrenceCount = additionalDataItemsNode["Value"].InnerText;
                                                }
                                                else if (additionalDataItemsNode.Name == "FirstOccurrenceSHM")
                                                {
                                                    loggedCodes.firstOccurrenceSHM = additionalDataItemsNode["Value"].InnerText;
                                                }
                                                else if (additionalDataItemsNode.Name == "LastOccurrenceSHM")
                                                {
                                                    loggedCodes.lastOccurrenceSHM = additionalDataItemsNode["Value"].InnerText;
                                                }
                                            }
                                        }

                                    }


                                    loggedCodes.code = c;
                                    LoggedEventsList.Add(loggedCodes);
                                }
                            }
                            identificationData.LoggedEventsList = LoggedEventsList;

                        }
                        // The monitoring list created for this section is never filled in this
                        // method, so XML reports always carry an empty monitoring list.
                        identificationData.MonitoringSystemDataList = MonitoringSystemDataList;
                    }
                }
            }

            identificationData.ParameterDataList = ParameterDataList;
            IdentificationDataList.Add(identificationData);
        }
        reportContent.IdentificationDataList = IdentificationDataList;
        return reportContent;

    }
    
    /// <summary>
    /// Appends two cells to content for the other report's parameter that matches a section
    /// description and a parameter description. The first section with a matching description has
    /// its index recorded in AddedItemsIndexes even when the parameter is missing there, and the
    /// search then carries on into later sections. A match also records the parameter index in
    /// AddedSubItemsIndexes. With no match, two blank cells keep the row at four columns. The
    /// indexes recorded belong to whichever report was passed in.
    /// </summary>
    void AddParametersFromReport2(ReportContent report, String sectionName, String Parameter)
    {

        bool found = false;
        for (int i = 0; i < report.IdentificationDataList.Count; i++)
        {
            if (sectionName == report.IdentificationDataList[i].description)
            {
                AddedItemsIndexes.Add(i);
                for (int j = 0; j < report.IdentificationDataList[i].ParameterDataList.Count; j++)
                {
                    if (Parameter == report.IdentificationDataList[i].ParameterDataList[j].description)
                    {
                        AddedSubItemsIndexes.Add(j);
                        found = true;
                        content += "<td style=\"width:25%;\">" + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].description) + "</td> <td style=\"width:25%;\">" + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].value) + " " + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].unit) + "</td>";
                        break;
                    }
                }
            }
            if (found)
            {
                break;
            }

        }
        if (!found)
        {
            content += "<td style=\"width:25%;\"> </td> <td style=\"width:25%;\"> </td>";
        }
    }
    /// <summary>
    /// Pairs report-1 and report-2 logged entries by key for a two-sided table, walking both lists
    /// from the end. An entry flagged different is paired with the last unused report-2 entry that
    /// shares its key, or with an empty placeholder. An unflagged entry produces a row only when
    /// such a partner exists. Leftover report-2 keys are then added with an empty left side.
    /// Example: list1 [A, B flagged], list2 [A, C] gives (B, empty), (A, A), (empty, C).
    /// </summary>
    List<KeyValuePair<LoggedCodes, LoggedCodes>> ArrangeLoggedCodes(List<LoggedCodes> list1,
        List<LoggedCodes> list2)
    {
        // Holds keys, not entries, so once a key has been paired, any further report-2 entries
        // with the same key are neither paired nor added in the leftover pass.
        List<string> ListOf2ndReports = new List<string>();
        List<KeyValuePair<LoggedCodes, LoggedCodes>> list = new List<KeyValuePair<LoggedCodes, LoggedCodes>>();
        if (list1.Count > 0)
        {
            for (int i = list1.Count - 1; i >= 0; i--)
            {
                if (list1[i].different == true)
                {
                    if (list2.Count > 0)
                    {
                        bool found = false;
                        for (int t = list2.Count - 1; t >= 0; t--)
                        {
                            if (list2[t].code == list1[i].code && !ListOf2ndReports.Contains(list2[t].code))
                            {
                                list.Add(new KeyValuePair<LoggedCodes, LoggedCodes>(list1[i], list2[t]));
                                ListOf2ndReports.Add(list2[t].code);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            list.Add(new KeyValuePair<LoggedCodes, LoggedCodes>(list1[i], new LoggedCodes()));
                        }
                    }
                    else
                    {
                        list.Add(new KeyValuePair<LoggedCodes, LoggedCodes>(list1[i], new LoggedCodes()));
                    }

                }
                else if (list2.Count > 0)
                {

                    // There is no break, but adding the key to ListOf2ndReports makes every later
                    // entry with the same key fail the check, so at most one pair is added.
                    for (int t = list2.Count - 1; t >= 0; t--)
                    {
                        if (list2[t].code == list1[i].code && !ListOf2ndReports.Contains(list2[t].code))
                        {
                            list.Add(new KeyValuePair<LoggedCodes, LoggedCodes>(list1[i], list2[t]));
                            ListOf2ndReports.Add(list2[t].code);
                        }
                    }
                }
            }
        }
        // Leftover pass: every report-2 key that was never paired gets a row with an empty left
        // side, again in reverse order.
        if (list2.Count > 0)
        {
            for (int i = list2.Count - 1; i >= 0; i--)
            {
                if (!ListOf2ndReports.Contains(list2[i].code))
                {
                    list.Add(new KeyValuePair<LoggedCodes, LoggedCodes>(new LoggedCodes(), list2[i]));
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Same pairing rules as ArrangeLoggedCodes, applied to the active code and active event lists.
    /// </summary>
    List<KeyValuePair<ActiveCodes, ActiveCodes>> ArrangeActiveCodes(List<ActiveCodes> list1,
        List<ActiveCodes> list2)
    {
        List<string> ListOf2ndReports = new List<string>();
        List<KeyValuePair<ActiveCodes, ActiveCodes>> list = new List<KeyValuePair<ActiveCodes, ActiveCodes>>();
        if (list1.Count > 0)
        {
            for (int i = list1.Count - 1; i >= 0; i--)
            {
                if (list1[i].different == true)
                {
                    if (list2.Count > 0)
                    {
                        bool found = false;
                        for (int t = list2.Count - 1; t >= 0; t--)
                        {
                            if (list2[t].code == list1[i].code && !ListOf2ndReports.Contains(list2[t].code))
                            {
                                list.Add(new KeyValuePair<ActiveCodes, ActiveCodes>(list1[i], list2[t]));
                                ListOf2ndReports.Add(list2[t].code);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            list.Add(new KeyValuePair<ActiveCodes, ActiveCodes>(list1[i], new ActiveCodes()));
                        }
                    }
                    else
                    {
                        list.Add(new KeyValuePair<ActiveCodes, ActiveCodes>(list1[i], new ActiveCodes()));
                    }

                }
                else if (list2.Count > 0)
                {

                    for (int t = list2.Count - 1; t >= 0; t--)
                    {
                        if (list2[t].code == list1[i].code && !ListOf2ndReports.Contains(list2[t].code))
                        {
                            list.Add(new KeyValuePair<ActiveCodes, ActiveCodes>(list1[i], list2[t]));
                            ListOf2ndReports.Add(list2[t].code);
                        }
                    }
                }
            }
        }
        if (list2.Count > 0)
        {
            for (int i = list2.Count - 1; i >= 0; i--)
            {
                if (!ListOf2ndReports.Contains(list2[i].code))
                {
                    list.Add(new KeyValuePair<ActiveCodes, ActiveCodes>(new ActiveCodes(), list2[i]));
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Builds the side-by-side HTML in the content field from reports[0] and reports[1], which
    /// CompareAtoB should already have flagged. The first pass renders every report-1 section, with
    /// matching report-2 parameters beside it and then that section's report-2-only parameters,
    /// followed by code and event tables built from the Arrange pairings. The second pass renders
    /// report-2 sections that no earlier match recorded. Rows flagged different get a yellow
    /// background.
    /// </summary>
    string GenerateHTMLfromComparedReports(List<ReportContent> reports)
    {
        // Only the section index list is reset here; AddedSubItemsIndexes is reset per section,
        // since parameter indexes only mean something within one section.
        AddedItemsIndexes.Clear();
        content = "<html> <head> <style> table { font-family: arial, sans-serif; border-collapse: collapse; width: 100%;background-color:white; }" +
            " td {vertical-align: top;border-right: solid thin;}, th { border: 1px solid #dddddd; text-align: left; padding: 8px; }" +
            " tr:nth-child(even) { border-top: solid thin;border-bottom: solid thin; } mark { background-color: orange; color: black; }</style> </head> <body>";
        var report1 = reports[0];
        var report2 = reports[1];
        content += "<table style=\"width: 100 % \">";
        content += "<tr>";
        content += "<th>";
        content += "<b>" + HtmlText(report1.serviceToolVersionNumber) + " </b><br/>";
        content += "<b>Product Status Report</b><br/>";
        // The creation time is shown as a parsed date when it parses and as the escaped raw text
        // when it does not.
        try
        {
            content += "<b>" + Convert.ToDateTime(report1.dataCreationLocaleTime) + " </b><br/>";

        }
        catch
        {
            content += "<b>" + HtmlText(report1.dataCreationLocaleTime) + " </b><br/>";

        }
        content += "<br/><br/>";
        content += "</th>";
        content += "<th></th>";
        content += "<th>";
        content += "<b>" + HtmlText(report2.serviceToolVersionNumber) + " </b><br/>";
        content += "<b>Product Status Report</b><br/>";
        try
        {
            content += "<b>" + Convert.ToDateTime(report2.dataCreationLocaleTime) + " </b><br/>";

        }
        catch
        {
            content += "<b>" + HtmlText(report2.dataCreationLocaleTime) + " </b><br/>";

        }
        content += "<br/><br/>";
        content += "</th>";
        content += "<th></th>";

        content += "</tr>";
        content += "</table>";
        for (int i = 0; i < report1.IdentificationDataList.Count; i++)
        {
            // Stays a blank section when report 2 has no section with this description, so the
            // code and event tables below are then paired against its lists instead.
            IdentificationData identificationData2 = new IdentificationData();
            content += "<b><mark>" + HtmlText(report1.IdentificationDataList[i].description) + "</mark></b>";
            AddedSubItemsIndexes.Clear();
            content += "<table style=\"width: 100 % \"> <tr> <th style=\"width:25%;\">Parameter</th>" +
                "<th style=\"width:25%;\">Value</th><th style=\"min-width:5;background-color:black\"></th>" +
                "<th style=\"width:25%;\">Parameter</th> <th style=\"width:25%;\">Value</th>" +
                "</tr>";
            for (int j = 0; j < report1.IdentificationDataList[i].ParameterDataList.Count; j++)
            {

                content += "<tr";
                if (report1.IdentificationDataList[i].ParameterDataList[j].different == true)
                {
                    content += " bgcolor=\"yellow\">";
                }
                else
                {
                    content += ">";
                }
                content += "<td style=\"width:25%;\">" + HtmlText(report1.IdentificationDataList[i].ParameterDataList[j].description) + "</td> <td style=\"width:25%;\">" + HtmlText(report1.IdentificationDataList[i].ParameterDataList[j].value) + " " + HtmlText(report1.IdentificationDataList[i].ParameterDataList[j].unit) + "</td>";
                content += "<td style=\"min-width:5;background-color:black\"></td>";

                // Writes the right-hand two cells of this row, and records which report-2 section
                // and parameter were used so they are not repeated.
                AddParametersFromReport2(report2, report1.IdentificationDataList[i].description, report1.IdentificationDataList[i].ParameterDataList[j].description);

                content += "</tr>";
            }
            // After the paired rows, lists the parameters of the first report-2 section with the
            // same description that were not placed beside a report-1 parameter, with blank cells
            // on the left.
            for (int j = 0; j < report2.IdentificationDataList.Count; j++)
            {
                if (report1.IdentificationDataList[i].description == report2.IdentificationDataList[j].description)
                {
                    identificationData2 = report2.IdentificationDataList[j];
                    for (int k = 0; k < report2.IdentificationDataList[j].ParameterDataList.Count; k++)
                    {
                        if (!AddedSubItemsIndexes.Contains(k))
                        {
                            content += "<tr";
                            if (report2.IdentificationDataList[j].ParameterDataList[k].different == true)
                            {
                                content += " bgcolor=\"yellow\">";
                            }
                            else
                            {
                                content += ">";
                            }
                            content += "<td style=\"width:25%;\"> </td> <td style=\"width:25%;\"> </td>";
                            content += "<td style=\"min-width:5;background-color:black\"></td>";
                            content += "<td style=\"width:25%;\">" + HtmlText(report2.IdentificationDataList[j].ParameterDataList[k].description) + "</td> <td style=\"width:25%;\">" + HtmlText(report2.IdentificationDataList[j].ParameterDataList[k].value) + " " + HtmlText(report2.IdentificationDataList[j].ParameterDataList[k].unit) + "</td>";
                            content += "</tr>";
                        }
                    }
                    break;
                }
            }
            content += " </table>";
            if (report1.IdentificationDataList[i].LoggedCodesList.Count > 0 || identificationData2.LoggedCodesList.Count > 0)
            {
                content += "<br/><br/>";
                content += "<b><mark>Logged Diagnostic Codes - " + HtmlText(report1.IdentificationDataList[i].description) + "</mark></b>";

                content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                    " <th>Occ.</th> <th>First</th> <th>Last</th><th style=\"min-width:5;background-color:black\"></th>" +
                    "<th>Code</th> <th>Description</th" +
                    "> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";
                // Pairs logged codes only with the single matching report-2 section held in
                // identificationData2, although CompareAtoB set the flags by searching every
                // section.
                var newOrderedList = ArrangeLoggedCodes(report1.IdentificationDataList[i].LoggedCodesList, identificationData2.LoggedCodesList);
                for (int j = 0; j < newOrderedList.Count; j++)
                {

                    content += "<tr";
                    // A row is highlighted if either side is flagged different. Placeholder
                    // entries from the Arrange methods are new objects, so Key is not null there,
                    // and the null test comes first so it is checked before Key.different.
                    if (newOrderedList[j].Key==null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                    {
                        content += " bgcolor=\"yellow\">";
                    }
                    else
                    {
                        content += ">";
                    }
                    content += "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.lastOccurrenceSHM) + "</td>" +
                        "<td style=\"min-width:5;background-color:black\"></td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.lastOccurrenceSHM) + "</td>";

                    content += "</tr>";
                }
                content += " </table>";

            }
            if (report1.IdentificationDataList[i].LoggedEventsList.Count > 0 || identificationData2.LoggedEventsList.Count > 0)
            {
                content += "<br/><br/>";
                content += "<b><mark>Logged Event Codes - " + HtmlText(report1.IdentificationDataList[i].description) + "</mark></b>";
                content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                    " <th>Occ.</th> <th>First</th> <th>Last</th><th style=\"min-width:5;background-color:black\"></th>" +
                    "<th>Code</th> <th>Description" +
                    "</th> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";
                var newOrderedList = ArrangeLoggedCodes(report1.IdentificationDataList[i].LoggedEventsList, identificationData2.LoggedEventsList);
                for (int j = 0; j < newOrderedList.Count; j++)
                {
                    content += "<tr";
                    if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                    {
                        content += " bgcolor=\"yellow\">";
                    }
                    else
                    {
                        content += ">";
                    }
                    content += "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                        "<td>" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.lastOccurrenceSHM) + "</td>" +
                        "<td style=\"min-width:5;background-color:black\"></td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.lastOccurrenceSHM) + "</td>";

                    content += "</tr>";
                }
                content += " </table>";
            }
            if (report1.IdentificationDataList[i].ActiveCodesList.Count > 0 || identificationData2.ActiveCodesList.Count > 0)
            {
                content += "<br/><br/>";
                content += "<b><mark>Active Diagnostic Codes - " + HtmlText(report1.IdentificationDataList[i].description) + " </mark></b>";

                content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                    "<th style=\"min-width:5;background-color:black\"></th>" +
                    "<th>Code</th> <th>Description</th></tr>";

                var newOrderedList = ArrangeActiveCodes(report1.IdentificationDataList[i].ActiveCodesList, identificationData2.ActiveCodesList);


                for (int j = 0; j < newOrderedList.Count; j++)
                {
                    content += "<tr";
                    if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                    {
                        content += " bgcolor=\"yellow\">";
                    }
                    else
                    {
                        content += ">";
                    }

                    content += "<td style=\"width: 25 %; \">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                        "<td style=\"width: 25 %; \">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                        "<td style=\"min-width:5;background-color:black\"></td>" +
                        "<td style=\"width: 25 %; \">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                        "<td style=\"width: 25 %; \">" + HtmlText(newOrderedList[j].Value.description) + "</td>";

                    content += "</tr>";
                }
                content += " </table>";

            }
            if (report1.IdentificationDataList[i].ActiveEventsList.Count > 0 || identificationData2.ActiveEventsList.Count > 0)
            {
                content += "<br/><br/>";
                content += "<b><mark>Active Event Codes - " + HtmlText(report1.IdentificationDataList[i].description) + "</mark></b>";
                content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                    "<th style=\"min-width:5;background-color:black\"></th>" +
                    "<th>Code</th> <th>Description</th></tr>";
                var newOrderedList = ArrangeActiveCodes(report1.IdentificationDataList[i].ActiveEventsList, identificationData2.ActiveEventsList);
                for (int j = 0; j < newOrderedList.Count; j++)
                {
                    content += "<tr";
                    if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                    {
                        content += " bgcolor=\"yellow\">";
                    }
                    else
                    {
                        content += ">";
                    }
                    content += "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                        "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                        "<td style=\"min-width:5;background-color:black\"></td>" +
                        "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                        "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>";

                    content += "</tr>";
                }
                content += " </table>";
            }
            content += "<br/><br/>";
        }
        // Second pass: report-2 sections whose index was not recorded during the first pass,
        // rendered with report 2 on the left and any matching report-1 parameters on the right.
        for (int i = 0; i < report2.IdentificationDataList.Count; i++)
        {
            if (!AddedItemsIndexes.Contains(i))
            {
                content += "<b><mark>" + HtmlText(report2.IdentificationDataList[i].description) + "</mark></b>";

                content += "<table style=\"width: 100 % \"> <tr> <th style=\"width:25%;\">Parameter</th>" +
    "<th style=\"width:25%;\">Value</th><th style=\"min-width:5;background-color:black\"></th>" +
    "<th style=\"width:25%;\">Parameter</th> <th style=\"width:25%;\">Value</th>" +
    "</tr>";
                for (int j = 0; j < report2.IdentificationDataList[i].ParameterDataList.Count; j++)
                {
                    content += "<tr";
                    if (report2.IdentificationDataList[i].ParameterDataList[j].different == true)
                    {
                        content += " bgcolor=\"yellow\">";
                    }
                    else
                    {
                        content += ">";
                    }
                    content += "<td style=\"width:25%;\">" + HtmlText(report2.IdentificationDataList[i].ParameterDataList[j].description) + "</td> <td style=\"width:25%;\">" + HtmlText(report2.IdentificationDataList[i].ParameterDataList[j].value) + " " + HtmlText(report2.IdentificationDataList[i].ParameterDataList[j].unit) + "</td>";
                    content += "<td style=\"min-width:5;background-color:black\"></td>";

                    // Here the arguments are reversed, so the right-hand cells come from report 1
                    // and the indexes recorded refer to report-1 sections and parameters.
                    AddParametersFromReport2(report1, report2.IdentificationDataList[i].description, report2.IdentificationDataList[i].ParameterDataList[j].description);

                    content += "</tr>";
                }
                content += " </table>";

                if (report2.IdentificationDataList[i].LoggedCodesList.Count > 0)
                {
                    content += "<br/><br/>";
                    content += "<b><mark>Logged Diagnostic Codes - " + HtmlText(report2.IdentificationDataList[i].description) + "</mark></b>";

                    content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                        " <th>Occ.</th> <th>First</th> <th>Last</th><th style=\"min-width:5;background-color:black\"></th>" +
                        "<th>Code</th> <th>Description</th" +
                        "> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";
                    // With an empty second list, the Arrange method emits only the entries flagged
                    // different, each paired with an empty placeholder, and report 2's entries
                    // appear in the left-hand columns.
                    var newOrderedList = ArrangeLoggedCodes(report2.IdentificationDataList[i].LoggedCodesList, new List<LoggedCodes>());
                    for (int j = 0; j < newOrderedList.Count; j++)
                    {
                        content += "<tr";
                        if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                        {
                            content += " bgcolor=\"yellow\">";
                        }
                        else
                        {
                            content += ">";
                        }
                       
                        content += "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.lastOccurrenceSHM) + "</td>" +
                        "<td style=\"min-width:5;background-color:black\"></td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.occurrenceCount) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.firstOccurrenceSHM) + "</td>" +
                        "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.lastOccurrenceSHM) + "</td>";


                        content += "</tr>";
                    }
                    content += " </table>";

                }
                if (report2.IdentificationDataList[i].LoggedEventsList.Count > 0)
                {
                    content += "<br/><br/>";
                    content += "<b><mark>Logged Event Codes - " + HtmlText(report2.IdentificationDataList[i].description) + "</mark></b>";
                    content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                        " <th>Occ.</th> <th>First</th> <th>Last</th><th style=\"min-width:5;background-color:black\"></th>" +
                        "<th>Code</th> <th>Description" +
                        "</th> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";
                    var newOrderedList = ArrangeLoggedCodes(report2.IdentificationDataList[i].LoggedEventsList, new List<LoggedCodes>());
                    for (int j = 0; j < newOrderedList.Count; j++)
                    {
                        content += "<tr";
                        if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                        {
                            content += " bgcolor=\"yellow\">";
                        }
                        else
                        {
                            content += ">";
                        }
                        content += "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.occurrenceCount) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.firstOccurrenceSHM) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Key.lastOccurrenceSHM) + "</td>" +
                            "<td style=\"min-width:5;background-color:black\"></td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.occurrenceCount) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.firstOccurrenceSHM) + "</td>" +
                            "<td style=\"width:10%;\">" + HtmlText(newOrderedList[j].Value.lastOccurrenceSHM) + "</td>";
                        content += "</tr>";
                    }
                    content += " </table>";
                }
                if (report2.IdentificationDataList[i].ActiveCodesList.Count > 0)
                {
                    content += "<br/><br/>";
                    content += "<b><mark>Active Diagnostic Codes - " + HtmlText(report2.IdentificationDataList[i].description) + " </mark></b>";

                    content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                           "<th style=\"min-width:5;background-color:black\"></th>" +
                           "<th>Code</th> <th>Description</th></tr>";

                    var newOrderedList = ArrangeActiveCodes(report2.IdentificationDataList[i].ActiveCodesList, new List<ActiveCodes>());


                    for (int j = 0; j < newOrderedList.Count; j++)
                    {
                        content += "<tr";
                        if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                        {
                            content += " bgcolor=\"yellow\">";
                        }
                        else
                        {
                            content += ">";
                        }
                        content += "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                            "<td style=\"min-width:5;background-color:black\"></td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>";
                        content += "</tr>";
                    }
                    content += " </table>";

                }
                if (report2.IdentificationDataList[i].ActiveEventsList.Count > 0)
                {
                    content += "<br/><br/>";
                    content += "<b><mark>Active Event Codes - " + HtmlText(report2.IdentificationDataList[i].description) + "</mark></b>";
                    content += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th>" +
                           "<th style=\"min-width:5;background-color:black\"></th>" +
                           "<th>Code</th> <th>Description</th></tr>";
                    var newOrderedList = ArrangeActiveCodes(report2.IdentificationDataList[i].ActiveEventsList, new List<ActiveCodes>());
                    for (int j = 0; j < newOrderedList.Count; j++)
                    {
                        content += "<tr";
                        if (newOrderedList[j].Key == null || newOrderedList[j].Key.different == true || newOrderedList[j].Value.different == true)
                        {
                            content += " bgcolor=\"yellow\">";
                        }
                        else
                        {
                            content += ">";
                        }
                        content += "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.code) + "</td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Key.description) + "</td>" +
                            "<td style=\"min-width:5;background-color:black\"></td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.code) + "</td>" +
                            "<td style=\"width:25%;\">" + HtmlText(newOrderedList[j].Value.description) + "</td>";

                        content += "</tr>";
                    }
                    content += " </table>";
                }
                content += "<br/><br/>";
            }
        }
        content += "</body></html>";
        return content;
    }


    /// <summary>
    /// Called by a report item's compare toggle. Ticking adds the report id; unticking removes
    /// matching ids. Compare is enabled only when exactly two ids are selected, so three ticks
    /// disable it again.
    /// </summary>
    public void EnableDisableCompare( ECMReportItem report)
    {
        if (report.selectedToCompare.isOn == true)
        {
            ReportsToCompareList.Add(report.id);
        }
        else
        {
            for (int i = 0; i < ReportsToCompareList.Count; i++)
            {
                if (ReportsToCompareList[i] == report.id)
                {
                    ReportsToCompareList.RemoveAt(i);
                }
            }
        }
        if (ReportsToCompareList.Count == 2)
        {
            CompareButton.interactable = true;
        }
        else
        {
            CompareButton.interactable = false;
        }
    }
    public void StartCompareProcess()
    {

        StartCoroutine(StartCompareProcessEnum());
    }
    /// <summary>
    /// Fetches each selected report by id in selection order, parses it, and passes the list to
    /// CompareProcess. The fetch does not check the token first, and GetReportContent returns the
    /// error text on failure, which then reaches the JSON parser.
    /// </summary>
    IEnumerator StartCompareProcessEnum()
    {
        LoadingScreen.SetActive(true);

        yield return new WaitForSeconds(0.1f);


        List < ReportContent > ReportsToCompareObjsList = new List<ReportContent>();
        for (int i = 0; i < ReportsToCompareList.Count; i++)
        {
            string reportJsonstring = GetReportContent(ReportsToCompareList[i]);
            ReportContent report = ConvertJsonStringToObj(reportJsonstring);
            ReportsToCompareObjsList.Add(report);

        }
        // CompareProcess reads indexes 0 and 1, so this relies on Compare being enabled only at
        // exactly two selections.
        CompareProcess(ReportsToCompareObjsList);
        SaveComparedReportsButton.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);

        LoadingScreen.SetActive(false);

    }
    /// <summary>
    /// Flags differences in both directions and renders the list. Because CompareAtoB changes the
    /// list elements in place, the HTML sees the flags, and report1 and report2 are the same
    /// objects as list items 0 and 1. The save button is then rebound to store this HTML with this
    /// pair.
    /// </summary>
    public void CompareProcess(List < ReportContent >ReportsToCompareObjsList)
    {
        var report1 = CompareAtoB(ReportsToCompareObjsList[0],ReportsToCompareObjsList[1]);

        var report2 = CompareAtoB(ReportsToCompareObjsList[1], ReportsToCompareObjsList[0]);
        string html=GenerateHTMLfromComparedReports(ReportsToCompareObjsList);
        ShowCompareResult(html);
        SaveComparedReportsButton.onClick.RemoveAllListeners();
        SaveComparedReportsButton.onClick.AddListener(() =>
        {
            StartCoroutine(SaveComparedReports(html, report1, report2));

        });
    }
    /// <summary>
    /// No local name exists here, so name resolves to the name of the GameObject this component is
    /// on, and that becomes the viewer title.
    /// </summary>
    void ShowCompareResult(string content)
    {
        htmlViewer.OpenHTML(content, name, "", "", "");
    }
    /// <summary>
    /// Null gives an empty string; anything else is turned to text and HTML-encoded, so characters
    /// such as &lt; and &amp; in report data display as text rather than being read as markup.
    /// </summary>
    static string HtmlText(object value)
    {
        return value == null ? "" : WebUtility.HtmlEncode(value.ToString());
    }
    /// <summary>
    /// Sets the different flag on report1's entries against report2 and returns report1. A
    /// parameter matches on the same section description and parameter description, and is flagged
    /// when its value differs or no match exists; for example, parameter P in section S with 10
    /// against 12 is flagged. Logged codes and events are matched by key in any section, with no
    /// section check. Active codes and events count as matching on key alone. Flags are only set
    /// here, never cleared.
    /// </summary>
    public ReportContent CompareAtoB(ReportContent report1, ReportContent report2)
    {
        foreach (var report1Section in report1.IdentificationDataList)
        {

            for (int i = 0; i < report1Section.ParameterDataList.Count; i++)
            {
                bool found = false;
                foreach (var report2Section in report2.IdentificationDataList)
                {
                    for (int j = 0; j < report2Section.ParameterDataList.Count; j++)
                    {

                        // Both descriptions must match, so a parameter that moved to a differently
                        // named section counts as missing.
                        if (report1Section.ParameterDataList[i].description == report2Section.ParameterDataList[j].description
                            &&report1Section.description== report2Section.description)
                        {
                            found = true;
                            if (report1Section.ParameterDataList[i].value == report2Section.ParameterDataList[j].value)
                            {
                            }
                            else
                            {
                                report1Section.ParameterDataList[i].different = true;
                            }
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    report1Section.ParameterDataList[i].different = true;
                }
            }
            for (int i = 0; i < report1Section.LoggedCodesList.Count; i++)
            {
                bool found = false;
                foreach (var report2Section in report2.IdentificationDataList)
                {
                    for (int j = 0; j < report2Section.LoggedCodesList.Count; j++)
                    {

                        if (report1Section.LoggedCodesList[i].code == report2Section.LoggedCodesList[j].code)
                        {
                            // The first entry with the same key in a section decides the result
                            // for that section: it matches only when the occurrence count and the
                            // first and last occurrence values are all equal. If it differs, found
                            // stays false and the search goes on in later sections, so a matching
                            // entry elsewhere still clears the flag.
                            if (report1Section.LoggedCodesList[i].occurrenceCount == report2Section.LoggedCodesList[j].occurrenceCount &&
                            report1Section.LoggedCodesList[i].firstOccurrenceSHM == report2Section.LoggedCodesList[j].firstOccurrenceSHM &&
                            report1Section.LoggedCodesList[i].lastOccurrenceSHM == report2Section.LoggedCodesList[j].lastOccurrenceSHM)
                            {
                                found = true;
                            }
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    report1Section.LoggedCodesList[i].different = true;
                }
            }
            for (int i = 0; i < report1Section.LoggedEventsList.Count; i++)
            {
                bool found = false;
                foreach (var report2Section in report2.IdentificationDataList)
                {
                    for (int j = 0; j < report2Section.LoggedEventsList.Count; j++)
                    {

                        if (report1Section.LoggedEventsList[i].code == report2Section.LoggedEventsList[j].code)
                        {
                            if (report1Section.LoggedEventsList[i].occurrenceCount == report2Section.LoggedEventsList[j].occurrenceCount &&
                           report1Section.LoggedEventsList[i].lastOccurrenceSHM == report2Section.LoggedEventsList[j].lastOccurrenceSHM &&
                           report1Section.LoggedEventsList[i].firstOccurrenceSHM == report2Section.LoggedEventsList[j].firstOccurrenceSHM)
                            {
                                found = true;
                            }
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    report1Section.LoggedEventsList[i].different = true;
                }
            }
            for (int i = 0; i < report1Section.ActiveCodesList.Count; i++)
            {
                bool found = false;
                foreach (var report2Section in report2.IdentificationDataList)
                {
                    for (int j = 0; j < report2Section.ActiveCodesList.Count; j++)
                    {

                        // Active entries match on key only; descriptions are not compared.
                        if (report1Section.ActiveCodesList[i].code == report2Section.ActiveCodesList[j].code)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    report1Section.ActiveCodesList[i].different = true;
                }
            }
            for (int i = 0; i < report1Section.ActiveEventsList.Count; i++)
            {
                bool found = false;
                foreach (var report2Section in report2.IdentificationDataList)
                {
                    for (int j = 0; j < report2Section.ActiveEventsList.Count; j++)
                    {

                        if (report1Section.ActiveEventsList[i].code == report2Section.ActiveEventsList[j].code)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                if (!found)
                {
                    report1Section.ActiveEventsList[i].different = true;
                }
            }
        }
        return report1;
    }
    /// <summary>
    /// Renders one report as HTML and opens it in the viewer: header, then for each section its
    /// parameters and any code, event, calibration, monitoring and tool configuration tables that
    /// have entries. Unlike the comparison view, the creation time is parsed here without a
    /// fallback.
    /// </summary>
    void ShowReportContent(ReportContent report,string name)
    {


        string html = "<html> <head> <style> table { font-family: arial, sans-serif; border-collapse: collapse; width: 100%; } td, th { border: 1px solid #dddddd; text-align: left; padding: 8px; } tr:nth-child(even) { background-color: #dddddd; } mark { background-color: orange; color: black; }</style> </head> <body>";

        html += "<b>" + HtmlText(report.serviceToolVersionNumber) + " </b><br/>";
        html += "<b>Product Status Report</b><br/>";
        html += "<b>" + Convert.ToDateTime(report.dataCreationLocaleTime) + " </b><br/>";
        html += "<br/><br/>";
        for (int i = 0; i < report.IdentificationDataList.Count; i++)
        {
            html += "<b><mark>" + HtmlText(report.IdentificationDataList[i].description) + "</mark></b>";
            html += "<table style=\"width: 100 % \"> <tr> <th>Parameter</th> <th>Value</th></tr>";
            for (int j = 0; j < report.IdentificationDataList[i].ParameterDataList.Count; j++)
            {
                html += " <tr> <td>" + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].description) + "</td> <td>" + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].value) + " " + HtmlText(report.IdentificationDataList[i].ParameterDataList[j].unit) + "</td></tr>";
            }
            html += " </table>";
            if (report.IdentificationDataList[i].LoggedCodesList.Count > 0)
            {
                html += "<br/><br/>";
                // The operating hours in this heading come from the JSON path; for a section that
                // had no logged codes, the value was never set.
                html += "<b><mark>Logged Diagnostic Codes [ Total Operating Hours = " + HtmlText(report.IdentificationDataList[i].TotalOperatingHours) + "] </mark></b>";
                html += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].LoggedCodesList.Count; j++)
                {
                    Debug.Log(report.IdentificationDataList[i].LoggedCodesList[j].lastOccurrenceSHM);
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].LoggedCodesList[j].code) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedCodesList[j].description) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedCodesList[j].occurrenceCount) + " </td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedCodesList[j].firstOccurrenceSHM) + " </td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedCodesList[j].lastOccurrenceSHM) + " </td>";
                    html += "</tr>";
                }
                html += " </table>";
            }
            if (report.IdentificationDataList[i].LoggedEventsList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Logged Event Codes [ Total Operating Hours = " + HtmlText(report.IdentificationDataList[i].TotalOperatingHours) + "] </mark></b>";

                html += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th> <th>Occ.</th> <th>First</th> <th>Last</th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].LoggedEventsList.Count; j++)
                {
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].LoggedEventsList[j].code) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedEventsList[j].description) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedEventsList[j].occurrenceCount) + " </td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedEventsList[j].firstOccurrenceSHM) + " </td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].LoggedEventsList[j].lastOccurrenceSHM) + " </td>";
                    html += "</tr>";
                }
                html += " </table>";

            }
            if (report.IdentificationDataList[i].ActiveCodesList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Active Diagnostic Codes - " + HtmlText(report.IdentificationDataList[i].description) + " </mark></b>";

                html += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].ActiveCodesList.Count; j++)
                {
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].ActiveCodesList[j].code) + "</td>" +
                    "<td>" + HtmlText(report.IdentificationDataList[i].ActiveCodesList[j].description) + "</td>";


                    html += "</tr>";
                }
                html += " </table>";
            }
            if (report.IdentificationDataList[i].ActiveEventsList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Active Event Codes - " + HtmlText(report.IdentificationDataList[i].description) + "</mark></b>";
                html += "<table style=\"width: 100 % \"> <tr> <th>Code</th> <th>Description</th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].ActiveEventsList.Count; j++)
                {
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].ActiveEventsList[j].code) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].ActiveEventsList[j].description) + "</td>";
                    html += "</tr>";
                }
                html += " </table>";

            }
            if (report.IdentificationDataList[i].CalibrationStatusList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Calibration Status - " + HtmlText(report.IdentificationDataList[i].description) + "</mark></b>";

                html += "<table style=\"width: 100 % \"> <tr> <th>Calibration</th> <th>Status</th> <th>Last Successful Completion</ th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].CalibrationStatusList.Count; j++)
                {
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].CalibrationStatusList[j].description) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].CalibrationStatusList[j].status) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].CalibrationStatusList[j].lastSuccessfulCompletion) + "</td>";

                    html += "</tr>";
                }
                html += " </table>";

            }
            if (report.IdentificationDataList[i].MonitoringSystemDataList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Monitoring System - " + HtmlText(report.IdentificationDataList[i].description) + "</mark></b>";
                html += "<br/>";

                for (int j = 0; j < report.IdentificationDataList[i].MonitoringSystemDataList.Count; j++)
                {

                    html += "<b>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].description) + " </b>";
                    html += "<br/>";
                    for (int k = 0; k < report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList.Count; k++)
                    {


                        html += "<b>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].description) + " </b>";
                        html += "<br/>";

                        html += "<table style=\"width: 100 % \"> <tr> <th>Description</th> <th>Value</th> <th>Delay time</ th></tr>";
                        for (int l = 0; l < report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList.Count; l++)
                        {
                            html += "<tr>";
                            html += "<td>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList[l].description) + "</td>" +
                                "<td>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList[l].value) + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList[l].unit) + " </td>" +
                                "<td>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList[l].delayTime) + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].QualificationMonitoringSystemDataList[l].unit) + " </td>";
                            html += "</tr>";

                        }
                        html += " </table>";
                        html += "<br/>";


                        // Each packet gets a single action row: the action description followed by
                        // two blank cells.
                        html += "<table style=\"width: 100 % \"> <tr> <th>Action</th> <th>Parameter</th> <th>Value</th></tr>";


                        html += "<tr>";
                        html += "<td>" + HtmlText(report.IdentificationDataList[i].MonitoringSystemDataList[j].PacketMonitoringSystemDataList[k].ActionMonitoringSystemDataList.description) +
                            "</td>" +
                            "<td>" + " </td>" +
                            "<td>" + " </td>";

                        html += "</tr>";



                        html += " </table>";
                        html += "<br/>";
                    }


                }
            }
            if (report.IdentificationDataList[i].ToolConfigurationList.Count > 0)
            {
                html += "<br/><br/>";
                html += "<b><mark>Tool Configuration - " + HtmlText(report.IdentificationDataList[i].description) + "</mark></b>";
                html += "<table style=\"width: 100 % \"> <tr> <th>Description</th> <th>Value</th> <th>Unit</th></tr>";

                for (int j = 0; j < report.IdentificationDataList[i].ToolConfigurationList.Count; j++)
                {
                    html += "<tr>";
                    html += "<td>" + HtmlText(report.IdentificationDataList[i].ToolConfigurationList[j].description) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].ToolConfigurationList[j].value) + "</td>" +
                        "<td>" + HtmlText(report.IdentificationDataList[i].ToolConfigurationList[j].unit) + "</td>";

                    html += "</tr>";
                }
                html += " </table>";

            }
           



            html += "<br/><br/>";
        }

        html += "</body></html>";

        htmlViewer.OpenHTML(html,name, "", "", "");
    }

    /// <summary>
    /// Empties the date Text last given to AssignCurrentDate.
    /// </summary>
    public void ClearDate()
    {
        CurrentDateText.text = "";
    }
    /// <summary>
    /// Remembers which date Text the next ClearDate call should empty.
    /// </summary>
    public void AssignCurrentDate(Text dateText)
    {
        CurrentDateText = dateText;
    }

    /// <summary>
    /// Builds the search URL from the serial field and the date fields, sends the request with the
    /// subscription key and bearer token, and waits for the reply. It returns the reply body on
    /// success, or the literal "error" on failure after showing ErrorMsg. The date range runs from
    /// the start of the 'from' day to 23:59 on the 'to' day, with results newest first from offset
    /// 0.
    /// </summary>
    public string GetEcmReportsList()
    {
        
        Dictionary<string, string> headers = new Dictionary<string, string>();
        string from = timeFrom.text;
        string to = timeTo.text;
        
        headers["Ocp-Apim-Subscription-Key"] = Key;
        headers["Authorization"] = "Bearer " + Token.UserToken;
        var prefixIndex = MachineInfo.prefix.IndexOf("-");
        var sn = SNField.text;
        // A serial shorter than 8 characters is padded to 8: the first three characters are kept
        // and zeros are inserted before the rest so that it takes 5 characters. Example: "ABC12"
        // has 2 trailing characters, so 3 zeros are added, giving "ABC00012". Indexing sn[2]
        // requires at least three characters.
        if (sn.Length < 8)
        {
            String prefix = "";
            prefix = sn[0].ToString() + sn[1].ToString()+ sn[2].ToString();
            int length = 5 - (sn.Length-3);
            
            for (int i = 0; i < length; i++)
            {
                prefix += "0";
            }
            for (int i = 3; i < sn.Length; i++)
            {
                prefix += sn[i].ToString();
            }
            sn = prefix;
        }
        string urlGetEcmReports = APIDomains.DevcatcomDomain + "/assetManagement/ecmReports/?make=CAT&serialNumber=" + sn + "&type=PSR";
        // An empty 'from' date becomes six months before now, as year-month-day with the month and
        // day zero-padded to two digits, for example month 3 becomes "03".
        if(from=="")
        {
            DateTime currentDate = DateTime.Now.AddMonths(-6);
            string month = currentDate.Month.ToString();
            if (month.Length < 2)
            {
                month = "0" + month;
            }
            string day = currentDate.Day.ToString();
            if (day.Length < 2)
            {
                day = "0" + day;
            }
            from = currentDate.Year + "-" + month + "-" + day;
        }
        // An empty 'to' date becomes today, in the same zero-padded year-month-day form.
        if (to == "")
        {
            DateTime currentDate = DateTime.Now;
            string month = currentDate.Month.ToString();
            if (month.Length < 2)
            {
                month = "0" + month;
            }
            string day = currentDate.Day.ToString();
            if (day.Length < 2)
            {
                day = "0" + day;
            }
            to = DateTime.Now.Year + "-" + month + "-" + day;
        }
        urlGetEcmReports += "&startTime=" + from + "T00:00:00.000Z&endTime=" + to + "T23:59:00.000Z&sortBy=generatedTime&orderBy=DESC&offset=0";
        Debug.Log(urlGetEcmReports);
        // A GET with the extra headers, since the post data is null.
        WWW request = new WWW(urlGetEcmReports, null, headers);
       
        // wait until the request is done
        while (!request.isDone) { }
        // On success any earlier error message is hidden. On failure, "Not Found" is set only for
        // not-found errors; for other errors ErrorMsg is shown with whatever text it already had.
        if (request.error == null)
        {
            ErrorMsg.gameObject.SetActive(false);

            return request.text;
        }
        else
        {
            if (request.error.ToLower().Contains("not found") || request.error.ToLower().Contains("404 not found") ){
                ErrorMsg.text = "Not Found";
            }
            ErrorMsg.gameObject.SetActive(true);

            Debug.Log(request.error);
            return "error";
        }
    }
    /// <summary>
    /// Fetches one report's full content by id and returns the reply body. On failure it returns
    /// the error text itself rather than a marker, so callers cannot tell the two apart before
    /// parsing.
    /// </summary>
    public string GetReportContent(String id)
    {


        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Ocp-Apim-Subscription-Key"] = Key;
        headers["Authorization"] = "Bearer " + Token.UserToken;
        var prefixIndex = MachineInfo.prefix.IndexOf("-");
        var sn = SNField.text;

        String urlGetEcmReportsContent = APIDomains.DevcatcomDomain + "/assetManagement/ecmReports/" + id + "/recreation";
        WWW request = new WWW(urlGetEcmReportsContent, null, headers);

        // wait until the request is done
        while (!request.isDone) { }
        if (request.error == null)
        {
            ErrorMsg.gameObject.SetActive(false);

            return request.text;
        }
        else
        {
            // Only a not-found error changes the message text; other errors show ErrorMsg with its
            // earlier text.
            if (request.error.ToLower().Contains("not found") )
            {
                ErrorMsg.text = "Report is Not Found";
            }
            ErrorMsg.gameObject.SetActive(true);

            Debug.Log(request.error);
            return request.error;
        }


    }
    /// <summary>
    /// Asks the back end whether the current bearer token is valid. It returns true only when the
    /// request succeeds and the body equals "true", ignoring letter case; any other body or a
    /// request error returns false.
    /// </summary>
    public bool CheckIfTokenValid()
    {
        var url = APIDomains.BackEndDomain + "/api/v1/generic/validateuser";
        Dictionary<string, string> headers = new Dictionary<string, string>();
            
        headers["Authorization"] = "Bearer " + Token.UserToken;
        
        // Call the web service
        WWW request = new WWW(url, null, headers);
        // Spins until the request reports done, so the caller gets an answer before it decides
        // between searching, refreshing or showing the session-expired screen.
        while (!request.isDone) { }
        Debug.Log(request.text);
        if (request.error == null)
        {
            if (request.text.ToLower()=="true")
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

    public void ShowSavedComparedReports()
    {
        
        StartCoroutine(ShowSavedComparedReportsEnum());
    }
    /// <summary>
    /// Loads every stored comparison from the local table into a list and rebuilds the
    /// saved-comparisons UI from it.
    /// </summary>
    IEnumerator ShowSavedComparedReportsEnum()
    {
        LoadingScreen.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        var table = Login.SQLiteManager.db.Table<ComparedECMReports>();

        List<ComparedECMReports> comparedECMReports = new List<ComparedECMReports>();
        foreach (var row in table)
        {
            Debug.Log(row.ID);
            comparedECMReports.Add(row);
        }
        ShowComparedReportsList(comparedECMReports);
        LoadingScreen.SetActive(false);
        yield return new WaitForSeconds(0.1f);
    }
    /// <summary>
    /// Deletes the row from the local table, then reloads the whole saved list so the removed entry
    /// disappears from the UI.
    /// </summary>
    void DeleteComparedReportItem(ComparedECMReports report)
    {
        Login.SQLiteManager.db.Delete(report);
        ShowSavedComparedReports();
    }
    /// <summary>
    /// Uses the OAuth 2.0 refresh-token grant as a form-encoded POST. On success it stores the new
    /// access and refresh tokens in Token and persists them, with the user and cookies, through
    /// InsertUpdate, so later requests and later sessions use the new pair. Any request error
    /// returns false and leaves the stored tokens unchanged.
    /// </summary>
    public bool RefreshToken()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Content-Type"] = "application/x-www-form-urlencoded";
        string url = Login.LoginDomain + "/as/token.oauth2";
        byte[] formData = System.Text.Encoding.UTF8.GetBytes("grant_type=refresh_token" + "&refresh_token=" + Token.RefreshUserToken + "&scope=openid%20profile");
        // Call the web service
        WWW request = new WWW(url, formData, headers);
        while (!request.isDone) { }
        if (request.error == null)
        {
            var jsonObj = JSON.Parse(request.text);
            Token.UserToken = (string)jsonObj["access_token"];
            Token.RefreshUserToken = (string)jsonObj["refresh_token"];
            
            Tokens tokens = new Tokens();
            tokens.CWSuser = Token.cwsUser;
            tokens.token = Token.UserToken;
            tokens.refreshToken = Token.RefreshUserToken;
            tokens.cookies = Token.cookies;
            Login.SQLiteManager.InsertUpdate(tokens);
            return true;
        }
        else
        {
            Debug.Log("error " + request.error);

            return false;
        }
    }
    /// <summary>
    /// Checks or refreshes the token like Search, then starts the upload coroutine; if both checks
    /// fail, only the session-expired screen appears.
    /// </summary>
    public void UploadReport()
    {
        if (CheckIfTokenValid() || RefreshToken())
        {
            StartCoroutine(UploadReportEnum());
        }
        else
        {
            SessionExpiredScreen.SetActive(true);
        }
    }
    /// <summary>
    /// Starts the upload and does not wait for it, so this coroutine ends after the second wait
    /// while the request carries on. LoadingScreen is hidden later, inside UploadToServerAsync,
    /// once a reply has been read.
    /// </summary>
    IEnumerator UploadReportEnum()
    {
        LoadingScreen.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        UploadToServerAsync(FileToUpload);
        yield return new WaitForSeconds(0.1f);

    }

    /// <summary>
    /// Posts the chosen file as multipart form data with the bearer token and subscription key, and
    /// sends the type metadata both as a content header and in the query string. The part is named
    /// after the file: the text after the last slash or backslash, so "reports/psr1.xml" becomes
    /// "psr1.xml". A reply containing an "id" key counts as success; any other reply body is shown
    /// as the message.
    /// </summary>
    async Task<System.Collections.IEnumerator> UploadToServerAsync(String path)
    {
        using (var formContent = new MultipartFormDataContent())
        {
            formContent.Headers.ContentType.MediaType = "multipart/form-data";

            // The metadata is added as a header on the whole multipart body, in addition to the
            // query string parameter on the URL.
            formContent.Headers.Add("metadata", "{\"type\":\"psr\"}");
            int slashIndex = path.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            int endIndex = path.Length;
            string fileName = path.Substring(slashIndex, endIndex - slashIndex);
            Debug.Log(fileName);

            Stream fileStream =File.OpenRead(path);
            
            formContent.Add(new StreamContent(fileStream), fileName, fileName);
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Token.UserToken);
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", Key);
                try
                {
                    var message = await client.PostAsync(APIDomains.DevcatcomDomain + "/assetManagement/ecmReports/content?metadata={\"type\":\"psr\"}", formContent);
                    String res = await message.Content.ReadAsStringAsync();
                    // Success is judged by finding the text {"id": in the reply body, not by the
                    // HTTP status code.
                    if (res.Contains("{\"id\":"))
                    {
                        ErrorMsg.text = "The Report Uploaded Successfully";
                    }
                    else
                    {
                        ErrorMsg.text = res;
                    }
                    ErrorMsg.gameObject.SetActive(true);

                    LoadingScreen.SetActive(false);
                    Debug.Log(await message.Content.ReadAsStringAsync());
                }
                catch (Exception e)
                {
                    
                    throw e;
                }
            }
            fileStream.Dispose();
        }
        // The returned value is null; UploadReportEnum calls this method without reading its
        // result.
        return null;
    }
}

/*
 * Covers service reports from both sides: reports kept in the local SQLite table
 * ServiceReportLibrary2, and reports kept by the reports server and read through
 * ServiceReportsOnlineViewer. Guided builds a guided report with one step, one part, a step photo
 * and a report photo. TwoLocalReports saves that report offline next to an unguided one, and
 * ReadAnIE opens a downloaded machine's manual so an unguided item exists. The tests then check
 * listing, search, deletion, email, PDF, CSV export, upload and retry by comparing UI text,
 * database rows and the JSON files the server keeps in its state directory.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceReportTests
{
    /// <summary>
    /// The photo comes from the server's default data directory. Its Base64 text is the content of
    /// each attachment, so uploads, emails and PDFs can be compared against it.
    /// </summary>
    static readonly string Photo = Path.Combine(StandIn.StandInServer.DefaultDataDir, "servicereports", "photo.png");
    static readonly string PhotoBase64 = Convert.ToBase64String(File.ReadAllBytes(Photo));

    /// <summary>The D6T (GZB00123) with its operation manual downloaded, its page open, "Engine Oil Level - Check" read.</summary>
    static void ReadAnIE(PlayerHost host)
    {
        host.Wait(6);
        TestHost.Download(host, 1, "123", 3);
        // After the download, the OMM section opens, and three clicks in the first grid move down
        // to the IE. Each click picks a row by its place in creation order.
        host.Run("call EBook2.ChooseTheSection OMM");
        host.Run("click \"EBook2.grids[0]/Content/0(Clone)\"");
        host.Run("click \"EBook2.grids[0]/Content/0(Clone)#2\"");
        host.Run("click \"EBook2.grids[0]/Content/0(Clone)#1\"");
    }

    /// <summary>
    /// Builds a quoted path to the n-th named part of the unguided item. Callers trim the quotes
    /// when they need the bare path, or append a component and method name inside them.
    /// </summary>
    static string Item(string part, int n = 1) => "\"ServiceReportsManager.UnguidedScrollList/ServiceReportsManager.UnguidedItem(Clone)/UnguidedServiceServiceReportItem." + part + "#" + n + "\"";

    static ServiceReportLibrary2 Row(bool completed) =>
        Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => x.Completed == completed).FirstOrDefault();

    static ServiceReport Guided(string step, string result)
    {
        // The report carries two photos, one on the step and one on the report itself, which is
        // why the email later has two attachments and the PDF two images. The code parts 36, 110
        // and 3 appear as [36-110-3] in lists and as 36_110_3 in PDF names.
        var r = new ServiceReport { SerialNumber = "GZB00123", DealerCode = "D140", Type = "CID", Guided = true, RepairNotes = "Sensor replaced",
            DiagnosticDescription = "Coolant temperature sensor", DiagnosticCode = new ServiceReport.DiagnosticCodeClass("36", "110", "3") };
        r.PartResolution.Add(new ServiceReport.PartResolutionClass("Sensor 264-4297"));
        r.GuidedSteps.Add(new ServiceReport.GuidedStepsClass(step, result, "5.1 V"));
        r.GuidedSteps[0].FileReferences.Add(new ServiceReport.FileReferencesClass(PhotoBase64));
        r.FileReferences.Add(new ServiceReport.FileReferencesClass(PhotoBase64));
        return r;
    }

    /// <summary>Offline on GZB00123: a guided report of an excel machine (its steps are texts) and an unguided one with a photo.</summary>
    static ServiceReportsManager TwoLocalReports(PlayerHost host)
    {
        host.Wait(3); // the main screen has its catalogue, then the network goes
        Application.internetReachability = NetworkReachability.NotReachable;
        // MachineInfo's prefix and sn set the machine the reports belong to: GZB plus 00123 shows
        // as GZB00123 in the rows.
        MachineInfo.prefix = "GZB"; MachineInfo.sn = "00123";
        var reports = host.Get<ServiceReportsManager>();
        reports.SaveReport(Guided("Measure the voltage.\nAt the connector.", "Result: OK - Replace the sensor."), true, true, false, true);
        reports.AddNewItemToUnguiedList("Engine Oil Level - Check", "i07100007", "SEBU9010", "OMM", "Topped up",
            new System.Collections.Generic.List<ServiceReport.FileReferencesClass> { new ServiceReport.FileReferencesClass(PhotoBase64) }, "12/01/2026 10:00:00");
        // Typing a title and calling CheckTitleForUnguided saves the unguided item as a report
        // named 'Oil check'.
        host.Run("type ServiceReportsManager.UnguidedTitle Oil check");
        host.Run("call ServiceReportsManager.CheckTitleForUnguided @ServiceReportsManager.UnguidedTitle");
        // ListAllReports builds the local list, and two seconds let its rows appear.
        host.Run("call ServiceReportsManager.ListAllReports");
        host.Wait(2);
        return reports;
    }

    /// <summary>
    /// Returns the text of the first child of the i-th row clone of the local list, where #1 is the
    /// first row.
    /// </summary>
    static string RowText(PlayerHost host, int i) => host.Find("ServiceReportsManager.AllReportsScrollList/0(Clone)#" + i).transform.GetChild(0).GetComponent<Text>().text;

    [Fact]
    public void UnguidedReportKeepsTheIEsReadWithNotesAndPhotosAcrossARestartAndIsSavedUnderATitle()
    {
        string data;
        using (var host = TestHost.AtLogin())
        {
            data = host.DataDir;
            ReadAnIE(host);
            host.Run("call ServiceReportsManager.ShowHideServiceReportPanel");
            host.Run("type " + Item("notes") + " Oil topped up");
            // SaveUnguidedReport false keeps the report unfinished, as a row whose Completed is
            // false.
            host.Run("call ServiceReportsManager.SaveUnguidedReport false");
            // The appended ':ImagesListManager.LoadImage' calls that component's method on the
            // item's images list.
            host.Run("call " + Item("imagesList").TrimEnd('"') + ":ImagesListManager.LoadImage\"");
            host.Run("click LoadImageModule.FromCamera");
            host.Run("pick cancel"); // the camera is closed without a picture: no photo, no fault
            Assert.Null(Debug.LastException);
            // Two photos come from the camera, and the unfinished report is saved holding both.
            for (int i = 0; i < 2; i++)
            {
                host.Run("call " + Item("imagesList").TrimEnd('"') + ":ImagesListManager.LoadImage\"");
                host.Run("click LoadImageModule.FromCamera");
                host.Run("pick " + Photo);
            }
            var step = JsonUtility.FromJson<ServiceReport>(Row(false).Report).UnGuidedSteps.Single();
            Assert.Equal(("Engine Oil Level - Check", "SEBU9010", "i07100007", "OMM", "Oil topped up", 2),
                (step.IETitle, step.MediaNumber, step.IE, step.InfoType, step.ActionNote, step.FileReferences.Count));
        }
        // The restart runs offline on the same data: the machine opens from its saved row, and the
        // panel rebuilds the unfinished item.
        using (var host = TestHost.AtLogin(data, o => o.Offline = true))
        {
            host.Wait(6);
            host.Run("click \"MachinesManagerModule.DownloadMachinesLists/0(Clone)\"");
            host.Wait(3);
            host.Run("call ServiceReportsManager.ShowHideServiceReportPanel");
            // The item title joins the IE title, the media number in brackets, the info type and
            // the IE id in brackets.
            Assert.StartsWith("Engine Oil Level - Check (SEBU9010) OMM (i07100007)", host.Find(Item("title").Trim('"')).GetComponent<Text>().text);
            Assert.Equal("Oil topped up", host.Find(Item("notes").Trim('"')).GetComponent<InputField>().text);
            Assert.Single(JsonUtility.FromJson<ServiceReport>(Row(false).Report).UnGuidedSteps); // the restored photos saved no partial list
            Assert.True(host.Find("ServiceReportsManager.SaveUnguidedReportButton").GetComponent<Button>().interactable);
            var photos = host.Find(Item("imagesList").Trim('"')).GetComponent<ImagesListManager>();
            // Clicking the second image opens it in a web view. Remove then drops the image shown,
            // and the photo left keeps its button.
            host.Run("click \"ImagesListManager.ImagesList/ImagesListManager.ImageIcon(Clone)#2\"");
            Assert.True(host.Find("ImagesListManager.WebViewMobile(Clone)").GetComponent<UniWebView>().Visible);
            host.Run("click \"ServiceReportsManager.UnguidedItem(Clone)/UnguidedServiceServiceReportItem.imagesList/ImagesListManager.RemoveImageButton\"");
            Assert.True(photos.ImagesBytes.Single().ButtonObj != null); // the one removed is the one shown

            // SaveUnguidedReport true first asks for a title. An empty title keeps the prompt open
            // and writes no completed row.
            host.Run("call ServiceReportsManager.SaveUnguidedReport true");
            var ask = host.Find("ServiceReportsManager.AskForUnguidedTitle");
            Assert.True(ask.activeSelf);
            host.Run("call ServiceReportsManager.CheckTitleForUnguided @ServiceReportsManager.UnguidedTitle"); // empty: refused
            Assert.True(ask.activeSelf);
            Assert.Null(Row(true));
            host.Run("type ServiceReportsManager.UnguidedTitle Oil check");
            host.Run("call ServiceReportsManager.CheckTitleForUnguided @ServiceReportsManager.UnguidedTitle");
            // With a title, the finished report holds one photo, the unfinished row is removed,
            // the saved message shows and the item leaves the panel.
            var saved = JsonUtility.FromJson<ServiceReport>(Row(true).Report);
            Assert.Equal(("Oil check", 1), (saved.ReportTitle, saved.UnGuidedSteps.Single().FileReferences.Count));
            Assert.Null(Row(false));
            Assert.True(host.Find("ServiceReportsManager.TheUnguidedReportHasBeenSavedMsg").activeSelf);
            Assert.Null(host.Find("ServiceReportsManager.UnguidedItem(Clone)"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AnUnfinishedReportOlderThanSevenDaysIsDropped()
    {
        using (var host = TestHost.AtLogin())
        {
            MachineInfo.prefix = "GZB"; MachineInfo.sn = "00123";
            var old = new ServiceReportLibrary2();
            // An unfinished row dated eight days back is past the seven-day limit, so
            // UpdateUnfinishedUnguidedList deletes it.
            old.SetValue("old", JsonUtility.ToJson(new ServiceReport()), false, true, true, DateTime.Now.AddDays(-8).ToString(), "", "GZB00123", false);
            Login.SQLiteManager.InsertUpdate(old);
            host.Get<ServiceReportsManager>().UpdateUnfinishedUnguidedList();
            Assert.Null(Row(false));
        }
    }

    [Fact]
    public void LocalReportsAreListedSearchedOpenedAndDeleted()
    {
        using (var host = TestHost.AtLogin())
        {
            TwoLocalReports(host);
            // An unguided row shows its serial and title; a guided row shows its serial, code and
            // date. Here the unguided report is listed first.
            Assert.Equal("<b>SN:</b>GZB00123   <b>Title:</b>Oil check", RowText(host, 1));
            Assert.StartsWith("<b>SN:</b>GZB00123  <b>Code:</b>[36-110-3]   <b>Date:</b>", RowText(host, 2));
            host.Run("click \"ServiceReportsManager.AllReportsScrollList/0(Clone)#2\"");
            // Only the first line of the step text is shown, and the result's 'Result:' prefix
            // gives way to the label, keeping its space: 'Result: OK - Replace the sensor.' shows
            // as ' OK - Replace the sensor.'.
            Assert.Equal("<b>Step: </b>Measure the voltage.\n<b>Result: </b> OK - Replace the sensor.\n<b>Observed: </b>5.1 V\n<b>Step's Attachments: </b>",
                host.Find("ReportSteps/ServiceReportsManager.StepObj(Clone)").GetComponent<Text>().text);
            Assert.Equal("<b>Part(s) Resolution: </b>Sensor 264-4297", host.Find("ServiceReportsManager.partsList").GetComponent<Text>().text);
            Assert.Equal("<b>Repair Notes: </b>Sensor replaced", host.Find("ServiceReportsManager.repairNotes").GetComponent<Text>().text);
            // The report's own photo opens in the image viewer with a web view, and
            // CloseImageViewer removes that web view.
            host.Run("click \"MainAttachments/0(Clone)\"");
            Assert.True(host.Find("ServiceReportsManager.ImagesViewer").activeSelf);
            Assert.True(host.Find("ServiceReportsManager.MobileBrowser(Clone)").GetComponent<UniWebView>().Visible);
            host.Run("call ServiceReportsManager.CloseImageViewer");
            Assert.Null(host.Find("ServiceReportsManager.MobileBrowser(Clone)"));

            host.Run("click \"ServiceReportsManager.AllReportsScrollList/0(Clone)\"");
            Assert.StartsWith("<b>Step 1: </b>Engine Oil Level - Check SEBU9010 (i07100007) <b>Date: </b>12/01/2026 10:00:00\n<b>Notes: </b>Topped up",
                host.Find("ReportSteps/ServiceReportsManager.StepObj(Clone)").GetComponent<Text>().text);
            var rows = host.Find("ServiceReportsManager.AllReportsScrollList").transform;
            // 'code' leaves only the guided row shown. Typing an empty value and searching again
            // shows both rows.
            host.Run("type ServiceReportsManager.SearchField code");
            host.Run("call ServiceReportsManager.SearchInReports @ServiceReportsManager.SearchField");
            Assert.Equal((false, true), (rows.GetChild(1).gameObject.activeSelf, rows.GetChild(2).gameObject.activeSelf));
            host.Run("type ServiceReportsManager.SearchField \"\"");
            host.Run("call ServiceReportsManager.SearchInReports @ServiceReportsManager.SearchField");
            // Child 1 of a row asks for confirmation, and YesDeleteReport removes the report from
            // the table and the list.
            host.Run("click \"ServiceReportsManager.AllReportsScrollList/0(Clone)/1\"");
            Assert.True(host.Find("ServiceReportsManager.AreYouSureDeleteMsg").activeSelf);
            host.Run("click ServiceReportsManager.YesDeleteReport");
            host.Wait(2);
            Assert.Single(Login.SQLiteManager.db.Table<ServiceReportLibrary2>());
            // The list is rebuilt, so the guided report is now row 1.
            Assert.StartsWith("<b>SN:</b>GZB00123  <b>Code:</b>", RowText(host, 1));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void EmailAndPdfOfAReportCarryItsTextAndImages()
    {
        using (var host = TestHost.AtLogin())
        {
            TwoLocalReports(host);
            host.Run("click \"ServiceReportsManager.AllReportsScrollList/0(Clone)#2\"");
            host.TakeOutput();
            // The mail text is what the host prints for the email. Step, result and observed value
            // are separated by ' \n\n'.
            string mail = host.Run("click ServiceReportsManager.EmailButton");
            Assert.Contains("subject: GZB00123 Service Report", mail);
            Assert.Contains("Step: Measure the voltage. \n\nResult:  OK - Replace the sensor. \n\nObserved: 5.1 V", mail);
            Assert.Contains("Part(s) Resolution: Sensor 264-4297", mail);
            // 13 is the length of 'attachments: '. What follows is a ', '-separated list of files,
            // one for each photo in the report.
            var attachments = mail.Substring(mail.IndexOf("attachments: ") + 13).Trim().Split(", ");
            Assert.Equal(2, attachments.Length);
            Assert.All(attachments, a => Assert.Equal(File.ReadAllBytes(Photo), File.ReadAllBytes(a)));

            string shown = host.Run("click ServiceReportsManager.PdfDownloadButton");
            // The PDF name joins the serial and the three code parts with underscores.
            Assert.Contains("java.io.File(\"/pdfs/GZB00123_36_110_3.pdf\")), \"application/pdf\")", shown);
            string pdf = File.ReadAllText(Path.Combine(host.DataDir, "pdfs", "GZB00123_36_110_3.pdf"));
            Assert.StartsWith("%PDF", pdf);
            // The PDF holds two image objects, one for each photo.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(pdf, "/Subtype */Image").Count);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void ACompletedReportGoesUpWithItsAttachmentsAndOneSavedOfflineAtTheNextStart()
    {
        string data;
        using (var host = TestHost.AtLogin())
        {
            data = host.DataDir;
            MachineInfo.prefix = "GZB"; MachineInfo.sn = "00123";
            var reports = host.Get<ServiceReportsManager>();
            // Saving a completed report while online uploads it. The row is marked UploadedToCDS,
            // and the server keeps the report as JSON named by IDInCDS.
            reports.SaveReport(Guided("1001", "5001"), true, true, true, true);
            var row = Row(true);
            Assert.True(row.UploadedToCDS);
            var kept = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(host.Server.StateDir, "servicereports", row.IDInCDS + ".json")));
            Assert.Equal(("ServiceReport", "tech1", "1001", "5001"), ((string)kept["ReportType"], (string)kept["CreatedBy"], (string)kept["GuidedSteps"][0]["Step"], (string)kept["GuidedSteps"][0]["Result"]));
            Assert.Single(kept["FileReferences"].AsArray());
            // Step photos are stored separately, each in attachments/<FileRefId>.json holding the
            // Base64 text.
            string stepImage = (string)kept["GuidedSteps"][0]["FileReferences"][0]["FileRefId"];
            Assert.Contains(PhotoBase64, File.ReadAllText(Path.Combine(host.Server.StateDir, "servicereports", "attachments", stepImage + ".json")));

            // an unguided report whose two steps are the same IE read twice, each with its photo
            for (int i = 0; i < 2; i++)
                reports.AddNewItemToUnguiedList("Engine Oil Level - Check", "i07100007", "SEBU9010", "OMM", "Check " + i,
                    new System.Collections.Generic.List<ServiceReport.FileReferencesClass> { new ServiceReport.FileReferencesClass(PhotoBase64) }, "12/01/2026 10:0" + i + ":00");
            // Titling the unguided report saves it and uploads it as an ActionReport. Each of its
            // two steps gets its own attachment, even though both read the same IE.
            host.Run("type ServiceReportsManager.UnguidedTitle Oil checks");
            host.Run("call ServiceReportsManager.CheckTitleForUnguided @ServiceReportsManager.UnguidedTitle");
            var unguided = Directory.GetFiles(Path.Combine(host.Server.StateDir, "servicereports"), "*.json")
                .Select(f => System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(f))).Single(r => (string)r["ReportType"] == "ActionReport");
            Assert.All(unguided["UnGuidedSteps"].AsArray(), s => Assert.Contains(PhotoBase64, File.ReadAllText(Path.Combine(host.Server.StateDir, "servicereports", "attachments",
                (string)s["FileReferences"].AsArray().Single()["FileRefId"] + ".json"))));

            string cds = APIDomains.CDSDomain;
            APIDomains.CDSDomain = "http://127.0.0.1:9"; // the reports service does not answer
            // One save fails at the server and one is made offline, so both rows stay marked as
            // not uploaded.
            reports.SaveReport(Guided("1002", "5002"), true, true, true, true);
            APIDomains.CDSDomain = cds;
            Application.internetReachability = NetworkReachability.NotReachable;
            reports.SaveReport(Guided("1002", "5003"), true, true, true, true);
            Assert.Equal(2, Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => !x.UploadedToCDS).Count());
        }
        using (var host = TestHost.AtLogin(data))
        {
            // At the next online start both are uploaded: nothing is left pending, and the server
            // holds four reports, the guided one, the unguided one and these two.
            host.Wait(2); // the reports manager's Start
            Assert.Empty(Login.SQLiteManager.db.Table<ServiceReportLibrary2>().Where(x => !x.UploadedToCDS));
            Assert.Equal(4, Directory.GetFiles(Path.Combine(host.Server.StateDir, "servicereports"), "*.json").Length);
        }
    }

    [Fact]
    public void OnlineReportsAreSearchedFilteredOpenedMailedAndExported()
    {
        using (var host = TestHost.AtLogin())
        {
            var list = host.Find("ServiceReportsOnlineViewer.AllReportsScrollList").transform;
            // Rows starts at child 1, skipping the list's first child, and strips the bold tags.
            string Rows() => string.Join("|", Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetChild(0).GetComponent<Text>().text.Replace("<b>", "").Replace("</b>", "")));
            host.Run("type ServiceReportsOnlineViewer.fromDate 2026-11-01");
            host.Run("type ServiceReportsOnlineViewer.toDate 2026-11-30");
            // SearchInCDS fetches the reports in the typed date range, and two seconds let the
            // rows appear.
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            Assert.Equal("SN:GZB00555  Code:[36-110-4]|SN:J8B00077|SN:GZB01234  Code:[36-110-3]", Rows()); // the dealer's (D140) only
            // IsItResolved option 1 keeps only the resolved report. Option 0, with a user id and
            // report type 2, keeps J8B00077, which the export below lists as UnGuided.
            host.Run("choose ServiceReportsFilter.IsItResolved 1");
            host.Run("call ServiceReportsOnlineViewer.FilterResults");
            host.Wait(1);
            Assert.Equal("SN:GZB01234  Code:[36-110-3]", Rows());
            host.Run("choose ServiceReportsFilter.IsItResolved 0");
            host.Run("type ServiceReportsFilter.UserID tech1");
            host.Run("choose ServiceReportsFilter.ReportType 2");
            host.Run("call ServiceReportsOnlineViewer.FilterResults");
            host.Wait(1);
            Assert.Equal("SN:J8B00077", Rows());

            host.Run("click \"ServiceReportsOnlineViewer.AllReportsScrollList/0(Clone)\"");
            host.Wait(2);
            Assert.Equal("Track tension check", host.Find("ServiceReportsOnlineViewer.ReportTitle").GetComponent<Text>().text);
            host.TakeOutput();
            string mail = host.Run("click ServiceReportsOnlineViewer.EmailButton");
            Assert.Contains("Step 1: Track Adjustment - Adjust SEBU9010 (i08100001) Date: 11/10/2026 14:20:00 \n\nNotes: Tension set to spec.", mail);
            // The attachment file starts with the PNG signature. Latin1 maps each byte to one
            // char, so 0x89 stays intact.
            Assert.StartsWith("\x89PNG", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(mail.Substring(mail.IndexOf("attachments: ") + 13).Trim())));
            // This report has no diagnostic code, so its PDF name ends in three underscores.
            Assert.Contains("/pdfs/J8B00077___.pdf", host.Run("click ServiceReportsOnlineViewer.PdfDownloadButton"));

            // ExportToExcel writes one Report_*.csv file to the data directory and opens it. Five
            // seconds allow for the fetches it makes.
            host.Run("call ServiceReportsOnlineViewer.ExportToExcel");
            host.Wait(5);
            string csv = Directory.GetFiles(host.DataDir, "Report_*.csv").Single();
            Assert.Contains("openurl: " + csv, host.TakeOutput());
            Assert.Contains("sr-d140-0002,\"2026-11-10T14:40:00\",\"UnGuided\",\"J8B00077\"", File.ReadAllText(csv));

            // Another dealer code widens the search to four reports.
            Token.dealerCode = "CAT";
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            Assert.Equal(4, list.childCount - 1);
            Assert.Null(Debug.LastException);

            // With both tokens refused, the search shows the session message.
            Token.UserToken = "expired";
            Token.RefreshUserToken = "expired";
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            Assert.True(host.Find("ServiceReportsOnlineViewer.SessionMsg").activeSelf);
        }
    }

    [Fact]
    public void AGuidedReportWhoseStepsAreNotInTheLocalDatabaseIsShownMailedAndPrintedWithTheirIds()
    {
        using (var host = TestHost.AtLogin()) // no machine downloaded: no CDS step or result is in the local database
        {
            MachineInfo.prefix = "GZB"; MachineInfo.sn = "00123";
            host.Get<ServiceReportsManager>().SaveReport(Guided("1001", "5001"), true, true, true, true);
            host.Run("call ServiceReportsManager.ListAllReports");
            host.Wait(2);
            host.Run("click \"ServiceReportsManager.AllReportsScrollList/0(Clone)\"");
            // Step and result ids that the local database does not hold are shown as they are:
            // 1001 and 5001.
            Assert.StartsWith("<b>Step: </b>1001\n<b>Result: </b>5001", host.Find("ReportSteps/ServiceReportsManager.StepObj(Clone)").GetComponent<Text>().text);
            host.TakeOutput();
            Assert.Contains("Step: 1001 \n\nResult: 5001 \n\nObserved: 5.1 V", host.Run("click ServiceReportsManager.EmailButton"));
            host.Run("click ServiceReportsManager.PdfDownloadButton");
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(host.DataDir, "pdfs", "GZB00123_36_110_3.pdf")));

            host.Run("type ServiceReportsOnlineViewer.fromDate 2026-11-01");
            host.Run("type ServiceReportsOnlineViewer.toDate 2026-11-30");
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            host.Run("click \"ServiceReportsOnlineViewer.AllReportsScrollList/0(Clone)#3\""); // GZB01234, guided
            host.Wait(2);
            host.TakeOutput();
            // The online copy is mailed and printed with the same ids, under a PDF name built from
            // its own serial.
            Assert.Contains("Step: 1001 \n\nResult: 5001 \n\nObserved: 5.1 V", host.Run("click ServiceReportsOnlineViewer.EmailButton"));
            host.Run("click ServiceReportsOnlineViewer.PdfDownloadButton");
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(host.DataDir, "pdfs", "GZB01234_36_110_3.pdf")));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AnOnlineReportWhoseFetchOrAttachmentFailsLeavesNoLoadingPageAndTheExportGoesOn()
    {
        using (var host = TestHost.AtLogin())
        {
            MachineInfo.prefix = "GZB"; MachineInfo.sn = "00123";
            host.Get<ServiceReportsManager>().SaveReport(Guided("1001", "5001"), true, true, true, true);
            string dir = Path.Combine(host.Server.StateDir, "servicereports"), id = Row(true).IDInCDS;
            var kept = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(dir, id + ".json")));
            File.Delete(Path.Combine(dir, "attachments", (string)kept["GuidedSteps"][0]["FileReferences"][0]["FileRefId"] + ".json")); // the step's photo is gone
            host.Run("type ServiceReportsOnlineViewer.fromDate 2026-11-01");
            // The range ends a day after today, so the report just saved is included.
            host.Run("type ServiceReportsOnlineViewer.toDate " + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            var loading = host.Find("ServiceReportsOnlineViewer.LoadingPage");
            host.Run("click \"ServiceReportsOnlineViewer.AllReportsScrollList/0(Clone)\""); // the newest: this one
            host.Wait(2);
            Assert.Equal("GZB00123 (36-110-3)", host.Find("ServiceReportsOnlineViewer.ReportTitle").GetComponent<Text>().text);
            // The missing step photo leaves the step with no attachment, the report photo still
            // loads, and the loading page closes.
            Assert.Null(host.Find("ServiceReportsOnlineViewer.StepObj(Clone)/OnlineStepAttachments/0(Clone)")); // the main photo, not the step's
            Assert.NotNull(host.Find("OnlineMainAttachments/0(Clone)"));
            Assert.False(loading.activeSelf);

            // With the report file gone the fetch fails, and the loading page still closes.
            File.Delete(Path.Combine(dir, id + ".json")); // the report is gone
            host.Run("click \"ServiceReportsOnlineViewer.AllReportsScrollList/0(Clone)\"");
            host.Wait(2);
            Assert.False(loading.activeSelf);
            host.Run("call ServiceReportsOnlineViewer.ExportToExcel");
            host.Wait(5);
            string csv = File.ReadAllText(Directory.GetFiles(host.DataDir, "Report_*.csv").Single());
            // The export lists the three other reports and skips the one that can no longer be
            // fetched. Neither the loading panel nor the export panel stays up.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(csv, "^sr-d140-000", System.Text.RegularExpressions.RegexOptions.Multiline).Count);
            Assert.DoesNotContain(id, csv);
            Assert.False(loading.activeSelf || host.Find("ServiceReportsOnlineViewer.ExportingStatusPanel").activeSelf);

            // When offline, SearchInCDS leaves no loading page either.
            Application.internetReachability = NetworkReachability.NotReachable;
            host.Run("call ServiceReportsOnlineViewer.SearchInCDS");
            host.Wait(2);
            Assert.False(loading.activeSelf);
            Assert.Null(Debug.LastException);
        }
    }
}

using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EcmReportTests
{
    /// <summary>
    /// Six more waits after sign-in let the main scene finish building before the reports manager
    /// is driven.
    /// </summary>
    static PlayerHost AtMain()
    {
        var host = TestHost.AtLogin();
        host.Wait(6);
        return host;
    }

    static void Search(PlayerHost host, string sn)
    {
        // The range covers the whole of 2026, so only the serial number decides which test reports
        // come back.
        host.Run("type ECMReportsManager.SNField " + sn);
        host.Run("type ECMReportsManager.timeFrom 2026-01-01");
        host.Run("type ECMReportsManager.timeTo 2026-12-31");
        host.Run("call ECMReportsManager.Search");
        host.Wait(1);
    }

    /// <summary>
    /// Inactive children are skipped, so rows that are hidden rather than destroyed do not count.
    /// Report rows and compared rows keep their name text under different children.
    /// </summary>
    static string[] Rows(PlayerHost host, string list) =>
        host.Find(list).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
            .Select(t => t.Find(t.name.StartsWith("Report") ? "ECMReportItem.name" : "ComparedECMReportsItem.name").GetComponent<Text>().text).ToArray();

    static string Text(PlayerHost host, string name) => host.Find(name).GetComponent<Text>().text;

    // the page of the viewer that a command opens
    static string Opened(PlayerHost host, string command)
    {
        host.Run(command);
        host.Wait(1);
        return Page(host);
    }

    static void Save(PlayerHost host)
    {
        host.Run("click ECMReportsManager.SaveComparedReportsButton");
        host.Wait(2);
    }

    static bool Enabled(PlayerHost host, string button) => host.Find("ECMReportsManager." + button).GetComponent<Button>().interactable;

    // a file dialog of the manager answered with one of the server data's local PSR files
    static void Choose(PlayerHost host, string browse, string file)
    {
        host.Run("call ECMReportsManager." + browse);
        host.Run("pick " + Path.Combine(host.Server.DataDir, "ecm", "local", file));
    }

    // ticks a report row: the toggle, and the handler the row's toggle has in the scene
    static void Tick(PlayerHost host, string row)
    {
        // "ReportUIItem(Clone)#2" becomes "ReportUIItem(Clone)/ECMReportItem.selectedToCompare#2",
        // so the index moves onto the toggle's path.
        host.Run("toggle " + row.Replace("#", "/ECMReportItem.selectedToCompare#") + " on");
        host.Run("call ECMReportsManager.EnableDisableCompare @" + row);
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects. The null check drops destroyed ones,
    /// which compare equal to null in Unity.
    /// </summary>
    static string Page(PlayerHost host) =>
        ((GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject))).Last(g => g != null && g.name == "HTMLViewer.webview(Clone)").GetComponent<UniWebView>().PageText;

    [Fact]
    public void SearchListsTheSerialNumbersReportsNewestFirst()
    {
        using (var host = AtMain())
        {
            // A short serial number is accepted; the rows show it as GZB01234.
            Search(host, "GZB1234");
            Assert.Equal(new[] { "GZB01234_20261027.xml", "GZB01234_20260819.xml", "GZB01234_20260602.xml" }, Rows(host, "ECMReportsManager.ReportsListUI"));
            Assert.True(Enabled(host, "FilterButton"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void ABadOrUnknownSerialNumberIsToldAndARefusedTokenShowsSessionExpired()
    {
        using (var host = AtMain())
        {
            Search(host, "GZB1234");
            // One digit too many gives a different message from a serial number the server does
            // not know.
            Search(host, "GZB012345");
            Assert.Equal("Please check SN", Text(host, "ECMReportsManager.ErrorMsg"));
            Assert.True(host.Find("ECMReportsManager.ErrorMsg").activeInHierarchy);
            Search(host, "ZZZ99");
            Assert.Equal("Not Found", Text(host, "ECMReportsManager.ErrorMsg"));
            // Not Found also empties the rows left by the first search.
            Assert.Empty(Rows(host, "ECMReportsManager.ReportsListUI"));
            // Both tokens are refused, so a refresh cannot recover the session.
            Token.UserToken = Token.RefreshUserToken = "refused";
            host.Run("call ECMReportsManager.Search");
            Assert.True(host.Find("ECMReportsManager.SessionExpiredScreen").activeInHierarchy);
        }
    }

    [Fact]
    public void TheFilterKeepsReportsFromItsFirstToItsLastDayAndDatesAreTypedAndCleared()
    {
        using (var host = AtMain())
        {
            Search(host, "GZB01234");
            host.Run("type ECMReportsManager.fromDateFilter 2026-06-03");
            host.Run("type ECMReportsManager.toDateFilter 2026-10-27");
            host.Run("call ECMReportsManager.FilterReports");
            host.Wait(1);
            // The filter drops 2026-06-02, which is before the from-date, and keeps 2026-10-27,
            // which is the to-date itself.
            Assert.Equal(new[] { "GZB01234_20261027.xml", "GZB01234_20260819.xml" }, Rows(host, "ECMReportsManager.ReportsListUI"));
            host.Run("call ECMReportsManager.AssignCurrentDate @ECMReportsManager.toDateFilter");
            host.Run("call ECMReportsManager.ClearDate");
            Assert.Equal("", Text(host, "ECMReportsManager.toDateFilter"));
            host.Run("call ECMReportsManager.FilterReports");
            // With the date cleared, the June 2 report left out above is listed again.
            Assert.Equal(3, Rows(host, "ECMReportsManager.ReportsListUI").Length);
            host.Run("type ConvertToDateTimeFormat 2026");
            host.Run("call ConvertToDateTimeFormat.Formating @ConvertToDateTimeFormat");
            host.Run("type ConvertToDateTimeFormat 2026-06");
            host.Run("call ConvertToDateTimeFormat.Formating @ConvertToDateTimeFormat");
            // Formatting "2026-06" appends a dash after the month.
            Assert.Equal("2026-06-", host.Find("ConvertToDateTimeFormat").GetComponent<InputField>().text);
        }
    }

    [Fact]
    public void ARowOpensItsReportInTheViewer()
    {
        using (var host = AtMain())
        {
            Search(host, "GZB01234");
            Assert.Contains("Product ID GZB01234", Opened(host, "click ReportUIItem(Clone)"));
            Assert.Contains("Total Operating Hours = 1830", Page(host));
            Assert.Contains("168-4 Electrical System Voltage", Page(host));
            // The loading screen is hidden again once the report is shown.
            Assert.False(host.Find("ECMReportsManager.LoadingScreen").activeSelf);
        }
    }

    [Fact]
    public void TwoTickedReportsAreComparedSavedListedOpenedAndDeleted()
    {
        using (var host = AtMain())
        {
            Search(host, "GZB01234");
            Tick(host, "ReportUIItem(Clone)#1");
            // A single ticked report is not enough to compare.
            Assert.False(Enabled(host, "CompareButton"));
            Tick(host, "ReportUIItem(Clone)#2");
            Assert.True(Enabled(host, "CompareButton"));
            Assert.Contains("Total Fuel 56802 L", Opened(host, "call ECMReportsManager.StartCompareProcess"));
            Save(host);
            Assert.Equal("The Compared Reports Has Been Saved", Text(host, "NotificationBarManager/0"));
            var saved = Login.SQLiteManager.db.Table<ComparedECMReports>().Single();
            // The saved IDs are those of the two newest reports, in list order.
            Assert.Equal(new[] { "psr-gzb01234-20261027", "psr-gzb01234-20260819" }, new[] { saved.ComparedID1, saved.ComparedID2 });
            // The saved content keeps the viewer's markup: the Total Fuel row is highlighted and
            // Rated Power is not.
            Assert.Contains("<tr bgcolor=\"yellow\"><td style=\"width:25%;\">Total Fuel", saved.Content);
            Assert.Contains("<tr><td style=\"width:25%;\">Rated Power", saved.Content);
            host.Run("call ECMReportsManager.ShowSavedComparedReports");
            host.Wait(1);
            Assert.Single(Rows(host, "ECMReportsManager.ComparedReportsListUI"));
            host.Run("click ComparedECMReportsUIItem(Clone)");
            Assert.Contains("Total Fuel 56802 L", Page(host));
            host.Run("click ComparedECMReportsUIItem(Clone)/ComparedECMReportsItem.Delete");
            host.Wait(1);
            Assert.Empty(Rows(host, "ECMReportsManager.ComparedReportsListUI"));
            // Deleting removes both the row and the database record.
            Assert.Empty(Login.SQLiteManager.db.Table<ComparedECMReports>());
        }
    }

    [Fact]
    public void TwoLocalFilesAreComparedAndEachPairIsSavedApart()
    {
        using (var host = AtMain())
        {
            Choose(host, "BrowseForLocate1", "GZB01234_20261120.xml");
            // Comparing locally needs both files chosen.
            Assert.False(Enabled(host, "CompareLocallyButton"));
            Choose(host, "BrowseForLocate2", "GZB01234_20261201.xml");
            Assert.True(Enabled(host, "CompareLocallyButton"));
            Assert.Contains("Software Part Number 5283916-02", Opened(host, "call ECMReportsManager.CompareReportLocally"));
            Save(host);
            // The second pair compares a file with itself. It is still saved as its own record, so
            // there are two records, not one.
            Choose(host, "BrowseForLocate2", "GZB01234_20261120.xml");
            host.Run("call ECMReportsManager.CompareReportLocally");
            host.Wait(1);
            Save(host);
            Assert.Equal(2, Login.SQLiteManager.db.Table<ComparedECMReports>().Count());
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AnUploadedReportIsFoundBySearch()
    {
        using (var host = AtMain())
        {
            Choose(host, "BrowseForUpload", "GZB01234_20261201.xml");
            host.Run("call ECMReportsManager.UploadReport");
            Assert.True(Engine.RunUntil(() => Text(host, "ECMReportsManager.ErrorMsg") == "The Report Uploaded Successfully", 10));
            Search(host, "GZB01234");
            // The uploaded report is the newest, so search lists it first.
            Assert.Equal("GZB01234_20261201.xml", Rows(host, "ECMReportsManager.ReportsListUI")[0]);
            Assert.Contains("Software Part Number 5283916-02", Opened(host, "click ReportUIItem(Clone)"));
        }
    }
}

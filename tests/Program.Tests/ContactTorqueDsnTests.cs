/*
 * Drives the player through its host with text commands ("type", "call", "toggle", "choose") and
 * checks widget texts, the server's stored feedback files and the captured output for the contact
 * form, the DSN search, the torque calculator, developer mode, remote troubleshooting and
 * analytics. Each test opens its own host at login, or at main through AtMain, inside a using
 * block, so one host is disposed before the next starts. Tests that start the player more than
 * once reuse one data directory to check what survives a restart. Most tests end by asserting
 * Debug.LastException is null, so a script exception logged during the run fails the test even
 * when the checked state looks right.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ContactTorqueDsnTests
{
    /// <summary>
    /// Assumes the object the host finds under that name carries a Text component.
    /// </summary>
    static string Text(Player.PlayerHost host, string name) { return host.Find(name).GetComponent<Text>().text; }

    static string[] Feedback(Player.PlayerHost host)
    {
        // Each file in the server state's "feedback" folder is one stored message; with no folder
        // yet the result is empty, so "nothing stored" needs no folder.
        var dir = Path.Combine(host.Server.StateDir, "feedback");
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).ToArray() : new string[0];
    }

    [Fact]
    public void ContactUsSendsTheMessageThanksClearsAndCloses()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Run("type ContactUs.subject Pump noise");
            // The angle brackets in the message let the stored body be checked for HTML escaping.
            host.Run("type ContactUs.message Loud <pump>");
            host.Run("type ContactUs.email tech@dealer.example");
            host.Run("call ContactUs.Send");
            // Gives the send two waits to finish before the status and the form are read.
            host.Wait(2);
            Assert.Equal("Sent to technician@support.example Thank you !", Text(host, "ContactUs.status"));
            // Joining both fields checks in one assertion that subject and message were both
            // cleared.
            Assert.Equal("", Text(host, "ContactUs.subject") + Text(host, "ContactUs.message"));
            Assert.False(host.Find("ContactUs").activeSelf);
            // Assert.Single checks that exactly one message was stored and returns its content.
            var kept = Assert.Single(Feedback(host));
            Assert.Contains("\"subject\":\"Pump noise\"", kept);
            // The stored body joins the sender line and the message with break tags, and the
            // message's < and > come out as &lt; and &gt;.
            Assert.Contains("From:tech@dealer.example</br><br></br>Loud &lt;pump&gt;", kept);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void ContactUsRefreshesAnExpiredTokenElseSaysSoAndOfflineSaysNoInternet()
    {
        using (var host = TestHost.AtLogin())
        {
            // With an expired user token the send still stores one message, so the token is
            // renewed before sending.
            Token.UserToken = "expired";
            host.Run("call ContactUs.Send");
            host.Wait(2);
            Assert.Single(Feedback(host));
            // The first send closed the form, so it is shown again before the next send.
            host.Find("ContactUs").SetActive(true);
            Token.UserToken = "expired";
            // With this refresh token the renewal fails, and the form reports an expired session
            // instead of sending.
            Token.RefreshUserToken = "rt.tech1.0.0.forged";
            host.Run("call ContactUs.Send");
            Assert.Equal("Session expired please re-login", Text(host, "ContactUs.status"));
            Application.internetReachability = NetworkReachability.NotReachable;
            host.Run("call ContactUs.Send");
            Assert.Equal("No Internet Connection", Text(host, "ContactUs.status"));
            // Still one message: neither failed send stored anything.
            Assert.Single(Feedback(host));
        }
    }

    [Fact]
    public void DsnSearchListsCategoriesByCountThenTicketsThenDetails()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Run("type TelepathyLabManager.SearchField fuel");
            host.Run("call TelepathyLabManager.Search");
            host.Wait(1);
            var list = host.Find("TelepathyLabManager.CategoriesListObj").transform;
            // Child 0 of the list is not a category row, so rows are read from index 1.
            var rows = Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetComponent<DSNCategoryUI>()).ToList();
            // Rows come ordered by ticket count, highest first, each name followed by its count in
            // brackets.
            Assert.Equal(new[] { "Injectors (2)", "Fuel Pump (1)", "Pumps (1)" }, rows.Select(r => r.Name.text + " " + r.NumberOfTickets.text));
            // Clicking the first category fills the tickets list with that category's tickets.
            rows[0].GetComponent<Button>().onClick.Invoke();
            var tickets = host.Find("TelepathyLabManager.TicketsList").GetComponentsInChildren<TicketUI>();
            Assert.Equal(new[] { "GZB01234", "WRK00210" }, tickets.Select(t => t.MachinePrefix.text));
            // The search term inside a ticket description is wrapped in a blue colour tag.
            Assert.Equal("Hard starting when cold; <color=blue>fuel</color> injector leak back is high.", tickets[1].Desc.text);
            tickets[0].View.onClick.Invoke();
            Assert.True(host.Find("TelepathyLabManager.TicketsDetailsScreen").activeSelf);
            var details = Text(host, "TelepathyLabManager.TicketDetailsDesc");
            Assert.Contains("<b>T-1001</b>", details);
            // The details text bolds the ticket number and also colours the part number in the
            // remedy.
            Assert.Contains("Replace the injector (<color=blue>387-9433</color>)", details);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void DsnGoBackKeepsTheLastEntryAndANewSearchReplacesTheRowsAndWrongCredentialsFindNothing()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Run("type TelepathyLabManager.SearchField injector");
            host.Run("call TelepathyLabManager.Search");
            host.Wait(1);
            host.Run("call TelepathyLabManager.GoBack");
            // After going back, the back button is hidden again.
            Assert.False(host.Find("TelepathyLabManager.GoBackButton").activeSelf);
            host.Run("call TelepathyLabManager.CloseCategoriesPage");
            // The "&" must reach the search intact for the nested category to be found.
            host.Run("type TelepathyLabManager.SearchField seal & bearing"); // a category four levels deep
            host.Run("call TelepathyLabManager.Search");
            host.Wait(1);
            var list = host.Find("TelepathyLabManager.CategoriesListObj").transform;
            Assert.Equal(new[] { "Seals (1)" }, Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetComponent<DSNCategoryUI>())
                .Select(r => r.Name.text + " " + r.NumberOfTickets.text));
            // Changing the manager's password field makes the next search return no categories.
            host.Get<TelepathyLabManager>().pass = "wrong";
            host.Run("call TelepathyLabManager.Search");
            host.Wait(1);
            // Only the non-row child 0 is left, so the new search also removed the previous rows.
            Assert.Equal(1, host.Find("TelepathyLabManager.CategoriesListObj").transform.childCount);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void TorqueCalculatorFillsEachCategoryAndShowsTheTorqueOrNA()
    {
        using (var host = TestHost.AtLogin())
        {
            var parser = host.Get<TorqueParser>();
            var drop1 = host.Find("TorqueParser.drop1").GetComponent<Dropdown>();
            var drop2 = host.Find("TorqueParser.drop2").GetComponent<Dropdown>();
            // English units are switched on before each fastener category is opened.
            host.Run("toggle English on");
            foreach (var row in new[] { "Nuts and Bolts", "Machine Screws", "Button Head and Set Screws", "G.E.T Fasteners",
                "37 Degree Flare Fittings", "45 Flare Degree Fittings", "O-Ring Face Seal Fittings", "Straight Threaded Drain Plug",
                "Tapered Pipe Thread Fittings", "Air Brake Fittings", "Air Conditioning Fittings", "Bulkhead Nuts" })
            {
                // The leading "@" is part of the argument passed to CheckTheInputs; each category
                // must fill drop1 and show a torque ending in N·m.
                host.Run("call TorqueParser.CheckTheInputs \"@" + row + "\"");
                Assert.NotEmpty(drop1.options);
                Assert.EndsWith("N·m", Text(host, "TorqueParser.result"));
            }
            host.Run("choose TorqueParser.drop1 0");
            host.Run("choose TorqueParser.drop2 1");
            // Caluclate is called directly on the component after the dropdown choices are made.
            parser.Caluclate();
            Assert.Equal("17 N·m", Text(host, "TorqueParser.result"));
            host.Run("call TorqueParser.CheckTheInputs \"@Straight Threaded Drain Plug\"");
            host.Run("choose TorqueParser.drop1 1");
            host.Run("choose TorqueParser.drop2 3");
            parser.Caluclate();
            // This category's option pair has no value, so the result shows N/A rather than a
            // torque.
            Assert.Equal("N/A", Text(host, "TorqueParser.result"));
            host.Run("call TorqueParser.CheckTheInputs \"@Air Conditioning Fittings\"");
            host.Run("choose TorqueParser.drop2 3"); // 5/8-18 quick connect: no torque in the sheet
            parser.Caluclate();
            Assert.Equal("N/A", Text(host, "TorqueParser.result"));

            host.Run("call TorqueParser.CheckTheInputs \"@Nuts and Bolts\"");
            host.Run("toggle English off");
            host.Run("toggle Metric on");
            // Switching to metric and rebuilding the options replaces drop2's grades with "10.9"
            // and "8.8".
            host.Run("call TorqueParser.prepareTheOptions");
            Assert.Equal(new[] { "10.9", "8.8" }, drop2.options.Select(o => o.text));
            host.Run("choose TorqueParser.drop1 3");
            parser.Caluclate();
            Assert.Equal("125 N·m", Text(host, "TorqueParser.result"));
            host.Run("choose TorqueParser.drop2 1");
            parser.Caluclate();
            // Grade 8.8 at this size gives N/A while 10.9 gives 125 N·m.
            Assert.Equal("N/A", Text(host, "TorqueParser.result"));

            host.Run("call LanguagesManager.ChangeLanguage 1");
            host.Run("call TorqueParser.CheckTheInputs \"@Nuts and Bolts\"");
            // After switching to language 1, panel2's first child label is shown in that language
            // when the category is reopened.
            Assert.Equal("الدرجة", host.Find("TorqueParser.panel2").transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("15 N·m", Text(host, "TorqueParser.result"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void DeveloperCode0000ShowsTheWifiSectionAcrossRestartsAndAnotherCodeDoesNot()
    {
        string data;
        using (var host = TestHost.AtLogin())
        {
            data = host.DataDir;
            host.Run("call DeveloperMode.Click");
            host.Run("call DeveloperMode.Click");
            // Two clicks are not enough; the code screen opens on the third.
            Assert.False(host.Find("DeveloperMode.DeveloperCodeScreen").activeSelf);
            host.Run("call DeveloperMode.Click");
            Assert.True(host.Find("DeveloperMode.DeveloperCodeScreen").activeSelf);
            host.Run("type DeveloperMode.CodeField 1234");
            host.Run("call DeveloperMode.CheckCode");
            // A wrong code still closes the code screen, but the wifi icon stays hidden.
            Assert.False(host.Find("DeveloperMode.DeveloperCodeScreen").activeSelf);
            Assert.False(host.Find("DeveloperMode.wifiIcon").activeSelf);
            host.Run("type DeveloperMode.CodeField 0000");
            host.Run("call DeveloperMode.CheckCode");
            Assert.True(host.Find("DeveloperMode.wifiIcon").activeSelf);
        }
        // A new start on the same data directory still shows the icon, so the accepted code is
        // kept on disk.
        using (var host = TestHost.AtLogin(data))
            Assert.True(host.Find("DeveloperMode.wifiIcon").activeSelf);
    }

    [Fact]
    public void RemoteTroubleshootShowsTheWifiDocumentAndTheDevicePage()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Run("call RemoteTroubleshoot.OpenConfigurationDocument");
            // The configuration document opens in a web view whose page text contains the
            // document's title.
            Assert.Contains(Object.FindObjectsOfType<UniWebView>(), v => (v.PageText ?? "").Contains("Wi-Fi Configuration for the Product Link PL542 System"));
            // The address field gets the test server's URL without its scheme, so the device page
            // is requested from that server.
            host.Run("type RemoteTroubleshoot.IpAddress " + host.ServerUrl.Substring("http://".Length));
            host.Run("call RemoteTroubleshoot.OpenRemoteServicesWebPage");
            host.Wait(1);
            Assert.Contains(Object.FindObjectsOfType<UniWebView>(), v => v.Url == host.ServerUrl + "/LocalTroubleshoot/php/?connectionId=local" && v.PageText.Contains("Connection: local"));
            // The viewer window is shown by hand so that DestroyWinViewer can be seen hiding it.
            host.Find("RemoteTroubleshoot.htmlViewerWin").SetActive(true);
            host.Run("call RemoteTroubleshoot.DestroyWinViewer");
            Assert.False(host.Find("RemoteTroubleshoot.htmlViewerWin").activeSelf);
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>A player that starts with the policy agreed and the cookies accepted or refused, run to main and its lists.</summary>
    static Player.PlayerHost AtMain(string data, bool cookies, bool offline = false)
    {
        // Both answer files are written before start, so the player starts with the policy agreed
        // and the cookie choice already made.
        File.WriteAllText(Path.Combine(data, "policy"), "agreed");
        File.WriteAllText(Path.Combine(data, "cookiestatement"), cookies ? "True" : "False");
        var host = TestHost.Start(data, o => o.Offline = offline);
        TestHost.UntilScene("main");
        // Six waits let the main scene load its lists and report its first analytics hits.
        host.Wait(6);
        return host;
    }

    [Fact]
    public void AnalyticsReportsOnlineKeepsOfflineHitsForTheNextConnectionAndCollectsNothingWithoutCookies()
    {
        string data = TestHost.NewDataDir();
        using (var host = AtMain(data, true))
        {
            // TakeOutput returns the output gathered since the host started.
            var online = host.TakeOutput();
            Assert.Contains("analytics: screen HOME MENU (Downloaded)", online);
            Assert.Contains("analytics: event App Version /  1.0", online);
            Assert.Contains("analytics: session started", host.Run("call GoogleAnalyticsManager.StartSession"));
        }
        using (var host = AtMain(data, true, offline: true))
        {
            host.Get<GoogleAnalyticsManager>().GoogleAnalyticsEvent("SELECTED PRODUCT:336-GZB01234");
            host.Wait(4);
            // While offline nothing is reported; the event is kept for a later connection.
            Assert.DoesNotContain("analytics:", host.TakeOutput());
        }
        using (var host = AtMain(data, true))
        {
            host.Wait(4);
            var replayed = host.TakeOutput();
            // Splitting on the screen line and subtracting one counts it: two reports, the offline
            // run's kept hit plus this run's own.
            Assert.Equal(2, replayed.Split("analytics: screen HOME MENU (Downloaded)").Length - 1);
            // The event kept offline is sent on this connection.
            Assert.Contains("analytics: event SELECTED PRODUCT / 336-GZB01234", replayed);
        }
        // A later run does not send the already reported event again.
        using (var host = AtMain(data, true))
            Assert.DoesNotContain("SELECTED PRODUCT", host.TakeOutput());
        using (var host = AtMain(TestHost.NewDataDir(), false))
        {
            host.Run("call GoogleAnalyticsManager.StartSession");
            // With cookies refused, even an explicit session start reports nothing.
            Assert.DoesNotContain("analytics:", host.TakeOutput());
        }
        using (var host = AtMain(TestHost.NewDataDir(), true))
        {
            var analytics = host.Get<GoogleAnalyticsManager>();
            Application.internetReachability = NetworkReachability.NotReachable;
            // Four events are raised while unreachable, so all four are kept.
            for (int i = 1; i <= 4; i++) analytics.GoogleAnalyticsEvent("KEPT:" + i);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            string sent = "";
            // Output is gathered frame by frame until the first kept event is reported, within a
            // limit of 10.
            Assert.True(UnityEngine.Engine.RunUntil(() => (sent += host.TakeOutput()).Contains("analytics: event KEPT / 1"), 10));
            // The connection drops while the kept events are still being sent.
            Application.internetReachability = NetworkReachability.NotReachable; // the connection drops while they are sent
            analytics.GoogleAnalyticsScreen("CART");
            host.Wait(6);
            // The loading page must not stay up while the connection is down.
            Assert.False(host.Find("GoogleAnalyticsManager.LoadingPage").activeSelf);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            host.Wait(10);
            sent += host.TakeOutput();
            Assert.Contains("analytics: screen CART", sent);
            // Across the drop and the reconnection, each kept event is reported exactly once: none
            // lost, none repeated.
            for (int i = 1; i <= 4; i++)
                Assert.Single(sent.Split('\n'), l => l.Trim() == "analytics: event KEPT / " + i);
        }
    }
}

/*
 * Drives the main screen through a PlayerHost. Each test signs in with TestHost, waits for the
 * catalogue, sends text commands (call, click, type, toggle, choose), then reads back UI texts,
 * static collections, the SQLite database and files in the data directory. The helpers build on
 * one another: AtMain extends AtLogin; Choose opens the available page and picks a family and a
 * type by creation order; AddMachine extends Choose with SaveMachines. Tests of persistence keep
 * host.DataDir and start a second host on it, so the second host reads what the first one wrote.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainScreenTests
{
    /// <summary>
    /// These are paths to the family and type button clones. Each ends in '#' so that an appended
    /// number picks one clone by creation order. Creation order is not the order shown: family 1 is
    /// the second row of the sorted family list.
    /// </summary>
    const string Families = "MachinesManagerModule.FamliesGrid/0(Clone)#", Types = "MachinesManagerModule.MachinesTypesGrid/0(Clone)#";

    /// <summary>The texts at a path under each shown row of a list, in the list's order.</summary>
    static string Rows(PlayerHost host, string list, string path = "0")
    {
        return string.Join(",", host.Find(list).transform.Cast<Transform>().Where(r => r.gameObject.activeSelf)
            .Select(r => r.Find(path)?.GetComponent<Text>().text));
    }

    /// <summary>A main screen after sign-in, its catalogue built.</summary>
    static PlayerHost AtMain(string data = null, Action<PlayerOptions> set = null)
    {
        var host = TestHost.AtLogin(data, set);
        host.Wait(6);
        return host;
    }

    /// <summary>Chooses a type in the catalogue (family and type buttons in creation order: 1 = the track-type tractors,
    /// D6T; 2 = the hydraulic excavators, 320) and checks the serial number.</summary>
    static string Choose(PlayerHost host, int family, int type, string sn)
    {
        // The clicks go to the family and type grids on the available page, so that page is opened
        // first.
        host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
        host.Run("click " + Families + family);
        host.Run("click " + Types + type);
        // With an empty sn, Download runs with no serial entered, which opens the download page
        // and shows the prompt message. Otherwise CheckSerialNumber runs on sn and its printed
        // result is returned; for an accepted serial that result reads '= True'.
        return sn == "" ? host.Run("call MachinesManagerModule.Download") : host.Run("call MachinesManagerModule.CheckSerialNumber " + sn);
    }

    /// <summary>A machine as the end of a download saves it (the download itself is DownloadTests').</summary>
    static void AddMachine(PlayerHost host, int family, int type, string sn)
    {
        Choose(host, family, type, sn);
        // The chosen machine is saved straight after the serial check, with no download. The
        // downloaded page is then shown, so its list includes the new row.
        host.Run("call MachinesManagerModule.SaveMachines 0");
        host.Run("call MachinesUIModule.ShowTheRightPage @DownloadedPage");
    }

    /// <summary>
    /// Reads the message the download page shows for an empty, incorrect or already downloaded
    /// serial.
    /// </summary>
    static string Error(PlayerHost host) { return host.Find("MachinesManagerModule.ErrorMSG").GetComponent<Text>().text; }

    [Fact]
    public void TheCatalogueShowsFamiliesTypesAndJustAddedAndSortsAndSearches()
    {
        using (var host = AtMain())
        {
            // Family names come back sorted, while family buttons are numbered by creation order.
            Assert.Equal("HYDRAULIC EXCAVATORS,TRACK-TYPE TRACTORS,WHEEL LOADERS", Rows(host, "MachinesManagerModule.FamliesGrid"));
            // The type grid holds the rows of every family at once: six, plus one more child.
            // Clicking a family only changes which rows are active, as the two rows shown for
            // family 3 below confirm.
            Assert.Equal(6, host.Find("MachinesManagerModule.MachinesTypesGrid").transform.childCount - 1);
            Assert.Equal("1.0", host.Find("MachinesUIModule.VersionNumber").GetComponent<Text>().text);
            host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
            host.Run("click " + Families + 3);
            Assert.Equal("950M,966M", Rows(host, "MachinesManagerModule.MachinesTypesGrid"));

            host.Run("call MachinesUIModule.ShowTheRightPage @JustAddedPage");
            string justAdded = "MachinesManagerModule.JustAddedLists";
            // Filtering 0 and 1 give mirror orders of the just-added list, and so do 2 and 3: the
            // order from 0, read backwards, is the order from 1.
            host.Run("call MachinesManagerModule.Filtering 0");
            Assert.Equal("D8T,950M,336", Rows(host, justAdded));
            host.Run("call MachinesManagerModule.Filtering 1");
            Assert.Equal("336,950M,D8T", Rows(host, justAdded));
            host.Run("call MachinesManagerModule.Filtering 2");
            Assert.Equal("D8T,336,950M", Rows(host, justAdded));
            host.Run("call MachinesManagerModule.Filtering 3");
            Assert.Equal("950M,336,D8T", Rows(host, justAdded));

            host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
            // Search matches family names as well as types, so 'wheel' lists a single family row.
            host.Run("type MachinesManagerModule.MachinesSearchField wheel");
            host.Run("call MachinesManagerModule.Search @MachinesManagerModule.MachinesSearchField");
            Assert.Equal("WHEEL LOADERS", Rows(host, "MachinesManagerModule.MachinesSearchList"));
            // 'kdx' appears in no family name, yet the list shows exactly one type.
            host.Run("type MachinesManagerModule.MachinesSearchField kdx");
            host.Run("call MachinesManagerModule.Search @MachinesManagerModule.MachinesSearchField");
            Assert.Equal("966M", Rows(host, "MachinesManagerModule.MachinesSearchList"));
            // Clicking the search result goes straight to that type's download page.
            host.Run("click MachinesManagerModule.MachinesSearchList/0(Clone)(Clone)");
            Assert.True(host.Find("MachinesManagerModule.MachineDownloadPage").activeInHierarchy);
            // A null Debug.LastException confirms that none of the steps above logged an
            // exception.
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void TheDownloadPageShowsTheTypeAndRefusesBadOrDownloadedSerialNumbers()
    {
        using (var host = AtMain())
        {
            Choose(host, 1, 1, "");
            var page = host.Find("MachinesManagerModule.MachineDownloadPage").transform.GetChild(0);
            Assert.True(page.gameObject.activeInHierarchy);
            // These child indexes pick the type name, the serial prefix and the image out of the
            // page's layout. Any change to that layout moves them.
            Assert.Equal("D6T", page.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text);
            Assert.Equal("GZB", page.GetChild(1).GetChild(0).GetComponent<Text>().text);
            Assert.NotNull(page.GetChild(0).GetChild(1).GetComponent<Image>().sprite);
            Assert.Equal("Please Enter a Serial Number", Error(host));
            // Zero, a six-digit value and a value containing a letter are each refused with the
            // same message. Each value reaches the manager through UpdateSN before Download checks
            // it.
            foreach (var sn in new[] { "0", "123456", "12a" })
            {
                host.Run("type DownloadPageSerial/1 " + sn);
                host.Run("call MachinesManagerModule.UpdateSN @DownloadPageSerial/1");
                host.Run("call MachinesManagerModule.Download");
                Assert.Equal("Serial Number Is Incorrect", Error(host));
            }
            // The favorite toggle is switched on before FavoriteMachine reads it.
            // DropDownModule.process then opens the group list, where a new group name is
            // submitted.
            host.Run("toggle DownloadPageHeader/3 on");
            host.Run("call MachinesManagerModule.FavoriteMachine @DownloadPageHeader/3");
            host.Run("call DropDownModule.process");
            Assert.True(host.Find("DropDownModule.AddGrouplButton").activeSelf); // shown while the groups list is open
            host.Run("type DropDownModule.GroupName Site A");
            host.Run("call MachinesManagerModule.SubmitGroupName @DropDownModule.GroupName");
            // 77 passes the check and is saved padded to five digits, '00077', next to the type's
            // prefix, with the group and favorite chosen above.
            Assert.Equal("= True", host.Run("call MachinesManagerModule.CheckSerialNumber 77").Trim());
            host.Run("call MachinesManagerModule.SaveMachines 0");
            var saved = MachinesManagerModule.MachinesCollection.DownloadedMachines.Single();
            Assert.Equal(("GZB", "00077", "Site A", true), (saved.prefix, saved.sn, saved.group, saved.favorite));
            // Picking the same type and serial again is refused, because a machine with that
            // prefix and serial is already saved.
            Choose(host, 1, 1, "77");
            Assert.Equal("The Serial Number is Already Downloaded", Error(host));
        }
    }

    [Fact]
    public void TheDownloadedListFiltersSearchesOpensAMachinePageAndDeletes()
    {
        using (var host = AtMain())
        {
            // A machine of another family is saved directly, so the list ends up with two rows of
            // different prefixes.
            AddMachine(host, 2, 1, "77");
            Choose(host, 1, 1, "");
            host.Run("toggle DownloadPageHeader/3 on");
            host.Run("call MachinesManagerModule.FavoriteMachine @DownloadPageHeader/3");
            // '1234' is padded the same way, becoming 01234 and shown with its prefix as GZB01234.
            host.Run("type DownloadPageSerial/1 1234");
            host.Run("call MachinesManagerModule.UpdateSN @DownloadPageSerial/1");
            host.Run("call MachinesManagerModule.Download");
            // This download really runs. RunUntil waits up to 60 for the product canvas, then five
            // more seconds let the machine page fill in.
            Assert.True(Engine.RunUntil(() => host.Find("ProductCanvas").activeSelf, 60));
            host.Wait(5);
            var page = host.Find("MachinesManagerModule.MachinePage").transform;
            Assert.Equal("GZB01234", page.GetChild(1).GetChild(0).GetComponent<Text>().text);
            // The page's second label shows a size ending in KB.
            Assert.EndsWith("KB", page.GetChild(1).GetChild(1).GetComponent<Text>().text);
            Assert.True(MachineInfo.connected); // GZB01234 sends telematics codes
            Assert.True(host.Find("SidePanelManager.Troubleshooting").activeSelf);
            host.Run("call MachinesUIModule.ShowTheRightPage @DownloadedPage");
            string list = "MachinesManagerModule.DownloadMachinesLists";
            // Path '0/3' is the serial label inside each row. Before any filter, the list holds
            // both machines in this order.
            Assert.Equal("DKY00077,GZB01234", Rows(host, list, "0/3"));

            // With the favorite filter on, only the favorite machine stays shown; false shows
            // every machine again.
            host.Run("call MachinesManagerModule.ShowHideFavoriteMachine true");
            Assert.Equal("GZB01234", Rows(host, list, "0/3"));
            host.Run("call MachinesManagerModule.ShowHideFavoriteMachine false");
            host.Run("type MachinesManagerModule.MachinesSearchField dky");
            host.Run("call MachinesUIModule.SearchInMachines @MachinesManagerModule.MachinesSearchField");
            Assert.Equal("DKY00077", Rows(host, list, "0/3"));
            host.Run("call MachinesUIModule.ResetSerachField @MachinesManagerModule.MachinesSearchField");
            Assert.Equal("DKY00077,GZB01234", Rows(host, list, "0/3"));
            // The earlier machine gets an older date and UpdateMainMenuUI rebuilds the list, so
            // Filtering 0 puts the newer machine first.
            MachinesManagerModule.MachinesCollection.DownloadedMachines.Single(m => m.sn == "00077").date = new DateTime(2020, 1, 1).ToString();
            host.Run("call MachinesManagerModule.UpdateMainMenuUI");
            host.Run("call MachinesManagerModule.Filtering 0"); // by date, the newest first
            Assert.Equal("GZB01234,DKY00077", Rows(host, list, "0/3"));
            host.Run("call MachinesManagerModule.Filtering 1");
            Assert.Equal("DKY00077,GZB01234", Rows(host, list, "0/3"));

            // '#2' opens the second row's page. DeleteMachine then removes that machine, along
            // with its InfoTypes rows in the SQLite database.
            host.Run("click " + list + "/0(Clone)#2");
            host.Wait(3);
            host.Run("call MachinesManagerModule.DeleteMachine");
            Assert.Equal("DKY00077", Rows(host, list, "0/3"));
            Assert.Null(Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == "GZB01234").FirstOrDefault());
            host.Run("click " + list + "/0(Clone)"); // DKY00077's page: it has no manuals stored
            host.Wait(3);
            // The settings button stays disabled until a row's toggle, child 6, is on.
            // ActiveSettingsButton is called again after each change so the button reflects it.
            host.Run("call MachinesUIModule.ActiveSettingsButton");
            Assert.False(host.Find("MachinesUIModule.SettingsButton").GetComponent<Button>().interactable);
            host.Run("toggle " + list + "/0(Clone)/6 on");
            host.Run("call MachinesUIModule.ActiveSettingsButton");
            Assert.True(host.Find("MachinesUIModule.SettingsButton").GetComponent<Button>().interactable);
            // DeleteSelected removes the toggled machine, the last one left, which empties the
            // collection.
            host.Run("call MachinesUIModule.DeleteSelected");
            Assert.Empty(MachinesManagerModule.MachinesCollection.DownloadedMachines);
        }
    }

    [Fact]
    public void GroupsLanguageAndColoursAreKeptAcrossARestart()
    {
        // data carries the first host's data directory over to the second host, which starts on
        // the files saved there.
        string data;
        using (var host = AtMain())
        {
            data = host.DataDir;
            AddMachine(host, 2, 1, "77");
            AddMachine(host, 1, 1, "88");
            // SaveGroup creates the group and the preferences page then lists it. EditGroup, plus
            // the toggle on the second serial row, assigns that machine to the group.
            host.Run("type DropDownModule.GroupName Site A");
            host.Run("call MachinesManagerModule.SaveGroup @DropDownModule.GroupName");
            host.Run("call UserPreferences.PreparePreferencesPage");
            string group = "PreferencesPanel/0/Groups/0/0/0(Clone)";
            Assert.Equal("Site A", host.Find(group + "/0").GetComponent<Text>().text);
            host.Run("call UserPreferences.EditGroup @" + group + "/0");
            host.Run("toggle UserPreferences.PreferencesSNList/0(Clone)#2 on");
            host.Run("call UserPreferences.UpdateSerialNumbersGroup @" + group + "/0");
            // SaveSettings stores the assignment. PrepareGroups and ShowWantedGroups then narrow
            // the downloaded list to the group's one machine.
            host.Run("call MachinesManagerModule.SaveSettings");
            host.Run("call MachinesManagerModule.PrepareGroups");
            host.Run("call MachinesManagerModule.ShowWantedGroups");
            Assert.Equal("GZB00088", Rows(host, "MachinesManagerModule.DownloadMachinesLists", "0/3"));

            // Language 1 and color swatch 3 take effect on Save: the model's material turns blue
            // and the family names switch language, each keeping its position in the list.
            host.Run("choose UserPreferences.languagesList 1");
            host.Run("call UserPreferences.SelectLanguage @UserPreferences.languagesList");
            host.Run("call UserPreferences.ChooseGeoColor 3");
            host.Run("call UserPreferences.Save");
            Assert.Equal(Color.blue, host.Get<ErrorsManager>().normalMaterial.color); // the model's, the chosen swatch's
            host.Run("call MachinesManagerModule.SaveSettings");
            Assert.Equal("حفارات هيدروليكية,جرارات مجنزرة,لوادر بعجلات", Rows(host, "MachinesManagerModule.FamliesGrid"));
        }
        using (var host = AtMain(data))
        {
            // Both settings and the second machine's group come back from disk after the restart.
            Assert.Equal((1, 3), (MachinesManagerModule.settings.Language, MachinesManagerModule.settings.GeoMaterialColor));
            Assert.Equal("Site A", MachinesManagerModule.MachinesCollection.DownloadedMachines[1].group);
            Assert.StartsWith("جرارات مجنزرة", Rows(host, "MachinesManagerModule.FamliesGrid").Split(',')[1]);
            host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
            // Family button 1 still opens the same family in the other language, because button
            // numbers follow creation order, not the names shown.
            host.Run("click " + Families + 1);
            Assert.Equal("D6T,D8T", Rows(host, "MachinesManagerModule.MachinesTypesGrid"));
            host.Run("choose UserPreferences.languagesList 0");
            host.Run("call UserPreferences.SelectLanguage @UserPreferences.languagesList");
            host.Run("call UserPreferences.Save");
            Assert.Equal("HYDRAULIC EXCAVATORS,TRACK-TYPE TRACTORS,WHEEL LOADERS", Rows(host, "MachinesManagerModule.FamliesGrid"));
            // RemoveGroup acts on the group held in MachineInfo.group, which is set here directly.
            // Machines in that group fall back to 'None'.
            MachineInfo.group = "Site A";
            host.Run("call UserPreferences.RemoveGroup");
            Assert.DoesNotContain("Site A", MachinesManagerModule.settings.Groups);
            Assert.Equal("None", MachinesManagerModule.MachinesCollection.DownloadedMachines[1].group);
        }
    }

    [Fact]
    public void LogoutAndALoginOver30DaysOldGoBackToTheLoginScene()
    {
        using (var host = AtMain())
        {
            // Logout loads the Login scene and deletes the saved user file. UntilScene then waits
            // until main is loaded again.
            Assert.Contains("scene loaded: Login", host.Run("call UserPreferences.Logout"));
            Assert.False(File.Exists(Path.Combine(host.DataDir, "lastlogin", "user")));
            Assert.True(TestHost.UntilScene("main"));
            // A last-login time 31 days back is enough to send the player back to Login within two
            // frames.
            File.WriteAllText(Path.Combine(host.DataDir, "lastlogin", "time"), DateTime.Now.AddDays(-31).ToString());
            host.Frames(2);
            Assert.Contains("scene loaded: Login", host.TakeOutput());
        }
    }

    [Fact]
    public void PlaySceneGoesThroughTheLoadingSceneAndThePagesSwitch()
    {
        using (var host = AtMain())
        {
            host.Run("call MachinesUIModule.ShowTheRightPage @JustAddedPage");
            // ShowTheRightPage shows the named page and hides the other one.
            Assert.Equal((false, true), (host.Find("DownloadedPage").activeSelf, host.Find("JustAddedPage").activeSelf));
            // Each call to SidePanelAnimation flips SidePanelFlag. The first call plays the slide
            // forward, and the second clears the flag.
            host.Run("call SidePanelManager.SidePanelAnimation");
            Assert.True(SidePanelManager.SidePanelFlag);
            Assert.Contains("[animation SidePanelAnimation forward]", host.Run("show SidePanelManager.SidePanel")); // slides in
            host.Run("call SidePanelManager.SidePanelAnimation");
            Assert.False(SidePanelManager.SidePanelFlag);
            // OpenWebsite passes its argument to the URL opener, whose call the host prints.
            Assert.Contains("openurl: https://example.com", host.Run("call MachinesUIModule.OpenWebsite https://example.com"));
            // PlayScene loads the loading scene before the named scene. Both load messages are
            // matched together, because the second may be printed after Run returns.
            string shown = host.Run("call MachinesManagerModule.PlayScene main");
            Assert.True(TestHost.UntilScene("main"));
            Assert.Matches("scene loaded: loading\\s+scene loaded: main", shown + host.TakeOutput());
        }
    }

    [Fact]
    public void ARefusedTokenOnDownloadLogsOutAndReopensTheDownloadPageAfterSignIn()
    {
        using (var host = AtMain())
        {
            var manager = host.Get<MachinesManagerModule>();
            // Right after sign-in the token is valid and cookies are accepted. A token of
            // 'expired' fails the check, and RefreshToken replaces it with a valid one.
            Assert.True(manager.CheckIfTokenValid() && manager.CheckCookies());
            Token.UserToken = "expired";
            Assert.False(manager.CheckIfTokenValid());
            Assert.True(manager.RefreshToken());
            Assert.True(manager.CheckIfTokenValid());

            Choose(host, 1, 1, "");
            host.Run("type DownloadPageSerial/1 55");
            host.Run("call MachinesManagerModule.UpdateSN @DownloadPageSerial/1");
            // With both tokens refused, Download signs the user out. The pending request, serial
            // 55 included, is saved to lastlogin/content. After the next sign-in the download page
            // reopens with that serial, and the file is removed.
            Token.UserToken = Token.RefreshUserToken = "expired";
            host.Run("call MachinesManagerModule.Download");
            Assert.Equal("Login", Engine.ActiveScene);
            Assert.Contains("\"SN\":\"55\"", File.ReadAllText(Path.Combine(host.DataDir, "lastlogin", "content")));
            Assert.True(TestHost.UntilScene("main"));
            host.Wait(6);
            Assert.True(host.Find("MachinesManagerModule.MachineDownloadPage").activeInHierarchy);
            Assert.Equal("55", host.Find("DownloadPageSerial/1").GetComponent<InputField>().text);
            Assert.False(File.Exists(Path.Combine(host.DataDir, "lastlogin", "content")));
        }
    }

    [Fact]
    public void OfflineTheMainSceneLoadsTheMachinesFromTheDatabase()
    {
        string data;
        using (var host = AtMain())
        {
            data = host.DataDir;
            // One saved machine is enough for the offline start to read back.
            AddMachine(host, 2, 1, "77");
        }
        // The second host runs offline on the same data, so both the downloaded list and the
        // family grid come from the local database.
        using (var host = AtMain(data, o => o.Offline = true))
        {
            Assert.Equal("DKY00077", Rows(host, "MachinesManagerModule.DownloadMachinesLists", "0/3"));
            Assert.Equal(3, host.Find("MachinesManagerModule.FamliesGrid").transform.childCount - 1);
        }
    }
}

using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DownloadTests
{
    const int D6T = 1, D8T = 2; // the type buttons of the track-type tractors family, in the catalogue's order

    static bool Downloaded(string sn) => MachinesManagerModule.MachinesCollection.DownloadedMachines.Any(m => m.prefix + m.sn == sn);

    static T Row<T>(System.Linq.Expressions.Expression<System.Func<T, bool>> where) where T : new() =>
        Login.SQLiteManager.db.Table<T>().Where(where).FirstOrDefault();

    [Fact]
    public void DownloadWritesTheExcelAndTheCdsMachinesAndOpensTheMachinePage()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            Assert.True(TestHost.Download(host, D8T, "123", 3, 5));
            var info = Row<InfoTypes>(x => x.SN == "J8B00123");
            Assert.Equal("excel", info.Source);
            Assert.Contains("<FullMedia> <mediaContent><document><mediaTitle>D8T Track-Type Tractor Operation", info.OMM);
            Assert.Contains("/sisfiles/schematics/UENR8040.pdf", info.Schematics);
            Assert.Contains("data:image/gif;base64,", Row<IE>(x => x.ieNumber == "i08100001").ieContent); // a manual's IE
            Assert.Contains("data:image/gif;base64,", Row<IE>(x => x.ieNumber == "i08090006").ieContent); // a bundle sheet's IE, after its Covered row
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Login.SQLiteManager.db.Table<PDFS>().First().PdfContent));
            Assert.NotNull(Row<Blob>(x => x.BlobType == "Wire Tracing" && x.SNprefix == "J8B"));
            Assert.Null(Row<Blob>(x => x.BlobRefId == "WT-J8B-0002")); // the server fails to send it: not kept empty
            Assert.NotNull(Row<Range>(x => x.SN == "J8B00123" && x.SNType == "schematic"));
            Assert.NotNull(Row<AssetBundles>(x => x.name == "d8t_win.unity3d"));
            Assert.True(Downloaded("J8B00123"));
            Assert.True(host.Find("ProductCanvas").activeSelf);

            Assert.True(TestHost.Download(host, D6T, "123"));
            info = Row<InfoTypes>(x => x.SN == "GZB00123");
            Assert.Equal("CDS", info.Source);
            Assert.Contains("\"codeID\":\"36-110-3\"", info.CodesList);
            Assert.Contains("\"symptomID\":\"S101\"", info.SymptomsList);
            Assert.True(Login.SQLiteManager.db.Table<IE>().Count() >= 101 + 15);
            Assert.NotNull(Row<IE>(x => x.ieNumber == "i07600004")); // the 101st IE: the second batch holds it alone
            Assert.Equal("Disconnect the sensor.\r\nMeasure the voltage at the harness connector.", WWW.UnEscapeURL(Row<Steps>(x => x.ID == "1001").step));
            Assert.NotNull(Row<Results>(x => x.ID == "5002"));
            Assert.Contains("<table", Row<Tables>(x => x.ID == "7001").table);
            Assert.NotNull(Row<Images>(x => x.ImgNum == "g06100003"));
            Assert.NotNull(Row<CodeProcedures>(x => x.ID == "36-110-3"));
            Assert.NotNull(Row<SymptomsProcedures>(x => x.ID == "S102"));
            Assert.NotNull(Row<AssetBundles>(x => x.name == "d6t_win.unity3d"));
            Assert.True(Downloaded("GZB00123"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void ASerialInTwoModelRangesGetsItsPvzModelAndNoBundle()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            Assert.True(TestHost.Download(host, D6T, "60123")); // in the 3D model ranges 50000-99999 (with the PVZ model) and 60000-99999
            Assert.NotNull(Row<Blob>(x => x.BlobRefId == "PVZ-GZB-0001" && x.SnFrom == "50000"));
            Assert.Null(Row<AssetBundles>(x => x.name == "d6t_win.unity3d"));
            Assert.Null(Row<AssetBundles>(x => x.name == "d8t_win.unity3d"));
        }
    }

    [Fact]
    public void AnIEPictureThatIsNeitherGifNorJpgIsEmbeddedToo()
    {
        using (var host = TestHost.AtLogin())
        {
            string picture = "file://" + host.DataDir + "/plate.png";
            File.WriteAllBytes(host.DataDir + "/plate.png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
            var images = host.Get<ImagesDownloader>();
            images.StartCoroutine(images.DownloadImages(new System.Collections.Generic.List<string> { picture }));
            Assert.True(Engine.RunUntil(() => ImagesDownloader.ImagesCounter == 0, 10));
            string html = "<IMG SRC=\"" + picture + "\">";
            Assert.Equal("<IMG SRC=\"data:image;base64,iVBORw==\">", images.CleantheHTML(html, images.GetImagesList(html)).ToString());
        }
    }

    [Fact]
    public void StoppingPartWayLeavesNoMachineAndAServerErrorShowsItsNumber()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            var downloader = host.Get<ManualsDownloader>();
            host.Run("call MachinesUIModule.ShowTheRightPage @AvailablePage");
            host.Run("click \"MachinesManagerModule.FamliesGrid/0(Clone)#1\"");
            host.Run("click \"MachinesManagerModule.MachinesTypesGrid/0(Clone)#" + D6T + "\"");
            host.Run("type SN 123");
            host.Run("call MachinesManagerModule.UpdateSN @SN");
            host.Run("call MachinesManagerModule.Download");
            Assert.True(Engine.RunUntil(() => downloader.HTMLList.Count > 0, 30));
            host.Run("call MachinesManagerModule.StopDownloading");
            host.Wait(10);
            Assert.False(host.Find("MachinesManagerModule.loadingPage").activeSelf);
            Assert.False(Downloaded("GZB00123"));

            host.Run("call MachinesManagerModule.Download");
            Assert.True(Engine.RunUntil(() => downloader.HTMLList.Count > 0, 30));
            Token.UserToken = "expired"; // the server refuses what follows: the IEs' batch
            var popUp = host.Find("ManualsDownloader.PopUpErrorMsg");
            Assert.True(Engine.RunUntil(() => popUp.activeSelf, 30));
            Assert.Contains("\"Downloading Failure Occurred 104\"", host.Run("show ManualsDownloader.PopUpErrorMsg"));
            host.Wait(5);
            Assert.False(Downloaded("GZB00123"));
        }
    }

    [Fact]
    public void AnUpdateDownloadsTheMachinePageSectionsAgain()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            TestHost.Download(host, D8T, "123", 3);
            Login.SQLiteManager.db.Delete(Row<IE>(x => x.ieNumber == "i08100001"));
            // downloaded before the catalogue's date of D8T: the row's update button and the update message's button
            MachinesManagerModule.MachinesCollection.DownloadedMachines[0].date = new System.DateTime(2020, 1, 1).ToString();
            host.Run("call MachinesManagerModule.UpdateMainMenuUI");
            Assert.True(host.Find("MachinesManagerModule.DownloadMachinesLists/0(Clone)").transform.GetChild(4).GetComponent<Button>().interactable);
            host.Find("MachinesManagerModule.UpdateMSG").transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
            var message = host.Find("ManualsDownloader.ErrorMSG").GetComponent<Text>();
            Assert.True(Engine.RunUntil(() => message.text == "Your data is updated", 60));
            Assert.NotNull(Row<IE>(x => x.ieNumber == "i08100001"));
            Assert.Contains("<mediaTitle>D8T Track-Type Tractor Operation", Row<InfoTypes>(x => x.SN == "J8B00123").OMM);
        }
    }

    [Fact]
    public void ManualsListMediaSectionsAndIEsAndWorkOfflineInArabic()
    {
        string data;
        using (var host = TestHost.AtLogin())
        {
            data = host.DataDir;
            host.Wait(6);
            TestHost.Download(host, D6T, "123", 3);
            host.Run("call EBook2.ChooseTheSection OMM");
            var rows = host.Find("EBook2.grids[0]/Content").transform;
            string Rows() => string.Join("|", Enumerable.Range(1, rows.childCount - 1).Select(i => rows.GetChild(i)).Where(r => r.gameObject.activeSelf).Select(r => r.GetChild(0).GetComponent<Text>().text));
            Assert.Equal("D6T Track-Type Tractor Operation and Maintenance Manual", Rows());
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)\"");
            Assert.Equal("Safety Section|Maintenance Section", Rows()); // the safety section came on two pages
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)#1\"");
            Assert.Equal(6, Rows().Split('|').Length);
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)#3\"");
            var page = host.Find("HTMLViewer.webview(Clone)").GetComponent<UniWebView>();
            Assert.NotNull(page);
            Assert.Contains("Burn Prevention", host.Run("show \"HTMLViewer.webview(Clone)\""));
            Assert.Contains("\"Burn Prevention SEBU9010 (i07100003)\"", host.Run("show HTMLViewer.Header"));
            host.Run("key Escape");
            Assert.True(page == null);
            host.Run("click EBook2.backButton2");
            Assert.Equal("Safety Section|Maintenance Section", Rows());
            host.Run("call EBook2.Reset");
            Assert.Equal("", Rows());
        }
        using (var host = TestHost.AtLogin(data, o => o.Offline = true))
        {
            host.Wait(6);
            host.Run("click \"MachinesManagerModule.DownloadMachinesLists/0(Clone)\"");
            host.Run("choose UserPreferences.languagesList 1");
            host.Run("call UserPreferences.SelectLanguage @UserPreferences.languagesList");
            host.Run("call UserPreferences.Save");
            host.Run("call EBook2.ChooseTheSection OMM");
            Assert.Equal("دليل التشغيل والصيانة", host.Find("EBook2.Title").GetComponent<Text>().text);
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)\"");
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)#2\"");
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)#1\"");
            Assert.Contains("Engine Oil Level - Check", host.Run("show \"HTMLViewer.webview(Clone)\""));
            host.Wait(1);
            Assert.False(MachineInfo.connected); // its telematics cannot be reached
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AManualOpensEmptyWithoutItsRowOrSectionListsAMediaSplitOnPagesOnceAndOpensAnIEThatIsNotStored()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            TestHost.Download(host, D6T, "123", 3);
            string Rows(int grid)
            {
                var rows = host.Find("EBook2.grids[" + grid + "]/Content").transform.Cast<Transform>().Skip(1);
                return string.Join("|", rows.Where(r => r.gameObject.activeSelf).Select(r => r.GetChild(0).GetComponent<Text>().text));
            }
            void Open(string manual)
            {
                var info = Row<InfoTypes>(x => x.SN == "GZB00123");
                info.OMM = manual;
                Login.SQLiteManager.db.InsertOrReplace(info);
                host.Run("call EBook2.Reset");
                host.Run("call EBook2.ChooseTheSection OMM");
                Assert.Null(Debug.LastException);
            }
            var stored = Row<InfoTypes>(x => x.SN == "GZB00123");
            Login.SQLiteManager.db.Delete(stored); // no row for the machine
            host.Run("call EBook2.ChooseTheSection OMM");
            Assert.Null(Debug.LastException);
            Assert.Equal("", Rows(0));
            Login.SQLiteManager.db.Insert(stored);
            Open(null); // no value for the section
            Assert.Equal("", Rows(0));

            string ie = "<informationElement><title>{0}</title><ieControlNo>{1}</ieControlNo><publishedDate>2024-03-18</publishedDate></informationElement>";
            string page = "<mediaContent><document><mediaTitle>OMM</mediaTitle><mediaNumber>SEBU9010</mediaNumber><sections><section><sectionName>{0}</sectionName><informationElements>{1}</informationElements></section></sections></document></mediaContent>";
            Open(JsonUtility.ToJson(new ManualsDB { mainContent = { "<FullMedia> " + string.Format(page, "Safety Section", string.Format(ie, "Burn Prevention", "i07100003"))
                + string.Format(page, "Maintenance Section", string.Format(ie, "Oil Level", "i07999999")) + " </FullMedia>" } }));
            Assert.Equal("OMM", Rows(0)); // the second page's section joins the first page's media
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)\"");
            Assert.Equal("Safety Section|Maintenance Section", Rows(0));
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)#2\"");
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)\""); // an IE that the download did not store
            Assert.Null(Debug.LastException);
            Assert.Contains("(i07999999)", host.Run("show HTMLViewer.Header"));
            host.Run("key Escape");

            ie = "<informationElement><title>{0}</title><link>/ie/{1}/</link><publishedDate>2024-03-18</publishedDate></informationElement>";
            Open(JsonUtility.ToJson(new ManualsDB { mainContent = { "<manuals><partManual><link>/media/SEBU9010</link><mediaNumber>SEBU9010</mediaNumber><mediaTitle>OMM</mediaTitle></partManual></manuals>",
                "<documents><document><title>Safety</title><sections><section><sectionName>General</sectionName><informationElements>" + string.Format(ie, "Burn Prevention", "i07100003")
                + string.Format(ie, "Oil Level", "i07999999") + "</informationElements></section></sections></document></documents>" } }));
            host.Run("click \"EBook2.grids[0]/Content/0(Clone)\"");
            host.Run("click \"EBook2.grids[1]/Content/0(Clone)\"");
            host.Run("click \"EBook2.grids[2]/Content/0(Clone)\"");
            Assert.Equal("Burn Prevention|Oil Level", Rows(3)); // each link is followed by the published date
            host.Run("click \"EBook2.grids[3]/Content/0(Clone)#2\"");
            Assert.Null(Debug.LastException);
            Assert.Contains("(i07999999)", host.Run("show HTMLViewer.Header"));
        }
    }

    [Fact]
    public void SchematicsOpenThePdfAndWireTracingOpensInTheViewer()
    {
        using (var host = TestHost.AtLogin())
        {
            host.Wait(6);
            TestHost.Download(host, D8T, "123", 5);
            host.Run("call MachinesUIModule.ToggleObj @MachinesUIModule.SchematicsPanel");
            host.Run("call MachinesUIModule.PrepareSchematicsList");
            string shown = host.Run("click \"SchematicsPanel/Content/0(Clone)\"");
            Assert.Contains("java.io.File(\"/pdfs/D8T Track-Type Tractor El.pdf\")), \"application/pdf\")", shown);
            Assert.Contains("startActivity", shown);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(host.DataDir, "pdfs", "D8T Track-Type Tractor El.pdf")));
            var info = Row<InfoTypes>(x => x.SN == "J8B00123"); // a title under 25 characters
            info.Schematics = info.Schematics.Replace("D8T Track-Type Tractor Electrical System Schematic", "D8T Wiring Schematic");
            Login.SQLiteManager.InsertUpdate(info);
            host.Run("call MachinesUIModule.PrepareSchematicsList");
            Assert.Contains("java.io.File(\"/pdfs/D8T Wiring Schematic.pdf\")", host.Run("click \"SchematicsPanel/Content/0(Clone)\""));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(host.DataDir, "pdfs", "D8T Wiring Schematic.pdf")));
            host.Run("call MachinesUIModule.ToggleObj @MachinesUIModule.WireTracingPanel");
            host.Run("call MachinesUIModule.PrepareWireTracingList");
            host.Run("click \"WireTracingPanel/Content/0(Clone)\"");
            Assert.Contains("D8T Starting and Charging Circuit", host.Run("show \"HTMLViewer.webview(Clone)\""));
        }
    }
}

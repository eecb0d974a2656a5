/*
 * Exercises parts search on a downloaded machine: keyword search through its parts manuals,
 * groups, views and parts with steps back, the hand-off to SIS2, a cart per machine, and the 3D
 * model's highlighting, show/hide and system toggles. AtMachine signs in, then either downloads a
 * machine or reopens the first downloaded one from a kept data directory, and switches to
 * parts-search mode. Search and Step send a command, wait one second of game time and return what
 * was printed, so the asserts read the rows that the requests built.
 */
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests
{
    /// <summary>Main, with the D6T (GZB00123) downloaded (or, with data, reopened from the downloaded list) in parts-search mode.</summary>
    static PlayerHost AtMachine(string data = null)
    {
        var host = TestHost.AtLogin(data);
        host.Wait(6);
        if (data == null)
            TestHost.Download(host, 1, "123");
        else host.Run("click \"MachinesManagerModule.DownloadMachinesLists/0(Clone)\"");
        host.Run("call MachinesUIModule.PrepareTroubleshootingPartsSearch 2");
        host.Wait(3);
        return host;
    }

    static void Search(PlayerHost host, string keyword)
    {
        host.Run("type PartsSearch.searchKeyword " + keyword);
        Step(host, "call PartsSearch.SearchFunction");
    }

    /// <summary>A command, then its requests and a second of game time; what the user was told.</summary>
    static string Step(PlayerHost host, string command)
    {
        // The output of Run is joined with what TakeOutput collects during the wait, such as
        // messages from requests that finish after Run returns.
        string said = host.Run(command);
        host.Wait(1);
        return said + host.TakeOutput();
    }

    /// <summary>The text at a path in each shown row of a list.</summary>
    static string[] Column(PlayerHost host, string list, string path)
    {
        // Unlike MainScreenTests.Rows, a row without the path throws here. The result is an array,
        // so a list with no shown rows gives an empty array.
        var rows = host.Find(list).transform;
        return Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i)).Where(r => r.gameObject.activeSelf)
            .Select(r => r.Find(path).GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void AKeywordListsManualsThenGroupsThenViewsThenPartsWithTheirIllustrationAndStepsBack()
    {
        using (var host = AtMachine())
        {
            // 'pump' matches in both manuals the machine has. Each level below is reached by a
            // click or by showSubSearch, and OneStepBack climbs back one level at a time.
            Search(host, "pump");
            Assert.Equal(new[] { "D6T Track-Type Tractor Parts Manual", "C9.3 Industrial Engine Parts Manual" }, Column(host, "ManualsRows", "ManualButton/MediaTitle"));
            Step(host, "click ManualButton");
            // The first manual gives a single group, identified by its part number.
            Assert.Equal(new[] { "295-9676" }, Column(host, "PartsRows", "PartRow/PartNumber"));
            Step(host, "call result.showSubSearch");
            Assert.Equal(new[] { "VIEW A PUMP MOUNTING", " VIEW B  CASE DRAIN FILTER" }, Column(host, "PartsRows", "PartRow/PartName"));
            // A second showSubSearch opens the first view's parts.
            Step(host, "call result.showSubSearch");
            Assert.Equal(new[] { "295-9677", "8T-4121" }, Column(host, "SubPartsRows", "SubPartNumber"));
            // The illustration saved in the data directory must equal the server's copy byte for
            // byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(host.Server.DataDir, "parts", "g02959676a.gif")), File.ReadAllBytes(Path.Combine(host.DataDir, "g02959676a.gif")));
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(2, Column(host, "PartsRows", "PartRow/PartName").Length);
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(new[] { "HYDRAULIC PUMP GP" }, Column(host, "PartsRows", "PartRow/PartName"));
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(2, Column(host, "ManualsRows", "ManualButton/MediaTitle").Length);
            // Back at the manuals the back button is hidden, since there is no earlier level.
            Assert.False(host.Find("PartsSearch.BackButton").activeSelf);
            // '#2' is the second manual button in creation order.
            Step(host, "click \"ManualButton#2\""); // the engine's water pump group lists its parts at once
            Step(host, "call result.showSubSearch");
            var waterPump = new[] { "352-0180", "133-4961", "107-0001" };
            Assert.Equal(waterPump, Column(host, "SubPartsRows", "SubPartNumber"));
            // subSearchFunction is called directly with a part's path, name and number, to open a
            // part that has parts of its own. The step back below returns to the water pump's
            // parts.
            host.Get<PartsSearch>().subSearchFunction("/sisweb/parts/SEBP6512/2959676/1", "PUMP GP-PISTON", "295-9677"); // a part with its own parts
            host.Wait(1);
            Assert.Equal(2, Column(host, "SubPartsRows", "SubPartNumber").Length);
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(waterPump, Column(host, "SubPartsRows", "SubPartNumber"));
            Step(host, "call PartsSearch.OneStepBack");
            Assert.True(host.Find("PartsList").activeSelf);
            Assert.Equal(new[] { "WATER PUMP GP" }, Column(host, "PartsRows", "PartRow/PartName"));
            // Closing parts search hides its page and puts the normal parts-search model back on
            // screen.
            host.Run("call PartsSearch.ClosePartsSearchPage");
            Assert.False(host.Find("PartsSearch").activeSelf);
            Assert.True(ModelsManager.NormalModelPartSearch.activeSelf);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void NoMatchSaysNotFoundOnlyTheMachinesManualsAreListedAndSIS2GetsTheKeywordBeforeDashes()
    {
        using (var host = AtMachine())
        {
            // 'bucket' finds nothing and shows the not-found message; the next search, which has
            // hits, hides it again.
            Search(host, "bucket");
            Assert.True(host.Find("PartsSearch.noExistMessage").activeSelf);
            Search(host, "filter");
            Assert.False(host.Find("PartsSearch.noExistMessage").activeSelf);
            // Only the manuals of this machine are listed, the same two as in the keyword test.
            Assert.Equal(new[] { "D6T Track-Type Tractor Parts Manual", "C9.3 Industrial Engine Parts Manual" }, Column(host, "ManualsRows", "ManualButton/MediaTitle"));
            // SearchInSIS2 sends only the text before '--': '3284664--ELEMENT AS' gives keyword
            // 3284664, sent with the prefix and serial joined into one serial number.
            host.Run("type SisKeyword 3284664--ELEMENT AS");
            Assert.Contains("#/refine?serialNumber=GZB00123&keyword=3284664&isMedia=false", Step(host, "call PartsSearch.SearchInSIS2 @SisKeyword"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void APartGoesToTheCartWithItsQuantityAndTheCartOfTheMachineStaysAfterARestart()
    {
        string data;
        using (var host = AtMachine())
        {
            // The data directory is kept so the second host can check that the cart survives a
            // restart.
            data = host.DataDir;
            // The cart page is prepared before anything is added, as in each cart test.
            host.Run("call CartManager.PrepareCartPage");
            Search(host, "filter");
            Step(host, "click ManualButton");
            Step(host, "call result.showSubSearch");
            // ChangeQuantity reads the quantity from the Text on the object it is given, so a bare
            // object with text '3' is created for it.
            new GameObject("NewQty").AddComponent<Text>().text = "3";
            host.Run("call result.ChangeQuantity @NewQty");
            host.Run("call result.AddToCart");
            Assert.Equal("3 FILTER AS-FUEL added to the Cart", host.Find("CartMessage").GetComponent<Text>().text);
            host.Run("call CartManager.ShowCart");
            // Child 3 of a cart row raises that item's quantity by one and child 4 lowers it. The
            // badge follows: 3, then 4, then 3.
            host.Run("click CartManager.CartList/0(Clone)/3");
            Assert.Equal("4", host.Find("CartBadge").GetComponent<Text>().text);
            host.Run("click CartManager.CartList/0(Clone)/4");
            Assert.Equal("3", host.Find("CartBadge").GetComponent<Text>().text);
        }
        using (var host = AtMachine(data))
        {
            host.Run("call CartManager.PrepareCartPage");
            host.Run("call CartManager.ShowCart");
            // Column '2' of a cart row is its quantity, restored as 3 from the kept data.
            Assert.Equal(new[] { "3" }, Column(host, "CartManager.CartList", "2"));
            // SendListEmail opens a mail draft whose subject names the type and the prefixed
            // serial.
            Assert.Contains("openurl: mailto:?subject=Shopping%20Cart%20(D6T-GZB00123)&body=", host.Run("call CartManager.SendListEmail"));
            // RemoveAllItems leaves no row in the cart list.
            host.Run("call CartManager.RemoveAllItems");
            Assert.Empty(Column(host, "CartManager.CartList", "2"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AnotherMachineHasItsOwnCartAndTheBadgeCountsItsPartsOnly()
    {
        using (var host = AtMachine())
        {
            host.Run("call CartManager.PrepareCartPage");
            // Five of one part go into the first machine's cart.
            host.Get<CartManager>().AddToCart("360-9554", "FILTER AS-FUEL", 5);
            host.Run("click \"MachinesManagerModule.MachinesTypesGrid/0(Clone)#2\""); // the D8T
            // The machine is switched through the type grid and UpdateSN, and the cart page is
            // prepared again. That gives a cart for the new machine alone: the badge shows 1, not
            // the 6 of both carts.
            host.Run("call MachinesManagerModule.UpdateSN @SN"); // J8B00123
            host.Run("call CartManager.PrepareCartPage");
            host.Get<CartManager>().AddToCart("328-4664", "ELEMENT AS-HYDRAULIC FILTER", 1);
            Assert.Equal("1", host.Find("CartBadge").GetComponent<Text>().text);
            host.Run("call CartManager.ShowCart");
            Assert.Equal(new[] { "328-4664" }, Column(host, "CartManager.CartList", "0"));
        }
    }

    /// <summary>The numbers of the parts of the parts-search model that are shown.</summary>
    static string[] ShownParts() => ModelsManager.NormalModelPartSearch.GetComponentsInChildren<Transform>()
        .Where(t => t.name.Contains("--")).Select(t => t.name.Split("--")[0]).ToArray();

    /// <summary>The systems shown on each model (troubleshooting and parts search, normal and AR).</summary>
    static string[] ShownSystems() => new[] { ModelsManager.NormalModelTroubleshooting, ModelsManager.ARModelTroubleshooting, ModelsManager.NormalModelPartSearch, ModelsManager.ARModelPartSearch }
        .Select(m => string.Join(",", m.transform.GetChild(0).Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name))).Distinct().ToArray();

    [Fact]
    public void OnTheModelASearchHighlightsItsPartsATapClimbsToItsSystemAndEachSystemShowsAndHides()
    {
        using (var host = AtMachine())
        {
            // ToggleObj opens the 3D parts search manager.
            host.Run("call MachinesUIModule.ToggleObj @PartsSearchManager");
            var model = host.Get<PartSearch3D>();
            // Searching 'cooling' gives the matching part the highlighted material and the other
            // parts the transparent one. Assert.Same checks for the exact material instances that
            // the PartSearch3D component holds.
            host.Run("type PartSearch3D.field cooling");
            host.Run("call PartSearch3D.Search false");
            Material Of(string part) => host.Find("D6T_Model/" + part).GetComponent<Renderer>().material;
            Assert.Same(model.highlightedMaterial, Of("Cooling System/1070001--Cooling Part"));
            Assert.Same(model.transparentMaterial, Of("Engine/1070000--Engine Part"));
            // ShowOnlyGroup keeps only the matched group shown. HideOnlyGroup then hides that
            // group as well, leaving no part shown, and ResetMachine shows all 15 again.
            host.Run("call PartSearch3D.ShowOnlyGroup");
            // ShownParts depends on GetComponentsInChildren skipping inactive objects by default,
            // so it lists only parts that are shown.
            Assert.Equal(new[] { "1070001" }, ShownParts());
            host.Run("call PartSearch3D.HideOnlyGroup");
            Assert.Empty(ShownParts());
            host.Run("call PartSearch3D.ResetMachine");
            Assert.Equal(15, ShownParts().Length);
            // A drag with zero movement acts as a tap on the named part. The path is quoted
            // because it contains spaces.
            string part = "\"ModelsManager.PartSearchModel/d6t(Clone)(Clone)/D6T_Model/Hydraulic/1070005--Hydraulic Part\" 0 0";
            host.Run("drag " + part);
            host.Run("drag " + part); // the second tap climbs to the part's system
            Assert.Equal("Hydraulic", host.Find("PartSearch3D.field").GetComponent<InputField>().text);
            // HideOnly hides the selected part. After GoLevelUpDown true, ShowOnly leaves that
            // hydraulic part as the only one shown.
            host.Run("call PartSearch3D.HideOnly");
            Assert.DoesNotContain("1070005", ShownParts());
            host.Run("call PartSearch3D.GoLevelUpDown true");
            host.Run("call PartSearch3D.ShowOnly");
            Assert.Equal(new[] { "1070005" }, ShownParts());
            host.Run("call PartSearch3D.ResetMachine");
            // Flipping each of the 15 systems once hides the 14 that start shown and shows the
            // outline. Every model ends up alike, so ShownSystems gives a single entry.
            for (int i = 0; i < 15; i++) host.Run("call SystemParts.ShowHideParts " + i);
            Assert.Equal(new[] { "Outline" }, ShownSystems()); // all flipped: the outline starts hidden
            host.Run("call SystemParts.Reset");
            // Reset brings all four models back to the same 14 systems with the outline hidden.
            // Assert.Single on the distinct lists proves the four models agree.
            Assert.Equal(14, Assert.Single(ShownSystems()).Split(',').Length);
            Assert.DoesNotContain("Outline", ShownSystems()[0]);
            host.Run("drag \"ModelsManager.PartSearchModel/d6t(Clone)(Clone)/D6T_Model/Air Conditioning/1070007--Air Conditioning Part\" 0 0");
            // SimulateSearch on a tapped part lists only the machine's own parts manual. With
            // 'filter' typed it lists both manuals and shows the parts search panel.
            Step(host, "call PartSearch3D.SimulateSearch @PartSearch3DText"); // a tapped part is in the machine's parts manual
            Assert.Equal(new[] { "D6T Track-Type Tractor Parts Manual" }, Column(host, "ManualsRows", "ManualButton/MediaTitle"));
            host.Run("type PartSearch3D.field filter");
            Step(host, "call PartSearch3D.SimulateSearch @PartSearch3DText");
            Assert.Equal(2, Column(host, "ManualsRows", "ManualButton/MediaTitle").Length);
            Assert.True(host.Find("PartsSearchPanel").activeSelf);
            Assert.Null(Debug.LastException);
        }
    }
}

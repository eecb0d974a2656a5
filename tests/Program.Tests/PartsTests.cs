using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests
{
    /// <summary>Main, with a machine chosen as the user does: its type button, then its serial number.</summary>
    static PlayerHost AtMachine(string data, string type, string sn)
    {
        var host = TestHost.AtLogin(data);
        host.Wait(6);
        var grid = host.Find("MachinesManagerModule.MachinesTypesGrid").transform;
        for (int i = 1; i < grid.childCount; i++)
            if (grid.GetChild(i).GetChild(0).GetComponent<Text>().text == type) grid.GetChild(i).GetComponent<Button>().onClick.Invoke();
        host.Run("type SerialNumber " + sn);
        host.Run("call MachinesManagerModule.UpdateSN @SerialNumber");
        ModelsManager.NormalModelPartSearch = new GameObject(type); // the model that the 3D models' issue loads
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
        string said = host.Run(command);
        host.Wait(1);
        return said + host.TakeOutput();
    }

    /// <summary>The text at a path in each shown row of a list.</summary>
    static string[] Column(PlayerHost host, string list, string path)
    {
        var rows = host.Find(list).transform;
        return Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i)).Where(r => r.gameObject.activeSelf)
            .Select(r => r.Find(path).GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void AKeywordListsManualsThenGroupsThenViewsThenPartsWithTheirIllustrationAndStepsBack()
    {
        using (var host = AtMachine(null, "D6T", "01234"))
        {
            Search(host, "pump");
            Assert.Equal(new[] { "D6T Track-Type Tractor Parts Manual", "C9.3 Industrial Engine Parts Manual" }, Column(host, "ManualsRows", "ManualButton/MediaTitle"));
            Step(host, "click ManualButton");
            Assert.Equal(new[] { "295-9676" }, Column(host, "PartsRows", "PartRow/PartNumber"));
            Step(host, "call result.showSubSearch");
            Assert.Equal(new[] { "VIEW A PUMP MOUNTING", " VIEW B  CASE DRAIN FILTER" }, Column(host, "PartsRows", "PartRow/PartName"));
            Step(host, "call result.showSubSearch");
            Assert.Equal(new[] { "295-9677", "8T-4121" }, Column(host, "SubPartsRows", "SubPartNumber"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(host.Server.DataDir, "parts", "g02959676a.gif")), File.ReadAllBytes(Path.Combine(host.DataDir, "g02959676a.gif")));
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(2, Column(host, "PartsRows", "PartRow/PartName").Length);
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(new[] { "HYDRAULIC PUMP GP" }, Column(host, "PartsRows", "PartRow/PartName"));
            Step(host, "call PartsSearch.OneStepBack");
            Assert.Equal(2, Column(host, "ManualsRows", "ManualButton/MediaTitle").Length);
            Assert.False(host.Find("PartsSearch.BackButton").activeSelf);
            host.Run("call PartsSearch.ClosePartsSearchPage");
            Assert.False(host.Find("PartsSearch").activeSelf);
            Assert.True(ModelsManager.NormalModelPartSearch.activeSelf);
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void NoMatchSaysNotFoundOnlyTheMachinesManualsAreListedAndSIS2GetsTheKeywordBeforeDashes()
    {
        using (var host = AtMachine(null, "320", "00042"))
        {
            Search(host, "pump");
            Assert.True(host.Find("PartsSearch.noExistMessage").activeSelf);
            Search(host, "filter");
            Assert.False(host.Find("PartsSearch.noExistMessage").activeSelf);
            Assert.Equal(new[] { "320 Hydraulic Excavator Parts Manual" }, Column(host, "ManualsRows", "ManualButton/MediaTitle"));
            host.Run("type SisKeyword 3284664--ELEMENT AS");
            Assert.Contains("#/refine?serialNumber=DKY00042&keyword=3284664&isMedia=false", Step(host, "call PartsSearch.SearchInSIS2 @SisKeyword"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void APartGoesToTheCartWithItsQuantityAndTheCartOfTheMachineStaysAfterARestart()
    {
        string data;
        using (var host = AtMachine(null, "D6T", "01234"))
        {
            data = host.DataDir;
            host.Run("call CartManager.PrepareCartPage");
            Search(host, "filter");
            Step(host, "click ManualButton");
            Step(host, "call result.showSubSearch");
            new GameObject("NewQty").AddComponent<Text>().text = "3";
            host.Run("call result.ChangeQuantity @NewQty");
            host.Run("call result.AddToCart");
            Assert.Equal("3 FILTER AS-FUEL added to the Cart", host.Find("CartMessage").GetComponent<Text>().text);
            host.Run("call CartManager.ShowCart");
            host.Run("click CartManager.CartList/0(Clone)/3");
            Assert.Equal("4", host.Find("CartBadge").GetComponent<Text>().text);
            host.Run("click CartManager.CartList/0(Clone)/4");
            Assert.Equal("3", host.Find("CartBadge").GetComponent<Text>().text);
        }
        using (var host = AtMachine(data, "D6T", "01234"))
        {
            host.Run("call CartManager.PrepareCartPage");
            host.Run("call CartManager.ShowCart");
            Assert.Equal(new[] { "3" }, Column(host, "CartManager.CartList", "2"));
            Assert.Contains("openurl: mailto:?subject=Shopping%20Cart%20(D6T-GZB01234)&body=", host.Run("call CartManager.SendListEmail"));
            host.Run("call CartManager.RemoveAllItems");
            Assert.Empty(Column(host, "CartManager.CartList", "2"));
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void AnotherMachineHasItsOwnCartAndTheBadgeCountsItsPartsOnly()
    {
        using (var host = AtMachine(null, "D6T", "01234"))
        {
            host.Run("call CartManager.PrepareCartPage");
            host.Get<CartManager>().AddToCart("360-9554", "FILTER AS-FUEL", 5);
            host.Find("MachinesManagerModule.MachinesTypesGrid").transform.Cast<Transform>()
                .First(t => t.GetChild(0).GetComponent<Text>().text == "320").GetComponent<Button>().onClick.Invoke();
            host.Run("call CartManager.PrepareCartPage");
            host.Get<CartManager>().AddToCart("328-4664", "ELEMENT AS-HYDRAULIC FILTER", 1);
            Assert.Equal("1", host.Find("CartBadge").GetComponent<Text>().text);
            host.Run("call CartManager.ShowCart");
            Assert.Equal(new[] { "328-4664" }, Column(host, "CartManager.CartList", "0"));
        }
    }
}

/*
 * Runs the troubleshooting screen end to end in-process. Every test downloads a machine through
 * TestHost and opens the screen the same way. It then clicks rows, runs host commands and checks
 * UI text, model state, files in the data folder and the report database. Rows and Row find the
 * error and symptom lists by their visible buttons. Most tests end by checking that no exception
 * was logged during the whole flow.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TroubleshootingTests
{
    /// <summary>
    /// Each value is appended after '#' in the type grid's click path, so D8T clicks
    /// "MachinesTypesGrid/0(Clone)#2".
    /// </summary>
    const int D6T = 1, D8T = 2; // the type buttons of the track-type tractors family, in the catalogue's order

    /// <summary>Downloads the machine, then opens its troubleshooting screen.</summary>
    static PlayerHost Open(int type, string serial = "123")
    {
        // AtLogin drives the engine until the main scene or for up to 20 seconds, and the wait
        // after it comes before any catalogue clicks.
        var host = TestHost.AtLogin();
        host.Wait(6);
        // The return value is ignored, so a download that never reaches 100 % only shows up as
        // later assertion failures.
        TestHost.Download(host, type, serial);
        // The parts search is prepared before the troubleshooting manager is toggled on, and the
        // later lists and model checks assume this order.
        host.Run("call MachinesUIModule.PrepareTroubleshootingPartsSearch 1");
        host.Wait(3);
        host.Run("call MachinesUIModule.ToggleObj @TroubleshootingManager");
        return host;
    }

    /// <summary>The shown rows of a list (codes or symptoms): their first text, or first and last.</summary>
    static string[] Rows(PlayerHost host, string list) =>
        host.Find(list).transform.GetChild(0).GetComponentsInChildren<Button>().Where(b => b.gameObject.activeInHierarchy)
            .Select(b => string.Join(" | ", b.GetComponentsInChildren<Text>().Select(t => t.text))).ToArray();

    /// <summary>
    /// Matches on the first Text of an active button, so the code alone selects a row even though
    /// Rows joins every text of it; LINQ's First throws when no active row has that code.
    /// </summary>
    static Button Row(PlayerHost host, string code) => host.Find("ErrorsManager.ErrorsList").GetComponentsInChildren<Button>()
        .First(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<Text>().text == code);

    /// <summary>
    /// Uses type 2 with serial "123": checks the model mode and models, the full code list, the
    /// search filters, the brief panel and the frequent-use file.
    /// </summary>
    [Fact]
    public void TheExcelMachineLoadsItsModelAndListsCodesAndSymptomsThatTheSearchesFilter()
    {
        using (var host = Open(D8T))
        {
            // The same call with type 1 and serial "50123" gives mode 1, so the mode follows the
            // downloaded machine.
            Assert.Equal(3, ModelsManager.ModelMode);
            // Counts the children of the first child of the normal troubleshooting model; the test
            // expects 15.
            Assert.Equal(15, ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).childCount);
            Assert.Equal("D8T_AR", ModelsManager.ARModelPartSearch.name);
            // Before any search all four codes show, in this order.
            Assert.Equal(new[] { "36-168-4 | Electrical System Voltage Low", "36-100-1 | Low Engine Oil Pressure",
                "36-110-0 | High Coolant Temperature", "36-190-8 | Engine Speed Sensor Abnormal Frequency" }, Rows(host, "ErrorsManager.ErrorsList"));
            Row(host, "36-190-8").onClick.Invoke(); // not fully covered: its IE
            Assert.Contains("i08090004", host.Find("HTMLViewer.webview(Clone)").GetComponent<UniWebView>().PageText);
            // The query "OIL" is expected to match "Low Engine Oil Pressure", so this filter is
            // expected to ignore case.
            host.Run("type ErrorsManager.searchField OIL");
            host.Run("call ErrorsManager.SearchForError @ErrorsManager.searchField");
            Assert.Equal(new[] { "36-100-1 | Low Engine Oil Pressure" }, Rows(host, "ErrorsManager.ErrorsList"));
            Row(host, "36-100-1").onClick.Invoke();
            // The panel may hold blank Text slots; dropping empty strings keeps the comparison to
            // the filled fields in their order.
            var brief = host.Find("ErrorsManager.BriefDescPanel").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Equal(new[] { "36-100-1", "Low Engine Oil Pressure", "Check the oil level", "Warning lamp on", "Oil level low", "1080014 Lubrication Part" },
                brief.Where(t => t != "").ToArray());
            // One click on the code is expected to store a count of 1 in this JSON file.
            Assert.Contains("\"ErrorNum\":[\"36-100-1\"],\"Frequent\":[1]", System.IO.File.ReadAllText(host.DataDir + "/FrequentUse/J8B00123"));
            host.Run("type ErrorsManager.searchField blade");
            host.Run("call ErrorsManager.SearchForSymptom @ErrorsManager.searchField");
            // The symptom search alone leaves the codes list showing; this call switches to the
            // symptoms list that Rows reads next.
            host.Run("call ErrorsManager.ShowHideSymptoms");
            Assert.Equal(new[] { "Blade drifts down" }, Rows(host, "ErrorsManager.SymptomsList"));
            // Fails the test if anything during the flow logged an exception, even when every UI
            // check passed.
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>
    /// Uses type 1. The active-code rows carry a third field, the count, after code and
    /// description.
    /// </summary>
    [Fact]
    public void TheCdsMachineListsItsCodesAndItsActiveCodesWithTheHourMeter()
    {
        using (var host = Open(D6T))
        {
            Assert.Contains("36-110-3 | Engine Control-Engine Coolant Temperature Sensor - Voltage Above Normal", Rows(host, "ErrorsManager.ErrorsList"));
            Assert.Contains("36-E360-(2) | Engine Control-Low Engine Oil Pressure", Rows(host, "ErrorsManager.ErrorsList"));
            host.Run("call ErrorsManager.GetActiveCodes");
            host.Wait(2);
            var rows = Rows(host, "ErrorsManager.ErrorsList");
            // Active codes come first in the list, ahead of the two-field catalogue rows.
            Assert.Equal(new[] { "36-110-3 | Engine Coolant Temperature Sensor: Voltage Above Normal | 4",
                "27-110-3 | Coolant Temperature Sensor: Voltage Above Normal | 1", "E0171(2) | Low Hydraulic Oil Level | 2" }, rows.Take(3));
            Assert.Equal(3, rows.Count(r => r.Split(" | ").Length == 3)); // 36-168-4, reported 20 days ago, is out of the last week
            Assert.Equal("SMU:2210", host.Find("ErrorsManager.SMUHoursText").GetComponent<Text>().text);
            // The last report is expected about 1.2 days before now, so only its UTC date part is
            // compared. For example, if now is 1.1 days into a day, 1.2 days back falls on the
            // previous date.
            Assert.StartsWith("Last Reported:" + System.DateTime.UtcNow.AddDays(-1.2).ToString("yyyy-MM-dd"), host.Find("ErrorsManager.LastReportedText").GetComponent<Text>().text);
            Row(host, "36-110-3").onClick.Invoke();
            host.Run("click \"show bottom bar\"");
            var part = ModelsManager.NormalModelTroubleshooting.GetComponentsInChildren<Transform>().First(t => t.name == "1070001--Cooling Part");
            // Sameness of the material object shows that the highlight material was assigned to
            // that part's renderer and not just copied.
            Assert.Same(host.Get<ErrorsManager>().materialToHighlight, part.GetComponent<Renderer>().material); // the step's part 107-0001
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>
    /// Reads the Text at a path; paths like "Steps Panel/0/0/0" hold the title of the current step.
    /// </summary>
    static string Text(PlayerHost host, string path) => host.Find(path).GetComponent<Text>().text;

    /// <summary>
    /// Walks one guided procedure on type 2. It goes through the step's document, values and link
    /// buttons, jumps to the step a result names and goes back, and finishes at the feedback
    /// screen. It then repeats with the step's parts removed.
    /// </summary>
    [Fact]
    public void AGuidedProcedureOpensItsValuesAndPartsStepsToTheNamedStepGoesBackAndFinishes()
    {
        using (var host = Open(D8T))
        {
            var errors = host.Get<ErrorsManager>();
            Row(host, "36-168-4").onClick.Invoke();
            host.Run("click \"show bottom bar\"");
            Assert.Equal("Measure the battery voltage", Text(host, "Steps Panel/0/0/0"));
            // Skip(1) drops the first child, so slots[0] is the second child of "Steps Panel/1/3".
            var slots = host.Find("Steps Panel/1/3").transform.Cast<Transform>().Skip(1).ToArray();
            var part = ModelsManager.NormalModelTroubleshooting.GetComponentsInChildren<Transform>().First(t => t.name == "1080004--Electrical Part");
            Assert.Same(errors.materialToHighlight, part.GetComponent<Renderer>().material); // the step's part is located
            // The first button of the first slot opens the step's IE in the HTML viewer.
            slots[0].GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.Contains("i08090001", host.Find("HTMLViewer.webview(Clone)").GetComponent<UniWebView>().PageText);
            slots[1].GetChild(0).GetComponent<Button>().onClick.Invoke();
            // host.Run's "show" output is searched for the quoted range, so the values box must
            // hold it as a quoted string.
            Assert.Contains("\"24 - 28 V\"", host.Run("show ErrorsManager.valuesBox"));
            // The second button of the first slot is expected to log an openurl line within the
            // next wait.
            slots[0].GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.Contains("openurl: https://sis2.cat.com/", host.Run("wait 1"));
            host.Run("click \"Result Panel/2\""); // OK: "Go to Step 2"
            Assert.Equal("Check the alternator output", Text(host, "Steps Panel/0/0/0"));
            host.Run("click ErrorsManager.BackButton");
            Assert.Equal("Measure the battery voltage", Text(host, "Steps Panel/0/0/0"));
            // Reopens the step's results before the Not OK choice is clicked.
            host.Run("call ErrorsManager.ToggleStepsResults 2");
            host.Run("click \"Result Panel/3\""); // Not OK: "Charge the battery" names no step
            Assert.True(host.Find("ProcedureFeedBack.FeedbackScreen").activeSelf);
            Assert.Null(Debug.LastException);

            // Clearing the row component's first parts list changes the data the next click reads,
            // so the reopened procedure has values and no parts.
            Row(host, "36-168-4").GetComponent<Error>().parts[0].Clear(); // steps with values and no parts
            Row(host, "36-168-4").onClick.Invoke();
            host.Run("click \"show bottom bar\"");
            host.Run("type ErrorsManager.ObservedServiceReport 12.1 V");
            host.Find("Result Panel").transform.GetChild(2).GetComponent<Button>().onClick.Invoke(); // the bar is hidden since the finish
            Assert.Equal("Check the alternator output", Text(host, "Steps Panel/0/0/0"));
            host.Find("ErrorsManager.BackButton").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Measure the battery voltage", Text(host, "Steps Panel/0/0/0"));
            // The observed value typed on the first step survives going forward and back.
            Assert.Equal("12.1 V", host.Find("ErrorsManager.ObservedServiceReport").GetComponent<InputField>().text);
        }
    }

    /// <summary>
    /// Solves the procedure on type 2 with a typed value, a picked photo, the step's part ticked, a
    /// free-text part and repair notes. It then reads the saved report back from the database.
    /// </summary>
    [Fact]
    public void ASolvedProcedureSavesAGuidedReportWithItsStepsPhotosTickedPartsAndNotes()
    {
        using (var host = Open(D8T))
        {
            Row(host, "36-168-4").onClick.Invoke();
            host.Run("click \"show bottom bar\"");
            host.Run("type ErrorsManager.ObservedServiceReport 12.1 V");
            string photo = host.DataDir + "/photo.png";
            // Writes a small file at this path so the picker command has a real file to hand over.
            System.IO.File.WriteAllBytes(photo, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
            host.Run("call LoadImageModule.OpenCamera @ImagesListManager");
            host.Run("pick " + photo);
            // Picks the Not OK result "Charge the battery", which names no step, so the procedure
            // ends here.
            host.Run("click \"Result Panel/3\"");
            host.Run("call ErrorsManager.CreateServiceReportObj true");
            // The step's part appears as the only part row, text as "number name".
            Assert.Equal("1080004 Electrical Part", Text(host, "Part row(Clone)/Part toggle/Part name"));
            host.Run("toggle \"Part row(Clone)/Part toggle\" on");
            host.Run("type \"ProcedureFeedBack.PartTextField(Clone)/Part text\" 7X-1234 battery");
            host.Run("toggle \"ProcedureFeedBack.PartTextField(Clone)/Part text toggle\" on");
            host.Run("type ProcedureFeedBack.RepairNotesForServiceReports Charged the battery");
            // Parts and notes go into the report only when this is switched on before sending.
            host.Run("call ProcedureFeedBack.IncludePartsNotes true");
            host.Run("call ProcedureFeedBack.SendTheFilteredPartsList");
            // Reads the first row of the report table and parses its Report JSON with JsonUtility,
            // so this must be the first report saved in the fresh data folder.
            var report = JsonUtility.FromJson<ServiceReport>(Login.SQLiteManager.db.Table<ServiceReportLibrary2>().First().Report);
            // The ticked catalogue part comes first, then the free-text part.
            Assert.Equal(new[] { "1080004 Electrical Part", "7X-1234 battery" }, report.PartResolution.Select(p => p.Part));
            Assert.Equal("Charged the battery", report.RepairNotes);
            // One guided step, recorded as step title, chosen result and the observed value typed
            // before finishing.
            Assert.Equal("Measure the battery voltage / Charge the battery / 12.1 V", string.Join(", ", report.GuidedSteps.Select(g => g.StepId + " / " + g.ResultId + " / " + g.Observed)));
            Assert.Equal("iVBORw==", report.GuidedSteps[0].FileReferences.Single().FileRefId);
            // The code "36-168-4" gives the component id "168", its middle field.
            Assert.Equal("168", report.DiagnosticCode.ComponentId);
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>
    /// Covers the active-code cases on type 1 with no procedure behind them. One code has fuzzy
    /// matches, another gets the prefilled ticket screen, and a symptom lists its IEs.
    /// </summary>
    [Fact]
    public void AnActiveCodeWithNoProcedureOffersItsFuzzyMatchesOrTheTicketScreenAndASymptomListsItsIEs()
    {
        using (var host = Open(D6T))
        {
            host.Run("call ErrorsManager.GetActiveCodes");
            host.Wait(2);
            // "27-110-3" is expected to offer only "36-110-3", which shares its "110-3" ending.
            Row(host, "27-110-3").onClick.Invoke();
            Assert.True(host.Find("ErrorsManager.FuzzySearchScreen").activeSelf);
            Assert.Equal(new[] { "36-110-3" }, host.Find("ErrorsManager.FuzzyItemsList").GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
            // This code has no fuzzy match, so the ticket screen opens with a message naming the
            // code and the machine.
            Row(host, "E0171(2)").onClick.Invoke();
            Assert.True(host.Find("ErrorsManager.TicketsSystem").activeSelf);
            Assert.StartsWith("Please support this fault code (E0171(2)) for D6T - GZB00123", host.Find("ErrorsManager.TicketsSystem/0/1").GetComponent<InputField>().text);
            // The true arguments include inactive buttons and texts, so the symptom is found while
            // the symptoms list may be hidden.
            host.Find("ErrorsManager.SymptomsList").GetComponentsInChildren<Button>(true).First(b => b.GetComponentInChildren<Text>(true).text == "Engine Overheats").onClick.Invoke();
            var ies = host.Find("ErrorsManager.IEListPage/0/0/0").transform.Cast<Transform>().Skip(1).ToArray();
            // Each row text is the IE id and title from the first child's two Text children.
            Assert.Equal(new[] { "i07600001 Cooling System - Test", "i07600002 Coolant Temperature Gauge - Check" },
                ies.Select(r => r.GetChild(0).GetChild(0).GetComponent<Text>().text + " " + r.GetChild(0).GetChild(1).GetComponent<Text>().text));
            ies[1].GetComponent<Button>().onClick.Invoke();
            Assert.Contains("i07600002", host.Find("HTMLViewer.webview(Clone)").GetComponent<UniWebView>().PageText);
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>
    /// On type 2, active codes report no subscription and add no three-field rows. A refused token
    /// sends the player back to Login.
    /// </summary>
    [Fact]
    public void ActiveCodesOfAMachineWithoutSubscriptionSaySoAndARefusedTokenLogsOut()
    {
        using (var host = Open(D8T))
        {
            host.Run("call ErrorsManager.GetActiveCodes");
            host.Wait(2);
            Assert.True(host.Find("ErrorsManager.NoInternetActiveCodes").activeSelf);
            Assert.Equal("Not product link subscribed", Text(host, "ErrorsManager.NoInternetActiveCodes"));
            Assert.DoesNotContain(Rows(host, "ErrorsManager.ErrorsList"), r => r.Split(" | ").Length == 3);
            Token.UserToken = "refused";
            host.Run("call ErrorsManager.GetActiveCodes");
            // UntilScene waits up to its 20-second default for the Login scene.
            Assert.True(TestHost.UntilScene("Login"));
        }
    }

    /// <summary>
    /// Checks the model tools on type 2 through pan, turn, zoom, drag lock, reset and the AR/3D
    /// switch. It also opens a warning and plays the remove-and-install scene.
    /// </summary>
    [Fact]
    public void TheModelToolsPanTurnZoomAndSwitchTheModelTheWarningsOpenAndTheRemoveAndInstallDemoHighlightsItsSteps()
    {
        using (var host = Open(D8T))
        {
            var model = ModelsManager.NormalModelTroubleshooting.transform;
            host.Run("call EditModel.PanModel left");
            host.Run("call EditModel.Rotate up");
            Assert.Equal(new Vector3(-0.03f, 0, 0), model.localPosition);
            // The tilt is reported as 357 rather than -3 because Unity gives local Euler angles
            // from 0 to 360; the check allows an error of 3.
            Assert.Equal(357f, model.localEulerAngles.x, 3);
            host.Run("call EditModel.ZoomIn");
            host.Run("call EditModel.ZoomIn");
            host.Run("call EditModel.ZoomOut");
            // Two zoom-ins and one zoom-out, a net of one zoom-in, must leave a field of view of
            // 55.
            Assert.Equal(55f, host.Find("TroubleshootingCamera").GetComponent<Camera>().fieldOfView);
            var holder = host.Find("ModelsManager.TroubleshootingModel").transform;
            var before = holder.eulerAngles;
            // With rotation off (0) a drag must not turn the holder; with 1 the same drag must.
            host.Run("call ErrorsManager.ToggleRotation 0");
            host.Run("drag ModelsManager.TroubleshootingModel 40 10");
            Assert.Equal(before, holder.eulerAngles);
            host.Run("call ErrorsManager.ToggleRotation 1");
            host.Run("drag ModelsManager.TroubleshootingModel 40 10");
            Assert.NotEqual(before, holder.eulerAngles);
            host.Run("call ErrorsManager.resetTheModel");
            Assert.Equal(Vector3.zero, model.eulerAngles);
            // The AR and 3D switch shows one model and hides the other, so both states are
            // checked.
            host.Run("call ArNormalSwitch.ChangeToAR 1");
            Assert.True(ModelsManager.ARModelTroubleshooting.activeInHierarchy && !model.gameObject.activeSelf);
            host.Run("call ArNormalSwitch.ChangeTo3D 1");
            Assert.True(model.gameObject.activeInHierarchy && !ModelsManager.ARModelTroubleshooting.activeInHierarchy);

            host.Run("call UIManager.ShowWarningsList");
            host.Run("click \"Warning row(Clone)#2\"");
            Assert.Equal("Hot Fluids", Text(host, "UIManager.WarningTitle"));

            host.Run("call UIManager.PlayScene RemoveAndInstall");
            Assert.True(TestHost.UntilScene("RemoveAndInstall"));
            var demo = host.Get<RandIModule>();
            host.Run("call RandIModule.playAnimation");
            Assert.Contains("[animation Remove and Install forward]", host.Run("show RandIModule.Normalmodel")); // not the AR model, not tracked
            var part = host.Find("RandIModule.Normalmodel").transform;
            var at = part.position;
            host.Run("drag RandIModule.Normalmodel 30 40");
            // The part moves by exactly the drag offset in world units.
            Assert.Equal(at + new Vector3(30, 40, 0), part.position);
            // Each changeColor call highlights the next part in turn: the first call highlights
            // Starter only, and the second also highlights AR Alternator.
            host.Run("call RandIElement.changeColor");
            Assert.Same(demo.highlightingMaterial, host.Find("Starter").GetComponent<Renderer>().material);
            Assert.NotSame(demo.highlightingMaterial, host.Find("AR Alternator").GetComponent<Renderer>().material);
            host.Run("call RandIElement.changeColor");
            Assert.Same(demo.highlightingMaterial, host.Find("AR Alternator").GetComponent<Renderer>().material);
            Assert.Null(Debug.LastException);
        }
    }

    /// <summary>
    /// Serial "50123" on type 1 loads model mode 1 with the PVZ viewer page. The test checks the
    /// viewer toggle, the CDS procedure text and results, stepping forward and back, and the part
    /// search sent to the page.
    /// </summary>
    [Fact]
    public void APvzMachineShowsTheViewerPageAndItsCdsProcedureStepsBackAndSendsThePartToThePage()
    {
        using (var host = Open(D6T, "50123"))
        {
            Assert.Equal(1, ModelsManager.ModelMode);
            // The viewer page is expected on disk under the fresh data folder.
            Assert.True(System.IO.File.Exists(host.DataDir + "/ptcplugin10/partsearch.html"));
            var view = host.Find("PVZPlayer.webView").GetComponent<UniWebView>();
            Assert.Contains("PVZ viewer", view.PageText);
            Assert.False(view.Visible); // the troubleshooting panel's toggle hides it
            host.Run("call ModelsManager.HideShowPVZViewer true");
            Assert.True(view.Visible);
            Row(host, "36-110-3").onClick.Invoke();
            // Opening the bottom bar is expected to send the part number search to the viewer
            // page, and the command output shows that call.
            Assert.Contains("AssignSearchFieldAndSearch(\"1070001\")", host.Run("click \"show bottom bar\""));
            // The step's two sentences are joined with the platform's line break.
            Assert.Equal("Disconnect the sensor." + System.Environment.NewLine + "Measure the voltage at the harness connector.", Text(host, "CDS Steps Panel/0/0/0"));
            var results = host.Find("CDS Results Panel/0").transform.Cast<Transform>().Skip(1).ToArray();
            Assert.Equal("Not OK - Go to the next step.", results[0].GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text);
            Assert.Equal("OK - The voltage is 5 +/- 0.5 V. Replace the sensor.", results[1].GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text);
            // The second child of the first result row holds its button, and Not OK moves on to
            // the next step.
            results[0].GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.StartsWith("Check the harness", Text(host, "CDS Steps Panel/0/0/0"));
            host.Run("click ErrorsManager.BackButton");
            Assert.StartsWith("Disconnect the sensor", Text(host, "CDS Steps Panel/0/0/0"));
            Assert.Null(Debug.LastException);
        }
    }
}

/*
 * Runs the machines home screen and the product screens of a Unity app. It filters and deletes
 * rows in the downloaded and just-added machine lists, builds schematic and wire-tracing button
 * lists from SQLite tables for the current machine serial, and opens an entry as a PDF through an
 * Android intent or as HTML in a viewer. Every frame it checks for a switch between landscape and
 * portrait and redraws the percentage loading bar. It also switches between troubleshooting (mode
 * 1) and parts search (mode 2), running the product setup once per product until GoToMainMenu sets
 * NewProductFlag again. Rows and labels are found by fixed child indexes, so prefabs must keep
 * those positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using System;
using System.Linq;


public class MachinesUIModule : MonoBehaviour {
    /// <summary>
    /// Speed of the underline animation in anchored units per second. It sets how fast fracJourney
    /// in MovingYellowLine grows toward 1.
    /// </summary>
    private float speed = 200f;

    public GameObject yellowLine;
    GameObject SelectedButton;

    /// <summary>
    /// Replaced in OpenPDF by the row read from the database. The instance created here is only a
    /// placeholder until then.
    /// </summary>
    PDFS pdf = new PDFS();
    InfoTypes infoTypes = new InfoTypes();
    public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();
    public HTMLViewer htmlViewer = new HTMLViewer();



    /// <summary>
    /// Holds "LandscapeUI" or "PortraitUI" from the latest CheckRotation. Comparing it with
    /// oldRotation finds the frame where the orientation flips.
    /// </summary>
    string currentRotation;
    string oldRotation;

    /// <summary>
    /// Set by YellowLineAnimation and read by MovingYellowLine to turn elapsed time into a fraction
    /// of the distance.
    /// </summary>
    float startTime;
    float Length;

    public GameObject loadingbar;
    public GameObject LoadingLine;

    /// <summary>
    /// Last value given to UpdateLoadingBar. CheckRotation uses it to redraw the bar at the same
    /// percentage after the layout width changes.
    /// </summary>
    public double Percentage = 0;

    /// <summary>
    /// Static, so it is shared by every instance. It holds the bytes of the PDF opened most
    /// recently and is returned by GetPDFBytes.
    /// </summary>
    public static byte[] pdfBytes;

    public GameObject SchematicsPanel;

    public GameObject EulaList;
    public GameObject PrivacyList;

    public GameObject WireTracingPanel;

    public GameObject SwitchAR3DButton;

    public Canvas MainCanvas;

    public Text VersionNumber;

    public GameObject ModelManager;

    public ServiceReportsManager serviceReportsManager;

    public GameObject DownloadMachinesLists;
    public GameObject JustAddedLists;

    public Button SettingsButton;

    public Text LoadingText;

    public GameObject TroubleshootingManager;
    public GameObject TroubleshootingCamera;

    public GameObject PartsSearchManager;
    public GameObject PartsSearchCamera;

    public GameObject LoadingProductPage;

    /// <summary>
    /// While true, the next product-page preparation runs the full setup block. The setup clears
    /// the flag and GoToMainMenu sets it again.
    /// </summary>
    public bool NewProductFlag = true;

    /// <summary>
    /// Holds the mode (1 or 2) given to the last completed
    /// PrepareTroubleshootingPartsSearchProcess.
    /// </summary>
    public int PartSearchTroubleshootingMode = 0;

    public GameObject EditPanel;

    public GameObject hidePanel;
    public GameObject showPanel;

    void Start() {
        CheckRotation();
        googleAnalytics.GoogleAnalyticsScreen("HOME MENU (Downloaded)");
        VersionNumber.text = Application.version;
    }

    void Update() {
        CheckRotation();
    }

    /// <summary>
    /// Uses the aspect ratio rather than device orientation. A square screen counts as portrait
    /// because the comparison is strict.
    /// </summary>
    void CheckRotation() {
        if (Screen.width > Screen.height) {
            currentRotation = "LandscapeUI";
        }
        else {
            currentRotation = "PortraitUI";
        }
        // oldRotation starts as null, so the first call always redraws the bar and records the
        // orientation.
        if (currentRotation != oldRotation) {
            // The bar's pixel width depends on the container rect, which changes with the layout.
            // The fill is rebuilt from the stored percentage.
            UpdateLoadingBar(Percentage);
            oldRotation = currentRotation;
        }
    }

    public byte[] GetPDFBytes() {
        return pdfBytes;
    }

    public void YellowLineAnimation(GameObject btn) {
        SelectedButton = btn;
        // Stops any earlier run so two coroutines never move the same line at once. This works
        // because the coroutine is started by string name.
        StopCoroutine("MovingYellowLine");
        startTime = Time.time;
        // The full distance is measured once at the start. The coroutine divides the distance
        // covered by this value to get its fraction.
        Length = Vector3.Distance(yellowLine.GetComponent<RectTransform>().anchoredPosition, SelectedButton.transform.GetComponent<RectTransform>().anchoredPosition);

        StartCoroutine("MovingYellowLine");
    }


    IEnumerator MovingYellowLine() // lerp
    {
        // The loop ends when x matches the target exactly. Vector2.Lerp clamps t to 1 and then
        // returns the target itself, so it stops once fracJourney reaches 1.
        while (yellowLine.transform.GetComponent<RectTransform>().anchoredPosition.x != SelectedButton.transform.GetComponent<RectTransform>().anchoredPosition.x) {

            // Example: with speed 200 and Length 400, fracJourney reaches 1 after 2 seconds. Each
            // step lerps from the current position, so early frames already cover much of the gap.
            float distCovered = (Time.time - startTime) * speed;
            float fracJourney = distCovered / Length;

            yellowLine.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(yellowLine.transform.GetComponent<RectTransform>().anchoredPosition,
            new Vector2(SelectedButton.transform.GetComponent<RectTransform>().anchoredPosition.x, yellowLine.transform.GetComponent<RectTransform>().anchoredPosition.y), fracJourney);

            yield return null;
        }
    }

    public void ActiveSettingsButton() {
        // Child 0 of the list is skipped and rows start at index 1. Child 6 of a row holds its
        // selection toggle.
        for (int counterMachine = 1; counterMachine < DownloadMachinesLists.transform.childCount; counterMachine++) {
            if (DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(6).GetComponent<Toggle>().isOn) {
                // The button is enabled as soon as one row is checked. It is disabled only if none
                // are.
                SettingsButton.interactable = true;
                return;
            }
        }
        SettingsButton.interactable = false;
    }

    public void DeleteSelected() {
        for (int counterMachine = 1; counterMachine < DownloadMachinesLists.transform.childCount; counterMachine++) {
            // The text of child 3 in a row's child 0 is taken as the machine key passed to the
            // delete process.
            if (DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(6).GetComponent<Toggle>().isOn) {
                transform.GetComponent<MachinesManagerModule>().DeleteMachineProcess(DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(0).GetChild(3).GetComponent<Text>().text);
            }
        }
    }

    public void SearchInMachines(InputField keyword) {
        // Matching ignores case. An empty keyword is contained in every string, so it shows every
        // row.
        string word = keyword.text.ToLower();
        // Searches the downloaded list while its parent is active, otherwise the just-added list.
        // The two lists use different row layouts and start indexes.
        if (DownloadMachinesLists.transform.parent.gameObject.active) {
            for (int counterMachine = 1; counterMachine < DownloadMachinesLists.transform.childCount; counterMachine++) {
                // A downloaded row stays visible if any of its three label texts, children 0, 3 or
                // 5 of the row's child 0, contains the keyword.
                if (DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(0).GetChild(0).GetComponent<Text>().text.ToLower().Contains(word) ||
                    DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(0).GetChild(3).GetComponent<Text>().text.ToLower().Contains(word) ||
                    DownloadMachinesLists.transform.GetChild(counterMachine).GetChild(0).GetChild(5).GetComponent<Text>().text.ToLower().Contains(word)) {
                    DownloadMachinesLists.transform.GetChild(counterMachine).gameObject.SetActive(true);
                }
                else {
                    DownloadMachinesLists.transform.GetChild(counterMachine).gameObject.SetActive(false);
                }
            }
        }
        else {
            for (int counterMachine = 0; counterMachine < JustAddedLists.transform.childCount; counterMachine++) {
                if (JustAddedLists.transform.GetChild(counterMachine).GetChild(0).GetComponent<Text>().text.ToLower().Contains(word) ||
                    JustAddedLists.transform.GetChild(counterMachine).GetChild(1).GetComponent<Text>().text.ToLower().Contains(word)) {
                    JustAddedLists.transform.GetChild(counterMachine).gameObject.SetActive(true);
                }
                else {
                    JustAddedLists.transform.GetChild(counterMachine).gameObject.SetActive(false);
                }
            }
        }
    }

    public void ResetSerachField(InputField keyword) {
        keyword.text = "";
        // Shows every row in both lists whichever is active. Index 0 of the downloaded list is
        // left untouched, as in the search.
        for (int counterMachine = 1; counterMachine < DownloadMachinesLists.transform.childCount; counterMachine++) {
            DownloadMachinesLists.transform.GetChild(counterMachine).gameObject.SetActive(true);
        }
        for (int counterMachine = 0; counterMachine < JustAddedLists.transform.childCount; counterMachine++) {
            JustAddedLists.transform.GetChild(counterMachine).gameObject.SetActive(true);
        }
    }

    public void OpenPDF(string fileName, string pdfNumber) {
        string pdfNo = "";
        // Builds the file name from at most the first 25 characters of the title. A space is
        // dropped only at index 0 or at the title's last index. Example: " Main Wiring " becomes
        // "Main Wiring". For a title longer than 25 characters the last index is never reached, so
        // no trailing space is removed.
        for (int counterCharacter = 0; counterCharacter < Math.Min(25, pdfNumber.Length); counterCharacter++) {
            if (counterCharacter == 0 || counterCharacter == pdfNumber.Length - 1) {
                if (pdfNumber[counterCharacter] != ' ') {
                    pdfNo += pdfNumber[counterCharacter];
                }
            }
            else {
                pdfNo += pdfNumber[counterCharacter];
            }
        }

        // Looks up the stored PDF whose PdfNum equals fileName and keeps its bytes in the shared
        // static field.
        pdf = Login.SQLiteManager.db.Table<PDFS>().Where(x => x.PdfNum == fileName).FirstOrDefault();
        pdfBytes = pdf.PdfContent;

        if (!Directory.Exists(Paths.SavePath + "/pdfs"))
            Directory.CreateDirectory(Paths.SavePath + "/pdfs");

        // An existing file with the same name is kept. The bytes are written to disk only the
        // first time a given name is opened.
        if (!File.Exists(Paths.SavePath + "/pdfs/" + pdfNo + ".pdf"))
            File.WriteAllBytes(Paths.SavePath + "/pdfs/" + pdfNo + ".pdf", pdfBytes);

        // The path is passed relative to a base directory. OpenPDFByAndroidActivity joins it to
        // the app's internal files directory, which must be where Paths.SavePath points for the
        // file to be found.
        OpenPDFByAndroidActivity("/pdfs/" + pdfNo + ".pdf");
        googleAnalytics.GoogleAnalyticsEvent("SCHEMATICS:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + pdfNo);
    }

    public void UpdateLoadingBar(double percentage) {
        Percentage = percentage;
        // Convert.ToInt32 rounds halves to the nearest even number, so 42.5 shows as "42%".
        LoadingText.text = Convert.ToInt32(Percentage).ToString() + "%";
        // The fill width is a fraction of the container width. Example: a 600-unit container at
        // 25% gives a 150-unit fill. Only the x size changes and the height is kept.
        float per = (float)(loadingbar.transform.GetComponent<RectTransform>().rect.width * (percentage / 100));

        LoadingLine.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(per, LoadingLine.transform.GetComponent<RectTransform>().sizeDelta.y);
    }

    public void OpenPDFByAndroidActivity(string path) {
        using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity")) {
                // getCanonicalPath resolves the internal files directory, and the relative path is
                // appended to it.
                string dir = currentActivity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getCanonicalPath");
                AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", dir + path);

                AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

                // The FileProvider authority is the package name plus ".fileprovider". It must
                // match the provider declared in the app manifest or getUriForFile throws.
                string packageNameF = context.Call<string>("getPackageName") + ".fileprovider";

                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                string action = intentClass.GetStatic<string>("ACTION_VIEW");

                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", action);

                int newTask = intentClass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
                intentObject.Call<AndroidJavaObject>("addFlags", newTask);

                // Lets the external viewer read the content URI, since the file sits in private
                // app storage.
                int newUri = intentClass.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");
                intentObject.Call<AndroidJavaObject>("addFlags", newUri);

                // Keeps the viewer activity out of the back stack once the user leaves it.
                int noHistory = intentClass.GetStatic<int>("FLAG_ACTIVITY_NO_HISTORY");
                intentObject.Call<AndroidJavaObject>("addFlags", noHistory);

                AndroidJavaClass fileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider");
                // Uses the Android support library FileProvider class. Sharing a plain file path
                // with another app is refused on newer Android versions, so a content URI is built
                // instead.
                AndroidJavaObject uriObject = fileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", context, packageNameF, fileObject);

                intentObject.Call<AndroidJavaObject>("setDataAndType", uriObject, "application/pdf");

                currentActivity.Call("startActivity", intentObject);
            }
        }
    }

    public void PrepareSchematicsList() {
        string sn = MachineInfo.prefix + MachineInfo.sn;

        // Reads the InfoTypes row for the current serial (prefix plus number). Its Schematics
        // field holds JSON with parallel FilesName and Titles lists.
        infoTypes = Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == sn).FirstOrDefault();

        Debug.Log(sn);

        SchematicTable schematicData = new SchematicTable();

        schematicData = JsonUtility.FromJson<SchematicTable>(infoTypes.Schematics);

        // Child 0 of the container is the template row and is kept. Destroy takes effect at the
        // end of the frame, so old rows remain until then.
        for (int counter = 1; counter < SchematicsPanel.transform.GetChild(0).childCount; counter++) {
            Destroy(SchematicsPanel.transform.GetChild(0).GetChild(counter).gameObject);
        }

        for (int counter = 0; counter < schematicData.FilesName.Count; counter++) {
            // The file name and title are copied into locals inside the loop body. This gives each
            // click listener its own values instead of the shared loop counter.
            string fileName = schematicData.FilesName[counter];
            GameObject obj = Instantiate(SchematicsPanel.transform.GetChild(0).GetChild(0).gameObject);
            obj.transform.GetChild(0).GetComponent<Text>().text = schematicData.Titles[counter];

            string title = schematicData.Titles[counter];

            obj.transform.GetComponent<Button>().onClick.AddListener(() => OpenPDF(fileName, title));

            // Setting parent directly does not keep world position. The local position and scale
            // are then copied from the template so clones line up with it.
            obj.transform.parent = SchematicsPanel.transform.GetChild(0);
            obj.transform.localPosition = SchematicsPanel.transform.GetChild(0).GetChild(0).gameObject.transform.localPosition;
            obj.transform.localScale = SchematicsPanel.transform.GetChild(0).GetChild(0).transform.localScale;
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Returns true only if at least one button was created. Any exception during the database work
    /// returns false, but buttons already added stay in the panel.
    /// </summary>
    public bool PrepareWireTracingList() {
        bool successfullyPrepare = false;
        for (int counter = 1; counter < WireTracingPanel.transform.GetChild(0).childCount; counter++) {
            Destroy(WireTracingPanel.transform.GetChild(0).GetChild(counter).gameObject);
        }

        try {
            string sn = MachineInfo.prefix + MachineInfo.sn;

            // Finds the schematic serial ranges for this machine. Each range is then used to pick
            // the "Wire Tracing" blobs that share its prefix and bounds.
            var ranges = Login.SQLiteManager.db.Table<Range>().Where(x => x.SN == sn && x.SNType == "schematic");
            List<string> nameList = new List<string>();
            foreach (Range range in ranges) {
                var blobs = Login.SQLiteManager.db.Table<Blob>().Where(x => x.SNprefix == range.SNprefix && x.SnFrom == range.SnFrom && x.SnTo == range.SnTo && x.BlobType == "Wire Tracing" && x.SNPType == "schematic");

                foreach (Blob wireTracing in blobs) {
                    // Removes duplicates by file name across all ranges. The first blob found with
                    // a name is the one its button opens.
                    if (!nameList.Contains(wireTracing.FileName)) {
                        GameObject obj = Instantiate(WireTracingPanel.transform.GetChild(0).GetChild(0).gameObject);
                        obj.transform.GetChild(0).GetComponent<Text>().text = wireTracing.FileName;

                        // The foreach variable is scoped to each iteration, so each listener opens
                        // its own blob.
                        obj.transform.GetComponent<Button>().onClick.AddListener(() => OpenWireTracingSchematic(wireTracing));

                        obj.transform.parent = WireTracingPanel.transform.GetChild(0);
                        obj.transform.localPosition = WireTracingPanel.transform.GetChild(0).GetChild(0).gameObject.transform.localPosition;
                        obj.transform.localScale = WireTracingPanel.transform.GetChild(0).GetChild(0).transform.localScale;
                        obj.SetActive(true);
                        nameList.Add(wireTracing.FileName);
                        successfullyPrepare = true;
                    }
                }
            }
        }
        catch {
            successfullyPrepare = false;
        }

        return successfullyPrepare;
    }

    void OpenWireTracingSchematic(Blob blob) {
        // The blob's bytes field holds JSON whose Blob member is Base64 text. That text is decoded
        // into the raw HTML bytes.
        byte[] bytes = Convert.FromBase64String(JsonUtility.FromJson<BlobData>(blob.bytes).Blob);
        string filePath = "wireTracing.html";

        if (!Directory.Exists(Paths.SavePath + "/" + "wiretracing")) {
            Directory.CreateDirectory(Paths.SavePath + "/" + "wiretracing");
        }
        // Every schematic is written to the same fixed file name, overwriting the one opened
        // before.
        File.WriteAllBytes(Paths.SavePath + "/" + "wiretracing" + "/" + filePath, bytes);

        string fileContent = File.ReadAllText(Paths.SavePath + "/wiretracing" + "/" + filePath);
        // The file just written is read back as text and passed to the viewer with the blob's file
        // name.
        htmlViewer.ShowTheHTMLContent(fileContent, blob.FileName, string.Empty, "", "");
    }

    public void ToggleObj(GameObject obj) {
        // Also tells the model manager to hide its viewer on every toggle, whether the object is
        // being shown or hidden.
        obj.SetActive(!obj.active);
        ModelManager.transform.GetComponent<ModelsManager>().HideShowPVZViewer(false);
    }

    public void ToggleRender(Image img) {
        img.enabled = !img.enabled;
    }

    public void ResetEulaAndPrivacy() {
        // A scrollbar value of 1 is the end of its range. Both documents reset to that end each
        // time this runs.
        EulaList.transform.GetChild(1).GetComponent<Scrollbar>().value = 1;
        PrivacyList.transform.GetChild(1).GetComponent<Scrollbar>().value = 1;
    }

    public void OpenWebsite(string url) {
        Application.OpenURL(url);
    }

    public List<GameObject> Pages = new List<GameObject>();

    public void PrepareTroubleshootingPartsSearch(int mode) {
        StartCoroutine(PrepareTroubleshootingPartsSearchProcess(mode));
    }

    /// <summary>
    /// Mode 1 shows troubleshooting and mode 2 shows parts search. Any other mode skips the
    /// landscape lock and the model swap but still runs setup, analytics and the AR or 3D switch.
    /// </summary>
    public IEnumerator PrepareTroubleshootingPartsSearchProcess(int mode) {
        if (mode == 1 || mode == 2) {
            ChangeRotation(false);
            // When ModelMode is 1, waits one second after the landscape request before opening the
            // viewer for the mode.
            if (ModelsManager.ModelMode == 1) {
                yield return new WaitForSeconds(1);
                ModelManager.transform.GetComponent<ModelsManager>().OpenClosePVZViewer(mode);
            }
        }

        // Reset for first use
        if (NewProductFlag || ManualsDownloader.UpdateProcess) {
            // Cleared first so the setup runs once per update or new product, not on every later
            // entry.
            ManualsDownloader.UpdateProcess = false;
            LoadingProductPage.SetActive(true);
            // Waits a tenth of a second so the loading page is drawn before the heavier setup
            // below starts.
            yield return new WaitForSeconds(0.1f);
            // The model must load first. The Zoom components below receive the static model
            // references that ModelsManager holds.
            ModelManager.transform.GetComponent<ModelsManager>().LoadModel();
            TroubleshootingManager.GetComponent<UIManager>().Initialize();
            // Yielding the returned enumerator waits until error setup finishes before markers,
            // zoom and parts search are set up.
            yield return TroubleshootingManager.GetComponent<ErrorsManager>().Initialize();
            transform.transform.GetComponent<MarkerLocations>().Initialize();
            PartsSearchCamera.transform.GetComponent<Zoom>().Initialize(ModelsManager.NormalModelPartSearch, ModelsManager.ARModelPartSearch);
            TroubleshootingCamera.transform.GetComponent<Zoom>().Initialize(ModelsManager.NormalModelTroubleshooting, ModelsManager.ARModelTroubleshooting);
            PartsSearchManager.GetComponent<PartSearch3D>().Initialize();
            transform.GetComponent<ArNormalSwitch>().Initialize();
            transform.GetComponent<SystemParts>().Initialize();
            PartsSearchCamera.transform.GetComponent<Zoom>().ResetSize();
            TroubleshootingCamera.transform.GetComponent<Zoom>().ResetSize();
            TroubleshootingManager.SetActive(false);
            PartsSearchManager.SetActive(false);
            NewProductFlag = false;
            // Hides all models after setup. The mode block below then turns on only the pair that
            // the chosen mode needs.
            TurnOffModels();
            googleAnalytics.GoogleAnalyticsScreen("PRODUCT MENU");
            
        }

        if (mode == 1) {
            try {
                ModelsManager.NormalModelPartSearch.SetActive(false);
                ModelsManager.NormalModelTroubleshooting.SetActive(true);

                // AR models are switched only when both exist. A missing normal model throws, and
                // the empty catch lets the rest of the method continue.
                if (ModelsManager.ARModelTroubleshooting != null && ModelsManager.ARModelPartSearch != null) {
                    ModelsManager.ARModelTroubleshooting.SetActive(true);
                    ModelsManager.ARModelPartSearch.SetActive(false);
                }
            }
            catch {
            }
        }
        else if (mode == 2) {
            try {
                ModelsManager.NormalModelPartSearch.SetActive(true);
                ModelsManager.NormalModelTroubleshooting.SetActive(false);

                if (ModelsManager.ARModelTroubleshooting != null && ModelsManager.ARModelPartSearch != null) {
                    ModelsManager.ARModelTroubleshooting.SetActive(false);
                    ModelsManager.ARModelPartSearch.SetActive(true);
                }
            }
            catch {
            }
        }

        // An Ar3DMode of 1 is reported as the 3D view and any other value as AR.
        // CheckPlatFormForAr uses the same test.
        if (transform.GetComponent<ArNormalSwitch>().Ar3DMode == 1) {
            if (mode == 1)
                googleAnalytics.GoogleAnalyticsScreen("TROUBLESHOOTING 3D");
            else if (mode == 2)
                googleAnalytics.GoogleAnalyticsScreen("PARTS SEARCH 3D");
        }
        else {
            if (mode == 1)
                googleAnalytics.GoogleAnalyticsScreen("TROUBLESHOOTING AR");
            else if (mode == 2)
                googleAnalytics.GoogleAnalyticsScreen("PARTS SEARCH AR");
        }

        CheckPlatFormForAr(mode);

        PartSearchTroubleshootingMode = mode;
        // Waits briefly after the view switch before the loading page is hidden.
        yield return new WaitForSeconds(0.1f);
        LoadingProductPage.SetActive(false);
    }

    public void GoToMainMenu() {
        // Makes the next product-page preparation run the full setup again.
        NewProductFlag = true;
        ModelsManager.YouAreInMainScreen = true;
    }

    public void TurnOffModels() {
        try {
            ModelsManager.NormalModelPartSearch.SetActive(false);
            ModelsManager.NormalModelTroubleshooting.SetActive(false);

            if (ModelsManager.ARModelTroubleshooting != null && ModelsManager.ARModelPartSearch != null) {
                ModelsManager.ARModelTroubleshooting.SetActive(false);
                ModelsManager.ARModelPartSearch.SetActive(false);
            }
        }
        catch {

        }
    }

    public void CheckPlatFormForAr(int mode) {
        if (transform.GetComponent<ArNormalSwitch>().Ar3DMode == 1) {
            transform.GetComponent<ArNormalSwitch>().ChangeTo3D(mode);
        }
        else {
            transform.GetComponent<ArNormalSwitch>().ChangeToAR(mode);
        }

        // The AR/3D switch button is offered only when ModelMode is not 1.
        if (ModelsManager.ModelMode != 1) {
            SwitchAR3DButton.SetActive(true);
        }
        else {
            SwitchAR3DButton.SetActive(false);
        }
    }

    public void ChangeRotation(bool portrait) {
        if (portrait) {
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;

            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        else if (!portrait) {
            // Moves to a landscape orientation first if the screen is not already in one. After
            // that, auto-rotation with portrait disabled can only flip between the two landscapes.
            if (Screen.orientation != ScreenOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeRight) {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToLandscapeLeft = true;

            // Disables portrait auto-rotation in the landscape case. Nothing sets these flags back
            // except a later call with portrait set to true.
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
    }

    IEnumerator AutoRotation() {
        yield return new WaitForSeconds(1f);
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    public void EditPanelUI(bool show) {
        // The edit panel opens only when ModelMode is not 1. Any other call shows the collapsed
        // state, with hidePanel and showPanel always set opposite to each other.
        if (show && ModelsManager.ModelMode != 1) {
            EditPanel.SetActive(true);
            hidePanel.SetActive(true);
            showPanel.SetActive(false);
        }
        else {
            EditPanel.SetActive(false);
            hidePanel.SetActive(false);
            showPanel.SetActive(true);
        }
    }

    public void ShowTheRightPage(GameObject page) {
        // Activates only the page that matches. A page not in Pages leaves every page hidden.
        for (int counter = 0; counter < Pages.Count; counter++) {
            if (Pages[counter] == page) {
                Pages[counter].SetActive(true);
            }
            else {
                Pages[counter].SetActive(false);
            }
        }
    }
}

/*
 * Drives the machine-selection screen. At start it loads the signed-in user's saved machines and
 * settings from the local database. It loads a main asset bundle whose index files fill the family
 * grid, the type grid and the list of recently added types. It then builds the list of downloaded
 * machines, with group, favourite and date or name ordering. Choosing a machine or type fills the
 * shared static MachineInfo and the product or download page. Downloads and updates first check
 * the token and cookie with blocking web requests; on failure the page is saved to a file, the
 * user is logged out, and the page is restored when this screen next starts for the same user.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using System.Text;
using SimpleJSON;
using UnityEngine.SceneManagement;
using System.Linq;
using SqlCipher4Unity3D;

public class MachinesManagerModule : MonoBehaviour
{
    private string path = string.Empty;
    public UsersProfile userProfile = new UsersProfile();
    Paths paths = new Paths();
    string platform = string.Empty;

    public static Boolean AuthorFlag;

    public bool ForMIStore;

    [SerializeField]
    public static UserSettings settings = new UserSettings();
    /// <summary>
    /// Downloaded machines of the current user, held statically. The group toggles, the downloaded
    /// list and the update checks are built from it, and changes reach the database through
    /// SaveData.
    /// </summary>
    public static Machines MachinesCollection = new Machines();

    /// <summary>
    /// Group names the downloaded list is filtered to. ShowWantedGroups appends lower-cased names
    /// of the checked group toggles. PrepareGroups reads it to restore toggle states and then
    /// empties it, and ShowHideFavoriteMachine empties it too.
    /// </summary>
    public static List<string> DownloadedWantedGroupsList = new List<string>();
    /// <summary>
    /// Reused by DeleteMachineProcess, which sets its sn to the machine being removed before
    /// deleting it from the database.
    /// </summary>
    public static Carts cartsManager = new Carts();
    /// <summary>
    /// Reused by DeleteMachineProcess, which sets its SN to the prefix + SN being removed before
    /// each delete.
    /// </summary>
    public static InfoTypes infoTypes = new InfoTypes();

    string savePath;

    public AssetBundle MainBundle;

    public GameObject MachineDownloadPage;
    public GameObject MachinePage;
    public GameObject ErrorMSG;
    public GameObject ErrorMSG2;
    public GameObject loadingPage;

    public GameObject FamliesGrid;
    public GameObject MachinesTypesGrid;
    public GameObject DownloadMachinesLists;
    public GameObject JustAddedLists;
    public GameObject UserPreferencesPage;
    public static byte[] pdfBytes;
    public GameObject CancelButton;
    public GameObject LoadingBar;
    public GameObject GroupsList;
    public Sprite NotValidated;
    public Sprite Validated;
    public static TextAsset WarningsTitles;
    public static TextAsset WarningsStrings;
    /// <summary>
    /// Rows parsed from the main bundle's index.xml, refilled on each start by
    /// WhichMachinesAvaliable.
    /// </summary>
    public List<Dictionary<string, string>> MachinesIndex;
    public static AssetBundles AssetBundleManager = new AssetBundles();
    public GameObject LoadingProductPage;
    /// <summary>
    /// Sent as the subscription key header on the fault-code request in CheckIfMachineConnected.
    /// </summary>
    public string Key;
    /// <summary>
    /// Objects that UpdateMachinePage hides when ModelsManager.ModelMode is 1 and shows for any
    /// other mode.
    /// </summary>
    public List<GameObject> ComponentListNeededForFBX;
    public InputField MachinesSearchField;
    public MapLocator mapManager;
    TextAsset DataSource;
    public Button ShowActiveCodes;
    #region SERVICE REPORTS
    public ServiceReportsManager serviceReportsManager;
    #endregion
    [HideInInspector] private ErrorsParser parser = new ErrorsParser();
    /// <summary>
    /// Retry counter for CheckIfMachineConnected. Each UpdateMachinePage resets it to zero, which
    /// allows at most two restarts after a 401 answer.
    /// </summary>
    private int RefreshTimes;
    public GameObject ComponentsList;
    public GameObject UserPrefrenceManager;
    public GameObject UpdateMSG;
    /// <summary>
    /// Pending section choice for the download or update in progress. AssignInfo seeds it with a
    /// copy of the machine's sections and CheckInfoTypesSelection edits it from the toggles.
    /// Download, UpdateMachine and UpdateMachineDownloadUI then pass it to
    /// MachineInfo.sections.Paste.
    /// </summary>
    private static Sections TempSectionsWhenUpdate;
    public Color CatColor;
    ErrorsParser parser2 = new ErrorsParser();
    /// <summary>
    /// Rows of data_source.xml; stays as the initial empty list when that asset cannot be loaded or
    /// parsed.
    /// </summary>
    [HideInInspector] public List<Dictionary<string, string>> MachinesDataSource = new List<Dictionary<string, string>>();
    public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();
    /// <summary>
    /// True while an update started from the update message of the main list. UpdateMachinePage
    /// then skips its loading overlay and troubleshooting preparation. FinishDownload and
    /// StopDownloading set it back to false.
    /// </summary>
    private bool UpdateFromMain = false;
    /// <summary>
    /// One entry per prefix row of prefixesValidation.xml, with its serial range and date.
    /// UpdateMainMenuUI compares downloaded machines with it to enable update buttons, and disables
    /// the filter button while it is empty.
    /// </summary>
    private List<AvailableMachine> AvailableMachines = new List<AvailableMachine>();
    public Button filter;

    public static bool showHideFav = false;
    public static bool Updated = false;
    /// <summary>
    /// Chooses how UpdateMainMenuUI filters rows after rebuilding: 0 by checked groups, 1
    /// favourites only, 2 everything. FilterType changes it.
    /// </summary>
    public static int FilterMode = 2;
    /// <summary>
    /// Downloaded-list row last clicked; ChangeMachineConnectionStatus recolours its status icon.
    /// Download sets it back to null.
    /// </summary>
    private GameObject SelectedMachine;

    public SidePanelManager SidePanelManager = new SidePanelManager();
    public GameObject MachinesSearchList;

    /// <summary>
    /// When set before this scene starts, CheckTheMainBundle fills and opens the product page from
    /// the current MachineInfo once, then clears the flag.
    /// </summary>
    public static bool GoToProductPage = false;
    /// <summary>
    /// Paired with the file lastlogin/content, written by Download or UpdateMachine.
    /// CheckTheMainBundle acts on it only when MachinePageToBack.user is the signed-in user, then
    /// deletes the file and resets this to 0.
    /// </summary>
    public static int BackToPageAfterLogin = 0; /*1 - update
                                                 *2 - add
                                                 */
    public static MachineCashed MachinePageToBack = new MachineCashed();

    /// <summary>
    /// The paths are cached before the startup coroutine starts, because WhichMachinesAvaliable
    /// builds the main bundle's name from platform.
    /// </summary>
    private void Awake()
    {
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
        Application.runInBackground = true;
        savePath = Paths.SavePath;
        platform = Paths.Platform;
        path = Paths.ReadPath;
        StartCoroutine(CheckTheMainBundle());
    }

    /// <summary>
    /// Startup sequence, and its order matters. LoadData must fill MachinesCollection and settings
    /// before groups and the downloaded list are built. WhichMachinesAvaliable must set MainBundle
    /// and AvailableMachines before UpdateMainMenuUI, reached through SaveSettings, loads row
    /// images and compares dates. The language and Filtering(2) are applied after the rows exist.
    /// </summary>
    public IEnumerator CheckTheMainBundle()
    {
        loadingPage.SetActive(true);
        yield return new WaitForSeconds(3);
        // The main bundle is fetched at most once per run, since Updated is static, and only
        // online with usable keys; otherwise the copy already in the local database is used.
        if (Login.OfflineMode == false && Updated == false && Login.KeysStillGood == true)
        {
            yield return GetComponent<AssetBundlesDownloader>().GetMainBundle();
            Updated = true;
        }
        LoadData();
        yield return WhichMachinesAvaliable();
        PrepareGroups();
        ShowWantedGroups();
        SaveSettings();

        Resources.UnloadUnusedAssets();

        // When the flag is set, the product page is filled from whatever MachineInfo currently
        // holds and its outer container is shown.
        if (GoToProductPage == true)
        {
            StartCoroutine(UpdateMachinePage());
            MachinePage.transform.parent.parent.gameObject.SetActive(true);
            GoToProductPage = false;
        }
        GetComponent<LanguagesManager>().ChangeLanguage(settings.Language);
        UserPreferencesPage.transform.GetComponent<UserPreferences>().LoadMaterialColors();
        Filtering(2);

        // Return after a login forced by UpdateMachine. The saved prefix and SN pick the matching
        // downloaded row, and invoking its click listeners re-runs AssignInfo and opens the
        // product page as a tap would. The in-memory user is compared before the file is read, so
        // another user never gets the saved page.
        if (BackToPageAfterLogin == 1 && MachinePageToBack.user == Token.cwsUser)
        {
            MachinePageToBack = JsonUtility.FromJson<MachineCashed>(File.ReadAllText(Paths.SavePath + "/lastlogin/content"));
            for (int a = 1; a < DownloadMachinesLists.transform.childCount; a++)
            {
                if (DownloadMachinesLists.transform.GetChild(a).transform.GetChild(0).GetChild(3).GetComponent<Text>().text == MachinePageToBack.prefix + MachinePageToBack.SN)
                {
                    DownloadMachinesLists.transform.GetChild(a).GetComponent<Button>().onClick.Invoke();
                }
            }
            File.Delete(Paths.SavePath + "/lastlogin/content");
            BackToPageAfterLogin = 0;
        }
        else
        {
            // Return after a login forced by Download. Type, prefix, group and the pending
            // sections are put back into MachineInfo, and the download page is rebuilt with the SN
            // typed back into its field. The file is deleted so the restore happens once.
            if (BackToPageAfterLogin == 2 && MachinePageToBack.user == Token.cwsUser)
            {
                MachinePageToBack = JsonUtility.FromJson<MachineCashed>(File.ReadAllText(Paths.SavePath + "/lastlogin/content"));
                MachineInfo.type = MachinePageToBack.type;
                MachineInfo.prefix = MachinePageToBack.prefix;
                MachineInfo.sections = MachinePageToBack.sections;
                MachineInfo.group = MachinePageToBack.group;
                ResetDownloadPage();
                UpdateMachineDownloadUI();
                MachineDownloadPage.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<InputField>().text = MachinePageToBack.SN;
                MachineDownloadPage.SetActive(true);
                MachineDownloadPage.transform.parent.parent.gameObject.SetActive(true);
                File.Delete(Paths.SavePath + "/lastlogin/content");
                BackToPageAfterLogin = 0;
            }
        }
        // The app version is logged once per start, after which the overlay is removed and the
        // cancel button shown.
        googleAnalytics.GoogleAnalyticsEvent("App Version: " + Application.version);
        loadingPage.SetActive(false);
        CancelButton.SetActive(true);
    }

    /// <summary>
    /// Every loaded asset bundle is unloaded first, keeping objects already taken from them,
    /// because Unity will not load a bundle whose contents are already loaded. Errors while
    /// unloading are ignored. The main bundle's bytes come from the AssetBundles table of the local
    /// database.
    /// </summary>
    IEnumerator WhichMachinesAvaliable()
    {
        Caching.ClearCache();
        AssetBundle[] bundles = Resources.FindObjectsOfTypeAll(typeof(AssetBundle)) as AssetBundle[];
        try
        {
            for (int i = 0; i < bundles.Length; i++)
            {
                bundles[i].Unload(false);
            }
        }
        catch { }
        while (!Caching.ready)
        {
            yield return null;
        }
        string name = "machines3_" + platform + ".unity3d";
        AssetBundles bundle = Login.SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == name).FirstOrDefault();
        try
        {
            for (int i = 0; i < BundlesManager.AllLoadedBundles.Count; i++)
            {
                BundlesManager.AllLoadedBundles[i].Bundle.Unload(false);
            }
        }
        catch { }
        // The table row for this name must exist; its stored bytes are loaded straight into
        // memory.
        MainBundle = AssetBundle.LoadFromMemory(bundle.bundle);
        TextAsset prefixesValidation = Instantiate(MainBundle.LoadAsset("prefixesValidation.xml", typeof(TextAsset)) as TextAsset);
        WarningsTitles = Instantiate(MainBundle.LoadAsset("warnings_titles.xml", typeof(TextAsset)) as TextAsset);
        WarningsStrings = Instantiate(MainBundle.LoadAsset("warnings_strings.xml", typeof(TextAsset)) as TextAsset);
        TextAsset Index = Instantiate(MainBundle.LoadAsset("index.xml", typeof(TextAsset)) as TextAsset);

        // The text assets are parsed once here; the warnings assets stay in static fields for use
        // by other code.
        MachinesIndex = parser.GetLevel(Index.text, 5);

        // data_source.xml is optional. If loading or parsing it throws, MachinesDataSource keeps
        // its previous rows and startup continues.
        try
        {
            DataSource = Instantiate(MainBundle.LoadAsset("data_source.xml", typeof(TextAsset)) as TextAsset);
            MachinesDataSource = parser2.GetLevel(DataSource.text, 4);
        }
        catch { }

        yield return UpdateAvaliableMachinesUI(prefixesValidation.text);
    }

    /// <summary>
    /// Rebuilds three views from the prefix rows: the type grid, the just-added list and the family
    /// grid. The first parsed row is skipped. Columns map as Col1 type, Col2 prefix, Col3 and Col4
    /// the serial range, Col5 family and Col6 the date. A value that Convert cannot turn into an
    /// int or a date throws and ends the coroutine with the grids partly built.
    /// </summary>
    IEnumerator UpdateAvaliableMachinesUI(string data)
    {
        Caching.ClearCache();
        while (!Caching.ready)
        {
            yield return null;
        }
        // Only active children are destroyed, so an inactive child 0 survives to be cloned below.
        for (int i = 0; i < FamliesGrid.transform.childCount; i++)
        {
            if (FamliesGrid.transform.GetChild(i).gameObject.active == true)
            {
                Destroy(FamliesGrid.transform.GetChild(i).gameObject);
            }
        }
        for (int i = 0; i < MachinesTypesGrid.transform.childCount; i++)
        {
            if (MachinesTypesGrid.transform.GetChild(i).gameObject.active == true)
            {
                Destroy(MachinesTypesGrid.transform.GetChild(i).gameObject);
            }
        }
        List<string> machinesFmaily = new List<string>();
        List<string> letterTypes = new List<string>();
        List<string> digitTypes = new List<string>();
        List<Dictionary<string, string>> prefixesRows = new ErrorsParser().GetLevel(data, 6);
        for (int i = 1; i < prefixesRows.Count; i++)
        {
            string MachineType;
            string prefix;
            string machineFmaily;
            prefixesRows[i].TryGetValue("Col1", out MachineType);
            prefixesRows[i].TryGetValue("Col2", out prefix);
            string snFrom;
            prefixesRows[i].TryGetValue("Col3", out snFrom);
            string snTo;
            prefixesRows[i].TryGetValue("Col4", out snTo);
            prefixesRows[i].TryGetValue("Col5", out machineFmaily);
            string date;
            prefixesRows[i].TryGetValue("Col6", out date);
            // The range and date kept here later decide whether a downloaded machine with this
            // prefix has an update.
            AvailableMachines.Add(new AvailableMachine(prefix, Convert.ToInt32(snFrom), Convert.ToInt32(snTo), Convert.ToDateTime(date)));
            // Each row clones the type template. The variables captured by the listeners are
            // declared inside the loop body, so each button keeps its own type, prefix and family.
            GameObject machine = Instantiate(MachinesTypesGrid.transform.GetChild(0).gameObject);
            machine.transform.localScale = MachinesTypesGrid.transform.GetChild(0).localScale;
            machine.transform.position = MachinesTypesGrid.transform.GetChild(0).position;
            machine.transform.GetChild(0).GetComponent<Text>().text = MachineType.ToUpper();
            machine.transform.GetChild(1).GetComponent<Text>().text = prefix.ToUpper();
            machine.transform.GetChild(2).GetComponent<Text>().text = machineFmaily.ToUpper();
            machine.transform.SetParent(MachinesTypesGrid.transform);
            machine.transform.localScale = MachinesTypesGrid.transform.GetChild(0).localScale;
            // Clicking a type prepares a fresh download. The listeners run in the order added:
            // AssignInfo with no sections resets the pending selection, the download page is
            // cleared, then filled, then shown.
            machine.transform.GetComponent<Button>().onClick.AddListener(delegate { AssignInfo(MachineType, prefix, machineFmaily); });
            machine.transform.GetComponent<Button>().onClick.AddListener(delegate { ResetDownloadPage(); });
            machine.transform.GetComponent<Button>().onClick.AddListener(delegate { UpdateMachineDownloadUI(); });
            machine.transform.GetComponent<Button>().onClick.AddListener(delegate { MachineDownloadPage.SetActive(true); });
            // Only a first character from '1' to '9' counts as a digit type; letters and '0' go to
            // letterTypes. These two blocks set the grid order below.
            if (MachineType.ToUpper()[0] == '1'
                ||
                MachineType.ToUpper()[0] == '2'
                ||
                MachineType.ToUpper()[0] == '3'
                ||
                MachineType.ToUpper()[0] == '4'
                ||
                MachineType.ToUpper()[0] == '5'
                ||
                MachineType.ToUpper()[0] == '6'
                ||
                MachineType.ToUpper()[0] == '7'
                ||
                MachineType.ToUpper()[0] == '8'
                ||
                MachineType.ToUpper()[0] == '9')
            {
                digitTypes.Add(MachineType.ToUpper());
            }
            else
            {
                letterTypes.Add(MachineType.ToUpper());
            }
            DateTime dateInDateMemory = Convert.ToDateTime(date);
            // Types whose Col6 date is less than 30 days before now also get a row in the
            // just-added list, which shows the date text as given. Its click listener also opens
            // the download page's outer container. Example: a date 10 days ago gives 10 < 30, so
            // the row is added.
            if ((DateTime.Now - dateInDateMemory).TotalDays < 30)
            {
                GameObject justAddedMachine = Instantiate(MachinesTypesGrid.transform.GetChild(0).gameObject);
                justAddedMachine.transform.localScale = MachinesTypesGrid.transform.GetChild(0).localScale;
                justAddedMachine.transform.position = MachinesTypesGrid.transform.GetChild(0).position;
                justAddedMachine.transform.GetChild(0).GetComponent<Text>().text = MachineType.ToUpper();
                justAddedMachine.transform.GetChild(1).GetComponent<Text>().text = prefix.ToUpper();
                justAddedMachine.transform.GetChild(2).GetComponent<Text>().text = machineFmaily.ToUpper();
                justAddedMachine.transform.GetChild(3).GetComponent<Text>().text = date;
                justAddedMachine.transform.SetParent(JustAddedLists.transform);
                justAddedMachine.transform.localScale = MachinesTypesGrid.transform.GetChild(0).localScale;
                justAddedMachine.transform.GetComponent<Button>().onClick.AddListener(delegate { AssignInfo(MachineType, prefix, machineFmaily); });
                justAddedMachine.transform.GetComponent<Button>().onClick.AddListener(delegate { ResetDownloadPage(); });
                justAddedMachine.transform.GetComponent<Button>().onClick.AddListener(delegate { UpdateMachineDownloadUI(); });
                justAddedMachine.transform.GetComponent<Button>().onClick.AddListener(delegate { MachineDownloadPage.SetActive(true); });
                justAddedMachine.transform.GetComponent<Button>().onClick.AddListener(delegate { MachineDownloadPage.transform.parent.parent.gameObject.SetActive(true); });
                justAddedMachine.SetActive(true);
            }
            // A family button is made only for the first row of each family; its click shows the
            // types of that family and hides all others.
            if (!machinesFmaily.Contains(machineFmaily))
            {
                GameObject family = Instantiate(FamliesGrid.transform.GetChild(0).gameObject);
                family.transform.localScale = FamliesGrid.transform.GetChild(0).localScale;
                family.transform.position = FamliesGrid.transform.GetChild(0).position;
                family.transform.GetChild(0).GetComponent<Text>().text = machineFmaily.ToUpper();
                family.transform.SetParent(FamliesGrid.transform);
                family.transform.localScale = FamliesGrid.transform.GetChild(0).localScale;
                family.transform.GetComponent<Button>().onClick.AddListener(delegate { ShowMachinesTypes(machineFmaily); });
                family.SetActive(true);
                machinesFmaily.Add(machineFmaily);
            }
        }
        // Child 0 is the template, so sorted family i is moved to sibling index i + 1. Example:
        // families B then A, created in that order, end with A at 1 and B at 2.
        machinesFmaily.Sort();
        for (int i = 0; i < machinesFmaily.Count; i++)
        {
            for (int j = 1; j < FamliesGrid.transform.childCount; j++)
            {
                string a = FamliesGrid.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                if (machinesFmaily[i] == a)
                {
                    FamliesGrid.transform.GetChild(j).transform.SetSiblingIndex(i + 1);
                    break;
                }
            }
        }

        // Types are ordered letters first, then digits, each block sorted by default string
        // comparison. Letter type i goes to index i + 1 and digit type i to letterTypes.Count + i
        // + 1. Each search starts at the index the type is about to take, since everything before
        // it is already placed.
        letterTypes.Sort();
        digitTypes.Sort();
        for (int i = 0; i < letterTypes.Count; i++)
        {
            for (int j = (i + 1); j < MachinesTypesGrid.transform.childCount; j++)
            {
                string a = MachinesTypesGrid.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                if (letterTypes[i] == a)
                {
                    MachinesTypesGrid.transform.GetChild(j).transform.SetSiblingIndex(i + 1);
                    break;
                }
            }
        }
        for (int i = 0; i < digitTypes.Count; i++)
        {
            for (int j = (letterTypes.Count + i + 1); j < MachinesTypesGrid.transform.childCount; j++)
            {
                string a = MachinesTypesGrid.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                if (digitTypes[i] == a)
                {
                    MachinesTypesGrid.transform.GetChild(j).transform.SetSiblingIndex(letterTypes.Count + i + 1);
                    break;
                }
            }
        }
        yield return null;
    }
    /// <summary>
    /// Stores the mode only; the list is filtered with it at the next UpdateMainMenuUI.
    /// </summary>
    public void FilterType(int filterMode)
    {
        FilterMode = filterMode;
    }
    /// <summary>
    /// The family goes through TranslateText for the current language and is compared exactly with
    /// each type row's family label. Matching rows are shown and every other row is hidden.
    /// </summary>
    private void ShowMachinesTypes(string machineFamily)
    {
        machineFamily = transform.GetComponent<LanguagesManager>().TranslateText(machineFamily, 0, settings.Language);
        for (int i = 0; i < MachinesTypesGrid.transform.childCount; i++)
        {
            if (MachinesTypesGrid.transform.GetChild(i).GetChild(2).GetComponent<Text>().text == machineFamily)
            {
                MachinesTypesGrid.transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                MachinesTypesGrid.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Rebuilds the group toggles from the distinct groups of downloaded machines. If
    /// DownloadedWantedGroupsList holds a pending filter, only listed groups start checked; if it
    /// is empty, all start checked. The list is emptied at the end, and CheckTheMainBundle calls
    /// ShowWantedGroups right after to rebuild it from the toggles.
    /// </summary>
    public void PrepareGroups()
    {
        for (int i = 1; i < GroupsList.transform.childCount; i++)
        {
            Destroy(GroupsList.transform.GetChild(i).gameObject);
        }
        List<string> groups = new List<string>();
        for (int i = 0; i < MachinesCollection.DownloadedMachines.Count; i++)
        {
            if (!groups.Contains(MachinesCollection.DownloadedMachines[i].group))
            {
                groups.Add(MachinesCollection.DownloadedMachines[i].group);
            }
        }
        for (int i = 0; i < groups.Count; i++)
        {
            GameObject group = Instantiate(GroupsList.transform.GetChild(0).gameObject);
            // The placeholder group "Add Group" gets no visible toggle: its clone is never
            // parented to the list or activated.
            if (groups[i] != "Add Group")
            {
                group.transform.GetChild(1).GetComponent<Text>().text = groups[i];
                group.transform.SetParent(GroupsList.transform);
                group.transform.localScale = GroupsList.transform.GetChild(0).localScale;
                group.transform.position = GroupsList.transform.GetChild(0).position;
                group.SetActive(true);
            }
            if (DownloadedWantedGroupsList.Count > 0)
            {
                if (DownloadedWantedGroupsList.Contains(groups[i]))
                {
                    group.transform.GetComponent<Toggle>().isOn = true;
                }
                else
                {
                    group.transform.GetComponent<Toggle>().isOn = false;
                }
            }
            else
            {
                group.transform.GetComponent<Toggle>().isOn = true;
            }
        }
        DownloadedWantedGroupsList.Clear();
    }
    /// <summary>
    /// Appends the lower-cased names of checked toggles without clearing the list first. If any are
    /// listed, only downloaded rows whose translated, lower-cased group label is in the list stay
    /// visible. With nothing listed, row visibility is left as it was.
    /// </summary>
    public void ShowWantedGroups()
    {

        for (int i = 1; i < GroupsList.transform.childCount; i++)
        {
            if (GroupsList.transform.GetChild(i).GetComponent<Toggle>().isOn)
            {
                DownloadedWantedGroupsList.Add(GroupsList.transform.GetChild(i).GetChild(1).GetComponent<Text>().text.ToLower());
            }
        }
        if (DownloadedWantedGroupsList.Count > 0)
        {
            for (int i = 1; i < DownloadMachinesLists.transform.childCount; i++)
            {
                if (!DownloadedWantedGroupsList.Contains(transform.GetComponent<LanguagesManager>().TranslateText(DownloadMachinesLists.transform.GetChild(i).GetChild(0).GetChild(5).GetComponent<Text>().text, 0, settings.Language).ToLower()))
                {
                    DownloadMachinesLists.transform.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    DownloadMachinesLists.transform.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Favourite mode hides every row, then re-shows rows whose prefix + SN text matches a
    /// favourite machine; turning it off shows every row. Either way the group filter list is
    /// emptied.
    /// </summary>
    public void ShowHideFavoriteMachine(bool show)
    {
        showHideFav = show;
        DownloadedWantedGroupsList.Clear();
        if (show)
        {
            for (int i = 1; i < DownloadMachinesLists.transform.childCount; i++)
            {
                DownloadMachinesLists.transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int m = 0; m < MachinesCollection.DownloadedMachines.Count; m++)
            {
                if (MachinesCollection.DownloadedMachines[m].favorite == true)
                {
                    for (int i = 1; i < DownloadMachinesLists.transform.childCount; i++)
                    {
                        if (DownloadMachinesLists.transform.GetChild(i).GetChild(0).GetChild(3).GetComponent<Text>().text == MachinesCollection.DownloadedMachines[m].prefix + MachinesCollection.DownloadedMachines[m].sn)
                        {
                            DownloadMachinesLists.transform.GetChild(i).gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 1; i < DownloadMachinesLists.transform.childCount; i++)
            {
                DownloadMachinesLists.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Loads one machine into the static MachineInfo that the pages, the downloader and saving all
    /// read. Type and prefix are upper-cased. Sections are copied twice: MachineInfo.sections gets
    /// its own copy and TempSectionsWhenUpdate a copy of that, so toggling edits only the pending
    /// copy. Called without sections, as from the type grid, both start from a new Sections.
    /// </summary>
    private void AssignInfo(string machineType, string prefix, string family, Sections section = null, string sn = "", string group = "Add Group", bool favorite = false, string bundleName = "", bool connected = false)
    {
        MachineInfo.type = machineType.ToUpper();
        MachineInfo.prefix = prefix.ToUpper();
        MachineInfo.family = family;
        MachineInfo.sn = sn;
        MachineInfo.group = group;
        MachineInfo.favorite = favorite;
        MachineInfo.bundleName = bundleName;
        MachineInfo.connected = connected;
        if (section != null)
        {
            MachineInfo.sections = section.Copy();
        }
        else
        {
            MachineInfo.sections = new Sections();
        }
        TempSectionsWhenUpdate = MachineInfo.sections.Copy();
    }
    /// <summary>
    /// Stores the raw text; CheckSerialNumber pads it later.
    /// </summary>
    public void UpdateSN(InputField sn)
    {
        MachineInfo.sn = sn.text;
    }
    /// <summary>
    /// The pending selection is pasted first so the toggles below show it. The first two section
    /// toggles are always forced on and the rest mirror MachineInfo.sections. An empty group or the
    /// placeholder "Add Group" shows the translated placeholder.
    /// </summary>
    public void UpdateMachineDownloadUI()
    {
        MachineInfo.sections.Paste(TempSectionsWhenUpdate);
        Sprite cat = FindImage(MachineInfo.type);
        MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = MachineInfo.type;
        MachineDownloadPage.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = MachineInfo.prefix;
        MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().sprite = cat;
        MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = MachineInfo.favorite;
        if (MachineInfo.group == string.Empty || MachineInfo.group == "Add Group")
        {
            MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Add Group", 0, settings.Language);
        }
        else
        {
            MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = MachineInfo.group;
        }
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Toggle>().isOn = true;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetComponent<Toggle>().isOn = true;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(2).GetComponent<Toggle>().isOn = MachineInfo.sections.Specifications;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = MachineInfo.sections.SystemOperation;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(4).GetComponent<Toggle>().isOn = MachineInfo.sections.OMM;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(5).GetComponent<Toggle>().isOn = MachineInfo.sections.TestAndAdjust;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(6).GetComponent<Toggle>().isOn = MachineInfo.sections.Schematics;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(7).GetComponent<Toggle>().isOn = MachineInfo.sections.DandA;
    }
    /// <summary>
    /// Fills the product page and side panel from MachineInfo. Code before the first yield runs at
    /// once when the coroutine starts, so the page toggles already match MachineInfo.sections when
    /// the caller continues. The update message's listeners depend on this: they start this
    /// coroutine and then call UpdateMachine, which reads those toggles.
    /// </summary>
    public IEnumerator UpdateMachinePage()
    {
        ModelsManager.YouAreInMainScreen = false;
        ErrorMSG2.GetComponent<Text>().text = "";
        MachinesSearchField.text = "";
        if (UpdateFromMain == false)
        {
            LoadingProductPage.SetActive(true);
        }
        Sprite cat = FindImage(MachineInfo.type);
        MachinePage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = MachineInfo.type;
        MachinePage.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = MachineInfo.prefix + MachineInfo.sn;
        MachinePage.transform.GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = MachineInfo.favorite;
        MachinePage.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite = cat;
        if (MachineInfo.group == string.Empty || MachineInfo.group == "Add Group")
        {
            MachinePage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Add Group", 0, settings.Language);
        }
        else
        {
            MachinePage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = MachineInfo.group;
        }

        // The icons of toggles 2 to 6 are then painted white when on and gray when off.
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Toggle>().isOn = MachineInfo.sections.Troubleshooting;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(2).GetComponent<Toggle>().isOn = MachineInfo.sections.Specifications;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = MachineInfo.sections.SystemOperation;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Toggle>().isOn = MachineInfo.sections.OMM;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(5).GetComponent<Toggle>().isOn = MachineInfo.sections.TestAndAdjust;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(6).GetComponent<Toggle>().isOn = MachineInfo.sections.Schematics;
        MachinePage.transform.GetChild(2).GetChild(0).GetChild(7).GetComponent<Toggle>().isOn = MachineInfo.sections.DandA;
        if (MachinePage.transform.GetChild(2).GetChild(0).GetChild(2).GetComponent<Toggle>().isOn)
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(2).GetChild(0).GetComponent<Image>().color = Color.gray;
        }
        if (MachinePage.transform.GetChild(2).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn)
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>().color = Color.gray;
        }
        if (MachinePage.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Toggle>().isOn)
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(4).GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(4).GetChild(0).GetComponent<Image>().color = Color.gray;
        }
        if (MachinePage.transform.GetChild(2).GetChild(0).GetChild(5).GetComponent<Toggle>().isOn)
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(5).GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(5).GetChild(0).GetComponent<Image>().color = Color.gray;
        }
        if (MachinePage.transform.GetChild(2).GetChild(0).GetChild(6).GetComponent<Toggle>().isOn)
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(6).GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            MachinePage.transform.GetChild(2).GetChild(0).GetChild(6).GetChild(0).GetComponent<Image>().color = Color.gray;
        }

        #region ManualsButton
        // Each side-panel button is activated only when its section was downloaded, and its icon
        // and label get full colour or an alpha of 0.3.
        SidePanelManager.OMM.GetComponent<Button>().gameObject.active = MachineInfo.sections.OMM;
        SidePanelManager.Specifications.GetComponent<Button>().gameObject.active = MachineInfo.sections.Specifications;
        SidePanelManager.TestAndAdjust.GetComponent<Button>().gameObject.active = MachineInfo.sections.TestAndAdjust;
        SidePanelManager.SystemOperation.GetComponent<Button>().gameObject.active = MachineInfo.sections.SystemOperation;
        SidePanelManager.Schematics.GetComponent<Button>().gameObject.active = MachineInfo.sections.Schematics;
        SidePanelManager.DandA.GetComponent<Button>().gameObject.active = MachineInfo.sections.DandA;
        SidePanelManager.WireTracing.GetComponent<Button>().gameObject.active = MachineInfo.sections.Schematics;
        Color DisabledColor = Color.white;
        DisabledColor.a = .3f;
        Color DisabledColorText = Color.black;
        DisabledColorText.a = .3f;
        if (MachineInfo.sections.OMM)
        {
            SidePanelManager.OMM.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.OMM.transform.GetChild(1).GetComponent<Text>().color = Color.black;
        }
        else
        {
            SidePanelManager.OMM.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.OMM.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        if (MachineInfo.sections.Specifications)
        {
            SidePanelManager.Specifications.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.Specifications.transform.GetChild(1).GetComponent<Text>().color = Color.black;
        }
        else
        {
            SidePanelManager.Specifications.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.Specifications.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        if (MachineInfo.sections.TestAndAdjust)
        {
            SidePanelManager.TestAndAdjust.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.TestAndAdjust.transform.GetChild(1).GetComponent<Text>().color = Color.black;
        }
        else
        {
            SidePanelManager.TestAndAdjust.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.TestAndAdjust.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        if (MachineInfo.sections.SystemOperation)
        {
            SidePanelManager.SystemOperation.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.SystemOperation.transform.GetChild(1).GetComponent<Text>().color = Color.black;
        }
        else
        {
            SidePanelManager.SystemOperation.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.SystemOperation.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        if (MachineInfo.sections.Schematics)
        {
            SidePanelManager.Schematics.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.Schematics.transform.GetChild(1).GetComponent<Text>().color = Color.black;
            // Wire tracing is offered only when schematics exist and PrepareWireTracingList
            // returns true; otherwise its button is hidden.
            if (GetComponent<MachinesUIModule>().PrepareWireTracingList())
            {
                SidePanelManager.WireTracing.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                SidePanelManager.WireTracing.transform.GetChild(1).GetComponent<Text>().color = Color.black;
                SidePanelManager.WireTracing.transform.GetComponent<Button>().gameObject.active = true;
            }
            else
            {
                SidePanelManager.WireTracing.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
                SidePanelManager.WireTracing.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
                SidePanelManager.WireTracing.transform.GetComponent<Button>().gameObject.active = false;
            }
        }
        else
        {
            SidePanelManager.Schematics.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.Schematics.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
            SidePanelManager.WireTracing.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.WireTracing.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        if (MachineInfo.sections.DandA)
        {
            SidePanelManager.DandA.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.DandA.transform.GetChild(1).GetComponent<Text>().color = Color.black;
        }
        else
        {
            SidePanelManager.DandA.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.DandA.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
        }
        #endregion
        // Resetting the counter gives this page open two token-refresh retries. After a 0.3 s
        // wait, the size and connection checks start as separate coroutines that finish
        // independently of this one.
        RefreshTimes = 0;
        yield return new WaitForSeconds(.3f);
        StartCoroutine(GetSize());
        StartCoroutine(CheckIfMachineConnected());
        // Troubleshooting data is prepared only for a normal page open; an update started from the
        // main list skips it. ErrorsManager.IsThereTroubleshootingData is read after this step.
        if (UpdateFromMain == false)
        {
            yield return GetComponent<MachinesUIModule>().PrepareTroubleshootingPartsSearchProcess(0);
        }
        // Mode 1 hides these objects; the part search below is offered for any mode other than 0.
        for (int i = 0; i < ComponentListNeededForFBX.Count; i++)
        {
            if (ModelsManager.ModelMode == 1)
            {
                ComponentListNeededForFBX[i].SetActive(false);
            }
            else
            {
                ComponentListNeededForFBX[i].SetActive(true);
            }
        }
        #region PartSearchBtn
        if (ModelsManager.ModelMode != 0)
        {
            SidePanelManager.PartSearch.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.PartSearch.transform.GetChild(1).GetComponent<Text>().color = Color.black;
            SidePanelManager.PartSearch.transform.GetComponent<Button>().gameObject.active = true;
        }
        else
        {
            SidePanelManager.PartSearch.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.PartSearch.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
            SidePanelManager.PartSearch.transform.GetComponent<Button>().gameObject.active = false;
        }
        #endregion
        #region TroubleShooting
        if (ErrorsManager.IsThereTroubleshootingData)
        {
            SidePanelManager.Troubleshooting.transform.GetChild(0).GetComponent<Image>().color = Color.white;
            SidePanelManager.Troubleshooting.transform.GetChild(1).GetComponent<Text>().color = Color.black;
            SidePanelManager.Troubleshooting.transform.GetComponent<Button>().gameObject.active = true;
        }
        else
        {
            SidePanelManager.Troubleshooting.transform.GetChild(0).GetComponent<Image>().color = DisabledColor;
            SidePanelManager.Troubleshooting.transform.GetChild(1).GetComponent<Text>().color = DisabledColorText;
            SidePanelManager.Troubleshooting.transform.GetComponent<Button>().gameObject.active = false;
        }
        #endregion
        // Last, the side panel is reset and the unguided service report list is cleared and
        // reloaded.
        SidePanelManager.ResetLocation();
        serviceReportsManager.ClearUnguiedList();
        serviceReportsManager.UpdateUnfinishedUnguidedList();
        yield return new WaitForSeconds(.5f);
    }
    /// <summary>
    /// Saves only when the stored flag changes; each save writes the profile and rebuilds the
    /// downloaded list through SaveMachines(0). Gray marks disconnected and CatColor connected, on
    /// the product page icon, the active-codes button and the selected row.
    /// </summary>
    public void ChangeMachineConnectionStatus(bool status)
    {
        if (status == false)
        {
            if (MachineInfo.connected == true)
            {
                MachineInfo.connected = false;
                SaveMachines(0);
            }
            MachinePage.transform.GetChild(0).GetChild(2).GetChild(1).GetChild(0).GetComponent<Image>().color = Color.gray;
            ShowActiveCodes.image.color = Color.gray;
            if (SelectedMachine != null)
            {
                SelectedMachine.transform.GetChild(5).GetComponent<Image>().color = Color.gray;
            }
        }
        else
        {
            if (MachineInfo.connected == false)
            {
                MachineInfo.connected = true;
                SaveMachines(0);
            }
            MachinePage.transform.GetChild(0).GetChild(2).GetChild(1).GetChild(0).GetComponent<Image>().color = CatColor;
            ShowActiveCodes.image.color = CatColor;
            if (SelectedMachine != null)
            {
                SelectedMachine.transform.GetChild(5).GetComponent<Image>().color = CatColor;
            }
        }
    }
    /// <summary>
    /// Asks the fault-code service about the current machine. The serial sent keeps only the part
    /// of the prefix before its first dash: prefix "AB1-X" with SN "00042" gives "AB100042". A
    /// prefix with no dash, or one starting with a dash, is used whole.
    /// </summary>
    public IEnumerator CheckIfMachineConnected()
    {
        Dictionary<string, string> tempHeaders = new Dictionary<string, string>();
        tempHeaders["Ocp-Apim-Subscription-Key"] = Key;
        tempHeaders["Authorization"] = "Bearer " + Token.UserToken;
        int dashIndex = MachineInfo.prefix.IndexOf("-");
        string serialNumber = "";
        if (dashIndex > 0)
        {
            serialNumber = MachineInfo.prefix.Substring(0, dashIndex);
            serialNumber += MachineInfo.sn;
        }
        else
        {
            serialNumber = MachineInfo.prefix + MachineInfo.sn;
        }

        string url = APIDomains.DevcatcomDomain + "/telematics/faultCodes/?make=CAT&serialNumber=" + serialNumber + "&uomSystem=Metric&limit=25";
        WWW www = new WWW(url, null, tempHeaders);
        yield return www;
        // A successful answer counts as connected unless its text contains "NO RECORD" in any
        // letter case.
        if (www.error == null)
        {
            if (www.text.ToUpper().Contains("NO RECORD"))
            {
                Debug.Log("NOT FOUND");
                ChangeMachineConnectionStatus(false);

            }
            else
            {
                ChangeMachineConnectionStatus(true);
                Debug.Log("FOUND");
            }
        }
        else
        {
            Debug.Log("error " + www.error);
            // On a 401 the token is refreshed and the check restarted as a new coroutine, up to
            // two times per page open; RefreshToken is called before the counter is tested. Any
            // other failure marks the machine disconnected.
            if (www.error.ToLower().Contains("401") && RefreshToken() == true && RefreshTimes < 2)
            {
                RefreshTimes++;
                StartCoroutine(CheckIfMachineConnected());
            }
            else
            {
                ChangeMachineConnectionStatus(false);
                MachineInfo.connected = false;
            }
        }
        // The map button depends only on the map manager. It is set on every run, including a run
        // that has just started a retry.
        if (mapManager.DoesTheMachineHasLocationInfo() == true)
        {
            SidePanelManager.Map.transform.GetComponent<Button>().gameObject.active = true;
        }
        else
        {
            SidePanelManager.Map.transform.GetComponent<Button>().gameObject.active = false;
        }
    }

    /// <summary>
    /// Loops until the request completes, holding the calling frame, so the result can be returned
    /// directly. Returns true only when the body is "true" in any letter case; any request error
    /// gives false.
    /// </summary>
    public bool CheckIfTokenValid()
    {
        string url = APIDomains.BackEndDomain + @"/api/v1/generic/validateuser";
        Dictionary<string, string> tempHeaders = new Dictionary<string, string>();
        tempHeaders["Authorization"] = "Bearer " + Token.UserToken;
        WWW www = new WWW(url, null, tempHeaders);
        while (!www.isDone) {}
        if (www.error == null)
        {
            if (www.text.ToLower() == "true")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Highlights the given component with CatColor and grays every other child of ComponentsList.
    /// </summary>
    public void SelectComponent(GameObject component)
    {
        component.transform.GetComponent<Image>().color = CatColor;

        for (int i = 0; i < ComponentsList.transform.childCount; i++)
        {
            if (ComponentsList.transform.GetChild(i).gameObject != component)
            {
                ComponentsList.transform.GetChild(i).GetComponent<Image>().color = Color.gray;
            }
        }
    }
    /// <summary>
    /// Loads "&lt;type&gt;.png" as a sprite from MainBundle, so the bundle must already be loaded;
    /// an empty name gives null.
    /// </summary>
    private Sprite FindImage(string machineName)
    {
        if (machineName != string.Empty)
        {
            return Instantiate(MainBundle.LoadAsset(machineName + ".png", typeof(Sprite)) as Sprite);
        }
        else
        {
            return null;
        }
    }
    public void SubmitGroupName(Text name)
    {
        MachineInfo.group = name.text;
    }
    public void FavoriteMachine(Toggle star)
    {
        MachineInfo.favorite = star.isOn;
    }
    /// <summary>
    /// Handler for the download page. Authentication passes when the current token validates and
    /// the cookie works, or else when a refresh succeeds and the cookie works; &amp;&amp; binds
    /// tighter than ||, so CheckCookies may run twice. On a pass, the SN is checked and padded, the
    /// pending sections are pasted, and ManualsDownloader installs them behind the loading overlay.
    /// </summary>
    public void Download()
    {
        SelectedMachine = null;
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (CheckIfTokenValid() == true && CheckCookies() == true || RefreshToken() == true && CheckCookies() == true)
            {
                if (CheckSerialNumber(MachineInfo.sn) == true)
                {
                    loadingPage.SetActive(true);
                    loadingPage.transform.GetChild(2).gameObject.SetActive(true);
                    MachineInfo.sections.Paste(TempSectionsWhenUpdate);
                    GetComponent<ManualsDownloader>().InstallSections();
                }
            }
            else
            {
                // When neither path passes, the download page is saved to lastlogin/content with
                // mode 2 and the user is logged out. The group saved is the label's text, which
                // may be the translated placeholder.
                if (!Directory.Exists(Paths.SavePath + "/lastlogin"))
                {
                    Directory.CreateDirectory(Paths.SavePath + "/lastlogin");
                }
                BackToPageAfterLogin = 2;
                MachinePageToBack.prefix = MachineInfo.prefix;
                MachinePageToBack.SN = MachineInfo.sn;
                MachinePageToBack.type = MachineInfo.type;
                MachinePageToBack.family = MachineInfo.family;
                MachinePageToBack.user = Token.cwsUser;
                MachinePageToBack.group = MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text;
                string json = JsonUtility.ToJson(MachinePageToBack);
                File.WriteAllText(Paths.SavePath + "/lastlogin/content", json);
                UserPrefrenceManager.transform.GetComponent<UserPreferences>().Logout();
            }
        }
        else
        {
            ErrorMSG.GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("No Internet Connection", 0, settings.Language);
        }
    }
    /// <summary>
    /// Trades the stored refresh token for a new token pair with a blocking form POST. On success
    /// both tokens replace those in Token and are written to the Tokens table together with the
    /// user and cookies. On an error nothing changes and the method returns false.
    /// </summary>
    public bool RefreshToken()
    {
        Dictionary<string, string> tempHeaders = new Dictionary<string, string>();
        tempHeaders["Content-Type"] = "application/x-www-form-urlencoded";
        string url = Login.LoginDomain + "/as/token.oauth2";
        byte[] data = System.Text.Encoding.UTF8.GetBytes("grant_type=refresh_token&refresh_token=" + Token.RefreshUserToken + "&scope=openid%20profile");
        WWW www = new WWW(url, data, tempHeaders);
        while (!www.isDone) {}
        if (www.error == null)
        {
            JSONNode N = JSONNode.Parse(www.text);
            Token.UserToken = (string)N["access_token"];
            Token.RefreshUserToken = (string)N["refresh_token"];

            Tokens tokens = new Tokens();
            tokens.CWSuser = Token.cwsUser;
            tokens.token = Token.UserToken;
            tokens.cookies = Token.cookies;
            tokens.refreshToken = Token.RefreshUserToken;
            Login.SQLiteManager.InsertUpdate(tokens);
            return true;
        }
        else
        {
            Debug.Log("RefreshToken error " + www.error);
            return false;
        }
    }

    /// <summary>
    /// Tests the SSO cookie by fetching a small image with it in the Cookie header; any successful
    /// response counts as valid. Blocks the same way CheckIfTokenValid does.
    /// </summary>
    public bool CheckCookies()
    {
        Debug.Log("CheckCookies");
        Dictionary<string, string> tempHeaders = new Dictionary<string, string>();
        tempHeaders["Cookie"] = "SSOCookie=" + Token.cookies;
        WWW www = new WWW(APIDomains.SISFilesDomain + "/sisfiles/sisweb/images/warn.gif", null, tempHeaders);
        while (!www.isDone) {}
        if (www.error == null)
        {
            return true;
        }
        else
        {
            Debug.Log("here Not success ");
            Debug.Log("error " + www.error);
            return false;
        }

    }
    /// <summary>
    /// Updates an already downloaded machine from the product page. The page toggles are read into
    /// MachineInfo.sections first. The pending selection is then pasted over them, and
    /// ManualsDownloader runs with UpdateProcess set.
    /// </summary>
    public void UpdateMachine()
    {
        #region CheckBoxesUpdate
        MachineInfo.sections.Troubleshooting = MachinePage.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Toggle>().isOn;
        MachineInfo.sections.Specifications = MachinePage.transform.GetChild(2).GetChild(0).GetChild(2).GetComponent<Toggle>().isOn;
        MachineInfo.sections.SystemOperation = MachinePage.transform.GetChild(2).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn;
        MachineInfo.sections.OMM = MachinePage.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Toggle>().isOn;
        MachineInfo.sections.TestAndAdjust = MachinePage.transform.GetChild(2).GetChild(0).GetChild(5).GetComponent<Toggle>().isOn;
        MachineInfo.sections.Schematics = MachinePage.transform.GetChild(2).GetChild(0).GetChild(6).GetComponent<Toggle>().isOn;
        MachineInfo.sections.DandA = MachinePage.transform.GetChild(2).GetChild(0).GetChild(7).GetComponent<Toggle>().isOn;
        #endregion
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if ((CheckIfTokenValid() == true && CheckCookies() == true) || (RefreshToken() == true && CheckCookies() == true))
            {
                ErrorMSG2.GetComponent<Text>().text = "";
                ManualsDownloader.UpdateProcess = true;
                loadingPage.SetActive(true);
                loadingPage.transform.GetChild(2).gameObject.SetActive(true);
                // With no pending selection, the stored sections of the machine with the same
                // prefix + SN are used instead.
                if (TempSectionsWhenUpdate == null)
                {
                    Debug.Log(MachineInfo.prefix + MachineInfo.sn);
                    for (int i = 0; i < MachinesCollection.DownloadedMachines.Count; i++)
                    {
                        if (MachinesCollection.DownloadedMachines[i].prefix + MachinesCollection.DownloadedMachines[i].sn == MachineInfo.prefix + MachineInfo.sn)
                        {
                            TempSectionsWhenUpdate = MachinesCollection.DownloadedMachines[i].sections;
                        }
                    }

                }
                MachineInfo.sections.Paste(TempSectionsWhenUpdate);
                GetComponent<ManualsDownloader>().InstallSections();
            }
            else
            {
                // Authentication failed: the product page is saved with mode 1. After the next
                // login, CheckTheMainBundle reopens this machine by clicking its row.
                MachinePageToBack.prefix = MachineInfo.prefix;
                MachinePageToBack.SN = MachineInfo.sn;
                MachinePageToBack.type = MachineInfo.type;
                MachinePageToBack.family = MachineInfo.family;
                MachinePageToBack.user = Token.cwsUser;
                if (!Directory.Exists(Paths.SavePath + "/lastlogin"))
                {
                    Directory.CreateDirectory(Paths.SavePath + "/lastlogin");
                }
                string json = JsonUtility.ToJson(MachinePageToBack);
                File.WriteAllText(Paths.SavePath + "/lastlogin/content", json);
                BackToPageAfterLogin = 1;
                UserPrefrenceManager.transform.GetComponent<UserPreferences>().Logout();
            }
        }
        else
        {
            ErrorMSG2.GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("No Internet Connection", 0, settings.Language);
        }
    }
    /// <summary>
    /// Closes the loading overlay and the download page after a download or update. The product
    /// page's outer container is shown if it or the download page was open. UpdateFromMain is
    /// cleared and screen sleep returns to the system setting.
    /// </summary>
    public void FinishDownload()
    {
        loadingPage.SetActive(false);
        if (MachinePage.transform.parent.parent.gameObject.active || MachineDownloadPage.active)
        {
            MachinePage.transform.parent.parent.gameObject.SetActive(true);
        }
        MachineDownloadPage.SetActive(false);
        UpdateFromMain = false;
        MachineDownloadPage.transform.parent.parent.gameObject.SetActive(false);
        loadingPage.transform.GetChild(2).gameObject.SetActive(false);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Checks the SN and pads it to five digits, writing the result to MachineInfo.sn. Empty text
    /// is rejected, as is text that is not an int, is zero or is longer than five characters.
    /// Example: "42" becomes "00042"; "123456" fails on length. A padded prefix + SN already in the
    /// collection is rejected as a duplicate, after MachineInfo.sn has been changed.
    /// </summary>
    public bool CheckSerialNumber(string sn)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            int x;
            bool parsed = int.TryParse(sn, out x);

            if (sn == string.Empty)
            {
                ErrorMSG.GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Please Enter a Serial Number", 0, settings.Language);
                return false;
            }
            else if (x == 0 || sn.Length > 5 || parsed == false)
            {
                ErrorMSG.GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Serial Number Is Incorrect", 0, settings.Language);
                return false;
            }
            else
            {
                string correctSN = string.Empty;
                int sizeOfTheSN = sn.Length;
                int neededNumbers = 5 - sizeOfTheSN;
                for (int i = 0; i < neededNumbers; i++)
                {
                    correctSN = correctSN + "0";
                }
                for (int i = 0; i < sizeOfTheSN; i++)
                {
                    correctSN = correctSN + sn[i].ToString();
                }
                MachineInfo.sn = correctSN;
                bool isMachineAlreadyInList = false;
                for (int i = 0; i < MachinesCollection.DownloadedMachines.Count; i++)
                {
                    if (MachinesCollection.DownloadedMachines[i].prefix + MachinesCollection.DownloadedMachines[i].sn == MachineInfo.prefix + MachineInfo.sn)
                    {
                        isMachineAlreadyInList = true;
                        break;
                    }
                }
                if (isMachineAlreadyInList)
                {
                    ErrorMSG.GetComponent<Text>().text = "The Serial Number is Already Downloaded";
                    return false;
                }
                ErrorMSG.GetComponent<Text>().text = string.Empty;
                return true;
            }
        }
        ErrorMSG.GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("No Internet Connection", 0, settings.Language);
        return false;
    }

    /// <summary>
    /// Reads the signed-in user's profile row. Settings always come from the row, machines only
    /// when the stored JSON is non-empty; an empty field leaves the static collection as it was.
    /// Without a row nothing changes, and userProfile stays a new profile that SaveData fills
    /// later.
    /// </summary>
    public void LoadData()
    {
        if (Login.SQLiteManager.db.Table<UsersProfile>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault() != null)
        {
            userProfile = Login.SQLiteManager.db.Table<UsersProfile>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault();
            string machines = userProfile.machines;
            settings = JsonUtility.FromJson<UserSettings>(userProfile.settings);
            if (machines != null && machines != string.Empty)
            {
                MachinesCollection = JsonUtility.FromJson<Machines>(machines);
            }
        }
    }
    /// <summary>
    /// Rebuilds the downloaded list from MachinesCollection, then reapplies the current FilterMode.
    /// Child 0 is the template; every other child is destroyed and one clone is made per machine.
    /// Values are copied into locals inside the loop, so each listener captures its own machine.
    /// </summary>
    public void UpdateMainMenuUI()
    {
        for (int i = 1; i < DownloadMachinesLists.transform.childCount; i++)
        {
            Destroy(DownloadMachinesLists.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < MachinesCollection.DownloadedMachines.Count; i++)
        {
            GameObject machine = Instantiate(DownloadMachinesLists.transform.GetChild(0).gameObject);
            string sn = (MachinesCollection.DownloadedMachines[i].sn);
            string prefix = (MachinesCollection.DownloadedMachines[i].prefix);
            string type = (MachinesCollection.DownloadedMachines[i].type);
            string family = (MachinesCollection.DownloadedMachines[i].family);
            string group = (MachinesCollection.DownloadedMachines[i].group);
            bool favorite = (MachinesCollection.DownloadedMachines[i].favorite);
            string bundleName = (MachinesCollection.DownloadedMachines[i].BundleName);
            string date = (MachinesCollection.DownloadedMachines[i].date);
            bool connected = (MachinesCollection.DownloadedMachines[i].connected);
            Sections sections = MachinesCollection.DownloadedMachines[i].sections.Copy();

            machine.transform.position = DownloadMachinesLists.transform.GetChild(0).position;
            machine.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = type;
            machine.transform.GetChild(0).GetChild(3).GetComponent<Text>().text = prefix + sn;
            machine.transform.GetChild(0).GetChild(5).GetComponent<Text>().text = group;
            if (connected)
            {
                machine.transform.GetChild(5).GetComponent<Image>().color = CatColor;
            }
            else
            {
                machine.transform.GetChild(5).GetComponent<Image>().color = Color.gray;
            }

            #region InUpdateTime
            // Update check: the first entry with the same prefix, ignoring case, whose range
            // contains the SN decides. A download after the entry's date disables the update
            // button, a download before it enables the button, and equal dates leave it as cloned.
            // Example: range 1 to 500, SN "00042" converts to 42, and a download date before the
            // entry's enables the update.
            for (int x = 0; x < AvailableMachines.Count; x++)
            {
                if (AvailableMachines[x].prefix.ToUpper() == prefix.ToUpper())
                {
                    long serialnumber = Convert.ToInt32(sn);
                    if ((serialnumber >= AvailableMachines[x].from && serialnumber <= AvailableMachines[x].to))
                    {
                        int dateRequest = DateTime.Compare(Convert.ToDateTime(date), AvailableMachines[x].date);
                        if (dateRequest > 0)
                        {
                            machine.transform.GetChild(4).GetComponent<Image>().color = Color.gray;
                            machine.transform.GetChild(4).GetComponent<Button>().interactable = false;
                        }
                        else if (dateRequest < 0)
                        {
                            machine.transform.GetChild(4).GetComponent<Image>().color = CatColor;
                            machine.transform.GetChild(4).GetComponent<Button>().interactable = true;
                            // The confirm button is rewired from scratch each time, so with
                            // several outdated machines it ends up pointing at the last one built.
                            // Its listeners set UpdateFromMain, then type, SN and prefix, then
                            // open the product page and start UpdateMachine, in that order.
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { UpdateFromMain = true;});
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { MachineInfo.type = type; });
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { MachineInfo.sn = sn; });
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { MachineInfo.prefix = prefix; });
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { StartCoroutine(UpdateMachinePage()); });
                            UpdateMSG.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { UpdateMachine(); });
                        }
                        break;
                    }
                }
            }
            #endregion
            machine.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { MachineInfo.sn = sn; });
            machine.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { MachineInfo.prefix = prefix; });
            // The stored date is shown as month/day/year without zero padding.
            machine.transform.GetChild(1).GetComponent<Text>().text = Convert.ToDateTime(date).Month + "/" + Convert.ToDateTime(date).Day + "/" + Convert.ToDateTime(date).Year;
            machine.transform.GetChild(2).GetComponent<Image>().sprite = FindImage(type.ToUpper());
            machine.transform.SetParent(DownloadMachinesLists.transform);
            machine.transform.localScale = DownloadMachinesLists.transform.GetChild(0).localScale;
            // Clicking a row loads the machine into MachineInfo with a copy of its sections,
            // remembers the row for connection colouring, opens the product page and logs an
            // analytics event.
            machine.GetComponent<Button>().onClick.AddListener(delegate { AssignInfo(type, prefix, family, sections, sn, group, favorite, bundleName, connected); });
            machine.GetComponent<Button>().onClick.AddListener(delegate { SelectedMachine = machine; });
            machine.GetComponent<Button>().onClick.AddListener(delegate { StartCoroutine(UpdateMachinePage()); });
            machine.GetComponent<Button>().onClick.AddListener(delegate { MachinePage.transform.parent.parent.gameObject.SetActive(true); });
            machine.GetComponent<Button>().onClick.AddListener(delegate { googleAnalytics.GoogleAnalyticsEvent("SELECTED PRODUCT:" + type + "-" + prefix + sn); });
            machine.SetActive(true);
        }
        #region Filtering
        if (MachinesManagerModule.FilterMode == 0)
        {
            ShowWantedGroups();
        }
        else if (MachinesManagerModule.FilterMode == 1)
        {
            ShowHideFavoriteMachine(true);
        }
        else if (MachinesManagerModule.FilterMode == 2)
        {
            ShowHideFavoriteMachine(false);
        }
        #endregion
        // Sorting is allowed only once available machines were parsed.
        if(AvailableMachines.Count == 0)
        {
            filter.interactable = false;
        }
        else
        {
            filter.interactable = true;
        }
    }
    /// <summary>
    /// The troubleshooting toggle is found by its label text and the others by GameObject name,
    /// "Toggle (1)" for Specifications through "Toggle (6)" for DandA; a renamed toggle no longer
    /// sets any section. The pending selection is also attached to MachinePageToBack, so a forced
    /// login keeps it.
    /// </summary>
    public void CheckInfoTypesSelection(Toggle InfoType)
    {
        if (InfoType.transform.GetChild(1).GetComponent<Text>().text.ToLower().Contains("troubleshooting"))
        {
            TempSectionsWhenUpdate.Troubleshooting = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (1)")
        {
            TempSectionsWhenUpdate.Specifications = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (2)")
        {
            TempSectionsWhenUpdate.SystemOperation = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (3)")
        {
            TempSectionsWhenUpdate.OMM = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (4)")
        {
            TempSectionsWhenUpdate.TestAndAdjust = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (5)")
        {
            TempSectionsWhenUpdate.Schematics = InfoType.isOn;
        }
        else if (InfoType.transform.name == "Toggle (6)")
        {
            TempSectionsWhenUpdate.DandA = InfoType.isOn;
        }
        if (InfoType.transform.GetComponent<Toggle>().isOn)
        {
            InfoType.transform.GetChild(0).GetComponent<Image>().color = Color.white;
        }
        else
        {
            InfoType.transform.GetChild(0).GetComponent<Image>().color = Color.gray;
        }
        MachinePageToBack.sections = TempSectionsWhenUpdate;
    }
    /// <summary>
    /// Clears the SN field, the favourite star and the group label, turns the first two section
    /// toggles on and toggles 2 to 6 off, and clears the error text. MachineInfo and
    /// TempSectionsWhenUpdate are untouched, so callers follow this with UpdateMachineDownloadUI
    /// when a machine's values should show.
    /// </summary>
    public void ResetDownloadPage()
    {
        MachineDownloadPage.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<InputField>().text = string.Empty;
        MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = false;
        MachineDownloadPage.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Add Group", 0, settings.Language);
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Toggle>().isOn = true;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetComponent<Toggle>().isOn = true;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(2).GetComponent<Toggle>().isOn = false;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetComponent<Toggle>().isOn = false;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(4).GetComponent<Toggle>().isOn = false;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(5).GetComponent<Toggle>().isOn = false;
        MachineDownloadPage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(6).GetComponent<Toggle>().isOn = false;
        ErrorMSG.GetComponent<Text>().text = "";
    }

    /// <summary>
    /// Cancels through ManualsDownloader and hides the overlay's progress child; the overlay itself
    /// is left as it is.
    /// </summary>
    public void StopDownloading()
    {
        UpdateFromMain = false;
        GetComponent<ManualsDownloader>().StopDownloading();
        loadingPage.transform.GetChild(2).gameObject.SetActive(false);
    }
    /// <summary>
    /// Reorders the rows of the visible list: the downloaded list when its parent is active,
    /// otherwise the just-added list. Types 1 and 0 sort by date, ascending and descending; 2 and 3
    /// by type name, ascending and descending. Each item of the sorted list is moved in turn to its
    /// position with SetSiblingIndex.
    /// </summary>
    public void Filtering(int filterType)
    {
        GameObject gamObjectToFilter = null;
        if (DownloadMachinesLists.transform.parent.gameObject.active == true)
        {
            gamObjectToFilter = DownloadMachinesLists;
        }
        else
        {
            gamObjectToFilter = JustAddedLists;
        }
        #region date
        if (filterType == 1 || filterType == 0)
        {
            int first = gamObjectToFilter == JustAddedLists ? 0 : 1; // the downloaded list keeps its template row first
            // The date label is child 3 in just-added rows and child 1 in downloaded rows.
            int dateChild = gamObjectToFilter == JustAddedLists ? 3 : 1;
            List<DateTime> machinesDate = new List<DateTime>();
            for (int i = first; i < gamObjectToFilter.transform.childCount; i++)
            {
                DateTime a = Convert.ToDateTime(gamObjectToFilter.transform.GetChild(i).GetChild(dateChild).GetComponent<Text>().text);
                machinesDate.Add(a);
            }
            machinesDate.Sort();
            if (filterType == 0)
            {
                machinesDate.Reverse();
            }
            // Without a break, every row whose date equals the i-th sorted date is moved to index
            // i + first.
            for (int i = 0; i < machinesDate.Count; i++)
            {
                for (int j = first; j < gamObjectToFilter.transform.childCount; j++)
                {
                    DateTime a = Convert.ToDateTime(gamObjectToFilter.transform.GetChild(j).GetChild(dateChild).GetComponent<Text>().text);
                    if (machinesDate[i] == a)
                    {
                        gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(i + first);
                    }
                }
            }
        }
        #endregion
        #region alphabetical
        else if (filterType == 2 || filterType == 3)
        {
            List<string> letterTypes = new List<string>();
            List<string> digitTypes = new List<string>();
            // Just-added rows have no template child and hold the type text directly in child 0.
            if (gamObjectToFilter == JustAddedLists)
            {
                for (int i = 0; i < gamObjectToFilter.transform.childCount; i++)
                {
                    string a = gamObjectToFilter.transform.GetChild(i).GetChild(0).GetComponent<Text>().text;
                    if (a[0] == '1'
                        ||
                        a[0] == '2'
                        ||
                        a[0] == '3'
                        ||
                        a[0] == '4'
                        ||
                        a[0] == '5'
                        ||
                        a[0] == '6'
                        ||
                        a[0] == '7'
                        ||
                        a[0] == '8'
                        ||
                        a[0] == '9')
                    {
                        digitTypes.Add(a);
                    }
                    else
                    {
                        letterTypes.Add(a);
                    }
                }
                letterTypes.Sort();
                digitTypes.Sort();
                // Ascending: letter types take indices from 0 up, and digit types follow them.
                if (filterType == 2)
                {
                    for (int i = 0; i < letterTypes.Count; i++)
                    {
                        for (int j = i; j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                            if (letterTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(i);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < digitTypes.Count; i++)
                    {
                        for (int j = (letterTypes.Count + i); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                            if (digitTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(letterTypes.Count + i);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Descending: both blocks are reversed and the digit block goes first, giving
                    // the exact reverse of the ascending order.
                    letterTypes.Reverse();
                    digitTypes.Reverse();
                    for (int i = 0; i < digitTypes.Count; i++)
                    {
                        for (int j = i; j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                            if (digitTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(i);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < letterTypes.Count; i++)
                    {
                        for (int j = (digitTypes.Count + i); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetComponent<Text>().text;
                            if (letterTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(digitTypes.Count + i);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Downloaded rows keep the template at index 0 and hold the type in child 0 of
                // child 0. Spaces are removed before comparing, so "D 6" and "D6" compare equal.
                for (int i = 1; i < gamObjectToFilter.transform.childCount; i++)
                {
                    string a = gamObjectToFilter.transform.GetChild(i).GetChild(0).GetChild(0).GetComponent<Text>().text;
                    a = a.Replace(" ", "");
                    if (a[0] == '1'
                        ||
                        a[0] == '2'
                        ||
                        a[0] == '3'
                        ||
                        a[0] == '4'
                        ||
                        a[0] == '5'
                        ||
                        a[0] == '6'
                        ||
                        a[0] == '7'
                        ||
                        a[0] == '8'
                        ||
                        a[0] == '9')
                    {
                        digitTypes.Add(a);
                    }
                    else
                    {
                        letterTypes.Add(a);
                    }
                }
                letterTypes.Sort();
                digitTypes.Sort();
                if (filterType == 2)
                {
                    for (int i = 0; i < letterTypes.Count; i++)
                    {
                        for (int j = (i + 1); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetChild(0).GetComponent<Text>().text;
                            a = a.Replace(" ", "");
                            if (letterTypes[i].Replace(" ", "") == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(i + 1);
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < digitTypes.Count; i++)
                    {
                        for (int j = (letterTypes.Count + i); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetChild(0).GetComponent<Text>().text;
                            a = a.Replace(" ", "");
                            if (digitTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(letterTypes.Count + 1 + i);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    letterTypes.Reverse();
                    digitTypes.Reverse();
                    for (int i = 0; i < digitTypes.Count; i++)
                    {
                        for (int j = (i + 1); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetChild(0).GetComponent<Text>().text;
                            a = a.Replace(" ", "");
                            if (digitTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex((i + 1));
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < letterTypes.Count; i++)
                    {
                        for (int j = (digitTypes.Count + i + 1); j < gamObjectToFilter.transform.childCount; j++)
                        {
                            string a = gamObjectToFilter.transform.GetChild(j).GetChild(0).GetChild(0).GetComponent<Text>().text;
                            a = a.Replace(" ", "");
                            if (letterTypes[i] == a)
                            {
                                gamObjectToFilter.transform.GetChild(j).transform.SetSiblingIndex(digitTypes.Count + i + 1);
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// MachineInfo.group takes the text even when it is blank. Only a non-blank name is added,
    /// once, to settings.Groups, saved, shown on the product page and cleared from the input.
    /// </summary>
    public void SaveGroup(Text groupName)
    {
        MachineInfo.group = groupName.text;
        if (groupName.text.Replace(" ", string.Empty) != string.Empty)
        {
            if (!settings.Groups.Contains(MachineInfo.group))
            {
                settings.Groups.Add(MachineInfo.group);
            }
            SaveSettings();
            if (MachineInfo.group == string.Empty || MachineInfo.group == "Add Group")
            {
                MachinePage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = transform.GetComponent<LanguagesManager>().TranslateText("Add Group", 0, settings.Language);
            }
            else
            {
                MachinePage.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = MachineInfo.group;
            }
            groupName.text = "";
            groupName.transform.parent.GetComponent<InputField>().text = "";
        }
    }

    /// <summary>
    /// Snapshots MachineInfo into a new Machine stamped with the current time, hands it to the
    /// collection, persists, and rebuilds the list. The stamp is what UpdateMainMenuUI compares
    /// with the available-machine dates. Mode 1 also refreshes the product page.
    /// </summary>
    public void SaveMachines(int mode)
    {
        Machine machine = new Machine();
        machine.sn = MachineInfo.sn;
        machine.prefix = MachineInfo.prefix.ToUpper();
        machine.type = MachineInfo.type;
        machine.group = MachineInfo.group;
        machine.family = MachineInfo.family;
        machine.favorite = MachineInfo.favorite;
        machine.sections = MachineInfo.sections;
        machine.date = DateTime.Now.ToString();
        machine.BundleName = MachineInfo.bundleName;
        machine.connected = MachineInfo.connected;
        MachinesCollection.AddDownloadedMachine(machine);
        SaveData();
        UpdateMainMenuUI();
        if (mode == 1)
        {
            StartCoroutine(UpdateMachinePage());
        }
    }

    /// <summary>
    /// Persists settings and machines together, since SaveData writes both, then rebuilds the list.
    /// </summary>
    public void SaveSettings()
    {
        SaveData();
        UpdateMainMenuUI();
    }

    private void CallButton(Button btn)
    {
        btn.onClick.Invoke();
    }

    /// <summary>
    /// Non-blank text swaps the family and type grids for a result list. It holds clones of
    /// families matching by name and types matching by type or prefix, compared case-insensitively.
    /// Instantiate does not copy listeners added with AddListener, so each clone forwards its click
    /// to the original button. Blank text returns to the family grid.
    /// </summary>
    public void Search(InputField keyword)
    {
        if (keyword.text.Replace(" ", "") != string.Empty)
        {
            FamliesGrid.transform.parent.parent.gameObject.SetActive(false);
            MachinesTypesGrid.transform.parent.parent.gameObject.SetActive(false);
            MachinesSearchList.transform.parent.parent.gameObject.SetActive(true);
            for (int i = 0; i < MachinesSearchList.transform.childCount; i++)
            {
                Destroy(MachinesSearchList.transform.GetChild(i).gameObject);
            }
            string stringToSearch = keyword.text.ToLower();
            for (int i = 1; i < FamliesGrid.transform.childCount; i++)
            {
                if (FamliesGrid.transform.GetChild(i).GetChild(0).GetComponent<Text>().text.ToLower().Contains(stringToSearch))
                {
                    GameObject familyResult = Instantiate(FamliesGrid.transform.GetChild(i).gameObject);
                    familyResult.transform.SetParent(MachinesSearchList.transform);
                    familyResult.transform.localScale = FamliesGrid.transform.GetChild(i).localScale;
                    Button btn = FamliesGrid.transform.GetChild(i).transform.GetComponent<Button>();
                    familyResult.transform.GetComponent<Button>().onClick.AddListener(delegate {CallButton(btn);});
                    familyResult.SetActive(true);
                }
            }

            for (int i = 1; i < MachinesTypesGrid.transform.childCount; i++)
            {
                if (MachinesTypesGrid.transform.GetChild(i).GetChild(0).GetComponent<Text>().text.ToLower().Contains(stringToSearch) || MachinesTypesGrid.transform.GetChild(i).GetChild(1).GetComponent<Text>().text.ToLower().Contains(stringToSearch))
                {
                    GameObject machineResult = Instantiate(MachinesTypesGrid.transform.GetChild(i).gameObject);
                    machineResult.transform.SetParent(MachinesSearchList.transform);
                    machineResult.transform.localScale = MachinesTypesGrid.transform.GetChild(i).localScale;
                    Button btn = MachinesTypesGrid.transform.GetChild(i).transform.GetComponent<Button>();
                    machineResult.transform.GetComponent<Button>().onClick.AddListener(delegate { CallButton(btn); });
                    // A type result also empties the search box after forwarding the click.
                    machineResult.transform.GetComponent<Button>().onClick.AddListener(delegate { keyword.text = ""; });
                    machineResult.SetActive(true);
                }
            }

        }
        else
        {
            FamliesGrid.transform.parent.parent.gameObject.SetActive(true);
            MachinesTypesGrid.transform.parent.parent.gameObject.SetActive(false);
            MachinesSearchList.transform.parent.parent.gameObject.SetActive(false);
            for (int i = 0; i < MachinesSearchList.transform.childCount; i++)
            {
                Destroy(MachinesSearchList.transform.GetChild(i).gameObject);
            }
        }
    }
    public void DeleteMachine()
    {
        string serialNumberToRemove = MachineInfo.prefix + MachineInfo.sn;
        DeleteMachineProcess(serialNumberToRemove);

    }
    /// <summary>
    /// Removes stored machines whose prefix + SN match and deletes the InfoTypes and Carts objects
    /// carrying that value, then saves and rebuilds. With no machines left, the group filter is
    /// cleared.
    /// </summary>
    public void DeleteMachineProcess(string serialNumberToRemove)
    {
        infoTypes.SN = serialNumberToRemove;
        for (int i = 0; i < MachinesCollection.DownloadedMachines.Count; i++)
        {
            if (MachinesCollection.DownloadedMachines[i].prefix + MachinesCollection.DownloadedMachines[i].sn == serialNumberToRemove)
            {
                MachinesCollection.DownloadedMachines.RemoveAt(i);
                Login.SQLiteManager.db.Delete(infoTypes);
            }

        }
        cartsManager.sn = serialNumberToRemove;
        Login.SQLiteManager.db.Delete(cartsManager);
        SaveData();
        UpdateMainMenuUI();
        if (MachinesCollection.DownloadedMachines.Count == 0)
        {
            DownloadedWantedGroupsList.Clear();
        }
    }
    /// <summary>
    /// Checked every frame: once the saved last-login time is more than 30 days old, the user is
    /// logged out.
    /// </summary>
    private void Update()
    {
        if (CheckIfExceededDays())
        {
            UserPrefrenceManager.transform.GetComponent<UserPreferences>().Logout();
        }
    }
    /// <summary>
    /// A missing file means no limit. The file holds date text parsed with Convert.ToDateTime; a
    /// login 31 days ago gives 31 &gt; 30 and returns true.
    /// </summary>
    private bool CheckIfExceededDays()
    {
        if (File.Exists(Paths.SavePath + "/lastlogin/time"))
        {
            DateTime timeOfLastLogin = Convert.ToDateTime(File.ReadAllText(Paths.SavePath + "/lastlogin/time"));
            if ((DateTime.Now - timeOfLastLogin).TotalDays > 30)
            {
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Serialises the static collection and settings to JSON on the profile, tags it with the
    /// current user and upserts the row; the error text is then cleared.
    /// </summary>
    private void SaveData()
    {
        userProfile.machines = JsonUtility.ToJson(MachinesCollection);
        userProfile.settings = JsonUtility.ToJson(settings);
        userProfile.CWSuser = Token.cwsUser;
        Login.SQLiteManager.InsertUpdate(userProfile);
        ErrorMSG.GetComponent<Text>().text = string.Empty;
    }
    /// <summary>
    /// The target scene is stored on LoadingPage, and the intermediate "loading" scene is loaded by
    /// name.
    /// </summary>
    public void PlayScene(string sceneName)
    {
        LoadingPage.sceneToLoad = sceneName;
        Application.LoadLevel("loading");
    }

    /// <summary>
    /// Shows the stored size of the current machine: its InfoTypes size plus, in ModelMode 1, the
    /// matching 3D model blob, or otherwise its asset bundle. A missing row adds zero.
    /// </summary>
    public IEnumerator GetSize()
    {
        yield return new WaitForSeconds(.2f);
        string sn = MachineInfo.prefix + MachineInfo.sn;
        InfoTypes infoTypes = Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == sn).FirstOrDefault();
        double sizeInformation = 0;
        double sizeSchematics = 0;
        if (infoTypes != null)
        {
            sizeInformation = infoTypes.GetSize();
        }
        if (ModelsManager.ModelMode == 1)
        {
            // The blob is matched by prefix, by the model SN range held in MachineInfo and by the
            // two type strings.
            Blob model = Login.SQLiteManager.db.Table<Blob>().Where(x => x.SNprefix == MachineInfo.prefix && x.SnFrom == MachineInfo.ModelSNFrom && x.SnTo == MachineInfo.ModelSNTo && x.BlobType == "Model3D_PVZ" && x.SNPType == "3dmodel").FirstOrDefault();
            if (model != null)
            {
                sizeSchematics = model.GetSize();
            }
        }
        else
        {
            AssetBundles bundle = Login.SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == MachineInfo.bundleName).FirstOrDefault();
            if (bundle != null)
            {
                sizeSchematics = bundle.GetSize();
            }
        }
        // Bytes become KB, then MB above 1024 KB and GB above 1024 MB, with up to two decimals.
        // Example: 3,145,728 bytes is 3072 KB, which is over 1024, so it shows as "3 MB".
        double total = sizeInformation + sizeSchematics;
        string size = "";
        double sizeKB = total / 1024;
        if (sizeKB > 1024)
        {
            double sizeMB = sizeKB / 1024;
            if (sizeMB <= 1024)
            {
                size = (sizeMB).ToString("#.##") + " MB";
            }
            else
            {
                size = ((sizeMB / 1024)).ToString("#.##") + " GB";
            }
        }
        else
        {
            size = sizeKB.ToString("#.##") + " KB";
        }
        MachinePage.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = size;
    }
}

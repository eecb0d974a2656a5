/*
 * Drives the troubleshooting screen's UI: it toggles panels and the side menu, switches scenes,
 * and builds a warnings list from shared text. Some state is kept in the UI itself: the arrow
 * sprite decides the camera viewport, and SideMenuStatus mirrors the menu object while choosing
 * modelsManager's frame. Initialize must run first to remove the loading canvas and set the
 * matching start state of reversed arrow, offset camera, menu open and frame 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ArabicSupport;


using UnityEngine.Events;


public class UIManager : MonoBehaviour {
   
    public List<GameObject> panels=new List<GameObject>();
    public GameObject slideTab;
    public GameObject ColorsPanel;
    public GameObject SystemsPanel;
    public Button searchButton;
    public Text SearchField;
    bool options;
    /// <summary>
    /// Starts true, matching Plus; CloseAllPanels flips it and CheckSign shows Plus for true, Minus
    /// for false.
    /// </summary>
    bool optionStatus=true;
    float speed=200;
    public Image sign;
    public Sprite Plus;
    public Sprite Minus;
    public GameObject procedure;
    GameObject SelectedButton;
    float startTime;
    float Length;
    public GameObject yellowLine;
    public GameObject manager;
    public Image arrow;
    public Sprite arrowForward;
    public Sprite reverseArrow;
    public GameObject WarningGrid;
    public Text WarningContent;
    public Text WarningTitle;

    public GameObject TroubleshootingMainCamera;
    public GameObject CodesProcedurePage;
    public static bool SideMenuStatus;

    public ModelsManager modelsManager = new ModelsManager();
    public void Initialize() {
        Destroy(GameObject.Find("LoadingCanvas"));
        // show second panel as default panel
        CodesProcedurePage.SetActive(true);
        // Show previous sidebar state
        arrow.sprite = reverseArrow;
        OffOnTroubleshootingCamera2(true);
        SideMenuStatus = true;

        modelsManager.UpdateFrame(1);
    }
    /// <summary>
    /// Flips the panel and leaves procedure with the panel's new active state, e.g. a hidden panel
    /// becomes visible and procedure is shown.
    /// </summary>
    public void ToggleTabs(GameObject panel)
    {
       
        procedure.SetActive(true);

        panel.SetActive(!panel.active);

        if (panel.active)
        {
            procedure.SetActive(true);
        }
        else
        {
            procedure.SetActive(false);
        }
    }
    public void SearchForPart(Text keyword)
    {
        // Only the empty string and a single space are skipped; other whitespace-only text still
        // reaches ErrorsManager.order.
        if (keyword.text!= "" && keyword.text != " ")
        {
           manager.transform.GetComponent<ErrorsManager>().order(keyword.text, null);
        }

    }
    public void CloseAllPanels()
    {
        ColorsPanel.SetActive(false);
        SystemsPanel.SetActive(false);

        optionStatus = !optionStatus;
        CheckSign();
       
    }
    void CheckSign()
    {
        if (optionStatus)
        {
            sign.sprite = Plus;
        }
        else
        {
            sign.sprite = Minus;
        }
    }

    /// <summary>
    /// Sets the static LoadingPage.sceneToLoad before switching to the scene named loading, so the
    /// target is in place when that scene starts.
    /// </summary>
    public void PlayScene(string sceneName) {
        LoadingPage.sceneToLoad = sceneName;
        Application.LoadLevel("loading");
    }
    void Update()
    {
        // go back to the main scene if back button pressed
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape)) {

            Application.LoadLevel("main");
        }
    }

    IEnumerator ShowTheErrorPanel() {
        yield return new WaitForSeconds(1);
        slideTab.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke();
    }
    public void ShowSensorData(GameObject sensorPanel) {
        sensorPanel.SetActive(!sensorPanel.active);
    }
    public void YellowLineAnimation(GameObject btn) {
            SelectedButton = btn;
            StopCoroutine(MovingYellowLine());
            startTime = Time.time;
            yellowLine.transform.position = btn.transform.position;
    }
    /// <summary>
    /// Moves only the yellow line's x toward SelectedButton, one step per frame, until the anchored
    /// x values are exactly equal; y is kept. fracJourney is elapsed time × speed / Length, e.g.
    /// 0.5 s at speed 200 covers 100 units. Each Lerp starts from the current position, so the line
    /// eases in and lands on the target once the fraction reaches 1.
    /// </summary>
    IEnumerator MovingYellowLine() {
        while (yellowLine.transform.GetComponent<RectTransform>().anchoredPosition.x != SelectedButton.transform.GetComponent<RectTransform>().anchoredPosition.x) {

            float distCovered = (Time.time - startTime) * speed;// distance covered from start 
            float journeyLength = Length;
            float fracJourney = distCovered / journeyLength;

            yellowLine.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(yellowLine.transform.GetComponent<RectTransform>().anchoredPosition,
                new Vector2(SelectedButton.transform.GetComponent<RectTransform>().anchoredPosition.x,
                        yellowLine.transform.GetComponent<RectTransform>().anchoredPosition.y), fracJourney);
            yield return null;
        }
    }
    /// <summary>
    /// Publishes the object's new state in SideMenuStatus and passes frame 1 to modelsManager when
    /// it is shown, 2 when it is hidden.
    /// </summary>
    public void ToggleActive(GameObject obj)
    {
        obj.SetActive(!obj.active);
        SideMenuStatus = obj.active;
        if (obj.active)
        {
            modelsManager.UpdateFrame(1);
        }
        else
        {
            modelsManager.UpdateFrame(2);
        }
    }
    public void CleanFields(GameObject header)
    {
        for (int i = 0; i < header.transform.childCount; i++)
        {
            if (header.transform.GetChild(i).GetComponent<InputField>())
            {
                header.transform.GetChild(i).GetComponent<InputField>().text = "";
            }
        }
    }
    public void CheckArrowDirection()
    {
        // The arrow sprite is the state: reverseArrow goes with the offset viewport, so this swaps
        // both together.
        if (arrow.sprite==reverseArrow)
        {
            arrow.sprite = arrowForward;
            OffOnTroubleshootingCamera2(false);
        }
        else
        {
            arrow.sprite = reverseArrow;
            OffOnTroubleshootingCamera2(true);
        }
    }
    void OffOnTroubleshootingCamera2(bool flag)
    {
        if (flag)
        {
            // Viewport rect in normalized screen units: x 0.55 starts the camera at 55% of the
            // screen width, while 0 restores the full width.
            TroubleshootingMainCamera.transform.GetComponent<Camera>().rect = new Rect(0.55f, 0, 1, 1);
        }
        else
        {
            TroubleshootingMainCamera.transform.GetComponent < Camera > ().rect = new Rect(0f,0, 1, 1);
        }
    }
    public void BackToProductPage()
    {
        MachinesManagerModule.GoToProductPage = true;
    }
    public void ShowWarningsList()
    {


        // The container holds only its template row until the first fill, so rows are built once
        // and later calls just show the grid again.
        if (WarningGrid.transform.GetChild(1).GetChild(0).childCount==1 &&
            ((MachinesManagerModule.WarningsTitles.text != ""))  && (MachinesManagerModule.WarningsStrings.text != ""))
        {

            string TitlesString = MachinesManagerModule.WarningsTitles.text;

            string StringsString = MachinesManagerModule.WarningsStrings.text;
            ErrorsParser Titles = new ErrorsParser();
            ErrorsParser Strings = new ErrorsParser();
            
            // titleRows and contentRows are read by the same index, so the two texts must line up
            // row by row; row 0 is skipped by the loop.
            List<Dictionary<string, string>> titleRows = Titles.GetLevel(TitlesString, 11);

            List<Dictionary<string, string>> contentRows = Strings.GetLevel(StringsString, 11);
            for (int i = 1; i < titleRows.Count; i++)
            {
                string title;
                string content;

                // Settings hold a zero-based language and the columns are one-based, e.g. Language
                // 1 reads Col2.
                int languageNumber = MachinesManagerModule.settings.Language + 1;

                titleRows[i].TryGetValue("Col" + languageNumber, out title);
                contentRows[i].TryGetValue("Col" + languageNumber, out content);


                GameObject group = Instantiate(WarningGrid.transform.GetChild(1).GetChild(0).GetChild(0).gameObject) as GameObject;
                group.transform.SetParent(WarningGrid.transform.GetChild(1).GetChild(0).transform);
                group.transform.localScale = WarningGrid.transform.GetChild(1).GetChild(0).GetChild(0).localScale;

                // Column 2 text goes through ArabicFixer so Unity's Text can show joined
                // right-to-left letters.
                if (languageNumber == 2)
                {
                    title = ArabicFixer.Fix(title, false, false);
                    content = ArabicFixer.Fix(content, false, false);
                }

                group.transform.GetChild(0).GetComponent<Text>().text = title;
                // title and content are declared inside the loop, so each listener captures its
                // own row's pair rather than the last one.
                group.transform.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ShowWarningsMessage(title, content);
                });

                group.SetActive(true);
            }
        }
        
        WarningGrid.SetActive(true);
    }
    public void ShowWarningsMessage(string title,string content)
    {
        WarningTitle.text = title;
        WarningContent.text = content;
        WarningGrid.SetActive(false);
        WarningTitle.transform.parent.gameObject.SetActive(true);
    }
}

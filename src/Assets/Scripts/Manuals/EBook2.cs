/*
 * Lets the user browse a machine's manuals, stored as JSON in the local database, and open an
 * information element's HTML. ChooseTheSection looks up the serial's record. StartProcess parses
 * it and picks one of two browsers. In the level-driven one, GetManualNames parses the XML for the
 * current level and ShowData fills grids[level] and advances level. In the full-media one,
 * FullMediaEBook merges documents by title and ShowData2 redraws a single grid per mode. Row
 * clicks push the chosen text onto choosed before the next page is built, BackFunction pops it,
 * and both paths end by fetching the IE row and handing it to the HTML viewer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using SimpleFileBrowser;
using UnityEngine.Networking;


using System.Xml;

using SqlCipher4Unity3D;

public class EBook2 : MonoBehaviour 
{
    public GameObject loadingIcon;
    private WWW y;
    private List<List<Dictionary<string, string>>> tempList = new List<List<Dictionary<string, string>>>();
    /// <summary>
    /// Body of the last successful GET or POST, exposed through Results.
    /// </summary>
    private string results = "";
    /// <summary>
    /// Selection path built by row clicks: index 0 is the media title (or an empty placeholder when
    /// there is no partManual list), 1 the document title and 2 the section name. Levels 2 and 3
    /// read these by index, so the placeholder keeps the positions aligned.
    /// </summary>
    public List<string> choosed = new List<string>();
    /// <summary>
    /// One grid per navigation level. In each, child 0 is the container, and that container's child
    /// 0 is the template row that is cloned and never destroyed, so every clearing loop starts at
    /// index 1. ShowData2 uses only grids[0].
    /// </summary>
    public List<GameObject> grids = new List<GameObject>();
    public GameObject backButton;
    public GameObject backButton2;
    private bool loading = false;
    private string savePath = "";
    private string path = "";
    private string xmlData = "";
    private string SectionName = "";
    /// <summary>
    /// Link of the latest row at levels 0 and 3. At other levels it keeps its last value and is
    /// still written into each row's second text.
    /// </summary>
    private string mediaUrl = "";
    /// <summary>
    /// XML of the manual being browsed. It is left unchanged while level is 4, so the level 1 to 3
    /// buttons keep reading the same document.
    /// </summary>
    private string mainXMLContent = "";
    /// <summary>
    /// Depth of the next page to build. ShowData increments it after filling grids[level], so while
    /// a page is shown, level is one past that page's grid index, which BackFunction relies on.
    /// </summary>
    public int level = 0;
    private Dictionary<string, string> obj;
    private string firstMainManualChooosed = "";

    public Text Title;
    /// <summary>
    /// Parsed record: mainContent[0] holds the index XML, and in the level-driven path
    /// mainContent[i + 1] holds the XML of the i-th partManual row.
    /// </summary>
    private ManualsDB ebook = new ManualsDB();
    private string selectedSection = "";
    private string selectedSN = "";
    private InfoTypes infoTypes = new InfoTypes();
    public Image SidePanel;

    /// <summary>
    /// Rows for the page being built, one dictionary per XML element, keyed by the child element
    /// names read at that level; cleared at the start of each GetManualNames call.
    /// </summary>
    private List<Dictionary<string, string>> levels = new List<Dictionary<string, string>>();


    public GameObject Manager;


    public string Results
    {
        get
        {
            return results;
        }
    }


    public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();
    public HTMLViewer htmlViewer = new HTMLViewer();

    /// <summary>
    /// Last opened item: a media title when a level-0 row is clicked, or the IE number when level 4
    /// opens HTML.
    /// </summary>
    private string MediaOpened = "";

    
    /// <summary>
    /// Clears the remembered serial and section so the next ChooseTheSection call rebuilds even for
    /// the same section, and removes every cloned row while keeping each grid's template.
    /// </summary>
    public void Reset()
    {        
        selectedSN = "";
        selectedSection = "";
        level = 0;

        for (int i = 0; i < grids.Count; i++)
        {
            for (int j = 1; j < grids[i].transform.GetChild(0).childCount; j++)
            {
                Destroy(grids[i].transform.GetChild(0).GetChild(j).gameObject);

            }
        }
    }


    /// <summary>
    /// Starts a request with the given headers and returns it at once. results and onComplete are
    /// updated later by WaitForRequest, and only if the request succeeds.
    /// </summary>
    public WWW GET(string url, Action onComplete, byte[] rawData, Dictionary<string, string> headers)
    {
        var www = new WWW(url, null, headers);
        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }

    /// <summary>
    /// Sends each dictionary pair as a form field; completion is handled the same way as in GET.
    /// </summary>
    public WWW POST(string url, Dictionary<string, string> post, Action onComplete)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> post_arg in post)
        {
            form.AddField(post_arg.Key, post_arg.Value);
        }
        WWW www = new WWW(url, form);

        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }

    /// <summary>
    /// Waits for the request to finish. On error, neither results nor the callback is touched, so
    /// callers get no failure signal.
    /// </summary>
    private IEnumerator WaitForRequest(WWW www, Action onComplete)
    {
        yield return www;
        // check for errors
        if (www.error == null)
        {
            results = www.text;
            onComplete();
        }
    }

    /// <summary>
    /// Entry point for a section button. Reopening the same section of the same machine does
    /// nothing, so the current navigation is kept. Any other choice resets level, the grids and
    /// choosed, and rebuilds from the stored record.
    /// </summary>
    public void ChooseTheSection(string sectionName)
    {
        
        Manager.transform.GetComponent<MachinesUIModule>().ChangeRotation(false);

        if (this.selectedSN + this.selectedSection != MachineInfo.prefix + MachineInfo.sn + sectionName)
        {
            string serialToDownload = "";
            this.selectedSN = MachineInfo.prefix + MachineInfo.sn;
            this.selectedSection = sectionName;
            serialToDownload = MachineInfo.prefix + MachineInfo.sn;

            // Looks up the stored record for this serial. If none exists, StartProcess gets null
            // and nothing is drawn.
            infoTypes = Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == serialToDownload).FirstOrDefault();

            // The two internal section keys get fixed display texts before translation; any other
            // key is translated as it is.
            if (sectionName == "SystemOperations")
            {                
                Title.text = Manager.transform.GetComponent<LanguagesManager>().
                    TranslateText("System Operation", 0, MachinesManagerModule.settings.Language);
            }
            else if (sectionName == "TestAndAdjust")
            {
                Title.text = Manager.transform.GetComponent<LanguagesManager>().
                    TranslateText("Test and Adjust", 0, MachinesManagerModule.settings.Language);
            }            
            else
            {
                Title.text = Manager.transform.GetComponent<LanguagesManager>().
                    TranslateText(sectionName, 0, MachinesManagerModule.settings.Language);
            }

            level = 0;
            // Keeps the translated title, which is later passed to the HTML viewer as the section
            // name.
            SectionName = Title.text;

            // Removes the rows of the previously shown section; index 0 is the template and stays.
            for (int i = 0; i < grids.Count; i++)
            {
                for (int j = 1; j < grids[i].transform.GetChild(0).childCount; j++)
                {
                    Destroy(grids[i].transform.GetChild(0).GetChild(j).gameObject);
                }
            }

            choosed.Clear();

            // Passes the section's stored JSON, or null when the serial has no record.
            StartProcess(infoTypes != null ? infoTypes.GetValue(serialToDownload, sectionName) : null);
        }
    }

    /// <summary>
    /// Parses the JSON record and starts the matching browser; null data leaves the grids empty.
    /// </summary>
    private void StartProcess(string data)
    {
        savePath = Paths.SavePath;
        path = Paths.ReadPath;
        string resultsData = data;
                
        // Turns the escaped superscript-registered markup into the ® character before JSON
        // parsing.
        if (resultsData != null && resultsData.Contains("&lt;SUP&gt;&amp;reg;&lt;/SUP&gt;"))
        {
            resultsData = resultsData.Replace("&lt;SUP&gt;&amp;reg;&lt;/SUP&gt;", "®");
        }
        

        if (resultsData != null)
        {            
            ebook = JsonUtility.FromJson<ManualsDB>(resultsData);            

            // The first content entry decides the browser. A <FullMedia> marker selects the merged
            // single-grid view driven by backButton2; otherwise the level-driven view with
            // backButton is used, and the other back button is hidden.
            if (ebook.mainContent[0].Contains("<FullMedia>") )
            {
                backButton.SetActive(false);
                FullMediaEBook(ebook.mainContent[0], "");                
            }
            else
            {
                backButton2.SetActive(false);
                GetManualNames(ebook.mainContent[0], "");
            }
        }
    }

    private void stopLoading()
    {
        loading = false;
        loadingIcon.SetActive(false);
    }

    /// <summary>
    /// While loading is set, shows the spinner and turns its first child 200 degrees per second
    /// about Z. Escape closes the e-book viewer on any frame it is pressed.
    /// </summary>
    private void Update()
    {
        if (loading == true)
        {
            loadingIcon.SetActive(true);
            loadingIcon.transform.GetChild(0).transform.Rotate(0f, 0f, Time.deltaTime * 200);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            htmlViewer.CloseEbook();
        }
    }

    /// <summary>
    /// Steps back one page. level - 1 is the grid on screen, so it is emptied and hidden, level
    /// drops, and the previous grid is shown again. Example: on the section page level is 3, so
    /// grid 2 is cleared and grid 1 is shown with level 2. The last choosed entry is removed so the
    /// indices keep matching the depth.
    /// </summary>
    public void BackFunction()
    {
        
        // GetComponentsInChildren returns the container's own Transform first, so the loop starts
        // at 1.
        Transform[] theElements = grids[level - 1].transform.GetChild(0).GetComponentsInChildren<Transform>();
        for (int i = 1; i < theElements.Length; i++)
        {
            Destroy(theElements[i].gameObject);
        }
        grids[level - 1].SetActive(false);
        level--;
        grids[level - 1].SetActive(true);

        // && binds tighter than ||. With more than one content entry the button shows from level
        // 2; with exactly one it shows only from level 3. For example, Count 3 and level 2 shows
        // it, while Count 1 and level 2 hides it.
        if (ebook.mainContent.Count > 1 && level > 1 || ebook.mainContent.Count == 1 && level > 2)
        {
            backButton.SetActive(true);
        }
        else
        {
            backButton.SetActive(false);
        }
        choosed.RemoveAt(choosed.Count - 1);
    }

    /// <summary>
    /// Builds the page for the current level from XML, or at level 4 opens an item. Level 0 reads
    /// partManual entries, level 1 document titles, level 2 the section names of document
    /// choosed[1], and level 3 the information elements of section choosed[2]. Each list page ends
    /// in ShowData, which advances level. The ebook argument is XML below level 4 and an IE number
    /// at level 4.
    /// </summary>
    public void GetManualNames(string ebook, string title)
    {
        XmlDocument xmlDoc = new XmlDocument();

        // At level 4 the argument is an IE number rather than XML, so nothing is parsed and
        // mainXMLContent keeps the manual.
        if (level != 4)
        {
            mainXMLContent = ebook;
            xmlDoc.LoadXml(mainXMLContent);
        }

        levels.Clear();


        if (level == 0)
        {
            // Media index: each partManual becomes a row keyed by mediaTitle, together with its
            // link. Each child name is expected once per element, since Dictionary.Add throws on a
            // repeated key.
            XmlNodeList elemList2 = xmlDoc.GetElementsByTagName("partManual");

            foreach (XmlNode childs in elemList2)
            {
                XmlNodeList subChild = childs.ChildNodes;
                obj = new Dictionary<string, string>();
                foreach (XmlNode child in subChild)
                {
                    if (child.Name == "link")
                    {
                        obj.Add("link", child.InnerText);
                    }
                    if (child.Name == "mediaNumber")
                    {
                        obj.Add("mediaNumber", child.InnerText);
                    }
                    if (child.Name == "mediaTitle")
                    {
                        obj.Add("mediaTitle", child.InnerText);
                    }
                }

                levels.Add(obj);
            }
            // Without partManual entries the media page is skipped. Level jumps to 1, and an empty
            // placeholder is pushed so that choosed[1] still means the document title.
            if (elemList2.Count > 0)
            {
                ShowData("mediaTitle");
            }
            else
            {
                level = 1;
                
                mainXMLContent = ebook;
                choose("");
                XmlNodeList elemList = xmlDoc.GetElementsByTagName("document");
                foreach (XmlNode childs in elemList)
                {
                    XmlNodeList subChild = childs.ChildNodes;
                    obj = new Dictionary<string, string>();
                    foreach (XmlNode child in subChild)
                    {
                        if (child.Name == "title")
                        {
                            obj.Add("title", child.InnerText);
                        }
                    }

                    levels.Add(obj);
                }
                ShowData("title");
            }
        }
        else if (level == 1)
        {
            // Document titles of the manual picked on the media page, one row per document
            // element.
            XmlNodeList elemList = xmlDoc.GetElementsByTagName("document");
            foreach (XmlNode childs in elemList)
            {
                XmlNodeList subChild = childs.ChildNodes;
                obj = new Dictionary<string, string>();
                foreach (XmlNode child in subChild)
                {
                    if (child.Name == "title")
                    {
                        obj.Add("title", child.InnerText);
                    }
                }

                levels.Add(obj);
            }
            ShowData("title");
        }
        else if (level == 2)
        {

            // Finds the document whose title matches the chosen one and lists the section names
            // found under its later sibling elements.
            XmlNodeList elemList = xmlDoc.GetElementsByTagName("document");
            foreach (XmlNode childs in elemList)
            {
                XmlNodeList subChild = childs.ChildNodes;
                // ok is reset by every title child and stays set for the siblings after a matching
                // one. The title's own text node yields an empty dictionary, which the Count check
                // drops.
                bool ok = false;
                foreach (XmlNode child in subChild)
                {
                    if (child.Name == "title")
                    {
                        // At level 2 this reads choosed[1], the chosen document title.
                        if (child.InnerText == choosed[level - 1])
                        {
                            ok = true;
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                    if (ok == true)
                    {
                        foreach (XmlNode conta in child.ChildNodes)
                        {
                            XmlNodeList subChild2 = conta.ChildNodes;
                            obj = new Dictionary<string, string>();
                            foreach (XmlNode child2 in subChild2)
                            {
                                if (child2.Name == "sectionName")
                                {
                                    obj.Add("sectionName", child2.InnerText);
                                }
                            }
                            if (obj.Count != 0)
                            {
                                levels.Add(obj);
                            }
                        }
                    }
                }
            }
            ShowData("sectionName");
        }
        else if (level == 3)
        {
            // Same document match as at level 2, then the section named choosed[2]; only that
            // section's informationElements become rows.
            XmlNodeList elemList = xmlDoc.GetElementsByTagName("document");
            foreach (XmlNode childs in elemList)
            {
                XmlNodeList subChild = childs.ChildNodes;
                bool ok = false;
                foreach (XmlNode child in subChild)
                {
                    if (child.Name == "title")
                    {
                        if (child.InnerText == choosed[1])
                        {
                            ok = true;
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                    if (ok == true)
                    {
                        foreach (XmlNode conta in child.ChildNodes)
                        {
                            // Set by each sectionName child, so an informationElements node counts
                            // only when it follows the matching name within the same section.
                            bool sectionChosen = false;
                            foreach (XmlNode conta2 in conta.ChildNodes)
                            {
                                if (conta2.Name == "sectionName")
                                {
                                    if (conta2.InnerText == choosed[2])
                                    {
                                        sectionChosen = true;
                                    }
                                    else
                                    {
                                        sectionChosen = false;
                                    }
                                }
                                else if (conta2.Name == "informationElements" && sectionChosen == true)
                                {
                                    foreach (XmlNode conta3 in conta2.ChildNodes)
                                    {
                                        XmlNodeList subChild2 = conta3.ChildNodes;
                                        obj = new Dictionary<string, string>();
                                        bool hasLink = false;
                                        bool otherLevel = false;
                                        foreach (XmlNode child2 in subChild2)
                                        {
                                            if (child2.Name == "title")
                                            {
                                                obj.Add("title", child2.InnerText);
                                            }
                                            else if (child2.Name == "levelDescription" && sectionChosen == true)
                                            {
                                                obj.Add("levelDescription", child2.InnerText);
                                            }
                                            else if (child2.Name == "publishedDate" && sectionChosen == true)
                                            {
                                                obj.Add("publishedDate", child2.InnerText);
                                            }
                                            else if (child2.Name == "levelId" && sectionChosen == true)
                                            {
                                                obj.Add("levelId", child2.InnerText);
                                                // levelId values other than 1 and -1 mark the
                                                // element as belonging to another level, which
                                                // excludes it below.
                                                if (child2.InnerText != "1" && child2.InnerText != "-1")
                                                {
                                                    otherLevel = true;
                                                }
                                            }
                                            // hasLink follows the last link child of the element,
                                            // and only elements with a link can become rows.
                                            if (child2.Name == "link" && sectionChosen == true)
                                            {
                                                obj.Add("link", child2.InnerText);
                                                hasLink = true;
                                            }
                                            else if (child2.Name == "link")
                                            {
                                                hasLink = false;
                                            }
                                        }

                                        string tempTtitle = "";
                                        bool foundIt = false;

                                        // Skips elements whose title is already listed. For
                                        // example, two elements titled X in the chosen section
                                        // give one row, the first one.
                                        obj.TryGetValue("title", out tempTtitle);

                                        for (int i = 0; i < levels.Count; i++)
                                        {
                                            string where = "";

                                            levels[i].TryGetValue("title", out where);

                                            if (tempTtitle == where)
                                            {
                                                foundIt = true;
                                            }
                                        }

                                        // A row needs content, a link, a levelId of 1 or -1 (or
                                        // none) and an unseen title. The single & still evaluates
                                        // both of its operands, which has no side effect here.
                                        if (obj.Count != 0 & hasLink == true && otherLevel == false && foundIt == false)
                                        {                                            
                                            levels.Add(obj);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            ShowData("title");
        }
        else if (level == 4)
        {
            // Level 4 records the IE number, fetches its stored row and shows it under the row's
            // title. It reports the view as section:type-prefixserial:title (number); for example,
            // TestAndAdjust, type T, prefix AB, serial 1, title Check and IE 99 give
            // TestAndAdjust:T-AB1:Check (99). Level is not changed here.
            MediaOpenedFunc(ebook);

            // Passes the matching row converted with Convert.ToString as the HTML data.
            string data = Convert.ToString(Login.SQLiteManager.db.Table<IE>().Where(x => x.ieNumber == ebook).FirstOrDefault());

            htmlViewer.ShowTheHTMLContent(data, title, ebook, "", SectionName);

            googleAnalytics.GoogleAnalyticsEvent(selectedSection + ":" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + title + " (" + ebook + ")");
        }
    }

    private void MediaOpenedFunc(string mediaName)
    {
        MediaOpened = mediaName;
    }

    /// <summary>
    /// Appends a clicked row's text to the selection path. Unity runs a button's listeners in the
    /// order they were added, so this runs before the next page is built.
    /// </summary>
    private void choose(string sectioName)
    {
        choosed.Add(sectioName);
    }

    /// <summary>
    /// Fills grids[level] with one cloned template row per entry of levels, showing the value under
    /// the given key. It wires each row's click to the next step, then increments level. A name
    /// already added during this call is not added again.
    /// </summary>
    private void ShowData(string title)
    {
        List<string> temp = new List<string>();
        string sectionName = "";
        string mediaNumber = "";

        // Only the grid for this level stays visible.
        for (int i = 0; i < grids.Count; i++)
        {
            if (i == level)
            {
                grids[i].gameObject.SetActive(true);
            }
            else
            {
                grids[i].gameObject.SetActive(false);
            }
        }

        Debug.Log(grids[level].transform.GetChild(0).childCount);

        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].TryGetValue(title, out sectionName);

            if (level == 0 || level == 3)
            {
                levels[i].TryGetValue("link", out mediaNumber);
                mediaUrl = mediaNumber;
            }
            bool itsIntheList = false;

            // The name check runs only when the grid has rows beyond the template, so the first
            // row is always added; later rows are compared with the names added so far.
            for (int k = 1; k < grids[level].transform.GetChild(0).childCount; k++)
            {
                if (temp.Contains(sectionName))
                {
                    itsIntheList = true;
                    break;
                }
            }

            if (itsIntheList == false)
            {
                GameObject m = grids[level].transform.GetChild(0).GetChild(0).gameObject;
                GameObject tempLine = Instantiate(m);

                // The clone goes under the same container at the template's scale and position.
                // Text child 0 shows the name and child 1 the link.
                tempLine.transform.parent = grids[level].transform.GetChild(0);
                tempLine.transform.localScale = m.transform.localScale;
                tempLine.transform.position = m.transform.position;
                tempLine.transform.GetChild(0).GetComponent<Text>().text = sectionName;
                tempLine.transform.GetChild(1).GetComponent<Text>().text = mediaUrl;
                temp.Add(sectionName);

                // Below level 3 a click records the row's text in choosed. At level 3 it doesn't,
                // because the next step opens content instead of another page.
                if (level < 3)
                {
                    tempLine.transform.GetComponent<Button>().onClick.AddListener(() => choose(tempLine.transform.GetChild(0).GetComponent<Text>().text));
                }

                if (level != 3)
                {
                    // At level 0 each row opens its own manual XML, mainContent[i + 1], copied now
                    // so each closure keeps its own value. i counts the entries of levels,
                    // including skipped duplicates, so it stays aligned with mainContent. Example:
                    // the second partManual (i = 1) opens mainContent[2].
                    if (level == 0)
                    {
                        string tempXML = ebook.mainContent[i + 1];
                        tempLine.transform.GetComponent<Button>().onClick.AddListener(() => GetManualNames(tempXML, sectionName));
                    }
                    else
                    {
                        // Levels 1 and 2 re-read the current manual; the field is read at click
                        // time.
                        tempLine.transform.GetComponent<Button>().onClick.AddListener(() => GetManualNames(mainXMLContent, sectionName));
                    }
                }
                if (level == 3)
                {
                    // Copied per row so each closure keeps its own title. The /ie/ segment of the
                    // link becomes the IE number used at level 4.
                    string mySectionName = sectionName;
                    string htmlName = FilterTheManualName(tempLine.transform.GetChild(1).GetComponent<Text>().text);
                    tempLine.transform.GetComponent<Button>().onClick.AddListener(() => GetManualNames(htmlName,
                            mySectionName));
                }
                // Also records the clicked media title as the opened item, after the row's other
                // listeners have run.
                if (level == 0)
                {
                    tempLine.transform.GetComponent<Button>().onClick.
                        AddListener(() => MediaOpenedFunc(tempLine.transform.GetChild(0).GetComponent<Text>().text));
                }
                tempLine.SetActive(true);
            }
        }

        // Level now points past the grid just shown, which BackFunction and the next
        // GetManualNames call depend on.
        level++;
        if (ebook.mainContent.Count > 1 && level > 1 || ebook.mainContent.Count == 1 && level > 2)
        {
            backButton.SetActive(true);
        }
        else
        {
            backButton.SetActive(false);
        }

        stopLoading();
    }

    /// <summary>
    /// Browser for &lt;FullMedia&gt; records. It turns every document into a media item with
    /// sections and information elements, merges documents that share a media title, then shows the
    /// media list.
    /// </summary>
    public void FullMediaEBook(string ebook, string title)
    {
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(ebook);

        XmlNodeList elemList = xmlDoc.GetElementsByTagName("document");

        List<FullMediaItem> EbookList = new List<FullMediaItem>();

        foreach (XmlNode childs in elemList)
        {
            FullMediaItem mediaitem = new FullMediaItem();

            foreach (XmlNode child in childs.ChildNodes)
            {
                if (child.Name == "mediaTitle")
                {
                    mediaitem.title = child.InnerText;
                }
                if (child.Name == "mediaNumber")
                {
                    mediaitem.mediaNumber = child.InnerText;
                }

                if (child.Name == "sections")
                {
                    foreach (XmlNode conta in child.ChildNodes)
                    {
                        // A SectionItem is added for every child of sections, but only section
                        // children fill it.
                        SectionItem sectionItem = new SectionItem();

                        if (conta.Name == "section")
                        {
                            foreach (XmlNode sect in conta.ChildNodes)
                            {
                                if (sect.Name == "sectionName")
                                {
                                    sectionItem.sectionName = sect.InnerText;
                                }
                                else if (sect.Name == "informationElements")
                                {
                                    foreach (XmlNode info in sect.ChildNodes)
                                    {
                                        if (info.Name == "informationElement")
                                        {
                                            InformationElement informationElement = new InformationElement();

                                            foreach (XmlNode myinfo in info.ChildNodes)
                                            {

                                                if (myinfo.Name == "title")
                                                {
                                                    informationElement.title = myinfo.InnerText;
                                                }
                                                else if (myinfo.Name == "ieControlNo")
                                                {
                                                    // The IE number comes from ieControlNo and later
                                                    // selects the stored IE row.
                                                    informationElement.ieNumber = myinfo.InnerText;
                                                }
                                                else if (myinfo.Name == "publishedDate")
                                                {
                                                    informationElement.date = myinfo.InnerText;
                                                }
                                            }

                                            sectionItem.childs.Add(informationElement);
                                        }
                                    }
                                }
                            }
                        }
                        mediaitem.childs.Add(sectionItem);
                    }
                }
            }
            // Merges into an already listed item with the same title: sections with a matching
            // name get the new elements appended, and unmatched sections are added. Example: two
            // documents titled A, the first with section S1 and the second with S1 and S2, give
            // one A whose S1 holds both sets of elements, plus S2.
            bool found = false;
            for (int i = 0; i < EbookList.Count; i++)
            {
                if (EbookList[i].title == mediaitem.title)
                {
                    found = true;
                    for (int j = 0; j < mediaitem.childs.Count; j++)
                    {                        
                        bool isSection = false;
                        for (int k = 0; k < EbookList[i].childs.Count; k++)
                        {
                            if (EbookList[i].childs[k].sectionName == mediaitem.childs[j].sectionName)
                            {
                                for (int z = 0; z < mediaitem.childs[j].childs.Count; z++)
                                {
                                    EbookList[i].childs[k].childs.Add(mediaitem.childs[j].childs[z]);
                                }
                            }
                            if (mediaitem.childs[j].sectionName == EbookList[i].childs[k].sectionName)
                            {
                                isSection = true;
                            }
                        }

                        if (isSection == false)                        
                        {
                            EbookList[i].childs.Add(mediaitem.childs[j]);
                        }
                    }

                }
            }
            
            // A title seen for the first time becomes a new list entry.
            if (found == false)
            {
                EbookList.Add(mediaitem);
            }
        }

        ShowData2(EbookList, 0);
    }

    /// <summary>
    /// Redraws grids[0] for one mode of the merged view: 0 lists media, 1 the sections of
    /// MediaIndex, 2 the elements of SectionIndex as title (date), and 3 opens element
    /// InfoElementIndex. Each row click calls this method again with the next mode and indices, and
    /// backButton2 is rewired to the previous mode.
    /// </summary>
    private void ShowData2(List<FullMediaItem> EbookList, int ModeNum,
        int MediaIndex = 0, int SectionIndex = 0, int InfoElementIndex = 0)
    {
        // Mode 3 keeps the current list and back action beneath the HTML view. Every other mode
        // drops the old back listener, so only one is active, and clears the rows except the
        // template.
        if (ModeNum != 3)
        {
            backButton2.transform.GetComponent<Button>().onClick.RemoveAllListeners();
            for (int j = 1; j < grids[0].transform.GetChild(0).childCount; j++)
            {
                Destroy(grids[0].transform.GetChild(0).GetChild(j).gameObject);
            }
        }
        if (ModeNum == 0)
        {
            for (int i = 0; i < EbookList.Count; i++)
            {
                GameObject m = grids[0].transform.GetChild(0).GetChild(0).gameObject;
                GameObject tempLine = Instantiate(m);

                tempLine.transform.parent = grids[0].transform.GetChild(0);
                tempLine.transform.localScale = m.transform.localScale;
                tempLine.transform.position = m.transform.position;

                // &middot; entities are shown as dots in the row text of every list mode.
                tempLine.transform.GetChild(0).GetComponent<Text>().text = EbookList[i].title.Replace("&middot;", ".");
                // The for variable is shared by all iterations, so each row's index is copied
                // before the closure captures it.
                int mediaIndex = i;
                tempLine.transform.GetComponent<Button>().onClick.AddListener(() => ShowData2(EbookList, 1, mediaIndex));
                tempLine.SetActive(true);
            }

            // The media list is the top level, so there is no back action.
            backButton2.SetActive(false);
        }
        else if (ModeNum == 1)
        {
            for (int i = 0; i < EbookList[MediaIndex].childs.Count; i++)
            {
                GameObject m = grids[0].transform.GetChild(0).GetChild(0).gameObject;
                GameObject tempLine = Instantiate(m);

                tempLine.transform.parent = grids[0].transform.GetChild(0);
                tempLine.transform.localScale = m.transform.localScale;
                tempLine.transform.position = m.transform.position;
                tempLine.transform.GetChild(0).GetComponent<Text>().text =
                    EbookList[MediaIndex].childs[i].sectionName.Replace("&middot;", ".");

                int sectionIndex = i;
                tempLine.transform.GetComponent<Button>().onClick.AddListener(() =>
                ShowData2(EbookList, 2, MediaIndex, sectionIndex));
                tempLine.SetActive(true);
            }
            backButton2.SetActive(true);
            // Back from the sections returns to the media list.
            backButton2.transform.GetComponent<Button>().onClick.AddListener(() => ShowData2(EbookList, 0));
        }
        else if (ModeNum == 2)
        {
            for (int i = 0; i < EbookList[MediaIndex].childs[SectionIndex].childs.Count; i++)
            {
                GameObject m = grids[0].transform.GetChild(0).GetChild(0).gameObject;
                GameObject tempLine = Instantiate(m);

                tempLine.transform.parent = grids[0].transform.GetChild(0);
                tempLine.transform.localScale = m.transform.localScale;
                tempLine.transform.position = m.transform.position;

                string tempText = EbookList[MediaIndex].childs[SectionIndex].childs[i].title +
                    " (" + EbookList[MediaIndex].childs[SectionIndex].childs[i].date + ")";

                tempLine.transform.GetChild(0).GetComponent<Text>().text = tempText.Replace("&middot;", ".");
                int infoElementIndex = i;
                tempLine.transform.GetComponent<Button>().onClick.AddListener(()
                    => ShowData2(EbookList, 3, MediaIndex, SectionIndex, infoElementIndex));
                tempLine.SetActive(true);
            }
            backButton2.SetActive(true);
            // Back from the elements returns to the sections of the same media item.
            backButton2.transform.GetComponent<Button>().onClick.AddListener(() => ShowData2(EbookList, 1, MediaIndex));
        }
        else if (ModeNum == 3)
        {
            string ieName = EbookList[MediaIndex].childs[SectionIndex].childs[InfoElementIndex].title;
            string ieNumber = EbookList[MediaIndex].childs[SectionIndex].childs[InfoElementIndex].ieNumber;
            string mediaNumber = EbookList[MediaIndex].mediaNumber;

            // Fetches the stored IE row by number and opens it with the element title, the media
            // number and the translated section title.
            string data = Convert.ToString(Login.SQLiteManager.db.Table<IE>().Where(x => x.ieNumber == ieNumber).FirstOrDefault());

            htmlViewer.ShowTheHTMLContent(data, ieName, ieNumber, mediaNumber, SectionName);
        }
    }

    /// <summary>
    /// Returns the text after /ie/ up to the next slash; for example, a/ie/12345/view gives 12345.
    /// With no /ie/ the result is empty, and the segments of any further /ie/ matches are appended.
    /// </summary>
    private string FilterTheManualName(string link)
    {
        string theFiledManual = "";
        for (int i = 0; i < link.Length; i++)
        {
            if (i + 3 < link.Length && link[i] == '/' && link[i + 1] == 'i' && link[i + 2] == 'e' && link[i + 3] == '/')
            {
                for (int j = i + 4; j < link.Length; j++)
                {
                    if (link[j] == '/')
                    {
                        break;
                    }
                    theFiledManual += link[j];
                }
            }
        }
        return theFiledManual;
    }
}

/// <summary>
/// One media entry of the merged view: its title, media number and sections.
/// </summary>
internal class FullMediaItem
{
    public string title;
    public string mediaNumber;
    public List<SectionItem> childs = new List<SectionItem>();
}

/// <summary>
/// A named section of a media item and its information elements.
/// </summary>
public class SectionItem
{
    public string sectionName;
    public List<InformationElement> childs = new List<InformationElement>();
}

/// <summary>
/// One openable item: display title, IE number read from ieControlNo, and published date shown in
/// brackets.
/// </summary>
public class InformationElement
{
    public string title;
    public string ieNumber;
    public string date;
}

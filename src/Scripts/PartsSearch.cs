/*
 * Runs a parts search for the current machine against the backend and renders the XML responses as
 * lists of result rows. A search runs SearchFunction → GetPartsManuals → GET → WaitForRequest,
 * which stores each response in SubSearches and passes it to ShowOnScreen. ShowOnScreen uses the
 * current mode and the data to pick manuals, main rows, illustration rows or the sub-part detail,
 * and records a level in levelsList. Clicking a manual row or calling subSearchFunction re-enters
 * the same path through RequestData, and OneStepBack replays earlier responses from the two
 * history lists. Detail pages also download their .gif graphics to savePath and build an HTML
 * string pointing at them, while SearchInSIS2 opens the search in the external browser instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.Networking;
using System.IO;
using System;

public class PartsSearch : MonoBehaviour
{
	public Text searchKeyword;
	public GameObject manualPrefab;
	public GameObject partPrefab;
	public GameObject subPartPrefab;
	public GameObject searchButton;
	public GameObject searchField;
	public Text searchTitle;
	public Text searchNumber;
	public GameObject loadingIcon;
	/// <summary>
	/// Mirrors the loading icon's state; while it is true, Update hides the not-found message every
	/// frame.
	/// </summary>
	private bool loadingFlag = false;
	public GameObject noExistMessage;

	/// <summary>
	/// Rows built by mainSearch for the list panel; they are destroyed before a new list is built.
	/// </summary>
	private List<GameObject> oldList = new List<GameObject>();
	/// <summary>
	/// Rows built by SubSearch for the detail panel.
	/// </summary>
	private List<GameObject> subOldList = new List<GameObject>();
	/// <summary>
	/// Height of one part row, read from the prefab in Start.
	/// </summary>
	private float shifting = 0;

	public int mode = 0;
	/*
	 * 0: Manuals & Main Search
	 * 1: Sub Search
	 */

	private string path = "";
	/// <summary>
	/// Directory where downloaded graphics are written, copied from Paths.SavePath in Start, so
	/// Paths.CreatePaths must already have run.
	/// </summary>
	private string savePath = "";

	/// <summary>
	/// Raw XML of each page received through WaitForRequest, newest last; OneStepBack pops it to go
	/// back.
	/// </summary>
	public List<string> SubSearches = new List<string>();
	/// <summary>
	/// Level of each page shown, appended by ShowOnScreen: 1 manuals, 2 main part list, 3
	/// illustration list, 4 sub-part detail.
	/// </summary>
	private List<int> levelsList = new List<int>();

	public GameObject ManualsPanel;
	private bool thereIsManuals = false;
	public GameObject uniWebView;
	public GameObject uniWebViewWin;

	public Image Header;
	public Button closeButton;

	public bool inSearchPanel;
	public bool inSearchPanelMain;
	private bool closePartsPage = false;

	public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();

	public GameObject BackButton;
	/// <summary>
	/// Level of the page currently on screen; OneStepBack uses it to choose the mode to return to.
	/// </summary>
	private int SearchLevel;

	public GameObject Manager;

	public GameObject LoadingPage;

	public GameObject PartNotFound;

	/// <summary>
	/// Opens the keyword search in the external browser for this machine, sending the serial number
	/// built from the prefix plus MachineInfo.sn, or the prefix alone when the keyword is blank.
	/// </summary>
	public IEnumerator SearchInSIS2Coroutine(string Keyword)
	{
		string keyWordToUse = Keyword;
		// Everything from the last "--" onward is dropped, so "ABC--x--y" becomes "ABC--x".
		if (Keyword.Contains("--"))
        {
			keyWordToUse = Keyword.Substring(0, Keyword.LastIndexOf("--"));
		}

		// The loading page shows for at least 0.3 s; on a non-blank keyword it is hidden again
		// before the browser opens.
		LoadingPage.SetActive(true);
		yield return new WaitForSeconds(0.3f);

		// A keyword made only of spaces counts as blank. In that case the serial number and the
		// analytics text both leave out MachineInfo.sn.
		if (keyWordToUse.Replace(" ", "") != string.Empty)
		{
			PartNotFound.SetActive(false);
			LoadingPage.SetActive(false);
			// Sending info to google analytics 
			if (Manager.transform.GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 2)
			{
				// Mode 2 is logged as a parts search and mode 1 as troubleshooting; any other mode
				// sends no event here.
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Parts Search):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + keyWordToUse);
			}
			else if(Manager.transform.GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
            {
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Troubleshooting):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + keyWordToUse);
            }
			// The prefix is cut at its last '-', so "ABC-X" gives "ABC" before the serial number
			// is appended.
			string prefix = MachineInfo.prefix;
			if (prefix.Contains("-"))
				prefix = MachineInfo.prefix.Substring(0, MachineInfo.prefix.LastIndexOf("-"));
			// Escaped so that spaces and symbols in the keyword survive inside the query string.
			keyWordToUse = WWW.EscapeURL(keyWordToUse);
			Application.OpenURL("https://sis2.cat.com/?utm_source=CAT_Technician&utm_medium=Application&utm_campaign=CAT_Technician#/refine?serialNumber="+prefix + MachineInfo.sn + "&keyword=" + keyWordToUse + "&isMedia=false&informationType=5&locked=informationType");
		}
		else
		{
			// Sending info to google analytics 
			if (Manager.transform.GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 2)
			{
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Parts Search):" + MachineInfo.type + "-" + MachineInfo.prefix + ":" + keyWordToUse);
			}
			else if (Manager.transform.GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
			{
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Troubleshooting):" + MachineInfo.type + "-" + MachineInfo.prefix + ":" + keyWordToUse);
			}
			string prefix = MachineInfo.prefix;
			if (prefix.Contains("-"))
				prefix = MachineInfo.prefix.Substring(0, MachineInfo.prefix.LastIndexOf("-"));
			keyWordToUse = WWW.EscapeURL(keyWordToUse);
			Application.OpenURL("https://sis2.cat.com/?utm_source=CAT_Technician&utm_medium=Application&utm_campaign=CAT_Technician#/refine?serialNumber="+prefix + "&keyword=" + keyWordToUse + "&isMedia=false&informationType=5&locked=informationType");
		}

		LoadingPage.SetActive(false);
	}

	public void SearchInSIS2(InputField Keyword)
	{
		StartCoroutine(SearchInSIS2Coroutine(Keyword.text));
	}

	/// <summary>
	/// Starts a fresh in-app search from the keyword field: it resets the panels and history, logs
	/// the search, and sends the backend request whose answer comes back through WaitForRequest.
	/// </summary>
	public void SearchFunction()
	{
		// A new search throws away the back-navigation history.
		SubSearches.Clear();
		Debug.Log(searchKeyword.text);
		// Only the exact strings "" and " " are rejected; other text made only of whitespace is
		// still searched.
		if (searchKeyword.text != "" && searchKeyword.text != " ")
		{
			transform.GetChild(0).gameObject.SetActive(true);
			transform.GetChild(1).gameObject.SetActive(false);
			searchButton.SetActive(true);
			searchField.SetActive(true);
			thePartNotExist(false);
			Loading(true);
			mode = 0;
			// Previous result rows are destroyed before the request is sent.
			if (oldList != null)
			{
				for (int i = 0; i < oldList.Count; i++)
				{
					Destroy(oldList[i]);
				}
			}

			// Keeps the text up to the first "--", so "ABC--x--y" becomes "ABC".
			string keywordToUse = "";
			for(int i = 0; i < searchKeyword.text.Length; i++)
            {
				if (searchKeyword.text[i] == '-' && i + 1 < searchKeyword.text.Length && searchKeyword.text[i + 1] == '-')
					break;
				else
					keywordToUse += searchKeyword.text[i];
			}
			
			// Sending info to google analytics 
			if (Manager.transform.GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 2)
			{
				// Unlike SearchInSIS2Coroutine, every mode other than 2 is logged as
				// troubleshooting.
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Parts Search):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + keywordToUse);
			}
			else
			{
				googleAnalytics.GoogleAnalyticsEvent("SIS PARTS SEARCH (Troubleshooting):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ":" + keywordToUse);
			}
			// The response arrives later in WaitForRequest, which calls ShowOnScreen.
			GetPartsManuals(keywordToUse);



			// ClosePartsSearchPage shows this object again.
			ModelsManager.NormalModelPartSearch.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Caches the static paths and the row height.
	/// </summary>
	void Start()
	{
		path = Paths.ReadPath;
		savePath = Paths.SavePath;
		shifting = partPrefab.transform.GetComponent<RectTransform>().rect.height;
	}

	/// <summary>
	/// Renders one backend response. The page type comes from mode and the XML content, and its
	/// level is appended to levelsList for OneStepBack.
	/// </summary>
	public void ShowOnScreen(string Data)
	{
		// Blank data renders nothing, but the loading state is still cleared.
		if (Data.Trim() != "")
		{
			List<List<Dictionary<string, string>>> tempList = new XmlParser().GetLevel(Data);
			if (mode == 0)
			{
				transform.GetChild(0).gameObject.SetActive(true);
				transform.GetChild(1).gameObject.SetActive(false);
				searchButton.SetActive(true);
				searchField.SetActive(true);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(Data);
				// Any partManual element makes this the manuals page (level 1); otherwise the
				// parts are listed directly (level 2).
				if (doc.GetElementsByTagName("partManual").Count > 0)
				{
					ManualsPanel.SetActive(true);
					thereIsManuals = true;
					ShowTheManuals(tempList, Data);
					SearchLevel = 1;
				}
				else
				{
					ManualsPanel.SetActive(false);
					thereIsManuals = false;
					mainSearch(tempList, Data);
					SearchLevel = 2;
				}
				// These two flags record which panel is open; the detail branch below sets them
				// the other way round.
				inSearchPanelMain = true;
				inSearchPanel = false;
				levelsList.Add(SearchLevel);
			}
			else
			{
				string serviceability = "";
				// Only the first record is checked, so tempList[0] must hold at least one entry in
				// mode 1. A value of "false" gives the illustration list (level 3); "true" or a
				// missing value gives the detail page (level 4).
				tempList[0][0].TryGetValue("serviceabilityIndicator", out serviceability);
				if (serviceability == "false")
				{
					SearchLevel = 3;
					transform.GetChild(0).gameObject.SetActive(true);
					transform.GetChild(1).gameObject.SetActive(false);
					searchButton.SetActive(true);
					searchField.SetActive(true);
					mainSearch(tempList, Data);
					levelsList.Add(SearchLevel);
				}
				else
				{
					SearchLevel = 4;
					// Detail view: the list panel and search controls are hidden and the second
					// child panel is shown.
					transform.GetChild(0).gameObject.SetActive(false);
					transform.GetChild(1).gameObject.SetActive(true);
					searchButton.SetActive(false);
					searchField.SetActive(false);
					SubSearch(tempList, Data);
					levelsList.Add(SearchLevel);
					inSearchPanel = true;
					inSearchPanelMain = false;
				}
			}
		}

		Loading(false);
	}

	/// <summary>
	/// Rebuilds the list panel's rows, reading the parsed data in mode 0 and the raw XML
	/// illustrations in mode 1.
	/// </summary>
	void mainSearch(List<List<Dictionary<string, string>>> tempList, string Data)
	{
		for (int r = 0; r < oldList.Count; r++)
		{
			Destroy(oldList[r]);
		}

		// Counts how many lists have been built.
		subIndex++;

		oldList.Clear();
		// In mode 1 the rows come from part/separateIllustrations/separateIllustration elements
		// read straight from the XML, not from tempList.
		if (mode == 1)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Data);
			foreach (XmlNode node in doc.GetElementsByTagName("part"))
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					if (child.Name == "separateIllustrations")
					{
						foreach (XmlNode sepillu in child.ChildNodes)
						{
							if (sepillu.Name == "separateIllustration")
							{
								XmlNodeList SepIllList = sepillu.ChildNodes;
								string partName = "";
								string partNumber = "";
								string link = "";
								string caption = "";

								foreach (XmlNode sepillu2 in SepIllList)
								{
									if (sepillu2.Name == "partName")
									{
										partName = sepillu2.InnerText;
									}
									else if (sepillu2.Name == "partNumber")
									{
										partNumber = sepillu2.InnerText;
									}
									else if (sepillu2.Name == "link")
									{
										link = sepillu2.InnerText;
									}
									else if (sepillu2.Name == "caption")
									{
										caption = sepillu2.InnerText;
									}
								}

								// Entries numbered "COMMENT" are skipped. In this branch a missing
								// partNumber element leaves "", so a row is still made with an
								// empty number.
								if (partNumber != "COMMENT" && partNumber != null)
								{
									GameObject indexTemp = Instantiate(partPrefab);
									indexTemp.transform.parent = transform.GetChild(0).GetChild(0);
									indexTemp.transform.localScale = partPrefab.transform.localScale;
									// Markup tags in the caption are replaced by spaces so the
									// label shows plain text.
									caption = caption.Replace("<BR>", " ");
									caption = caption.Replace("<I>", " ");
									caption = caption.Replace("</I>", " ");
									indexTemp.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = caption;
									indexTemp.transform.GetComponent<result>().name = partName;
									// Adds '-' after the third character unless one is already
									// there: "ABC123" becomes "ABC-123", and numbers of three
									// characters or fewer stay unchanged.
									string partnum = "";
									for (int i = 0; i < partNumber.Length; i++)
									{
										partnum += partNumber[i];
										if (i == 2)
										{
											if (partNumber.Length > 3 && partNumber[3] != '-')
											{
												partnum += '-';
											}
										}
									}
									// Here only the caption is written to the row label; the
									// formatted number is kept on the result component.
									indexTemp.transform.GetComponent<result>().number = partnum;
									indexTemp.transform.GetComponent<result>().link = link;
									oldList.Add(indexTemp);
									indexTemp.SetActive(true);
								}
							}
						}
					}
				}
			}
		}
		else
		{
			// A key that is missing leaves its variable null through TryGetValue, so records
			// without partNumber are skipped by the check below.
			for (int i = 0; i < tempList[0].Count; i++)
			{
				string partName = "";
				tempList[0][i].TryGetValue("partName", out partName);

				string partNumber = "";
				tempList[0][i].TryGetValue("partNumber", out partNumber);

				string link = "";
				string sepIll = "";
				tempList[0][i].TryGetValue("separateIllustrations", out sepIll);
				tempList[0][i].TryGetValue("link", out link);
				if (partNumber != "COMMENT" && partNumber != null)
				{
					GameObject indexTemp = Instantiate(partPrefab);

					indexTemp.transform.parent = transform.GetChild(0).GetChild(0);
					indexTemp.transform.localScale = partPrefab.transform.localScale;

					indexTemp.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = partName;
					indexTemp.transform.GetComponent<result>().name = partName;
					// Same hyphen rule as the mode 1 branch.
					string partnum = "";
					for (int j = 0; j < partNumber.Length; j++)
					{
						partnum += partNumber[j];
						if (j == 2)
						{
							if (partNumber.Length > 3 && partNumber[3] != '-')
							{
								partnum += '-';
							}
						}
					}
					indexTemp.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = partnum;
					indexTemp.transform.GetComponent<result>().number = partnum;
					indexTemp.transform.GetComponent<result>().link = link;
					oldList.Add(indexTemp);
					indexTemp.SetActive(true);
				}

			}
		}
		// close loading
		Loading(false);
	}

	/// <summary>
	/// Fills the detail panel with one row per sub-part, keeping number, link, quantity, notes,
	/// reference and serviceability on each row's result component, then starts the graphics
	/// download for the page.
	/// </summary>
	public void SubSearch(List<List<Dictionary<string, string>>> tempList, string Data)
	{
		for (int r = 0; r < subOldList.Count; r++)
		{
			Destroy(subOldList[r]);
		}
		subOldList.Clear();

		for (int i = 0; i < tempList[0].Count; i++)
		{
			string partName = "";
			tempList[0][i].TryGetValue("partName", out partName);

			string partNumber = "";
			tempList[0][i].TryGetValue("partNumber", out partNumber);

			string link = "";
			tempList[0][i].TryGetValue("link", out link);

			string reference = "";
			tempList[0][i].TryGetValue("referenceNumber", out reference);

			string quantity = "";
			tempList[0][i].TryGetValue("quantity", out quantity);

			string comments = "";
			tempList[0][i].TryGetValue("comments", out comments);

			string serviceability = "";
			tempList[0][i].TryGetValue("serviceabilityIndicator", out serviceability);
			// Same skip rule for "COMMENT" and missing numbers as in mainSearch.
			if (partNumber != "COMMENT" && partNumber != null)
			{
				GameObject indexTemp = Instantiate(subPartPrefab);

				indexTemp.transform.parent = transform.GetChild(1).GetChild(0).GetChild(0);
				indexTemp.transform.localScale = subPartPrefab.transform.localScale;

				indexTemp.transform.GetChild(0).GetComponent<Text>().text = partName;

				indexTemp.transform.GetComponent<result>().name = partName;
				// Inserts '-' before the last four characters unless one is already there.
				// "ABC1234" (length 7) gets it after index 2, giving "ABC-1234"; numbers shorter
				// than five characters are unchanged.
				string partnum = "";
				for (int j = 0; j < partNumber.Length; j++)
				{
					partnum += partNumber[j];
					if (j == partNumber.Length - 5)
					{
						if (partNumber[partNumber.Length - 5 + 1] != '-')
						{
							partnum += '-';
						}
					}
				}
				indexTemp.transform.GetChild(1).GetComponent<Text>().text = partnum;

				indexTemp.transform.GetComponent<result>().number = partnum;
				indexTemp.transform.GetComponent<result>().link = link;
				indexTemp.transform.GetComponent<result>().isService = serviceability;
				indexTemp.transform.GetComponent<result>().notes = comments;
				indexTemp.transform.GetComponent<result>().qty = quantity;
				indexTemp.transform.GetComponent<result>().refNumber = reference;

				indexTemp.transform.GetChild(2).GetComponent<Text>().text = comments;
				indexTemp.transform.GetChild(3).GetComponent<InputField>().text = quantity;
				indexTemp.transform.GetChild(4).GetComponent<Text>().text = reference;

				subOldList.Add(indexTemp);
				// Child 5 is shown only when the part is marked serviceable.
				if (serviceability == "true")
				{
					indexTemp.transform.GetChild(5).gameObject.SetActive(true);
				}
				indexTemp.SetActive(true);
			}
		}
		// Collects the .gif links first, then downloads them one after another in a coroutine.
		GetImageLink(Data);
		StartCoroutine(showTheImages());
	}

	/// <summary>
	/// Opens a row's target: it sets the title, clears the detail rows and requests the URL in mode
	/// 1, so ShowOnScreen treats the response as a sub page.
	/// </summary>
	public void subSearchFunction(string url, string titleName, string titleNumber)
	{
		Loading(true);
		searchTitle.text = titleName;
		searchNumber.text = titleNumber;
		if (subOldList != null)
		{
			for (int r = 0; r < subOldList.Count; r++)
			{
				Destroy(subOldList[r]);
			}
		}
		mode = 1;
		RequestData(url);
	}

	/// <summary>
	/// Replaces ImageURLs with the text of every graphics/graphic/link element that contains
	/// ".gif"; other links are ignored.
	/// </summary>
	public void GetImageLink(string Data)
	{
		ImageURLs.Clear();
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Data);
		foreach (XmlNode node in doc.GetElementsByTagName("graphics"))
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "graphic")
				{
					foreach (XmlNode child2 in child.ChildNodes)
					{
						if (child2.Name == "link"){
							if (child2.InnerText.Contains(".gif"))
							{
								ImageURLs.Add(child2.InnerText);
							}
						}
					}
				}
			}
		}
	}

	void Update()
	{
		if (loadingFlag)
		{
			noExistMessage.SetActive(false);
		}
	}

	void Loading(bool status)
	{
		loadingIcon.SetActive(status);
		loadingFlag = status;
	}

	/// <summary>
	/// Returns to the previous page, either by replaying the stored response or, from the manuals
	/// page, by rerunning the search.
	/// </summary>
	public void OneStepBack()
	{
		noExistMessage.SetActive(false);
		// From a detail page the mode follows the page before it, where levels 1 or 2 mean mode 0
		// and levels 3 or 4 mean mode 1. For example, levels [2, 4] give mode 0 and [2, 3, 4] give
		// mode 1; this needs at least two recorded levels.
		if(SearchLevel == 4)
        {
			if (levelsList[levelsList.Count - 2] <= 2)
				mode = 0;
			else
				mode = 1;
		}
		else
			mode = 0;
		inSearchPanel = false;
		inSearchPanelMain = true;
		Destroy(uniwebview1);
		// Pops the current page from both histories, so both must be non-empty.
		levelsList.RemoveAt(levelsList.Count - 1);
		SubSearches.RemoveAt(SubSearches.Count - 1);
		// Leaving the manuals page reruns the whole search from the keyword field.
		if (SearchLevel == 1)
		{
			SubSearches.Clear();
			levelsList.Clear();
			SearchFunction();
		}
		else
		{
			levelsList.RemoveAt(levelsList.Count - 1); // the page shown again adds its level again
			// Shows the previous response again without adding it to SubSearches, since
			// ShowOnScreen is called directly rather than through WaitForRequest.
			ShowOnScreen(SubSearches[SubSearches.Count - 1]);
		}

		// Back stays available only while more than one page is in the history.
		if (SubSearches.Count > 1)
		{
			BackButton.SetActive(true);
		}
		else
		{
			BackButton.SetActive(false);
		}
	}

	/// <summary>
	/// Also stops the loading indicator, so a failed request does not leave it running.
	/// </summary>
	public void thePartNotExist(bool status)
	{
		noExistMessage.SetActive(status);
		Loading(false);
	}

	void ShowTheManuals(List<List<Dictionary<string, string>>> tempList, string Data)
	{
		// Only active children are destroyed and inactive ones are kept; Destroy takes effect at
		// the end of the frame, so the indices stay valid during the loop.
		for (int i = 0; i < transform.GetChild(2).GetChild(0).childCount; i++)
		{
			if (transform.GetChild(2).GetChild(0).GetChild(i).gameObject.active)
			{
				Destroy(transform.GetChild(2).GetChild(0).GetChild(i).gameObject);
			}
		}
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Data);

		foreach (XmlNode node in doc.GetElementsByTagName("partManual"))
		{
			GameObject tempLine = Instantiate(manualPrefab);

			tempLine.transform.parent = transform.GetChild(2).GetChild(0);
			tempLine.transform.localScale = manualPrefab.transform.localScale;

			foreach (XmlNode child in node)
			{
				if (child.Name == "mediaTitle")
				{
					tempLine.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = child.InnerText;
				}
				if (child.Name == "mediaNumber")
				{
					tempLine.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = child.InnerText;
				}
				if (child.Name == "link")
				{
					// The link is kept in a text child of the row and read back when the row is
					// clicked.
					tempLine.transform.GetChild(0).GetChild(2).GetComponent<Text>().text = child.InnerText;
				}
			}
			tempLine.SetActive(true);

			// The listener reads the link text at click time and passes it to RequestData; the
			// second listener turns the loading indicator on.
			tempLine.transform.GetChild(0).transform.GetComponent<Button>().onClick.AddListener(delegate ()
			{
				RequestData(tempLine.transform.GetChild(0).GetChild(2).GetComponent<Text>().text);
			});
			tempLine.transform.GetChild(0).transform.GetComponent<Button>().onClick.AddListener(delegate ()
			{
				Loading(true);
			});


		}
	}

	/// <summary>
	/// Builds an HTML page of the detail graphics by downloading each URL in ImageURLs and
	/// appending an img tag for each file saved.
	/// </summary>
	IEnumerator showTheImages()
	{
		htmlCode = "<html><body>";

		string cookiesString = Token.cookies;

		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		byte[] rawData = form.data;

		// Requests carry the stored cookie; with no cookie, nothing is fetched and the page is
		// just the empty html/body wrapper.
		headers["Cookie"] = "SSOCookie="+ cookiesString;
		if (Token.cookies != "")
        {
			// Each download is awaited before the next one starts, so the img tags follow
			// ImageURLs order; failed downloads add no tag.
			for (int i = 0; i < ImageURLs.Count; i++)
				yield return GetImage(ImageURLs[i], headers);
		}
		htmlCode += "</body></html>";
		ApplyTheImage();
	}

	public IEnumerator GetImage(string url,Dictionary<string, string> headers)
	{
		WWW www = new WWW(url, null, headers);
		yield return WaitForRequest(www, url);
	}

	/// <summary>
	/// Image overload: on success the body goes to DownloadTheImage, and on error it is only
	/// logged.
	/// </summary>
	private IEnumerator WaitForRequest(WWW www, string url)
	{
		yield return www;
		// check for errors
		if (www.error == null)
		{
			results = www.text;

			DownloadTheImage(www,url);
		}
		else
		{
			Debug.Log(www.error);
		}
	}

	/// <summary>
	/// HTML built by showTheImages and DownloadTheImage, with one full-width img tag per saved
	/// image.
	/// </summary>
	string htmlCode = "";
	/// <summary>
	/// Files are named after the last URL segment, so two links ending in the same name write to
	/// one file.
	/// </summary>
	public void DownloadTheImage(WWW imageData,string url)
    {
		byte[] byteArray = imageData.bytes;
		string imageName = GetImageName(url);
		ByteArrayToFile(savePath + "/" + imageName, byteArray);

		htmlCode += "<img src=\""+ savePath + "/" + imageName + "\" width=100%>";
	}

	/// <summary>
	/// Returns the text after the last '/', so ".../x/b.gif" gives "b.gif". With no '/', the whole
	/// link is returned; a trailing '/' gives an empty name.
	/// </summary>
	string GetImageName(string link)
    {
		int lastIndex = link.LastIndexOf("/");
		string name = "";
		for(int i = lastIndex + 1; i < link.Length; i++)
        {
			name += link[i];
		}
		return name;
    }

	/// <summary>
	/// FileMode.Create replaces an existing file, and any I/O exception returns false instead of
	/// being thrown.
	/// </summary>
	public bool ByteArrayToFile(string fileName, byte[] byteArray)
	{
		try
		{
			using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				fs.Write(byteArray, 0, byteArray.Length);
				return true;
			}
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	void ApplyTheImage()
	{
	}

	GameObject uniwebview1;
	public void CloseImage()
	{
		Destroy(uniwebview1);
		inSearchPanel = false;
	}

	/// <summary>
	/// Undoes SearchFunction's hiding of ModelsManager.NormalModelPartSearch.
	/// </summary>
	public void ClosePartsSearchPage()
    {
		CloseImage();
		gameObject.SetActive(false);
		ModelsManager.NormalModelPartSearch.gameObject.SetActive(true);
	}


	/// <summary>
	/// Null post data makes WWW send a GET with the given headers; the response is handled by the
	/// single-argument WaitForRequest.
	/// </summary>
	private void GET(string url, Dictionary<string, string> headers)
	{
		WWW www = new WWW(url, null, headers);
		StartCoroutine(WaitForRequest(www));
	}
	string results = "";
	bool paused = false;
	/// <summary>
	/// Every successful response is pushed onto SubSearches before it is shown, so each requested
	/// page becomes a back-navigation step. A failed request shows the not-found message.
	/// </summary>
	private IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		// check for errors
		if (www.error == null)
		{
			results = www.text;
			SubSearches.Add(www.text);
			ShowOnScreen(www.text);
			if (SubSearches.Count > 1)
			{
				BackButton.SetActive(true);
			}
			else
			{
				BackButton.SetActive(false);
			}
		}
		else
		{
			Debug.Log(www.error);
			transform.GetComponent<PartsSearch>().thePartNotExist(true);
		}
	}

	/// <summary>
	/// The target address is sent to the backend in the "url" header, with the user's bearer token,
	/// not in the query string.
	/// </summary>
	public void RequestData(string urlToProccess)
	{
		string url = APIDomains.BackEndDomain+"/api/v1/sisdata/sisurlhandler";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["url"] = urlToProccess;
		headers["Authorization"] = "Bearer "+Token.UserToken;
		GET(url, headers);
	}

	/// <summary>
	/// The SN header is the prefix up to its first '-' plus the serial number, so prefix "ABC-X"
	/// with sn "123" gives "ABC123". A '-' at index 0 is not cut, because the check needs a
	/// position above 0.
	/// </summary>
	public void GetPartsManuals(string keyword)
	{
		string url = APIDomains.BackEndDomain+"/api/v1/sisdata/partsearch";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		int prefixLocation = MachineInfo.prefix.IndexOf("-");
		string prefix="";
		if (prefixLocation > 0)
		{
			prefix = MachineInfo.prefix.Substring(0, prefixLocation) + MachineInfo.sn;
		}
		else
		{
			prefix = MachineInfo.prefix + MachineInfo.sn;
		}
		headers["SN"] = prefix;
		headers["keyword"] = keyword;
		headers["Authorization"] = "Bearer "+Token.UserToken;
		GET(url, headers);
	}

	/// <summary>
	/// Checks synchronously whether a part exists, waiting inside the call for each request. It
	/// returns true when the search response has a partNumber element, when any manual link
	/// resolves to non-empty text without "No results found" or "404", or on a 401 unauthorized
	/// error. Other errors, or no passing manual link, give false.
	/// </summary>
	public bool IsPartExist(string keyword)
    {
		string url = APIDomains.BackEndDomain+"/api/v1/sisdata/partsearch";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		string prefix = MachineInfo.prefix;
		if(prefix.Contains("-"))
			prefix = MachineInfo.prefix.Substring(0, MachineInfo.prefix.LastIndexOf("-"));
		string sn = prefix + MachineInfo.sn;
		// Hyphens are removed and spaces trimmed, so "ABC-123 " becomes "ABC123"; the prefix here
		// is cut at its last '-', unlike in GetPartsManuals.
		keyword = keyword.Replace("-", "").Trim();
		headers["SN"] = sn;
		headers["keyword"] = keyword.Replace("-", "");
		Debug.Log(keyword.Replace("-", ""));
		headers["Authorization"] = "Bearer "+Token.UserToken;
		WWW www = new WWW(url, null, headers);
		while (!www.isDone)
		{
		}
		if (www.text.Contains("<partNumber>"))
        {
			return true;
        }
		else if (www.error == null && www.text != string.Empty)
		{
			XmlDocument doc = new XmlDocument();
			// Malformed XML makes LoadXml throw an XmlException out of this method.
			doc.LoadXml(www.text);
			XmlNodeList nodes = doc.GetElementsByTagName("partManual");
			bool isPartExist = false;
			foreach (XmlNode node in nodes)
			{
				GameObject tempLine = Instantiate(manualPrefab);

				tempLine.transform.parent = transform.GetChild(2).GetChild(0);
				tempLine.transform.localScale = manualPrefab.transform.localScale;

				foreach (XmlNode child in node)
				{
					if (child.Name == "link")
					{
						string url2 = APIDomains.BackEndDomain + "/api/v1/sisdata/sisurlhandler";
						headers = new Dictionary<string, string>();
						headers["url"] = child.InnerText;
						headers["Authorization"] = "Bearer " + Token.UserToken;
						www = new WWW(url2, null, headers);
						while (!www.isDone)
						{

						}
						if (www.error == null)
						{
							if (www.text != string.Empty && www.text.Contains("No results found") == false && www.text.Contains("404") == false)
							{
								isPartExist = true;
								return isPartExist;
							}
							else
							{
								// An empty or no-result page moves on to the next child, so a
								// later link can still return true.
								continue;
							}

						}
						else
						{
							// A 401 from the link request counts as existing; any other error ends
							// the check with false.
							if (www.error.ToLower().Contains("401 unauthorized"))
							{
								return true;
							}
							return false;
						}
					}
				}
			}
			// False when no manual link passed the check.
			return isPartExist;
		}
		else
		{
			if (www.error != null && www.error.ToLower().Contains("401 unauthorized"))
			{
				return true;
			}
			return false;
		}
    }

	int subIndex = 0;
	public static List<string> GraphicList = new List<string>();
	/// <summary>
	/// Filled by GetImageLink and read by showTheImages.
	/// </summary>
	List<string> ImageURLs = new List<string>();
}

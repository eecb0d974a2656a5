/*
 * Downloads and stores, for one machine serial, a 3D model bundle, the chosen manual sections and
 * the troubleshooting documents those manuals refer to, while driving a loading bar.
 * InstallSections (or UpdateMachine) resets all per-download state and starts one coroutine chain:
 * model, then a troubleshooting source (bundle spreadsheets or the CDS services), then full-media
 * pages per section, then images, section saving, schematics PDFs and batched information
 * elements. HTMLList and HTMLListTitles collect the element numbers to fetch from every source,
 * and percentageSum carries progress across all steps toward 100. Most parsed content goes into
 * SQLite through Login.SQLiteManager, and the section JSON goes into AllInfoTypes. DownloadIsDone
 * saves and finishes, while StopDownloading and ErrorPopUpMsg abort the chain and reset the same
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using SQLite;
using System.Xml;
using System.Linq;
using System.Text;

public class ManualsDownloader : MonoBehaviour
{
	/// <summary>
	/// True while a download runs; GetIEsGroup sends nothing and DownloadHTMLContent stops saving
	/// once it is false.
	/// </summary>
	public bool loading = false;

	/// <summary>
	/// One ManualsDB per section; mainContent[0] gathers the English XML pages of that section and
	/// is the entry later turned into JSON.
	/// </summary>
	ManualsDB manuals_db_OMM = new ManualsDB();
	ManualsDB manuals_db_Schematics = new ManualsDB();
	ManualsDB manuals_db_Specifications = new ManualsDB();
	ManualsDB manuals_db_TestAndAdjust = new ManualsDB();
	ManualsDB manuals_db_SystemOperations = new ManualsDB();
	ManualsDB manuals_db_Troubleshooting = new ManualsDB();
	ManualsDB manuals_db_DandA = new ManualsDB();
	public GameObject ErrorMSG;
	/// <summary>
	/// Element numbers queued for fetching, with HTMLListTitles kept index-aligned, so every add or
	/// remove must touch both lists at the same index.
	/// </summary>
	public List<string> HTMLList = new List<string>();
	List<string> HTMLListTitles = new List<string>();
	List<string> sectionsToDownload = new List<string>();
	/// <summary>
	/// Static, so it is shared by every instance; true means the current run updates an already
	/// downloaded machine.
	/// </summary>
	public static bool UpdateProcess;

	string PrefixesXML;
	List<Dictionary<string, string>> PrefixesData;
	Text FileSize;
	/// <summary>
	/// Share of the loading bar added per unit of work in the current phase; each phase recomputes
	/// it before use.
	/// </summary>
	double percentageStep;
	float percentageSum;
	public GameObject loadingPage;
	/// <summary>
	/// Raised before each full-media page request and lowered after that page is saved.
	/// </summary>
	int InfoTypePagesCounter = 0;
	/// <summary>
	/// Translated XML per section, used instead of the English pages only when UseEnglish ends up
	/// false.
	/// </summary>
	string DiffLanguageDandA = "";
	string DiffLanguageTestAndAdjust = "";
	string DiffLanguageSpecs = "";
	string DiffLanguageOMM = "";
	string DiffLanguageSysOperation = "";
	string DiffLanguageSchematic = "";
	
	ErrorsParser PrefixesXMLParser = new ErrorsParser();
	/// <summary>
	/// Key for AllInfoTypes entries, built in InstallSections as prefix followed by serial number.
	/// </summary>
	string serialNumberToDownload = "";

	public string Key;
	public GameObject userPreferences;
	public BlobsManager blobsManager;

	public GameObject PopUpErrorMsg;
	List<string> pathsToDelete = new List<string>();
	public List<string> schematicsLinks = new List<string>();
	InfoTypes AllInfoTypes = new InfoTypes();

	CodeProcedures codeProcedure = new CodeProcedures();
	SymptomsProcedures symptomProcedure = new SymptomsProcedures();
	string languageCode = "en";
	public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();

	List<string> DownloadedProcedures = new List<string>();
	List<string> DownloadedParagraphs = new List<string>();

	/// <summary>
	/// Number of element batches posted whose responses are not yet fully saved; the batch that
	/// brings it back to zero finishes the download.
	/// </summary>
	int queue = 0;
	/// <summary>
	/// Element numbers already saved from full-media content, so DownloadRestOfManuals skips them.
	/// </summary>
	public List<string> IEDownloaded = new List<string>();
	/// <summary>
	/// Pairs of element number and element HTML found in the full-media pages, filled by
	/// AddToTheList.
	/// </summary>
	public List<KeyValuePair<string, string>> HTMLsDownloaded = new List<KeyValuePair<string, string>>();
	/// <summary>
	/// Final phase: schematics PDFs and wire tracing first, then every queued element not already
	/// saved, posted in batches of up to 100.
	/// </summary>
	IEnumerator DownloadRestOfManuals()
	{
		// Schematics carries 2 points for the PDFs inside GetSchematicsFiles plus these 2 after
		// wire tracing is requested.
		if (sectionsToDownload.Contains("Schematics"))
		{
			yield return GetSchematicsFiles();
			GetWireTracingSchematics();
			percentageSum += 2;
		}

		if (HTMLList.Count == 0)
		{
			yield return DownloadIsDone();
		}
		else
		{

			Debug.Log("DownloadRestOfManuals 1");
			// Stepping i back after RemoveAt keeps the next entry from being skipped when two
			// saved elements sit side by side.
			for (int i = 0; i < HTMLList.Count; i++)
			{
				if (IEDownloaded.Contains(HTMLList[i]))
				{
					HTMLList.RemoveAt(i);
					HTMLListTitles.RemoveAt(i);
					i--;
				}
			}
			int numOfIEs = HTMLList.Count;
			// The remaining bar is spread evenly over the elements left, e.g. percentageSum 70
			// with 15 elements gives 2 points each.
			double remainingPercentage = 100 - percentageSum;
			percentageStep = (float)(remainingPercentage / numOfIEs);
			IeDownloader ie = new IeDownloader();
			// Fills only the first batch; htmlsCounter stays at the next unbatched index so
			// DownloadIEs can continue from there.
			for (int m = 0; m < 100; m++)
			{
				if (htmlsCounter < HTMLList.Count)
				{
					HTMLList[htmlsCounter] = HTMLList[htmlsCounter].Replace("\n", "");
					HTMLList[htmlsCounter] = HTMLList[htmlsCounter].Replace(" ", "");

					// The list entry is replaced by its full request URL, and DownloadHTMLContent
					// later cuts the element number back out of that URL.
					HTMLList[htmlsCounter] = APIDomains.SISAPIsDomain + "/sisws/rest/v1/techdoc/ie/" + HTMLList[htmlsCounter] + "/user/garlato/usertype/P/dealer/INTERNAL/profile/UI012?lang=" + languageCode;
					IeDownload ieTemp = new IeDownload();
					ieTemp.url = HTMLList[htmlsCounter];
					ieTemp.title = HTMLListTitles[htmlsCounter];
					ieTemp.response = "";
					ie.techdoc.Add(ieTemp);
					htmlsCounter++;
					
					if (htmlsCounter >= HTMLList.Count)
						break;
				}
			}
			string jsonData = JsonUtility.ToJson(ie);
			// DownloadIEs posts this batch and then builds and posts the later batches itself.
			yield return DownloadIEs(jsonData);
		}
	}

	/// <summary>
	/// Cursor into HTMLList marking the first entry not yet placed in a batch.
	/// </summary>
	int htmlsCounter = 0;
	/// <summary>
	/// Fetches every page of one section in the chosen language and, for any other language, a
	/// second full set in English so the two can be compared.
	/// </summary>
	IEnumerator DownloadFullMedia(string sn, string infoType, string lang)
	{
		string urlToProccess = APIDomains.SISAPIsDomain + "/sisws/rest/v1/fullmedia/sn/" + sn + "/infotypeid/" + infoType + "/user/garlato/dealer/INTERNAL?lang=" + lang;
		yield return UrlRequestFullMedia(urlToProccess, infoType, lang);

		if (lang != "en")
		{
			urlToProccess = APIDomains.SISAPIsDomain + "/sisws/rest/v1/fullmedia/sn/" + sn + "/infotypeid/" + infoType + "/user/garlato/dealer/INTERNAL?lang=en";
			yield return UrlRequestFullMedia(urlToProccess, infoType, "en");
		}
			
	}

	/// <summary>
	/// Fetches one page through the back-end proxy, which takes the real target address in the url
	/// header, then saves it and follows its next-page links.
	/// </summary>
	IEnumerator UrlRequestFullMedia(string urlToProccess, string infoType, string lang)
	{
		InfoTypePagesCounter++;
		urlToProccess = urlToProccess.Replace("\n", "");
		urlToProccess = urlToProccess.Replace(" ", "");
		string SISProxyUrl = APIDomains.BackEndDomain + "/api/v1/sisdata/sisurlhandler";

		Dictionary<string, string> header = new Dictionary<string, string>();
		header["url"] = urlToProccess;
		header["Authorization"] = "Bearer " + Token.UserToken;
		// Passing a header dictionary with null post data makes this a GET through the proxy with
		// the bearer token attached.
		WWW www = new WWW(SISProxyUrl, null, header);
		yield return www;
		if (www.error == null)
		{
			yield return SaveFullMedia(www.text, infoType, lang);
		}
		else
		{
			// ErrorPopUpMsg calls StopDownloading, which stops every coroutine of this component,
			// so the whole chain ends here.
			ErrorPopUpMsg("Failure Occurred while downloading Ebook");
		}
	}
	
	IEnumerator SaveFullMedia(string data, string infoType, string lang)
	{
		// The page is stored first, then its next-page links are followed, so pages are stored in
		// the order the server chains them.
		yield return AddToTheList(infoType, data, lang);

		yield return CheckForNewPages(data, infoType, lang);
		InfoTypePagesCounter--;
	}

	/// <summary>
	/// All English page XML, across every section, concatenated.
	/// </summary>
	string AllContent = "";
	string DiffLanguageAllContent = "";
	/// <summary>
	/// Chooses whether the saved sections use English or translated pages, as decided by
	/// CheckIfNumOfMediasMatch.
	/// </summary>
	bool UseEnglish = true;

	/// <summary>
	/// Downloads every distinct image linked from the collected element HTML, keeping at most 7
	/// downloads in flight at once.
	/// </summary>
	IEnumerator FindAllImages()
	{

		ImagesDownloader.ImagesData.Clear();
		ImagesDownloader.ImagesLinks.Clear();
		ImagesDownloader.ImagesCounter = 0;
		string AllMedias ="";
		if (UseEnglish == true)
			AllMedias = AllContent;
		else
			AllMedias = DiffLanguageAllContent;

		// AllMedias is assembled here but not read again in this method; the image links come from
		// HTMLsDownloaded.
		AllMedias = "<FullMedia>" + AllMedias + " </FullMedia>";
		// Spreads progress up to 90 over the elements, e.g. percentageSum 40 and 10 elements gives
		// 5 points each.
		percentageStep = (90- percentageSum)/ HTMLsDownloaded.Count;
		for (int ieIndex = 0; ieIndex < HTMLsDownloaded.Count; ieIndex++)
		{
			List<string> links = GetComponent<ImagesDownloader>().GetImagesList(HTMLsDownloaded[ieIndex].Value);
			for (int i = 0; i < links.Count; i++)
			{
				if (ImagesDownloader.ImagesLinks.Contains(links[i]) == false)
				{
					// Under 7 active downloads another starts at once; otherwise it waits in 0.1 s
					// steps until ImagesDownloader lowers ImagesCounter.
					if (ImagesDownloader.ImagesCounter < 7)
					{
						StartCoroutine(GetComponent<ImagesDownloader>().DownloadImage(links[i]));
						continue;
					}
					while (ImagesDownloader.ImagesCounter >= 7)
					{
						yield return new WaitForSeconds(0.1f);
					}
					StartCoroutine(GetComponent<ImagesDownloader>().DownloadImage(links[i]));
				}
			}
			percentageSum += (float)percentageStep;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		}
	}

	/// <summary>
	/// Parses one page and requests every nextPageLink child in turn, which recurses through
	/// UrlRequestFullMedia until a page has no link.
	/// </summary>
	IEnumerator CheckForNewPages(string data, string infoType, string lang)
	{
		XmlDocument nextPage = new XmlDocument();
		// Setting XmlResolver to null stops the parser from loading external entities or DTDs.
		nextPage.XmlResolver = null;
		string xmlString = data;
		nextPage.LoadXml(xmlString);

		XmlNodeList nodeList = nextPage.GetElementsByTagName("nextPageLink");
		foreach (XmlNode node in nodeList)
		{
			XmlNodeList children = node.ChildNodes;
			foreach (XmlNode n in children)
			{
				yield return UrlRequestFullMedia(n.InnerText, infoType, lang);
			}
		}
	}

	int counterToTest = 1;
	int counter = 1;

	/// <summary>
	/// Picks the translated content only when it lists as many distinct media numbers as the
	/// English content, e.g. 3 and 3 picks translated, 3 and 2 keeps English.
	/// </summary>
	void CheckIfNumOfMediasMatch(string english, string notEnglish)
	{
		// The content is a run of sibling mediaContent elements, so a wrapper root is added to
		// make one well-formed document.
		english = "<FullMedia>" + english + " </FullMedia>";
		notEnglish = "<FullMedia>" + notEnglish + " </FullMedia>";

		XmlDocument englishDoc = new XmlDocument();
		englishDoc.XmlResolver = null;
		List<string> EnglishMedias = new List<string>();
		englishDoc.LoadXml(english);
		XmlNodeList nodeList = englishDoc.GetElementsByTagName("mediaNumber");
		for (int j = 0; j < nodeList.Count; j++)
		{
			if (EnglishMedias.Contains(nodeList[j].InnerText) == false)
				EnglishMedias.Add(nodeList[j].InnerText);
		}

		XmlDocument diffLanguageDoc = new XmlDocument();
		diffLanguageDoc.XmlResolver = null;
		List<string> DiffLanguageMedias = new List<string>();
		diffLanguageDoc.LoadXml(notEnglish);
		XmlNodeList nodeList2 = diffLanguageDoc.GetElementsByTagName("mediaNumber");
		for (int j = 0; j < nodeList2.Count; j++)
		{
			if (DiffLanguageMedias.Contains(nodeList2[j].InnerText) == false)
				DiffLanguageMedias.Add(nodeList2[j].InnerText);
		}
		Debug.Log("english =" + EnglishMedias.Count + "   notEnglish=" + DiffLanguageMedias.Count);
		if (EnglishMedias.Count == DiffLanguageMedias.Count)
			UseEnglish = false;
		else
			UseEnglish = true;
	}


	/// <summary>
	/// Later checks overwrite earlier messages, so a missing connection wins over an HTTP status.
	/// </summary>
	void ErrorHandler(WWW www)
	{
		Debug.Log(www.error);
		StopDownloading();
		loading = false;
		if (www.error.Contains("500"))
		{
			ErrorMSG.GetComponent<Text>().text = "Internal server Error";
		}
		if (www.error.Contains("404"))
		{
			ErrorMSG.GetComponent<Text>().text = "SN is not Available";
			loading = false;
		}
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ErrorMSG.GetComponent<Text>().text = "No Internet Connection";
		}
	}

	/// <summary>
	/// Posts one batch of element requests as JSON with the bearer token and language header, then
	/// hands the response to DownloadHTMLContent without waiting.
	/// </summary>
	IEnumerator GetIEsGroup(string IeJson)
	{
		if (loading)
		{
			string urlToProccess;

			urlToProccess = APIDomains.BackEndDomain + "/api/v1/sisdata/techdoc";
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Authorization"] = "Bearer " + Token.UserToken;
			headers["Content-Type"] = "application/json";
			headers["Lang"] = languageCode;

			// form is filled with the header values but the request is made from the raw bytes and
			// headers below.
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> header in headers)
			{
				form.AddField(header.Key, header.Value);
			}

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(IeJson);

			WWW WebRequest = new WWW(urlToProccess, bytes, headers);
			yield return WebRequest;
			if (WebRequest.error == null)
			{
				// Started rather than awaited, so saving this batch can overlap with posting the
				// next.
				StartCoroutine(DownloadHTMLContent(WebRequest.text));

			}
			else
			{
				Debug.Log(WebRequest.error);
				ErrorPopUpMsg("Downloading Failure Occurred 104");
				googleAnalytics.GoogleAnalyticsEvent("ExcelSheet Error:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + " (Error : 104)");
			}
		}
	}
	
	/// <summary>
	/// Aborts the running download and undoes what is shared: removes the machine bundle file
	/// unless another downloaded machine still uses it, and clears all queues and progress.
	/// </summary>
	public void StopDownloading()
	{

		loading = false;
		// Stops every coroutine on this component, including the one that may be calling this
		// method.
		StopAllCoroutines();

		//delete downloaded InfoTypes.
		if (UpdateProcess)
		{
			for (int i = 0; i < pathsToDelete.Count; i++)
			{
				AllInfoTypes.SetValue(serialNumberToDownload, pathsToDelete[i], null);
			}
		}

		bool bundleStillUsed = false;
		// The bundle file is deleted only if no entry in the downloaded machines list has the same
		// bundle name.
		for (int i = 0; i < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; i++)
		{
			if (MachineInfo.bundleName != "" && MachinesManagerModule.MachinesCollection.DownloadedMachines[i].BundleName == MachineInfo.bundleName)
			{
				bundleStillUsed = true;
				break;

			}
		}
		schematicsLinks.Clear();
		IEsToGetSchematics.Clear();
		//delete the Bundle
		if (MachineInfo.bundleName != "" && bundleStillUsed == false)
		{
			File.Delete(Paths.SavePath + "/" + MachineInfo.bundleName);
		}

		// Tells AssetBundlesDownloader to stop its own work.
		AssetBundlesDownloader.stop = true;
		queue = 0;
		percentageSum = 0;
		percentageStep = 0;
		GetComponent<MachinesUIModule>().UpdateLoadingBar(0);
		HTMLList.Clear();
		HTMLListTitles.Clear();
		IEDownloaded.Clear();
		HTMLsDownloaded.Clear();
		htmlsCounter = 0;

		if (UpdateProcess)
		{
			// An aborted update reloads the machine page so it shows the previously saved state.
			GetComponent<MachinesManagerModule>().UpdateMachinePage();
		}
		UpdateProcess = false;
		loadingPage.SetActive(false);
		// Returns screen sleep to the system setting that InstallSections overrode.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;


	}

	/// <summary>
	/// Downloads one PDF with the SSO cookie and stores its bytes in SQLite keyed by the full URL;
	/// a failed request is only logged.
	/// </summary>
	IEnumerator DownloadPDFFile(string url)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Cookie"] = "SSOCookie=" + Token.cookies;
		WWW www = new WWW(url, null, headers);
		yield return www;
		if (www.error == null)
		{
			byte[] bytes = www.bytes;

			PDFS pdftosave = new PDFS();
			pdftosave.PdfNum = url;
			pdftosave.PdfContent = bytes;
			Login.SQLiteManager.InsertUpdate(pdftosave);
		}
		else
		{
			Debug.Log(www.error);
		}
	}

	/// <summary>
	/// Fetches one element through the proxy, spinning on isDone before reading the result, and
	/// returns an empty string on error.
	/// </summary>
	string GetSingleIE(string ie)
	{
		string urlToProccess = APIDomains.SISAPIsDomain + "/sisws/rest/v1/techdoc/ie/" + ie + "/user/garlato/usertype/P/dealer/INTERNAL/profile/UI012?lang=" + languageCode;
		string SISProxyUrl = APIDomains.BackEndDomain + "/api/v1/sisdata/sisurlhandler";
		Dictionary<string, string> header = new Dictionary<string, string>();
		header["url"] = urlToProccess;
		header["Authorization"] = "Bearer " + Token.UserToken;
		WWW WebRequest = new WWW(SISProxyUrl, null, header);
		while (WebRequest.isDone == false)
		{

		}
		if (WebRequest.error == null)
			return WebRequest.text;
		else
			return "";
	}

	public List<string> IEsToGetSchematics = new List<string>();

	/// <summary>
	/// Hands the wire tracing schematic lookup to blobsManager.
	/// </summary>
	void GetWireTracingSchematics()
	{
		Debug.Log("GetWireTracingSchematics");
		blobsManager.GetBlob("Wire Tracing", MachineInfo.prefix, MachineInfo.sn, "schematic");
	}

	/// <summary>
	/// Pulls the Main Schematic PDF link and the page title out of each schematic element HTML,
	/// downloads each PDF and stores the list as the Schematics section.
	/// </summary>
	IEnumerator GetSchematicsFiles()
	{
		SchematicTable schTable = new SchematicTable();
		// The 2 schematic points are split over the elements, e.g. 4 elements gives 0.5 each;
		// elements without a PDF still count a step.
		float step = (float)2 / IEsToGetSchematics.Count;
		for (int i = 0; i < IEsToGetSchematics.Count; i++)
		{
			string ieToProccess = IEsToGetSchematics[i];
			if (ieToProccess.Contains(".pdf';"))
			{
				// The link starts right after the fixed onClick prefix text and ends before
				// .pdf';, so both markers must be present for Substring to work.
				int indexMin = ieToProccess.IndexOf("Main Schematic\" onClick=\"javascript:document.location = '") + "Main Schematic\" onClick=\"javascript:document.location = '".Length;
				int indexMax = ieToProccess.IndexOf(".pdf';");
				string pdfLink = APIDomains.SISFilesDomain + ieToProccess.Substring(indexMin, indexMax - indexMin) + ".pdf";

				// Searching the upper-cased copy finds the title tags in any case, and the indexes
				// are then used on the original text.
				indexMin = ieToProccess.ToUpper().IndexOf("<TITLE>") + "<TITLE>".Length;
				indexMax = ieToProccess.ToUpper().LastIndexOf("</TITLE>");
				string title = ieToProccess.Substring(indexMin, indexMax - indexMin);

				string NeededName = "";
				for (int j = pdfLink.Length - 1; j >= 0; j--)
				{
					if (pdfLink[j] == '/')
					{
						for (int z = j + 1; z < pdfLink.Length; z++)
							NeededName = NeededName + pdfLink[z];
						break;
					}
				}
				yield return DownloadPDFFile(pdfLink);
				schTable.FilesName.Add(pdfLink);
				schTable.Titles.Add(title);
			}
			yield return new WaitForSeconds(0.01f);
			percentageSum = (step + percentageSum);
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		}

		// This runs after SaveTheContent, so it replaces the Schematics entry written there with
		// the PDF file list.
		string JsonData = JsonUtility.ToJson(schTable);
		string SectionName = "Schematics";
		AllInfoTypes.SetValue(serialNumberToDownload, SectionName, JsonData);
	}

	/// <summary>
	/// Posts one batch, then builds the next batch of up to 100 from htmlsCounter and recurses
	/// until every queued element has been batched.
	/// </summary>
	IEnumerator DownloadIEs(string jsonString)
	{
		Debug.Log("DownloadIEs 1");

		// Counted before the request so queue cannot reach zero while a batch is still
		// outstanding.
		queue++;
		yield return GetIEsGroup(jsonString);
		if (htmlsCounter < HTMLList.Count)
		{
			IeDownloader ie = new IeDownloader();
			for (int m = 0; m < 100; m++)
			{
				if (htmlsCounter >= HTMLList.Count)
					break;


				HTMLList[htmlsCounter] = HTMLList[htmlsCounter].Replace("\n", "");
				HTMLList[htmlsCounter] = HTMLList[htmlsCounter].Replace(" ", "");

				HTMLList[htmlsCounter] = APIDomains.SISAPIsDomain + "/sisws/rest/v1/techdoc/ie/" + HTMLList[htmlsCounter] + "/user/garlato/usertype/P/dealer/INTERNAL/profile/UI012?lang=" + languageCode;

				IeDownload ieTemp = new IeDownload();
				ieTemp.url = HTMLList[htmlsCounter];
				ieTemp.title = HTMLListTitles[htmlsCounter];
				ieTemp.response = "";
				ie.techdoc.Add(ieTemp);
				htmlsCounter++;
			}
			string jsonData = JsonUtility.ToJson(ie);
			Debug.Log("DownloadIEs 2");
			yield return DownloadIEs(jsonData);
		}
	}
	
	/// <summary>
	/// Finds the data source row matching the machine prefix and serial and collects
	/// troubleshooting elements from it; with no matching row the bundle spreadsheets are used.
	/// </summary>
	public IEnumerator CheckDataSourceAndCollectData()
	{
		bool fromCDS=false;
		string from = "", to = "";
		if(GetComponent<MachinesManagerModule>().MachinesDataSource.Count > 0)
		{
			// Starts at 1, so the first row of the data source is never matched.
			for (int i = 1; i < GetComponent<MachinesManagerModule>().MachinesDataSource.Count; i++)
			{
				GetComponent<MachinesManagerModule>().MachinesDataSource[i].TryGetValue("Col1", out string prefix);
				GetComponent<MachinesManagerModule>().MachinesDataSource[i].TryGetValue("Col2", out string start);
				GetComponent<MachinesManagerModule>().MachinesDataSource[i].TryGetValue("Col3", out string end);
				GetComponent<MachinesManagerModule>().MachinesDataSource[i].TryGetValue("Col4", out string source);
				// Prefix compares ignoring case and the serial must lie inside start and end
				// inclusive, compared as 64-bit numbers.
				if (MachineInfo.prefix.ToLower() == prefix.ToLower()  && (Convert.ToInt64(MachineInfo.sn) >= Convert.ToInt64(start) && Convert.ToInt64(MachineInfo.sn) <= Convert.ToInt64(end)))
				{
					if (source.ToLower() == "excel")
					{
						fromCDS = false;
					}
					else
					{
						fromCDS = true;
						from = start;
						to = end;
					}
					
					break;
				}
			}
		}
		if (fromCDS == false)
		{

			Debug.Log("get data from EXCEL");
			yield return GetManualsNamesFromTheProceduresXML();
			// Each source path ends at a fixed bar value, 20 for the spreadsheets and 40 for CDS,
			// whatever the steps inside added.
			percentageSum = 20;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
			AllInfoTypes.Source = "excel";
		}
		else
		{
			Debug.Log("get data from CDS");
			yield return GetCodesFromCDS(MachineInfo.prefix, from, to);
			yield return GetSymptomsFromCDS(MachineInfo.prefix, from, to);
			AllInfoTypes.Source = "CDS";
			percentageSum = 40;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		}
	}

	/// <summary>
	/// Reads all symptoms for the prefix and serial range; uncovered symptoms queue their linked
	/// elements, covered ones get their procedure downloaded once.
	/// </summary>
	IEnumerator GetSymptomsFromCDS(string prefix, string from, string to)
	{

		// The prefix is cut at its first dash, e.g. ABC-1 becomes ABC; a dash at index 0 leaves it
		// unchanged.
		int index = prefix.IndexOf("-");
		if (index > 0)
			prefix = prefix.Substring(0, index);
		string URL = APIDomains.CDSDomain + "/DraveLin/symptoms/Allsymptoms?SNP="+ prefix+ "&SNBegin=" + from + "&SNEnd="+to;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		// Spins until the request completes before the response is read.
		while (!www.isDone)
		{

		}
		if (www.error == null)
		{
			// A response containing the no-records message is treated as empty and nothing is
			// stored.
			if(www.text.Contains("\"message\":\"No records found")==false)
			{
				Debug.Log("GetSymptomsFromCDS 1");

				AllInfoTypes.SymptomsList = www.text;
				SimpleJSON.JSONNode symNode = SimpleJSON.JSON.Parse(www.text);
				// Only the first SerialNumberList entry is read.
				for (int i = 0; i < symNode["content"]["data"]["SerialNumberList"][0]["symptoms"].Count; i++)
				{
					SimpleJSON.JSONNode symptom = symNode["content"]["data"]["SerialNumberList"][0]["symptoms"][i];
					string isCovered = symptom["isCovered"];
					string description = symptom["description"];
					string symptomID = symptom["symptomID"];
					if (isCovered.ToLower() == "false")
					{
						for (int k = 0; k < symptom["SymLinks"][0]["SISLinks"].Count; k++)
						{
							SimpleJSON.JSONNode itsSISLinks = symptom["SymLinks"][0]["SISLinks"][k];
							string title = itsSISLinks["title"];
							string ieControlNumber = itsSISLinks["ieControlNumber"];
							string mediaNumber = itsSISLinks["mediaNumber"];
							string SISLink = itsSISLinks["SISLink"];
							if (ieControlNumber != null)
							{
								if (HTMLList.Contains(ieControlNumber) == false)
								{
									HTMLList.Add(ieControlNumber);
									HTMLListTitles.Add(title);
								}
							}
						}
					}
					else
					{
						if (!DownloadedProcedures.Contains(symptomID))
						{
							DownloadedProcedures.Add(symptomID);
							GetProcedureSymptomsDetailsFromCDS(symptomID);
						}
					}

					// Adds 15 points spread over the symptoms, e.g. 5 symptoms add 3 each.
					percentageSum += (15f / symNode["content"]["data"]["SerialNumberList"][0]["symptoms"].Count);
					GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
				}
			}
			
		}
		else
		{
			Debug.Log("error " + www.error);
		}
		Debug.Log("GetSymptomsFromCDS done" );
		yield return new WaitForSeconds(0.01f);
	}

	/// <summary>
	/// Reads all codes for the prefix and serial range, walking each module's codesList and
	/// eventList the same way the symptoms are walked.
	/// </summary>
	public IEnumerator GetCodesFromCDS(string prefix, string from, string to)
	{ 
		int index = prefix.IndexOf("-");
		if (index > 0)
			prefix = prefix.Substring(0, index);
		string URL = APIDomains.CDSDomain +"/DraveLin/codes/AllCodes?SNP="+ prefix + "&SNBegin="+ from + "&SNEnd=" + to;
	
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		while(!www.isDone)
		{
		}
		if (www.error == null)
		{

			Debug.Log("GetCodesFromCDS 1");

			Debug.Log(www.text);
			if (www.text.Contains("\"message\":\"No records found") == false)
			{
				// The raw response is kept on AllInfoTypes, which DownloadIsDone saves.
				AllInfoTypes.CodesList = www.text;
				SimpleJSON.JSONNode codeNode = SimpleJSON.JSON.Parse(www.text);
				for (int i = 0; i < codeNode["content"]["data"]["SerialNumberList"][0]["modules"].Count; i++)
				{
					SimpleJSON.JSONNode module = codeNode["content"]["data"]["SerialNumberList"][0]["modules"][i];
					string mid = module["mid"];
					for (int j = 0; j < module["codesList"].Count; j++)
					{
						string component = module["codesList"][j]["component"];
						string failure = module["codesList"][j]["failure"];
						string isCovered = module["codesList"][j]["isCovered"];
						string description = module["codesList"][j]["description"];
						string codeId = module["codesList"][j]["codeID"];
						Debug.Log(failure);
						// Not covered means the code only has document links, so those elements
						// are queued; covered means a guided procedure exists and is fetched.
						if (isCovered.ToLower() == "false")
						{
							for (int k = 0; k < module["codesList"][j]["SISLinks"].Count; k++)
							{
								SimpleJSON.JSONNode itsSISLinks = module["codesList"][j]["SISLinks"][k];
								string ieControlNumber = itsSISLinks["ieControlNumber"];
								string title = itsSISLinks["title"];
								if (ieControlNumber != null)
								{
									if (HTMLList.Contains(ieControlNumber) == false)
									{
										HTMLList.Add(ieControlNumber);
										HTMLListTitles.Add(title);
									}
								}
							}
						}
						else
						{
							Debug.Log(mid + "-" + component + "-" + failure);
							// DownloadedProcedures keeps a procedure shared by several codes from
							// being fetched twice in one run.
							if (!DownloadedProcedures.Contains(codeId))
							{
								DownloadedProcedures.Add(codeId);
								GetProcedureDetails(codeId);
							}
						}
					}

					for (int j = 0; j < module["eventList"].Count; j++)
					{
						string isCovered = module["eventList"][j]["isCovered"];
						string codeId = module["eventList"][j]["codeID"];
						if (isCovered.ToLower() == "false")
						{
							for (int k = 0; k < module["eventList"][j]["SISLinks"].Count; k++)
							{
								SimpleJSON.JSONNode itsSISLinks = module["eventList"][j]["SISLinks"][k];
								string ieControlNumber = itsSISLinks["ieControlNumber"];
								string title = itsSISLinks["title"];
								if (ieControlNumber != null)
								{
									if (HTMLList.Contains(ieControlNumber) == false)
									{
										HTMLList.Add(ieControlNumber);
										HTMLListTitles.Add(title);
									}
								}
							}
						}
						else
						{
							if (!DownloadedProcedures.Contains(codeId))
							{
								DownloadedProcedures.Add(codeId);
								GetProcedureDetails(codeId);
							}
						}
					}
					// Like symptoms, modules share 15 points of progress.
					percentageSum += (15f / codeNode["content"]["data"]["SerialNumberList"][0]["modules"].Count);
					GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
				}
			}
		}
		else
		{
			Debug.Log(www.error);
		}
		Debug.Log("GetCodesFromCDS done");
		yield return new WaitForSeconds(0.01f);
	}
	/// <summary>
	/// Downloads one procedure, stores the raw JSON, then fetches its images, tables, step and
	/// result paragraphs and queues any elements its steps refer to.
	/// </summary>
	void GetProcedureDetails(string CodeId)
	{
		List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		string URL = APIDomains.CDSDomain + "/DraveLin/Procedures/FetchProcedureDetails?codeId=" + CodeId;
		Dictionary<string, string> headers2 = new Dictionary<string, string>();
		headers2["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers2);
		while (!www.isDone)
		{
		}
		if (www.error == null && www.text.ToLower().Contains("no records found") == false)
		{
			if (www.text.Contains("\"message\":\"No records found.\"") == false)
			{
				Debug.Log("GetProcedureDetails 1");

				codeProcedure.SetValue(CodeId, www.text);
				Login.SQLiteManager.InsertUpdate(codeProcedure);

				// Turns backslash-escaped quotes back into plain quotes so the nested strings
				// parse.
				SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(www.text.Replace("\\\\\"", "\""));
				string stepsList = jsonNode["content"]["data"]["ProcedureDetails"]["stepsList"];
				string gnumbersList = jsonNode["content"]["data"]["ProcedureDetails"]["gnumberList"];

				if (gnumbersList != null)
				{
					if (gnumbersList.Trim() != "")
					{
						// Within the list, doubled single quotes stand for double quotes, and the
						// text is also URL-escaped once.
						gnumbersList = gnumbersList.Replace("''", "\"");

						gnumbersList = WWW.UnEscapeURL(gnumbersList);

						GnumberList gList = JsonUtility.FromJson<GnumberList>(gnumbersList);
						
						for (int i = 0; i < gList.List.Count; i++)
						{
							
							Debug.Log("gnumbersList");
							// Entries typed Gnumber are images; any other type is read as a table
							// id.
							if (gList.List[i].Type == "Gnumber")
							{
								DownloadGnumbers(gList.List[i].Number);
							}
							else
							{
								GetTable(gList.List[i].Number);
							}
						}
					}
				}

				if (stepsList != null)
				{
				
					if (stepsList.Trim() != "")
					{
						stepsList = stepsList.Replace("''", "\"");
						
						// The steps text may be URL-escaped more than once, so it is unescaped
						// until that changes nothing, e.g. %2522 becomes %22 and then a quote.
						while (isEscaped(stepsList))
						{
							stepsList = WWW.UnEscapeURL(stepsList);
						}
						

						SimpleJSON.JSONNode stepsNode = SimpleJSON.JSON.Parse(stepsList);
						for (int i = 0; i < stepsNode["StepsList"].Count; i++)
						{
							string valuesGnumbers = stepsNode["StepsList"][i]["ValuesGnumbers"].ToString();
							string step = stepsNode["StepsList"][i]["DescriptionID"];
							step = step.Replace(" ", "");
							// Each step's DescriptionID is fetched as a step paragraph when it is
							// non-empty.
							if (DownloadedParagraphs.Contains(step) == false && step.Replace(" ","")!="")
							{
								GetSpecificParagraph(step, "step");
							}

							string result = stepsNode["StepsList"][i]["Results"].ToString();
							SimpleJSON.JSONNode valuesGnumbersData = SimpleJSON.JSON.Parse(valuesGnumbers);
							SimpleJSON.JSONNode resultNumbersData = SimpleJSON.JSON.Parse(result);

							for (int j = 0; j < resultNumbersData.Count; j++)
							{
								Debug.Log("ResultNumbersData");
							    // Result ids are lowercased and stripped of quotes, backslashes,
							    // whitespace and r characters before being fetched as result
							    // paragraphs.
							    string currentResultNumber = resultNumbersData[j]["Result"].ToString().ToLower();
								currentResultNumber = currentResultNumber.Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\"", "");
								currentResultNumber = currentResultNumber.Replace("r", "");
								currentResultNumber = currentResultNumber.Replace("\\", "");
								currentResultNumber = currentResultNumber.Trim();
								
								if (DownloadedParagraphs.Contains(currentResultNumber)== false && currentResultNumber.Replace(" ", "") != "")
								{
									GetSpecificParagraph(currentResultNumber, "result");
								}
							}
							for (int j = 0; j < valuesGnumbersData.Count; j++)
							{
								Debug.Log("valuesGnumbersData");
								string currentValueNumber = valuesGnumbersData[j].ToString().ToLower();

								currentValueNumber = currentValueNumber.Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\"", "");
								currentValueNumber = currentValueNumber.Replace("r", "");
								currentValueNumber = currentValueNumber.Replace("\\", "");
								currentValueNumber = currentValueNumber.Trim();

								// A value starting with i0 is queued as an element with an empty
								// title and one starting with g0 is downloaded as an image; both
								// checks read two characters, so the value needs at least two.
								if (HTMLList.Contains(currentValueNumber) == false && currentValueNumber[0] == 'i' && currentValueNumber[1] == '0')
								{
									HTMLList.Add(currentValueNumber);
									HTMLListTitles.Add("");
								}
								else if (currentValueNumber[0] == 'g' && currentValueNumber[1] == '0')
								{
									DownloadGnumbers(currentValueNumber);
								}
							}
						}
					}
				}
			}
		}
		else
		{
			Debug.Log("error " + www.error);
		}
	}
	/// <summary>
	/// True when URL-unescaping would change the text, which lets callers unescape until a fixed
	/// point.
	/// </summary>
	public bool isEscaped(string url)
	{
		if (url != WWW.UnEscapeURL(url))
			return true;
		else
			return false;
	}
	/// <summary>
	/// Symptom version of GetProcedureDetails: stores the raw JSON, fetches listed images and
	/// tables, and queues step values; it returns whether the details were found.
	/// </summary>
	bool GetProcedureSymptomsDetailsFromCDS(string SymptomId)
	{

		List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		string URL = APIDomains.CDSDomain + "/DraveLin/Symptoms/FetchSymptomsDetails?SymptomID=" + SymptomId;
		Dictionary<string, string> headers2 = new Dictionary<string, string>();
		headers2["Authorization"] = "Bearer " + Token.UserToken;
		bool done = false;
		WWW www = new WWW(URL, null, headers2);
		while (!www.isDone)
		{
		}
		if (www.error == null && www.text.Contains("\"message\":\"No records found.\"") == false)
		{
			symptomProcedure.SetValue(SymptomId, www.text);
			Login.SQLiteManager.InsertUpdate(symptomProcedure);

			SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(www.text.Replace("\\\\\"", "\""));
			string stepsList = jsonNode["content"]["data"]["SymptomDetails"]["stepsList"];
			string gnumbersList = jsonNode["content"]["data"]["SymptomDetails"]["gnumberList"];
			if (gnumbersList != null)
			{
				if (gnumbersList.Trim() != "")
				{
					gnumbersList = gnumbersList.Replace("''", "\"");
					gnumbersList = WWW.UnEscapeURL(gnumbersList);
					GnumberList gList = JsonUtility.FromJson<GnumberList>(gnumbersList);

					for (int i = 0; i < gList.List.Count; i++)
					{
						if (gList.List[i].Type == "Gnumber")
						{
							DownloadGnumbers(gList.List[i].Number);
						}
						else
						{
							GetTable(gList.List[i].Number);
						}
					}
				}
			}

			if (stepsList != null)
			{
				if (stepsList.Trim() != "")
				{
					
					stepsList = stepsList.Replace("''", "\"");
					
					while (isEscaped(stepsList))
					{
						stepsList = WWW.UnEscapeURL(stepsList);
					}
					
					SimpleJSON.JSONNode stepsNode = SimpleJSON.JSON.Parse(stepsList);
					for (int i = 0; i < stepsNode["StepsList"].Count; i++)
					{
						string valuesGnumbers = stepsNode["StepsList"][i]["ValuesGnumbers"].ToString();
						SimpleJSON.JSONNode valuesGnumbersData = SimpleJSON.JSON.Parse(valuesGnumbers);
						
						for (int j = 0; j < valuesGnumbersData.Count; j++)
						{
							
							string currentValueNumber = valuesGnumbersData[j].ToString().ToLower();
							currentValueNumber = currentValueNumber.Replace("\"", "");
							// Unlike GetProcedureDetails, values here are only unquoted and are
							// added without a duplicate check, and no step or result paragraphs
							// are fetched.
							if (currentValueNumber[0] == 'i' && currentValueNumber[1] == '0')
							{
								HTMLList.Add(currentValueNumber);
								HTMLListTitles.Add("");
							}
							else if (currentValueNumber[0] == 'g' && currentValueNumber[1] == '0')
							{
								DownloadGnumbers(currentValueNumber);
							}
						}
					}
				}
			}

			done = true;
		}
		else
		{
			Debug.Log("error " + www.error);
			done = false;
		}
		return done;
	}

	/// <summary>
	/// Downloads one image and stores it in SQLite under the lowercased number; failures are
	/// skipped silently.
	/// </summary>
	private void DownloadGnumbers(string gnumber)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Cookie"] = "SSOCookie=" + Token.cookies;
		// The path uses the first three and next three characters as folders, e.g. g01234567 gives
		// /sisfiles/g01/234/g01234567.gif, so the number needs at least six characters.
		WWW www = new WWW(APIDomains.SISFilesDomain + "/sisfiles/" + gnumber[0] + "" + gnumber[1] + "" + gnumber[2] + "/" + gnumber[3] + "" + gnumber[4] + "" + gnumber[5] + "/" + gnumber + ".gif", null, headers);
		while (!www.isDone)
		{
		}
		if (www.error == null)
		{

			byte[] bytes = www.bytes;

			Images imageToSave = new Images();
			imageToSave.ImgNum = gnumber.ToLower();
			imageToSave.ImgContent = bytes;
			Login.SQLiteManager.InsertUpdate(imageToSave);
		}
	}

	/// <summary>
	/// Fetches the whole step paragraph list and stores each id and description as a Steps row.
	/// </summary>
	public void GetAllSteps()
	{
		Debug.Log("GetAllSteps 1");
		string URL = APIDomains.CDSDomain + "/DraveLin/Paragraph/ListAllParagraphs?paragraphType=steps";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		while (!www.isDone)
		{
		}
		Debug.Log("GetAllSteps 2");
		if (www.error == null)
		{
			Debug.Log("GetAllSteps 3");
			SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(www.text);
			Debug.Log("GetAllSteps 4");
			for (int i = 0; i < jsonNode["content"]["data"]["paragraphList"].Count; i++)
			{
				Debug.Log("GetAllSteps 5");
				SimpleJSON.JSONNode step = jsonNode["content"]["data"]["paragraphList"][i];
				string paragraphId = step["paragraphId"];
				string paragraphDescription = step["paragraphDescription"];
				Steps stepTemp = new Steps();
				Debug.Log("GetAllSteps 6");
				stepTemp.SetValue(paragraphId, paragraphDescription);
				Debug.Log("GetAllSteps 7");
				Login.SQLiteManager.InsertUpdate(stepTemp);
				Debug.Log("GetAllSteps 8");
			}
			Debug.Log("GetAllSteps 9");
		}
		Debug.Log("GetAllSteps done");
	}
	/// <summary>
	/// Fetches one paragraph, flattens its line breaks into spaces and stores it as a Steps row
	/// when type is step, otherwise as a Results row.
	/// </summary>
	public void GetSpecificParagraph(string StepID, string type)
	{
		string URL = APIDomains.CDSDomain + "/DraveLin/Paragraph/FetchParagraph?paragraphId=" + StepID;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		while (!www.isDone)
		{
		}
		if (www.error == null)
		{
			SimpleJSON.JSONNode  jsonNode = SimpleJSON.JSON.Parse(www.text);
			jsonNode = jsonNode["content"]["data"];
			string paragraphId = jsonNode["paragraphId"];
			string paragraphDescription = jsonNode["paragraphDescription"];
			paragraphDescription = paragraphDescription.Replace("\r", "").Replace("\n", " ");
			if (type == "step")
			{
				Steps stepTemp = new Steps();
				stepTemp.SetValue(paragraphId, paragraphDescription);
				Login.SQLiteManager.InsertUpdate(stepTemp);
			}
			else
			{
				Results step = new Results();
				step.SetValue(paragraphId, paragraphDescription);
				Login.SQLiteManager.InsertUpdate(step);
			}
		}
		else
		{
			Debug.Log(www.error);
		}
	}
	/// <summary>
	/// Fetches the whole result paragraph list and stores each entry as a Results row.
	/// </summary>
	public void GetAllResults()
	{
		Debug.Log("GetAllResults 1");
		string URL =APIDomains.CDSDomain + "/DraveLin/Paragraph/ListAllParagraphs?paragraphType=results";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		while (!www.isDone)
		{
		}
		if (www.error == null)
		{
			SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(www.text);
			for (int i = 0; i < jsonNode["content"]["data"]["paragraphList"].Count; i++)
			{
				SimpleJSON.JSONNode result = jsonNode["content"]["data"]["paragraphList"][i];
				string paragraphId = result["paragraphId"];
				string paragraphDescription = result["paragraphDescription"];
				
				Results resultTemp = new Results();
				resultTemp.SetValue(paragraphId, paragraphDescription);
				Login.SQLiteManager.InsertUpdate(resultTemp);
			}
		}
		Debug.Log("GetAllResults done");
	}
	/// <summary>
	/// Fetches one table HTML and stores it under its id; on a failed request or missing field the
	/// stored table is an empty string.
	/// </summary>
	public void GetTable(string ID)
	{
		string data = "";
		string URL = APIDomains.CDSDomain + "/DraveLin/tables/viewTable?tableid=" + ID;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Bearer " + Token.UserToken;
		
		WWW www = new WWW(URL, null, headers);
		while (!www.isDone)
		{
		}
		if (www.error == null)
		{
			// The null-coalescing fallback keeps data a string when the HTML field is missing.
			data = (string)SimpleJSON.JSON.Parse(www.text.Replace("\\\\\"", "\""))["content"]["data"]["HTML"] ?? "";
		}

		data = data.Replace("''", "\"");
		data = WWW.UnEscapeURL(data);
		Tables table = new Tables();
		table.table = data;
		table.ID = ID;
		Login.SQLiteManager.InsertUpdate(table);
	}
	/// <summary>
	/// Saves each element of one batch response: extracts its content, decodes HTML entities,
	/// downloads its images, rewrites the HTML and stores it, then finishes the run if this was the
	/// last outstanding batch.
	/// </summary>
	IEnumerator DownloadHTMLContent(string jsonString)
	{
		yield return null;
		// The service returns a bare array, and JsonUtility needs an object, so it is wrapped
		// under the techdoc field of IeDownloader.
		jsonString = "{\"techdoc\":" + jsonString + "}";
		IeDownloader IeGroup = new IeDownloader();
		IeGroup = JsonUtility.FromJson<IeDownloader>(jsonString);
		for (int i = 0; i < IeGroup.techdoc.Count; i++)
		{
			if (loading == false)
				break;
			counter += 1;
			string xmlString = IeGroup.techdoc[i].response;
			string url = IeGroup.techdoc[i].url;
			int starIndex = url.IndexOf("/ie/") + "/ie/".Length;
			int EndIndex = url.LastIndexOf("/user/");
			// The element number is recovered from the request URL, e.g. .../ie/i01234/user/...
			// gives i01234.
			string OriginalIE = url.Substring(starIndex, EndIndex - starIndex);

			string rawHtml = xmlString;
			string ieContent = "";

			rawHtml = rawHtml.ToString();
			// If the ieContent tags are missing the Substring arguments are out of range, and the
			// catch keeps the whole response instead.
			try
			{
				int index, endIndex;
				index = rawHtml.IndexOf("<ieContent>") + "<ieContent>".Length;
				endIndex = rawHtml.LastIndexOf("</ieContent>");
				ieContent = rawHtml.Substring(index, endIndex - index);
			}
			catch
			{
				ieContent = rawHtml;
			}
			ieContent = System.Net.WebUtility.HtmlDecode(ieContent);

			 rawHtml = "";
			List<string> links = GetComponent<ImagesDownloader>().GetImagesList(ieContent);

			// Images are downloaded before CleantheHTML rewrites the HTML with the same link list.
			yield return GetComponent<ImagesDownloader>().DownloadImages(links);

			string cleanContent = Convert.ToString(GetComponent<ImagesDownloader>().CleantheHTML(ieContent, links));
			OriginalIE = OriginalIE.Replace("\\", "").Replace("r", "").Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("n", "");
			IE ieToSave = new IE();
			ieToSave.ieNumber = OriginalIE;
			ieToSave.ieContent = cleanContent;
			Login.SQLiteManager.InsertUpdate(ieToSave);
			yield return new WaitForSeconds(0.01f);

			percentageSum = percentageSum + (float)percentageStep;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		}
		queue--;
		// Only the batch that takes queue to zero completes the run.
		if (queue == 0)
			yield return DownloadIsDone();

	}
	/// <summary>
	/// Fills the bar, saves AllInfoTypes and the machine list, resets progress and sends an
	/// analytics event naming the sections.
	/// </summary>
	IEnumerator DownloadIsDone()
	{
		percentageSum = 100;
		GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		yield return new WaitForSeconds(0.1f);
		
		if (UpdateProcess == true)
			ErrorMSG.GetComponent<Text>().text = "Your data is updated";
		// No yield follows, so the remaining saving steps still run after the other coroutines are
		// stopped.
		StopAllCoroutines();
		loading = false;
		Login.SQLiteManager.InsertUpdate(AllInfoTypes);
		GetComponent<MachinesManagerModule>().SaveMachines(1);

		GetComponent<MachinesManagerModule>().FinishDownload();
		percentageSum = 0;
		percentageStep = 0;
		GetComponent<MachinesUIModule>().UpdateLoadingBar(0);
		string names = "";
		for (int j = 0; j < sectionsToDownload.Count; j++)
		{
			
			// Names are joined with " , ", e.g. OMM and D&A give OMM , D&A.
			names = names + sectionsToDownload[j];
			if (sectionsToDownload.Count > 1 && j < sectionsToDownload.Count - 1)
			{
				names = names + " , ";
			}
		}
		googleAnalytics.GoogleAnalyticsEvent("DOWNLOADED PRODUCT:"+ MachineInfo.type+"-" + MachineInfo.prefix+MachineInfo.sn+":"+ names);
	}
	int InfoTypesSavingCounter = 0;
	int ImagesConversionCounter = 0;
	/// <summary>
	/// Splits one page into elements: schematic element bodies go to IEsToGetSchematics, others to
	/// HTMLsDownloaded, and the page XML, minus the bodies, is appended to its section.
	/// </summary>
	IEnumerator AddToTheList(string SectionName, string xml, string lang)
	{
		// Takes everything from the first mediaContent opening tag to the last closing tag and
		// wraps it again so it loads as one document.
		int startIndex = xml.IndexOf("<mediaContent>") + "<mediaContent>".Length;
		int endIndex = xml.LastIndexOf("</mediaContent>");
		string xmlClean = xml.Substring(startIndex, endIndex - startIndex);

		xmlClean = "<mediaContent>" + xmlClean;
		xmlClean = xmlClean + "</mediaContent>";
		XmlDocument contentNode = new XmlDocument();
		contentNode.XmlResolver = null;
		contentNode.LoadXml(xmlClean);
		XmlNodeList nodeList = contentNode.GetElementsByTagName("informationElement");
		foreach (XmlNode infoTypeAttribute in nodeList)
		{
			string ieContent = "";
			string self = "";
			// The child list is copied first because RemoveChild changes the live ChildNodes
			// collection during the loop.
			foreach (XmlNode attribute in infoTypeAttribute.ChildNodes.Cast<XmlNode>().ToList())
			{
				if (attribute.Name == "ieContent")
				{
					ieContent = attribute.InnerText;
					// The body is removed so the stored section XML keeps structure only; bodies
					// are saved separately as element rows.
					infoTypeAttribute.RemoveChild(attribute);
				}
				else if (attribute.Name == "ieControlNo")
				{
					self = attribute.InnerText;
					self = self.Replace(" ", "");
				}
			}
			if (SectionName == "2")
			{
				if (IEsToGetSchematics.Contains(ieContent) == false)
					IEsToGetSchematics.Add(ieContent);
			}
			
			else
			{
				// The pair must match exactly, so the same number with different text, as from the
				// English pass, is added again.
				if (HTMLsDownloaded.Contains(new KeyValuePair<string, string>(self, ieContent)) == false)
					HTMLsDownloaded.Add(new KeyValuePair<string, string>(self, ieContent));
			}
			
			yield return new WaitForSeconds(0f);
		}

		yield return null;
		string mediaXml = contentNode.OuterXml;
		
		// Every page also feeds the language-wide totals that CheckIfNumOfMediasMatch and
		// FindAllImages read.
		if (lang == "en")
		{
			AllContent = AllContent + mediaXml;
		}

		else
		{
			DiffLanguageAllContent = DiffLanguageAllContent + mediaXml;
		}

		if (lang == "en")
		{
			//OMM
			if (SectionName == "13")
			{
				// Section ids map as 13 OMM, 6 test and adjust, 3 specifications, 4 system
				// operation, 8 D&A and 2 schematics; index 0 must already exist from
				// DownloadEbooks.
				manuals_db_OMM.mainContent[0] = manuals_db_OMM.mainContent[0] + mediaXml;
			}
			//TestAdJust
			else if (SectionName == "6")
			{
				manuals_db_TestAndAdjust.mainContent[0] = manuals_db_TestAndAdjust.mainContent[0] + mediaXml;
			}
			//Specs
			else if (SectionName == "3")
			{
				manuals_db_Specifications.mainContent[0] = manuals_db_Specifications.mainContent[0] + mediaXml;
			}
			//System
			else if (SectionName == "4")
			{
				manuals_db_SystemOperations.mainContent[0] = manuals_db_SystemOperations.mainContent[0] + mediaXml;
			}

			//DandA
			else if (SectionName == "8")
			{
				manuals_db_DandA.mainContent[0] = manuals_db_DandA.mainContent[0] + mediaXml;

			}

			else if(SectionName =="2")
			{
				manuals_db_Schematics.mainContent[0] = manuals_db_Schematics.mainContent[0] + mediaXml;
			}


		}
		else
		{
			// OMM
			if (SectionName == "13")
			{
				DiffLanguageOMM = DiffLanguageOMM + mediaXml;
			}
			//TestAdJust
			else if (SectionName == "6")
			{
				DiffLanguageTestAndAdjust = DiffLanguageTestAndAdjust + mediaXml;
			}
			//Specs
			else if (SectionName == "3")
			{
				DiffLanguageSpecs = DiffLanguageSpecs + mediaXml;
			}
			//System
			else if (SectionName == "4")
			{
				DiffLanguageSysOperation = DiffLanguageSysOperation + mediaXml;
			}

			//DandA
			else if (SectionName == "8")
			{
				DiffLanguageDandA = DiffLanguageDandA + mediaXml;

			}

			else if(SectionName=="2")
			{
				DiffLanguageSchematic = DiffLanguageSchematic + mediaXml;
			}
		}



	}

	/// <summary>
	/// Toggles a section button between white and gray; the Troubleshooting button is always kept
	/// white.
	/// </summary>
	public void ChooseSections(Button btn)
	{
		if (btn.name == "Troubleshooting")
		{
			btn.image.color = Color.white;
			return;
		}
		if (btn.image.color == Color.white)
			btn.image.color = Color.gray;
		else
			btn.image.color = Color.white;
	}
	
	/// <summary>
	/// Saves each collected element once, then builds the stored JSON of each chosen section, using
	/// translated XML when UseEnglish is false.
	/// </summary>
	IEnumerator SaveTheContent()
	{
		Debug.Log("Saving--------------------------------------------1");
		Debug.Log("HTMLsDownloaded.Count = " + HTMLsDownloaded.Count);
		// These 5 points are spread over the elements, e.g. 20 elements add 0.25 each.
		float step = 5.0f / HTMLsDownloaded.Count;
		Debug.Log("step = " + step);
		for (int i = 0; i < HTMLsDownloaded.Count; i++)
		{
			// The first pair per element number wins, and the chosen language's pages were stored
			// before the English ones.
			if (IEDownloaded.Contains(HTMLsDownloaded[i].Key) == false)
			{
				List<string> links = GetComponent<ImagesDownloader>().GetImagesList(HTMLsDownloaded[i].Value);
				StringBuilder finalHTML = GetComponent<ImagesDownloader>().CleantheHTML(HTMLsDownloaded[i].Value, links);
				IEDownloaded.Add(HTMLsDownloaded[i].Key);
				IE ieToSave = new IE();
				ieToSave.ieNumber = HTMLsDownloaded[i].Key;
				ieToSave.ieContent = Convert.ToString(finalHTML);
				Login.SQLiteManager.InsertUpdate(ieToSave);
			}
			percentageSum += step;
			yield return new WaitForSeconds(0.01f);
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);

		}
		Debug.Log("Saving--------------------------------------------2");
		string sectionName = "";

		ManualsDB ManualToSave = new ManualsDB();
		for (int m = 0; m < sectionsToDownload.Count; m++)
		{

			if (sectionsToDownload[m] == "Schematics")
			{
				if (UseEnglish == false)
				{
					manuals_db_Schematics.mainContent[0] = DiffLanguageSchematic;
				}
				ManualToSave = manuals_db_Schematics;
				sectionName = "Schematics";
			}
			else if (sectionsToDownload[m] == "OMM")
			{
				if (UseEnglish == false)
				{
					manuals_db_OMM.mainContent[0] = DiffLanguageOMM;
				}
				ManualToSave = manuals_db_OMM;
				sectionName = "OMM";
			}
			else if (sectionsToDownload[m] == "TestAndAdjust")
			{
				if (UseEnglish == false)
				{
					manuals_db_TestAndAdjust.mainContent[0] = DiffLanguageTestAndAdjust;
				}
				ManualToSave = manuals_db_TestAndAdjust;
				sectionName = "TestAndAdjust";
			}
			else if (sectionsToDownload[m] == "Specifications")
			{
				if (UseEnglish == false)
				{
					manuals_db_Specifications.mainContent[0] = DiffLanguageSpecs;
				}
				ManualToSave = manuals_db_Specifications;
				sectionName = "Specifications";
			}
			else if (sectionsToDownload[m] == "SystemOperations")
			{
				if (UseEnglish == false)
				{
					manuals_db_SystemOperations.mainContent[0] = DiffLanguageSysOperation;
				}
				ManualToSave = manuals_db_SystemOperations;
				sectionName = "SystemOperations";
			}
			else if (sectionsToDownload[m] == "D&A")
			{
				if (UseEnglish == false)
				{
					manuals_db_DandA.mainContent[0] = DiffLanguageDandA;
				}
				ManualToSave = manuals_db_DandA;
				sectionName = "D&A";
			}

			// A name outside the known sections leaves ManualToSave and sectionName from the
			// previous loop pass.
			StartCoroutine(SaveInfoTypeEnum(ManualToSave, sectionName));
			yield return new WaitForSeconds(0f);

		}
		// Waits until every section save started above has lowered the shared counter.
		while (InfoTypesSavingCounter != 0)
			yield return new WaitForSeconds(0.1f);
	}
	/// <summary>
	/// Rewraps the section XML in one FullMedia root and stores it as JSON under the section name
	/// in AllInfoTypes.
	/// </summary>
	IEnumerator SaveInfoTypeEnum(ManualsDB ManualToSave, string sectionName)
	{
		// Both counter changes happen before the first yield, so StartCoroutine returns with the
		// counter already restored.
		InfoTypesSavingCounter += 1;
		// Inner tags survive the cut, e.g.
		// <mediaContent>A</mediaContent><mediaContent>B</mediaContent> becomes <FullMedia>
		// <mediaContent>A</mediaContent><mediaContent>B</mediaContent> </FullMedia>.
		int startIndex = ManualToSave.mainContent[0].IndexOf("<mediaContent>") + "<mediaContent>".Length;
		int endIndex = ManualToSave.mainContent[0].LastIndexOf("</mediaContent>");
		string xmlClean = ManualToSave.mainContent[0].Substring(startIndex, endIndex - startIndex);

		ManualToSave.mainContent[0] = "<FullMedia> <mediaContent>" + xmlClean;
		ManualToSave.mainContent[0] = ManualToSave.mainContent[0] + "</mediaContent> </FullMedia>";

		string JsonData = JsonUtility.ToJson(ManualToSave);
		AllInfoTypes.SetValue(serialNumberToDownload, sectionName, JsonData);
		InfoTypesSavingCounter -= 1;
		yield return new WaitForSeconds(0f);
	}

	/// <summary>
	/// Entry point: keeps the screen awake, unloads the machine bundle if loaded, resets all
	/// per-download state, lists the chosen sections and starts the download chain.
	/// </summary>
	public void InstallSections()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		AssetBundle[] loadedAssetBundles = Resources.FindObjectsOfTypeAll(typeof(AssetBundle)) as AssetBundle[];
		try
		{
			for (int i = 0; i < loadedAssetBundles.Length; i++)
			{
				if (loadedAssetBundles[i].name == MachineInfo.bundleName)
				{
					loadedAssetBundles[i].Unload(false);
					break;
				}
			}
		}
		catch { }
		serialNumberToDownload = MachineInfo.prefix + MachineInfo.sn;
		Sections sections = MachineInfo.sections;
		manuals_db_OMM.mainContent.Clear();
		manuals_db_Schematics.mainContent.Clear();
		manuals_db_TestAndAdjust.mainContent.Clear();
		manuals_db_Specifications.mainContent.Clear();
		manuals_db_SystemOperations.mainContent.Clear();
		manuals_db_Troubleshooting.mainContent.Clear();
		manuals_db_DandA.mainContent.Clear();

		DownloadedProcedures.Clear();
		DownloadedParagraphs.Clear();
		DiffLanguageAllContent = "";
		DiffLanguageDandA = "";
		DiffLanguageOMM = "";
		DiffLanguageSchematic = "";
		DiffLanguageSpecs = "";
		DiffLanguageSysOperation = "";
		DiffLanguageTestAndAdjust = "";
		pathsToDelete.Clear();
		HTMLList.Clear();
		HTMLListTitles.Clear();
		IEDownloaded.Clear();
		HTMLsDownloaded.Clear();
		schematicsLinks.Clear();
		IEsToGetSchematics.Clear();
		htmlsCounter = 0;
		sectionsToDownload.Clear();
		counter = 1;
		InfoTypePagesCounter = 0;
		InfoTypesSavingCounter = 0;
		ImagesConversionCounter = 0;
		UseEnglish = true;
		AllContent = "";

		if (sections.Schematics == true)
		{
			sectionsToDownload.Add("Schematics");
		}

		if (sections.OMM == true)
			sectionsToDownload.Add("OMM");
		if (sections.Specifications == true)
			sectionsToDownload.Add("Specifications");
		if (sections.SystemOperation == true)
			sectionsToDownload.Add("SystemOperations");
		if (sections.TestAndAdjust == true)
			sectionsToDownload.Add("TestAndAdjust");
		if (sections.DandA == true)
			sectionsToDownload.Add("D&A");

		// All section entries are blanked first, so a section not chosen ends with an empty value.
		AllInfoTypes.SetValue(serialNumberToDownload, "Schematics", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "OMM", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "Specifications", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "SystemOperations", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "TestAndAdjust", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "D&A", "");
		AllInfoTypes.SetValue(serialNumberToDownload, "Troubleshooting", "");
		for (int j = 0; j < sectionsToDownload.Count; j++)
		{
			Debug.Log(sectionsToDownload[j]);
		}

		StartCoroutine(StartDownloadProccess());

	}

	/// <summary>
	/// Runs the phases in order: model, troubleshooting data, then sections or just the remaining
	/// elements.
	/// </summary>
	IEnumerator StartDownloadProccess()
	{
		
		loading = true;
		yield return new WaitForSeconds(0.1f);
		AssetBundlesDownloader.stop = false;

		Debug.Log("StartDownloadProccess 1");
		// The bar is set to 10 only after the model step completes.
		yield return DownloadTheModel();
		Debug.Log("StartDownloadProccess 2");

		percentageSum = 10;
		GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		Debug.Log("StartDownloadProccess 3");
		yield return new WaitForSeconds(0.2f);
		yield return CheckDataSourceAndCollectData();
		Debug.Log("StartDownloadProccess 4");

		if (sectionsToDownload.Count != 0)
		{
			yield return DownloadEbooks();
		}
		else
		{
			yield return DownloadRestOfManuals();
		}

	}
	/// <summary>
	/// Chooses the language code, fetches every chosen section's pages, decides between English and
	/// translated content, then runs images, saving and the final element phase.
	/// </summary>
	IEnumerator DownloadEbooks()
	{

		
		// A language value outside 0 to 10 keeps languageCode from before, which starts as en and
		// is not reset between runs.
		if (MachinesManagerModule.settings.Language == 0 || MachinesManagerModule.settings.Language == 1)//english
		{
			languageCode = "en";
		}
		else if (MachinesManagerModule.settings.Language == 2)//spanesh
		{
			languageCode = "es";
		}
		else if (MachinesManagerModule.settings.Language == 3)//indoneasia
		{
			languageCode = "in";
		}
		else if (MachinesManagerModule.settings.Language == 4)//china
		{
			languageCode = "zh-cn";
		}
		else if (MachinesManagerModule.settings.Language == 5)//france
		{
			languageCode = "fr";
		}
		else if (MachinesManagerModule.settings.Language == 6)//russia
		{
			languageCode = "ru";
		}
		else if (MachinesManagerModule.settings.Language == 7)//portugal
		{
			languageCode = "pt-pt";
		}
		else if (MachinesManagerModule.settings.Language == 8)//japan
		{
			languageCode = "ja";
		}
		else if (MachinesManagerModule.settings.Language == 9)//italy
		{
			languageCode = "it";
		}
		else if (MachinesManagerModule.settings.Language == 10)//germany
		{
			languageCode = "de";
		}
		// The 10 points for page fetching are split by section, e.g. 4 sections add 2.5 each.
		percentageStep = 10.0 / sectionsToDownload.Count;
		for (int i = 0; i < sectionsToDownload.Count; i++)
		{
			string infoType = "";

			if (sectionsToDownload[i] == "Schematics")
			{
				
				infoType = "2";
				// This empty entry becomes mainContent[0], which AddToTheList appends to; it must
				// exist before any page arrives.
				manuals_db_Schematics.mainContent.Add("");
			}
			else if (sectionsToDownload[i] == "OMM")
			{
				
				infoType = "13";
				manuals_db_OMM.mainContent.Add("");
			}
			else if (sectionsToDownload[i] == "TestAndAdjust")
			{
				infoType = "6";
				manuals_db_TestAndAdjust.mainContent.Add("");
			}
			else if (sectionsToDownload[i] == "Specifications")
			{
				infoType = "3";
				manuals_db_Specifications.mainContent.Add("");
			}
			else if (sectionsToDownload[i] == "SystemOperations")
			{
				
				infoType = "4";
				manuals_db_SystemOperations.mainContent.Add("");
			}
			else if (sectionsToDownload[i] == "D&A")
			{
				infoType = "8";
				manuals_db_DandA.mainContent.Add("");
			}

			int index = MachineInfo.prefix.IndexOf("-");
			string fullSN = "";
			// A prefix with a dash sends only the part before it, otherwise the prefix plus
			// serial, e.g. ABC-X sends ABC.
			if (index > 0)
			{
				fullSN = MachineInfo.prefix.Substring(0, index);
			}
			else
			{
				fullSN = serialNumberToDownload;
			}
			yield return DownloadFullMedia(fullSN, infoType, languageCode);
			percentageSum += (float)percentageStep;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(percentageSum);
		}
		Debug.Log("start Getting images");
		// The comparison runs only when a second, English set of pages was fetched.
		if (languageCode != "en")
			CheckIfNumOfMediasMatch(AllContent, DiffLanguageAllContent);

		yield return FindAllImages();
		yield return SaveTheContent();
		if (sectionsToDownload.Count != 0)
		{
			yield return DownloadRestOfManuals();
		}
		else
		{
			yield return DownloadIsDone();
		}


	}
	/// <summary>
	/// Moves the bar up by 0.5 every 0.5 s while the model downloads, stopping at 10 or once real
	/// progress reaches 10.
	/// </summary>
	IEnumerator ProgressForModel()
	{
		float counter = 0;
		while (counter < 10 && percentageSum<10)
		{
			counter += 0.5f;
			GetComponent<MachinesUIModule>().UpdateLoadingBar(counter);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Author mode always downloads the bundle; otherwise the bundle is fetched only when
	/// blobsManager returns no PVZ model and no bundle blobs.
	/// </summary>
	IEnumerator DownloadTheModel()
	{
		StartCoroutine(ProgressForModel());
		
		if (MachinesManagerModule.AuthorFlag)
		{

			yield return GetComponent<AssetBundlesDownloader>().GetMachineBundle();
		}
		else
		{
			Debug.Log("Download model");
			if (blobsManager.GetBlob("Model3D_PVZ", MachineInfo.prefix, MachineInfo.sn, "3dmodel").Count == 0)
			{
				Debug.Log("No PVZ Blobs");
				if (blobsManager.GetBlob("Bundle", MachineInfo.prefix, MachineInfo.sn, "3dmodel").Count == 0)
				{
					Debug.Log("No Bundles Blobs in CDS");
					yield return GetComponent<AssetBundlesDownloader>().GetMachineBundle();
				}
			}

		}
	}
	/// <summary>
	/// Marks the run as an update and clears the status message before starting the same install
	/// flow.
	/// </summary>
	public void UpdateMachine()
	{

		UpdateProcess = true;
		ErrorMSG.GetComponent<Text>().text = "";
		InstallSections();
	}

	/// <summary>
	/// Reads the troubleshooting spreadsheets packed in the machine bundle stored in SQLite and
	/// queues every element number they list.
	/// </summary>
	IEnumerator GetManualsNamesFromTheProceduresXML()
	{
		List<Dictionary<string, string>> proceduresData = null;
		List<Dictionary<string, string>> gnumbersData = null;
		List<Dictionary<string, string>> legendData = null;

		ErrorsParser procedures = new ErrorsParser();
		ErrorsParser gnumbers = new ErrorsParser();
		ErrorsParser legend = new ErrorsParser();
		string ProceduresXML = "";
		string gnumbersXML = "";
		string legendXML = "";
		// Unity's cache is cleared and the method yields until Caching.ready before bundles are
		// touched.
		UnityEngine.Caching.ClearCache();
		while (!UnityEngine.Caching.ready)
			yield return null;
		// unload all the bundles 
		try
		{
			for (int i = 0; i < BundlesManager.AllLoadedBundles.Count; i++)
			{
				BundlesManager.AllLoadedBundles[i].Bundle.Unload(false);
			}
			BundlesManager.AllLoadedBundles.Clear();
		}
		catch {}

		try
		{
			string name = MachineInfo.bundleName;
			// The bundle bytes come from the AssetBundles table row with the machine bundle name,
			// and the loaded bundle is registered with BundlesManager.
			AssetBundle LoadedBundle = AssetBundle.LoadFromMemory(Login.SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == name).FirstOrDefault().bundle);
			BundlesManager.AllLoadedBundles.Add(new BundleClass( name, LoadedBundle));

			// File names are derived from the upper-cased machine type, e.g. a type abc reads
			// ABC.xml and optionally ABC_symptoms.xml.
			TextAsset xmlBinary = UnityEngine.Object.Instantiate<TextAsset>(LoadedBundle.LoadAsset(MachineInfo.type.ToUpper() + ".xml", typeof(TextAsset)) as TextAsset);
			ProceduresXML = xmlBinary.text;
			if (LoadedBundle.Contains(MachineInfo.type.ToUpper() + "_DTC_Codes_not_fully_covered.xml"))
			{
				xmlBinary = UnityEngine.Object.Instantiate<TextAsset>(LoadedBundle.LoadAsset(MachineInfo.type.ToUpper() + "_DTC_Codes_not_fully_covered.xml", typeof(TextAsset)) as TextAsset);
				gnumbersXML = xmlBinary.text;
			}
			if (LoadedBundle.Contains(MachineInfo.type.ToUpper() + "_symptoms.xml"))
			{
				xmlBinary = UnityEngine.Object.Instantiate<TextAsset>(LoadedBundle.LoadAsset(MachineInfo.type.ToUpper() + "_symptoms.xml", typeof(TextAsset)) as TextAsset);
				legendXML = xmlBinary.text;
			}

			//get the IEs/URLS from Procedures
			if (ProceduresXML != null && proceduresData == null)
			{
				// GetLevel returns one dictionary per row with ColN keys, and row 0 is skipped by
				// each loop; procedure elements come from Col7.
				proceduresData = procedures.GetLevel(ProceduresXML, 11);//this ProceduresXML is the one coming from the bundle (info. from the IEs).
				for (int i = 1; i < proceduresData.Count; i++)
				{
					proceduresData[i].TryGetValue("Col7", out string IE);
					// A missing Col7 value aborts the download through ErrorPopUpMsg with code
					// 101.
					if (IE == null)
					{
						ErrorPopUpMsg("Downloading Failure Occurred 101");
						googleAnalytics.GoogleAnalyticsEvent("ExcelSheet Error:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + " (Error : 101)");
						break;
					}
					// Only values containing i0 are queued; EMPTY means no element, and spaces are
					// removed before adding.
					if (IE != "EMPTY" && IE.ToLower().Contains("i0") && (HTMLList.Contains(IE) == false))
					{
						IE = IE.Replace(" ", "");
						HTMLList.Add(IE);
						HTMLListTitles.Add("");
					}
				}
			}

			//get the gnumbers from procedures
			if (gnumbersXML != null && gnumbersData == null)
			{
				gnumbersData = gnumbers.GetLevel(gnumbersXML, 3);//this ProceduresXML is the one coming from the bundle (info. from the gnumbers).
				for (int i = 1; i < gnumbersData.Count; i++)
				{
					gnumbersData[i].TryGetValue("Col3", out string IE);
					// In the DTC sheet every Col3 value must be an i0 number, contain covered, or
					// be EMPTY; anything else aborts with code 102.
					if (IE == null ||( IE.ToLower().Contains("i0")==false && IE.ToLower().Contains("covered") == false && IE != "EMPTY"))
					{
						ErrorPopUpMsg("Downloading Failure Occurred 102");
						googleAnalytics.GoogleAnalyticsEvent("ExcelSheet Error:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + " (Error : 102)");
						break;
					}
					if (IE != "Covered" && IE != "EMPTY" && IE.ToLower().Contains("i0") && (HTMLList.Contains(IE) == false))
					{
						IE = IE.Replace(" ", "");
						HTMLList.Add(IE);
						HTMLListTitles.Add("");
					}
				}
			}

			//get IEs from the legend
			if (legendXML != null && legendData == null)
			{
				legendData = legend.GetLevel(legendXML, 2);
				for (int i = 1; i < legendData.Count; i++)
				{
					legendData[i].TryGetValue("Col2", out string IE);
					// The symptoms sheet applies the same rule to Col2 and aborts with code 103.
					if (IE == null ||( IE.ToLower().Contains("i0")==false && IE.ToLower().Contains("covered") == false && IE != "EMPTY"))
					{
						ErrorPopUpMsg("Downloading Failure Occurred 103");
						googleAnalytics.GoogleAnalyticsEvent("ExcelSheet Error:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + " (Error : 103)");
						break;
					}
					if (IE != "Covered" && IE != "EMPTY" && IE.ToLower().Contains("i0") && (HTMLList.Contains(IE) == false))
					{
						IE = IE.Replace(" ", "");
						HTMLList.Add(IE);
						HTMLListTitles.Add("");
					}
				}
			}

		}
		catch
		{
			print("No Bundle");
		}
	}
	/// <summary>
	/// Stops the download first, then shows the message in the popup's first grandchild text.
	/// </summary>
	void ErrorPopUpMsg(string msg)
	{
		StopDownloading();
		PopUpErrorMsg.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = msg;
		PopUpErrorMsg.SetActive(true);
	}
	/// <summary>
	/// Checks the entered serial: empty, longer than 5, non-numeric or zero sets an error message
	/// and returns false; otherwise it clears the message and returns true.
	/// </summary>
	bool ValidateThePrefix()
	{

		PrefixesXML = File.ReadAllText(Paths.SavePath + "/prefixesValidation.xml");

		PrefixesData = PrefixesXMLParser.GetLevel(PrefixesXML, 4);
		string SerialWithZeros = "";

		if (MachineInfo.sn.Length == 0)
		{
			ErrorMSG.GetComponent<Text>().text = "Please Enter a Serial Number";

		}
		else if (MachineInfo.sn.Length > 5)
		{
			ErrorMSG.GetComponent<Text>().text = "Serial Number Is Incorrect";
		}
		else
		{
			int n;
			bool isNumeric = int.TryParse(MachineInfo.sn, out n);
			if (n == 0 || !isNumeric)
			{
				ErrorMSG.GetComponent<Text>().text = "Serial Number Is Incorrect";
			}
			else
			{
				// Left-pads the serial with zeros to five digits, e.g. 123 becomes 00123.
				int numOfZeros = 5 - MachineInfo.sn.Length;
				for (int i = 0; i < numOfZeros; i++)
				{
					SerialWithZeros = SerialWithZeros + "0";
				}

				for (int i = 0; i < MachineInfo.sn.Length; i++)
				{
					SerialWithZeros = SerialWithZeros + MachineInfo.sn[i];
				}
				ErrorMSG.GetComponent<Text>().text = "";
				return true;
			}

		}
		return false;
	}

}

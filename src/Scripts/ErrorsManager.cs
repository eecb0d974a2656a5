/*
 * Drives the troubleshooting screen for the selected machine. It builds the fault-code and symptom
 * lists from one of two sources: XML files inside the machine's asset bundle, or JSON stored in
 * the local database when the machine's source is "CDS". Tapping a line opens a brief description
 * (ShowBriefDesc or ShowBriefDescFromCDS), whose button starts the step view (ShowProcedureSteps
 * or ShowProcedureStepsFromCDS). Each answered step is recorded into parallel report lists until
 * FinishProcedure hands off to the feedback panel and SaveServiceReport. Parts named in a step are
 * highlighted on the 3D model by swapping renderer materials over the flattened allParts list, and
 * active fault codes and the meter reading are fetched over HTTP and placed at the top of the code
 * list. Most UI is reached by fixed child indices, so the prefab hierarchies must keep their
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SimpleJSON;
using SqlCipher4Unity3D;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class ErrorsManager : MonoBehaviour
{

	public GameObject Manager; //main canvas object

	public GameObject errorLine; //list items object
	public GameObject errorLineActive;
	public GameObject SymptomLine;  // symptom list item 
	public GameObject procedureSubPrefab; // the steps procedure object handler
	public GameObject partSearchPage; //the search page

	public GameObject NormalMachine; //the machine 3d model object

	public GameObject TroubleshootingBack; //back button of the procedure
	public GameObject ProcedureBack; // back button of the step itself if there is options that leads to different steps
	public GameObject MachineNotFoundMsg; //msg to show when no machine is detected
	public GameObject TicketsSystem;  //ticketing system object
	public GameObject SymptomsList; //symptoms 
	public GameObject ErrorsList; //errors list
	public GameObject valuesBox; // value of the step (for info only steps)
	public GameObject ErrosListHeader; //header of the error part (to collapsed it)
	/// <summary>
	/// Text of the machine-type XML with guided steps; unlike the two below it is loaded
	/// unconditionally from the bundle.
	/// </summary>
	private string XMLFile;
	/// <summary>
	/// Optional XML texts, set only when the bundle contains them; a null XMLFileAllSymptoms also
	/// makes ShowHideSymptoms do nothing.
	/// </summary>
	private string XMLFileAllCodes;
	private string XMLFileAllSymptoms;
	public Sprite Plus; //+ sign sprite
	public Sprite Minus; //- sign sprite
	public Image sign; //current image
	List<GameObject> valuesPartsList = new List<GameObject>(); // parts and values of the step to be shown
	/// <summary>
	/// Objects recolored by HighlightProcess are appended here; Initialize clears it.
	/// </summary>
	List<GameObject> lastHighlightedParts = new List<GameObject>();
	public List<GameObject> allParts = new List<GameObject>(); //to highlight
	bool generatedFlag = false;
	List<int> stepsHistory = new List<int>(); //to know if we moved to another step to pop back to the previous step
	List<GameObject> PartsValuesSlots = new List<GameObject>(); //parts and values slot
	List<GameObject> PartsSlots = new List<GameObject>(); // parts slot
	List<string> TaggedParts = new List<string>(); //tagged parts to take a picture

	/// <summary>
	/// Pairs of combined code and description for each active code line created by
	/// ActiveCodesParsingProcess; the shown code only appends to it.
	/// </summary>
	List<KeyValuePair<string, string>> activeCodesList = new List<KeyValuePair<string, string>>();

	bool ErrorsTicketClosed = false;
	string lastSearch = "";

	private string path = "";
	private string savePath = "";
	ErrorsParser ERFull = new ErrorsParser(); //parser object for the full errors file
	ErrorsParser ER = new ErrorsParser(); //parser for the errors with steps file
	ErrorsParser Symptoms = new ErrorsParser(); //parser for the symptoms file
	FrequentAccess FrqAccess = new FrequentAccess(); //frequent access object
	IE ie = new IE(); // object holding ie number and title

	bool inMain = false; //if we are in the main part of the step (it is not an option to other steps)
	bool hideList = true; //if the error list is hidden or not
	/// <summary>
	/// Zero-based step last drawn by ShowProcedureSteps; order reports it plus one in analytics,
	/// and the CDS step view does not update it.
	/// </summary>
	int CurrentStepNumber = 0;
	int counter;
	/// <summary>
	/// Zero-based index of the last step drawn by either step view; openTheStepsProcedure reopens
	/// the XML procedure at it after FinishProcedure.
	/// </summary>
	int lastStep;

	public PVZPlayer PVZViewerTroubleshooting = new PVZPlayer();
	public GoogleAnalyticsManager googleAnalyticsManager = new GoogleAnalyticsManager();
	public ModelsManager modelsManager = new ModelsManager();


	Dictionary<string,string> AllIEs = new Dictionary<string, string>();
	/// <summary>
	/// Lines that SearchInGuieded matches by label text: each XML guided code, each CDS codesList
	/// entry whatever its coverage, and covered CDS events.
	/// </summary>
	List<GameObject> GuidedCodes = new List<GameObject>();
	/// <summary>
	/// Uncovered CDS event lines, searched by label in SearchInUnGuieded after the XML full-codes
	/// table.
	/// </summary>
	List<GameObject> UnGuidedCodesFromCDS = new List<GameObject>();
	ServiceReport CurrentServiceReports = new ServiceReport();
	/// <summary>
	/// StepsToAddToReport, ImagesToAddToReport, ImagesObjForAllSteps and ObservedList get one entry
	/// per answered step in the same order, so stepBack can pop them together and SaveServiceReport
	/// can pair images with steps by index.
	/// </summary>
	List<ServiceReport.GuidedStepsClass> StepsToAddToReport = new List<ServiceReport.GuidedStepsClass>();
	/// <summary>
	/// One list per drawn step of parts to offer for the report; stepBack pops the last one only
	/// when any exist.
	/// </summary>
	List<List<ServiceReport.PartResolutionClass>> PartsToAddToReport = new List<List<ServiceReport.PartResolutionClass>>();
	List<List<ServiceReport.FileReferencesClass>> ImagesToAddToReport = new List<List<ServiceReport.FileReferencesClass>>();
	public ImagesListManager ImagesFromStepsForServiceReports = new ImagesListManager();
	List<List<ImageObj>> ImagesObjForAllSteps = new List<List<ImageObj>>();
	/// <summary>
	/// Raw observed text typed for each answered step, put back into the input field when stepBack
	/// undoes that step.
	/// </summary>
	List<string> ObservedList = new List<string>();
	ServiceReportsManager serviceReportsManager = new ServiceReportsManager();
	/// <summary>
	/// Distinct part strings across all steps of the open CDS procedure, in first-seen order,
	/// filled by ShowBriefDescFromCDS and read by every CDS step.
	/// </summary>
	List<string> AllPartsOfProcedure = new List<string>();
	public GameObject ErrorsSideList;
	public Text ProcedureTitle;
	public GameObject procedureBar; //bottom bar when ur in the procedure
	/// <summary>
	/// Sent as a request header value in both telematics requests.
	/// </summary>
	public string Key;
	public string ServiceMeterReadingKey;
	public GameObject HighlightColorsList;
	public Button ShowHide;
	public GameObject BackButton;
	public Color CatColor;
	public GameObject MainManager;
	public GameObject UserPrefrenceManager;

	List<Dictionary<GameObject, GameObject>> partsParents = new List<Dictionary<GameObject, GameObject>>();
	public HTMLViewer htmlViewer = new HTMLViewer();
	/// <summary>
	/// Set by Initialize from the machine's InfoTypes row; picks the data source and which
	/// procedure panels ToggleStepsResults shows.
	/// </summary>
	bool FromCDS = false;
	public GameObject IEListPage;
	public Button TroubleshootingCodesButton;
	public GameObject YellowArrow;
	public InputField ObservedServiceReport;
	/// <summary>
	/// Passed to serviceReportsManager.SaveReport to tell it which flow built the report.
	/// </summary>
	bool ServiceReportSourceCDS = false;
	/// <summary>
	/// CDS error whose brief description was last opened; its Code tags part searches and analytics
	/// in the CDS step view.
	/// </summary>
	ErrorClass CurrentError;
	public ProcedureFeedBack procedureFeedBack;
	public Button StepsButton;
	public Button ResultsButton;
	public Button ShowActiveCodes;
	public GameObject NoInternetActiveCodes;
	/// <summary>
	/// One more than the number of active lines currently at the top of the code list (index 0 is
	/// the template), so ActiveCodesParsingProcess can remove exactly those; each list rebuild
	/// resets it to 1.
	/// </summary>
	int ActiveCodesListSize = 1;
	List<string> ActiveCodesList = new List<string>();
	public GameObject MachinePage;
	public Text SMUHoursText;
	public Text occurrenceCountText;
	public Text LastReportedText;
	/// <summary>
	/// foundCodes suppresses the fallback Last Reported date once any active code is parsed;
	/// thereIsActiveCodes lets ShowHideOcc show the occurrence column.
	/// </summary>
	private bool foundCodes=false;
	private bool thereIsActiveCodes=false;
	public GameObject FuzzySearchScreen;
	public GameObject FuzzyItemsList;
	/// <summary>
	/// Static, so other scripts can check whether the last load produced troubleshooting data; each
	/// loader sets it to false when it throws.
	/// </summary>
	public static bool IsThereTroubleshootingData = true;
	/// <summary>
	/// XML guided code lines, destroyed by DestroyCodes on the next rebuild.
	/// </summary>
	public List<GameObject> GuidedErrorsObjects = new List<GameObject>();
	//initilzes and prepares the required data to be used ,, only runs when this canvas is enabled
	//1- list of all the objects in the model 
	public IEnumerator Initialize()
	{
		// Every per-machine list is cleared first, because the model, the code lines and the
		// search targets all belong to the machine selected now.
		allParts.Clear();
		lastHighlightedParts.Clear();
		ActiveCodesList.Clear();
		GuidedCodes.Clear();
		UnGuidedCodesFromCDS.Clear();
		savePath = Paths.SavePath;
		path = Paths.ReadPath;
		NormalMachine = ModelsManager.NormalModelTroubleshooting;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		if (ModelsManager.NormalModelTroubleshooting != null)
		{
			originalMachinePos = ModelsManager.NormalModelTroubleshooting.transform.position;
			// Both the normal and the AR model are flattened into allParts, so later highlighting
			// and name lookups cover both.
			AddPartsFromtheModel(ModelsManager.NormalModelTroubleshooting);
		}
		if (ModelsManager.ARModelTroubleshooting != null)
		{
			AddPartsFromtheModel(ModelsManager.ARModelTroubleshooting);
		}
		// Highlighting is removed before any list is built; HideShowList flips the header state,
		// and the SetActive(false) after it hides the list content whatever the toggle left.
		DestroyCodes();
		resetMaterials();
		HideShowList();
		ErrorsSideList.transform.GetChild(0).gameObject.SetActive(false);
		
		string sn = MachineInfo.prefix + MachineInfo.sn;
		// A machine counts as CDS only when its InfoTypes row has Source exactly "CDS"; that row
		// must exist, since the FirstOrDefault result is read directly.
		if (Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == sn).FirstOrDefault().Source == "CDS")
			FromCDS = true;
		else
			FromCDS = false;

		// Fresh tables and parsers on each call, so lookups such as SearchInUnGuieded never see
		// rows from a machine opened earlier.
		AllErrorsDataFull = new List<Dictionary<string, string>>();
		AllSymptomsData = new List<Dictionary<string, string>>();
		AllErrorsData = new List<Dictionary<string, string>>();
		ERFull = new ErrorsParser();
		ER = new ErrorsParser();
		Symptoms = new ErrorsParser();
		// The CDS path is a coroutine and is awaited here, so the setup below runs only after its
		// lists exist; the bundle path runs synchronously.
		if (FromCDS)
			yield return GenerateErrorsSymptomsFromCDS();
		else
			GetXMLsFromBundle();

		occurrenceCountText.gameObject.SetActive(false);
		SMUHoursText.gameObject.SetActive(false);
		LastReportedText.gameObject.SetActive(false);
		 // Loads the per-machine open counters before any brief description can increment them.
		 LoadUsage();
		NoInternetActiveCodes.SetActive(false);
		thereIsActiveCodes = false;
		// Simulates a tap on the troubleshooting-codes button, running its listeners; foundCodes
		// is then reset for the next active-code fetch.
		TroubleshootingCodesButton.onClick.Invoke();
		foundCodes = false;


	}

	void GetIEsFreshList()
	{
		TableQuery<IE> data = Login.SQLiteManager.db.Table<IE>();
		AllIEs.Clear();
		foreach (var item in data)
		{
			AllIEs.Add(item.ieNumber, item.ieContent);
		}
	}
    //recursively add objects to the list 
    private void AddPartsFromtheModel(GameObject obj)
	{
			// Pre-order depth-first walk: a node is added before its children, so a root with
			// children A and B gives root, A, A's descendants, B, B's descendants.
			allParts.Add(obj);
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			AddPartsFromtheModel(obj.transform.GetChild(i).gameObject);
		}
	}
	void Update()
	{
		// PingPong(t * 0.9, 1) moves the highlight alpha from 0 to 1 and back every 2 / 0.9 ≈ 2.2
		// seconds, so parts using this material blink.
		Color c = materialToHighlight.color;
		c.a = Mathf.PingPong(Time.time *0.9f, 1.0f);
		materialToHighlight.color = c;
		
		if (Application.platform == RuntimePlatform.Android)
		{
			// On Android the hardware back key, reported as Escape, runs the same listeners as the
			// on-screen back button, which the procedure views rewire as the user moves.
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				TroubleshootingBack.transform.GetComponent<Button>().onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Loads the machine-type XML texts from the asset bundle and builds the code and symptom lists
	/// from them.
	/// </summary>
	private void GetXMLsFromBundle()
	{
		try
		{
			string mid = MachineInfo.type + MachineInfo.prefix + MachineInfo.sn;
			string name = MachineInfo.bundleName;

			var bundleTable = Login.SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == name).FirstOrDefault();
			// Outside model mode 3, each loaded bundle is unloaded with Unload(false), which keeps
			// assets already loaded from it, and this machine's bundle is loaded from the bytes in
			// the AssetBundles table; errors here are swallowed.
			if (ModelsManager.ModelMode != 3)
			{
				try
				{
					for (int i = 0; i < BundlesManager.AllLoadedBundles.Count; i++)
					{
						BundlesManager.AllLoadedBundles[i].Bundle.Unload(false);
					}
					BundlesManager.AllLoadedBundles.Clear();
					Debug.Log("here------2");
					bundle = AssetBundle.LoadFromMemory(bundleTable.bundle);
					BundlesManager.AllLoadedBundles.Add(new BundleClass(name, bundle));
				}
				catch { }

			}
			else
			{
				// Mode 3 reuses the bundle ModelsManager already holds instead of loading it
				// again.
				bundle = modelsManager.Bundle;
			}
			string type = MachineInfo.type;
			// The main XML is read without a check; the two files below are read only if the
			// bundle contains them.
			TextAsset txt = Object.Instantiate(bundle.LoadAsset(type + ".xml", typeof(TextAsset)) as TextAsset);
			XMLFile = txt.text;

			if (bundle.Contains(type + "_DTC_Codes_not_fully_covered.xml"))
			{
				txt = Object.Instantiate(bundle.LoadAsset(type + "_DTC_Codes_not_fully_covered.xml", typeof(TextAsset)) as TextAsset);
				XMLFileAllCodes = txt.text;
			}
			if (bundle.Contains(type + "_symptoms.xml"))
			{
				txt = Object.Instantiate(bundle.LoadAsset(type + "_symptoms.xml", typeof(TextAsset)) as TextAsset);
				XMLFileAllSymptoms = txt.text;

			}
			resetMaterials();
			// Clears back-button listeners left by a previous procedure before the new lists are
			// built.
			TroubleshootingBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
			GenerateErrorsFromXML();
			if (XMLFileAllSymptoms != null)
				PrepareSymptomsList();
			// Reached only if every step above succeeded; any exception lands in the catch and
			// marks the machine as having no troubleshooting data.
			IsThereTroubleshootingData = true;
		}
		catch { IsThereTroubleshootingData = false;  }
	}



	/// <summary>
	/// Parsed rows of the three XML files, each a dictionary keyed "Col1", "Col2" and so on; every
	/// loop that reads them starts at row 1, skipping row 0.
	/// </summary>
	List<Dictionary<string, string>> AllErrorsDataFull = new List<Dictionary<string, string>>();
	List<Dictionary<string, string>> AllSymptomsData = new List<Dictionary<string, string>>();
	List<Dictionary<string, string>> AllErrorsData = new List<Dictionary<string, string>>();
	/// <summary>
	/// Builds the code list from the bundle XML. A row whose Col1 isn't "EMPTY" starts a code, and
	/// the "EMPTY" rows after it continue it: a non-"EMPTY" Col6 starts a new step, Col7 adds a
	/// value and Col10 a part. Rows (Col1, Col6, Col7, Col10) = (A, S1, V1, P1), (EMPTY, EMPTY,
	/// EMPTY, P2), (EMPTY, S2, g01, EMPTY) give steps [S1, S2], values [[V1, ""], [g01]] and parts
	/// [[P1, P2], []], keeping values[k] and parts[k] aligned with steps[k].
	/// </summary>
	private void GenerateErrorsFromXML()
	{
		// The list is rebuilt from scratch, so no active-code lines remain at its top.
		ActiveCodesListSize = 1;
		DestroyCodes();

		GuidedErrorsObjects.Clear();
		// Child 0 of the list content is the template line and is kept; Destroy takes effect at
		// the end of the frame, so childCount stays stable while this loop runs.
		for (int i = 1; i < ErrorsList.transform.GetChild(0).childCount; i++)
		{
			Destroy(ErrorsList.transform.GetChild(0).GetChild(i).gameObject); //cleaning the list
		}
		if (XMLFileAllCodes != null)
		{
			
			AllErrorsDataFull = ERFull.GetLevel(XMLFileAllCodes, 3);
		}
		if (XMLFileAllSymptoms != null)
		{
			AllSymptomsData = Symptoms.GetLevel(XMLFileAllSymptoms, 2);
		}
		if (XMLFile != null)
		{
			AllErrorsData = ER.GetLevel(XMLFile, 11);
			for (int i = 1; i < AllErrorsData.Count; i++)
			{
				string errorNumber = "";
				AllErrorsData[i].TryGetValue("Col1", out errorNumber);
				// Spaces are stripped so the label and DTC compare equal to codes built without
				// spaces, such as combined active codes.
				errorNumber = errorNumber.Replace(" ", "");
				// Continuation rows carry "EMPTY" in Col1 and are skipped here, having been
				// consumed by the inner loop of the code above them.
				if (errorNumber != "EMPTY")
				{
					string description;
					AllErrorsData[i].TryGetValue("Col2", out description);
					GameObject tempLine = Instantiate(errorLine); //generating the list item object
                    tempLine.transform.SetParent(ErrorsList.transform.GetChild(0)); //place it in its spot in the list
                    // Registered in GuidedCodes so SearchInGuieded can open this code by its
                    // label.
                    GuidedCodes.Add(tempLine); //add it to the list so it can be used for search later on
                    tempLine.transform.localScale = errorLine.transform.localScale;
					tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = errorNumber; //error number location
					tempLine.transform.GetChild(1).GetChild(0).transform.GetComponent<Text>().text = description; //title location

					string symptom;
					AllErrorsData[i].TryGetValue("Col4", out symptom);

					string causes;
					AllErrorsData[i].TryGetValue("Col5", out causes);

					string procedure;
					AllErrorsData[i].TryGetValue("Col3", out procedure);

					List<string> steps = new List<string>();
					List<string> values = new List<string>();
					List<string> parts = new List<string>();
					int z = 1;
					string nextCell = "";
					// nextCell stays empty when this is the last row, so the continuation loop
					// doesn't run.
					if (i + z <= AllErrorsData.Count - 1)
					{
						AllErrorsData[i + z].TryGetValue("Col1", out nextCell);

					}
					string stepCurrent;
					string okCurrent;
					string NotokCurrent;
					string markerPoscurrent;
					AllErrorsData[i].TryGetValue("Col6", out stepCurrent);
					AllErrorsData[i].TryGetValue("Col8", out okCurrent);
					AllErrorsData[i].TryGetValue("Col9", out NotokCurrent);
					AllErrorsData[i].TryGetValue("Col11", out markerPoscurrent);
					// The code row's own step; on this row an "EMPTY" value is dropped, while on
					// continuation rows it becomes an empty-string placeholder.
					steps.Add(stepCurrent);
					tempLine.GetComponent<Error>().Ok.Add(okCurrent);
					tempLine.GetComponent<Error>().NotOk.Add(NotokCurrent);
					
					tempLine.GetComponent<Error>().MarkerPos.Add(markerPoscurrent);
					string valueCurrent;
					string partCurrent;
					AllErrorsData[i].TryGetValue("Col7", out valueCurrent);
					AllErrorsData[i].TryGetValue("Col10", out partCurrent);
					if (valueCurrent != "EMPTY")
					{
						values.Add(valueCurrent);
					}
					if (partCurrent != "EMPTY")
					{
						parts.Add(partCurrent);
					}
					// Reads continuation rows until one has a real code in Col1 or the table ends.
					while (nextCell == "EMPTY")
					{
						AllErrorsData[i + z].TryGetValue("Col7", out valueCurrent);
						AllErrorsData[i + z].TryGetValue("Col10", out partCurrent);
						AllErrorsData[i + z].TryGetValue("Col6", out stepCurrent);
						AllErrorsData[i + z].TryGetValue("Col9", out NotokCurrent);
						AllErrorsData[i + z].TryGetValue("Col8", out okCurrent);
						AllErrorsData[i + z].TryGetValue("Col11", out markerPoscurrent);

						// A new step text closes the previous step: its collected values and parts
						// are stored and fresh lists started, so the value and part read on this
						// same row belong to the new step.
						if (stepCurrent != "EMPTY")
						{
							steps.Add(stepCurrent);
							tempLine.GetComponent<Error>().Ok.Add(okCurrent);
							tempLine.GetComponent<Error>().NotOk.Add(NotokCurrent);
							tempLine.GetComponent<Error>().values.Add(values);
							tempLine.GetComponent<Error>().parts.Add(parts);
							tempLine.GetComponent<Error>().MarkerPos.Add(markerPoscurrent);
							values = new List<string>();

							parts = new List<string>();
						}
						// Value slots stay positional: an "EMPTY" cell becomes "", which
						// ShowProcedureSteps draws as a slot whose media icon isn't activated.
						if (valueCurrent == "EMPTY")
							values.Add("");
						else
							values.Add(valueCurrent);
						if (partCurrent != "EMPTY")
						{
							parts.Add(partCurrent);
						}
						z++;
						if (i + z < AllErrorsData.Count)
							AllErrorsData[i + z].TryGetValue("Col1", out nextCell);
						else
						{
							break;
						}
					}


					// Stores the last step's lists, which the loop never closes itself.
					tempLine.GetComponent<Error>().values.Add(values);
					tempLine.GetComponent<Error>().parts.Add(parts);
					tempLine.GetComponent<Error>().DTC = errorNumber;
					tempLine.GetComponent<Error>().description = description;
					tempLine.GetComponent<Error>().symptom = symptom;
					tempLine.GetComponent<Error>().possibleCauses = causes;
					tempLine.GetComponent<Error>().procedure = procedure;
					tempLine.GetComponent<Error>().steps = steps;
                    // Each tap opens the brief description and logs an analytics event; the
                    // lambdas capture this iteration's tempLine and errorNumber, which are
                    // declared inside the loop.
                    tempLine.GetComponent<Button>().onClick.AddListener(() => { ShowBriefDesc(tempLine);});
                    tempLine.GetComponent<Button>().onClick.AddListener(() => { googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + errorNumber); });
					tempLine.SetActive(true);
					GuidedErrorsObjects.Add(tempLine);
				}
			}

			// Lines from the not-fully-covered file: rows whose code contains "EMPTY" or whose
			// Col3 is exactly "Covered" are skipped.
			if (AllErrorsDataFull != null)
				for (int i=1; i < AllErrorsDataFull.Count; i++)
				{

					string errorNumber = "";
					AllErrorsDataFull[i].TryGetValue("Col1", out errorNumber);
					errorNumber = errorNumber.Replace(" ", "");
					string description;
					AllErrorsDataFull[i].TryGetValue("Col2", out description);
					string IE;
					AllErrorsDataFull[i].TryGetValue("Col3", out IE);
					if (!errorNumber.Contains("EMPTY") && IE != "Covered")
                    {
                    GameObject tempLine = Instantiate(errorLine);
                    tempLine.transform.SetParent(ErrorsList.transform.GetChild(0));
                    tempLine.transform.localScale = errorLine.transform.localScale;
                    tempLine.GetComponent<Error>().DTC = errorNumber;
                    tempLine.GetComponent<Error>().description = description;
                    tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = errorNumber;
                    tempLine.transform.GetChild(1).GetChild(0).transform.GetComponent<Text>().text = description;
                    // These lines go into neither GuidedCodes nor GuidedErrorsObjects; a tap
                    // searches by code, and SearchInUnGuieded then opens the IE from this row's
                    // Col3 unless a guided line matches first.
                    tempLine.GetComponent<Button>().onClick.AddListener(() => { SearchInGuidedAndUnguidedCodes(errorNumber); });
                    tempLine.SetActive(true);

				}
				}
		}
		// Moves the list content back to y = 0, keeping its x, so the rebuilt list is not left at
		// an old scroll offset.
		ErrorsList.transform.GetChild(0).GetComponent<RectTransform>().position = new Vector3(ErrorsList.transform.GetChild(0).GetComponent<RectTransform>().position.x,0, 0);
	}

	/// <summary>
	/// Destroys only the XML guided lines tracked in GuidedErrorsObjects; the rebuild methods clear
	/// that list right after, and other lines are removed by their child loops.
	/// </summary>
	public void DestroyCodes()
	{
		
		foreach (var item in GuidedErrorsObjects)
		{
			Destroy(item);
		}
	}
	/// <summary>
	/// Builds code and symptom lists from JSON in the machine's InfoTypes row. Each module gives
	/// code lines labelled mid-cid-fmi and event lines labelled mid-Ecid-(fmi); a covered entry
	/// loads its procedure from CodeProcedures by codeID and opens ShowBriefDescFromCDS, and an
	/// uncovered one opens its IE links. Symptoms come from the same row's SymptomsList. An
	/// exception stops the build where it is, keeps lines already created and sets
	/// IsThereTroubleshootingData to false.
	/// </summary>
	private IEnumerator GenerateErrorsSymptomsFromCDS()
	{
		// Yields once before touching the UI, so the work resumes on a later frame.
		yield return new WaitForSeconds(0);
		ActiveCodesListSize = 1;
		IEListPage.SetActive(false);
		DestroyCodes();
		GuidedErrorsObjects.Clear();
		for (int i = 1; i < ErrorsList.transform.GetChild(0).childCount; i++)
		{
			Destroy(ErrorsList.transform.GetChild(0).GetChild(i).gameObject); //cleaning the list
		}
		try
		{
			string sn = MachineInfo.prefix + MachineInfo.sn;
			JSONNode data = JSON.Parse(Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == sn).FirstOrDefault().CodesList);
			// Only the first SerialNumberList entry is read; each of its modules contributes its
			// codesList and eventList.
			for (int i = 0; i < data["content"]["data"]["SerialNumberList"][0]["modules"].Count; i++)
			{
				JSONNode module = data["content"]["data"]["SerialNumberList"][0]["modules"][i];
				string mid = module["mid"];
				string ModulTitle = (string)module["description"];
				for (int x = 0; x < module["codesList"].Count; x++)
				{

					string cidDesc = (string)module["codesList"][x]["cidDescription"];
					string fmiDesc = (string)module["codesList"][x]["fmiDescription"];
					string cid = (string)module["codesList"][x]["component"];
					string fmi = (string)module["codesList"][x]["failure"];
					string failureType = (string)module["codesList"][x]["failureType"];
					string componentType = (string)module["codesList"][x]["componentType"];
					string COVERAGE = (string)module["codesList"][x]["isCovered"];
					string ModulParagraph = (string)module["codesList"][x]["description"];
					string CodeID = (string)module["codesList"][x]["codeID"];
					GameObject tempLine = Instantiate(errorLine);
					tempLine.transform.SetParent(ErrorsList.transform.GetChild(0));
					// Added to GuidedCodes before the coverage check, so SearchInGuieded can also
					// invoke an uncovered code line and reach its IE listener.
					GuidedCodes.Add(tempLine);
					tempLine.transform.localScale = errorLine.transform.localScale;
					tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = mid + "-" + cid + "-" + fmi;
					tempLine.transform.GetChild(1).GetChild(0).transform.GetComponent<Text>().text = ModulTitle + "-" + ModulParagraph; //title location

                    
                    // Key holds the link title and Value the IE number; links without an
                    // ieControlNumber are left out.
                    List<KeyValuePair<string, string>> ieList = new List<KeyValuePair<string, string>>();
					for (int y = 0; y < module["codesList"][x]["SISLinks"].Count; y++)
					{
						JSONNode temp1 = module["codesList"][x]["SISLinks"][y];
						string title = (string)temp1["title"];
						string ieControlNumber = (string)temp1["ieControlNumber"];
						string mediaNumber = (string)temp1["mediaNumber"];
						string SIS = (string)temp1["SISLink"];
						if (ieControlNumber != null)
							ieList.Add(new KeyValuePair<string, string>(title, ieControlNumber));
					}

					if (COVERAGE == "true")
					{

						// In the stored procedure JSON a backslash pair before a quote is replaced
						// by a bare quote before parsing; the stepsList and gnumberList strings
						// inside it are then decoded further by turning '' into a quote and
						// URL-unescaping.
						JSONNode ModulData = JSON.Parse(Login.SQLiteManager.db.Table<CodeProcedures>().Where(x => x.ID == CodeID).FirstOrDefault().procedure.Replace("\\\\\"", "\""));
						string system = (string)ModulData["content"]["data"]["ProcedureDetails"]["systemResponse"]; //system response
						string steps = (string)ModulData["content"]["data"]["ProcedureDetails"]["stepsList"];
						string gnumberstostring = (string)ModulData["content"]["data"]["ProcedureDetails"]["gnumberList"];

						GnumberList Gnumberobj = new GnumberList();
						if (gnumberstostring != null)
							if (gnumberstostring.Trim() != "")
							{
								gnumberstostring = gnumberstostring.Replace("''", "\"");
								gnumberstostring = WWW.UnEscapeURL(gnumberstostring);
								// Without a non-blank gnumberList the error keeps the
								// default-constructed GnumberList.
								Gnumberobj = JsonUtility.FromJson<GnumberList>(gnumberstostring);
							}
						if (steps != null)
							if (steps.Trim() != "")
							{
								steps = steps.Replace("''", "\"");
								steps =  WWW.UnEscapeURL(steps);
							
							}

						// The ErrorClass code has the dash form mid-cid-fmi, which
						// ShowBriefDescFromCDS splits into module, middle and failure parts.
						ErrorClass error = new ErrorClass(mid + "-" + cid + "-" + fmi, steps, ModulTitle + "-" + ModulParagraph, system, Gnumberobj);
						tempLine.GetComponent<Button>().onClick.AddListener(() => { ShowBriefDescFromCDS(error); });
						tempLine.GetComponent<Button>().onClick.AddListener(() => { googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + mid + "-" + cid + "-" + fmi); });
					}
					else
					{
						// For uncovered codes a single link opens directly; any other count, zero
						// included, shows the IE list page.
						if (ieList.Count == 1)
							tempLine.GetComponent<Button>().onClick.AddListener(() => { OpenIE(ieList[0].Value,ieList[0].Key); });
						else
							tempLine.GetComponent<Button>().onClick.AddListener(() => { ListAllIEs(ieList); });

					}
					tempLine.SetActive(true);
				}
				for (int x = 0; x < module["eventList"].Count; x++)
				{
					string cid = (string)module["eventList"][x]["eventid"];
					string fmi = (string)module["eventList"][x]["failure"];
					string failureType = (string)module["eventList"][x]["failureType"];
					string eventType = (string)module["eventList"][x]["eventType"];
					string COVERAGE = (string)module["eventList"][x]["isCovered"];
					string ModulParagraph = (string)module["eventList"][x]["Description"];
					string CodeID = (string)module["eventList"][x]["codeID"];
					GameObject tempLine = Instantiate(errorLine);
					tempLine.transform.SetParent(ErrorsList.transform.GetChild(0));
					tempLine.transform.localScale = errorLine.transform.localScale;
					// Event labels use the E prefix and parentheses, unlike the dash-only
					// ErrorClass code built for the covered case.
					tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = mid + "-E" + cid + "-(" + fmi + ")";
					tempLine.transform.GetChild(1).GetChild(0).transform.GetComponent<Text>().text = ModulTitle + "-" + ModulParagraph; //title location

					List<KeyValuePair<string, string>> ieList = new List<KeyValuePair<string, string>>();
					for (int y = 0; y < module["eventList"][x]["SISLinks"].Count; y++)
					{
						JSONNode temp1 = module["eventList"][x]["SISLinks"][y];
						string title = (string)temp1["title"];
						string ieControlNumber = (string)temp1["ieControlNumber"];
						string mediaNumber = (string)temp1["mediaNumber"];
						string SIS = (string)temp1["SISLink"];
						if (ieControlNumber != null)
							ieList.Add(new KeyValuePair<string, string>(title, ieControlNumber));
					}

					if (COVERAGE == "true")
					{
						// Only covered events are searchable as guided; uncovered ones go to
						// UnGuidedCodesFromCDS.
						GuidedCodes.Add(tempLine);
						JSONNode ModulData = JSON.Parse(Login.SQLiteManager.db.Table<CodeProcedures>().Where(x => x.ID == CodeID).FirstOrDefault().procedure.Replace("\\\\\"", "\""));
						string system = (string)ModulData["content"]["data"]["ProcedureDetails"]["systemResponse"]; //system response
						string steps = (string)ModulData["content"]["data"]["ProcedureDetails"]["stepsList"];
						string gnumberstostring = (string)ModulData["content"]["data"]["ProcedureDetails"]["gnumberList"];
						GnumberList Gnumberobj = new GnumberList();
						if (gnumberstostring != null)
							if (gnumberstostring.Trim() != "")
							{
								gnumberstostring = gnumberstostring.Replace("''", "\"");
							
								gnumberstostring = WWW.UnEscapeURL(gnumberstostring);
								Gnumberobj = JsonUtility.FromJson<GnumberList>(gnumberstostring);
							}
						if (steps != null)
							if (steps.Trim() != "")
							{
								steps = steps.Replace("''", "\"");

								steps = WWW.UnEscapeURL(steps);
					
							}
						ErrorClass error = new ErrorClass(mid + "-" + cid + "-" + fmi, steps, ModulTitle + "-" + ModulParagraph, system, Gnumberobj);
						tempLine.GetComponent<Button>().onClick.AddListener(() => { ShowBriefDescFromCDS(error); });
						tempLine.GetComponent<Button>().onClick.AddListener(() => { googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + mid + "-" + cid + "-" + fmi); });
					}
					else
					{
						UnGuidedCodesFromCDS.Add(tempLine);
						// With no IE link an uncovered event offers a support ticket for its label
						// instead of an empty IE list.
						if (ieList.Count == 1)
							tempLine.GetComponent<Button>().onClick.AddListener(() => { OpenIE(ieList[0].Value, ieList[0].Key); });
						else if (ieList.Count == 0)
							tempLine.GetComponent<Button>().onClick.AddListener(() => { ShowTicketSystemScreen(mid + "-E" + cid + "-(" + fmi + ")"); });
						else
							tempLine.GetComponent<Button>().onClick.AddListener(() => { ListAllIEs(ieList); });

					}

					tempLine.SetActive(true);
				}
			}
			// Symptom lines are cleared and rebuilt only after every module is processed.
			for (int i = 1; i < SymptomsList.transform.GetChild(0).childCount; i++)
			{
				Destroy(SymptomsList.transform.GetChild(0).GetChild(i).gameObject); //cleaning the list
			}

			string symptoms = Login.SQLiteManager.db.Table<InfoTypes>().Where(x => x.SN == sn).FirstOrDefault().SymptomsList;
			// A null SymptomsList leaves the symptoms list empty without failing.
			if (symptoms != null)
			{
				JSONNode symptomsJson = JSON.Parse(symptoms);

				for (int x = 0; x < symptomsJson["content"]["data"]["SerialNumberList"][0]["symptoms"].Count; x++)
				{
					JSONNode module = symptomsJson["content"]["data"]["SerialNumberList"][0]["symptoms"][x];
					string COVERAGE = (string)module["isCovered"];
					string ModulParagraph = (string)module["description"];
					string CodeID = (string)module["symptomID"];
					GameObject tempLine = Instantiate(SymptomLine);
					tempLine.transform.SetParent(SymptomsList.transform.GetChild(0));
					tempLine.transform.localScale = errorLine.transform.localScale;
					tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = ModulParagraph;
					tempLine.SetActive(true);

					if (COVERAGE == "true")
					{

						JSONNode ModulData = JSON.Parse(Login.SQLiteManager.db.Table<SymptomsProcedures>().Where(x => x.ID == CodeID).FirstOrDefault().symptom.Replace("\\\\\"", "\""));
						string ID = (string)ModulData["content"]["data"]["SymptomDetails"]["symptomID"];
						string mode = (string)ModulData["content"]["data"]["SymptomDetails"]["modifier"]; //mode to load 
						string system = (string)ModulData["content"]["data"]["SymptomDetails"]["systemResponse"]; //system response
						string steps = (string)ModulData["content"]["data"]["SymptomDetails"]["stepsList"];
						string gnumberstostring = (string)ModulData["content"]["data"]["SymptomDetails"]["gnumberList"];
						GnumberList Gnumberobj = new GnumberList();
						if (gnumberstostring != null)
							if (gnumberstostring.Trim() != "")
							{
								gnumberstostring = gnumberstostring.Replace("''", "\"");
								gnumberstostring = WWW.UnEscapeURL(gnumberstostring);
								Gnumberobj = JsonUtility.FromJson<GnumberList>(gnumberstostring);
							}
						if (steps != null)
							if (steps.Trim() != "")
							{
								steps = steps.Replace("''", "\"");
                                steps = WWW.UnEscapeURL(steps);

						}
						// A covered symptom has no code, so its description serves as both code
						// and title of the ErrorClass.
						ErrorClass error = new ErrorClass(ModulParagraph, steps, ModulParagraph, system, Gnumberobj);
                        tempLine.GetComponent<Button>().onClick.AddListener(() => { ShowBriefDescFromCDS(error); });
						tempLine.GetComponent<Button>().onClick.AddListener(() => { googleAnalyticsManager.GoogleAnalyticsEvent("Symptoms:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Symptom = " + error.Description); });

					}
					else
					{
						List<KeyValuePair<string, string>> ieList = new List<KeyValuePair<string, string>>();
						// Uncovered symptoms read links only from the first SymLinks entry, and a
						// single link opens without a title.
						for (int y = 0; y < module["SymLinks"][0]["SISLinks"].Count; y++)
						{
							JSONNode temp1 = module["SymLinks"][0]["SISLinks"][y];
							string title = (string)temp1["title"];
							string ieControlNumber = (string)temp1["ieControlNumber"];
							string mediaNumber = (string)temp1["mediaNumber"];
							string SIS = (string)temp1["SISLink"];
							if (ieControlNumber != null)
								ieList.Add(new KeyValuePair<string, string>(title, ieControlNumber));
						}
						if (ieList.Count == 1)
							tempLine.GetComponent<Button>().onClick.AddListener(() => { OpenIE(ieList[0].Value, ""); });
						else
							tempLine.GetComponent<Button>().onClick.AddListener(() => { ListAllIEs(ieList); });

					}
				}
			}
			IsThereTroubleshootingData = true;
		}
		catch { IsThereTroubleshootingData = false; }
	}

	/// <summary>
	/// Fills the IE list page from title and number pairs, reusing child 0 of the nested content as
	/// the row template and destroying the other rows first. Each row shows the number, then the
	/// title, and opens that IE; both are copied into locals so each lambda keeps its own pair. An
	/// empty list still shows the page, with no rows.
	/// </summary>
	void ListAllIEs(List<KeyValuePair<string, string>> list)
    {
        for (int i = 1; i < IEListPage.transform.GetChild(0).GetChild(0).GetChild(0).childCount; i++)
        {
            Destroy(IEListPage.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(i).gameObject); //cleaning the list
        }
        for (int i = 0; i < list.Count; i++)
        {
            GameObject tempLine = Instantiate(IEListPage.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject);
            tempLine.transform.SetParent(IEListPage.transform.GetChild(0).GetChild(0).GetChild(0));
            tempLine.transform.localScale = IEListPage.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).localScale;          
            tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = list[i].Value;
			tempLine.transform.GetChild(0).GetChild(1).transform.GetComponent<Text>().text = list[i].Key;
			string ieNum= list[i].Value;
			string ieTitle = list[i].Key;
			tempLine.transform.GetComponent<Button>().onClick.AddListener(() => { OpenIE(ieNum,ieTitle); }); 
			tempLine.SetActive(true);
		}
		IEListPage.SetActive(true);
	}

	/// <summary>
	/// Opens an XML guided code: resets all per-procedure report state, starts a new ServiceReport
	/// for this serial, splits the DTC for the report, fills the brief panel, bumps and saves the
	/// code's open count, and wires the panel's start button to step 0.
	/// </summary>
	void ShowBriefDesc(GameObject tempProcedure) //brief desc of the error fill it with the correct data, procedure title, symptom of the error,cause of the error, parts that are needed (with order button)
	{
        procedureFeedBack.ClearRepairNotes();
		ObservedServiceReport.text = "";
		StepsToAddToReport.Clear();
		PartsToAddToReport.Clear();
		ImagesToAddToReport.Clear();
		ImagesObjForAllSteps.Clear();
		ImagesFromStepsForServiceReports.CleanLists();
		ObservedList.Clear();
		CurrentServiceReports = new ServiceReport();
		CurrentServiceReports.SerialNumber=(MachineInfo.prefix + MachineInfo.sn);
		CurrentServiceReports.DealerCode = Token.dealerCode;
		CurrentServiceReports.ViewerOption = "Private";
		CurrentServiceReports.Type = "CID";
		CurrentServiceReports.Guided = true;
		ServiceReportSourceCDS = false;
        Debug.Log(tempProcedure.GetComponent<Error>().DTC);
        int startOfCode2 = 0;
        // The DTC is split on its dashes: "27-168-3" gives module "27", middle "168" and failure
        // "3". A code with parentheses such as "12-E34(2)" takes the middle up to "(" and the
        // failure inside the parentheses, giving "12", "E34" and "2".
        int endOfCode2 = tempProcedure.GetComponent<Error>().DTC.IndexOf("-");
        int startOfRDF22 ;
        int endOfRDF22 ;
        int startOfFMI2;
        int endOfFMI2;

        if (tempProcedure.GetComponent<Error>().DTC.Contains("("))
        {
            startOfRDF22 = tempProcedure.GetComponent<Error>().DTC.IndexOf("-") + "-".Length;
            endOfRDF22 = tempProcedure.GetComponent<Error>().DTC.IndexOf("(");
            startOfFMI2 = tempProcedure.GetComponent<Error>().DTC.IndexOf("(") + "(".Length;
            endOfFMI2 = tempProcedure.GetComponent<Error>().DTC.IndexOf(")");
        }
        else
        {
            startOfRDF22 = tempProcedure.GetComponent<Error>().DTC.IndexOf("-") + "-".Length;
            endOfRDF22 = tempProcedure.GetComponent<Error>().DTC.LastIndexOf("-");
            startOfFMI2 = tempProcedure.GetComponent<Error>().DTC.LastIndexOf("-") + "-".Length;
            endOfFMI2 = tempProcedure.GetComponent<Error>().DTC.Length;
        }
        String ModuleID = tempProcedure.GetComponent<Error>().DTC.Substring(startOfCode2, endOfCode2 - startOfCode2);
        String rdf2 = tempProcedure.GetComponent<Error>().DTC.Substring(startOfRDF22, endOfRDF22 - startOfRDF22);
        String fmi2 = tempProcedure.GetComponent<Error>().DTC.Substring(startOfFMI2, endOfFMI2 - startOfFMI2);

        CurrentServiceReports.DiagnosticCode = new ServiceReport.DiagnosticCodeClass(ModuleID, rdf2, fmi2);
		CurrentServiceReports.DiagnosticDescription = tempProcedure.GetComponent<Error>().description;
		// Index 0 of the parts list is the template row; the others are left from the previous
		// code.
		for (int i = 1; i < BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).childCount; i++)
		{
			Destroy(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		BriefDescPanel.transform.GetChild(0).Find("error number").GetComponent<Text>().text = tempProcedure.GetComponent<Error>().DTC;
		BriefDescPanel.transform.GetChild(0).Find("title").GetComponent<Text>().text = tempProcedure.GetComponent<Error>().description;
		BriefDescPanel.transform.GetChild(0).Find("procedure").GetComponent<Text>().text = tempProcedure.GetComponent<Error>().procedure;
		ProcedureTitle.text = tempProcedure.GetComponent<Error>().procedure + " | STEP " + 1.ToString();
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(0).Find("symptoms").GetComponent<Text>().text = tempProcedure.GetComponent<Error>().symptom;
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(1).Find("possible causes").GetComponent<Text>().text = tempProcedure.GetComponent<Error>().possibleCauses;

		List<string> parts = new List<string>();
		// Parts are collected across every step, skipping empty strings, and deduplicated in
		// first-seen order.
		for (int i = 0; i < tempProcedure.GetComponent<Error>().parts.Count; i++)
		{
			for (int b = 0; b < tempProcedure.GetComponent<Error>().parts[i].Count; b++)
			{
				if (tempProcedure.GetComponent<Error>().parts[i][b] != string.Empty)
				{
					if (!parts.Contains(tempProcedure.GetComponent<Error>().parts[i][b]))
					{

						parts.Add(tempProcedure.GetComponent<Error>().parts[i][b]);
					}
				}
			}
		}
		for (int i = 0; i < parts.Count; i++)
		{
			string partNumber = parts[i];
			GameObject tempLine = Instantiate(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(0).gameObject);
			string nameToShow = partNumber;

			// Shows the first model object whose name contains the part number with or without
			// dashes, so "123-4567" also matches a name containing "1234567"; with no match the
			// raw number is shown.
			for (int j = 0; j < allParts.Count; j++)
			{
				if ((allParts[j].transform.name.Contains(partNumber)) || (allParts[j].transform.name.Contains((partNumber.Replace("-", "")))))
				{
					nameToShow = allParts[j].transform.name;
					break;
				}
			}

			// Any "--" in the shown name appears as a space.
			tempLine.transform.GetComponent<Text>().text = nameToShow.Replace("--", " "); ;
			tempLine.transform.SetParent(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1));
			tempLine.transform.localScale = BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(0).localScale;
			string PartToSearch = "";
			if (MachineInfo.prefix.Contains("-"))
			{

				PartToSearch = MachineInfo.prefix;
				PartToSearch = PartToSearch.Substring(0, PartToSearch.LastIndexOf("-"));
			}
			// The order button searches for the raw part number, not the displayed name.
			tempLine.transform.GetComponent<Button>().onClick.AddListener(() => { order(partNumber, tempProcedure.GetComponent<Error>().DTC); });
			tempLine.SetActive(true);
		}

		currentError = tempProcedure;
		// FrqAccess keeps two parallel lists, code and count; a code opened for the first time is
		// appended with 0 and then incremented, so its count becomes 1, and the counts are written
		// to disk at once.
		int frq = FrqAccess.ErrorNum.IndexOf(currentError.GetComponent<Error>().DTC); // remember how often each code is opened
		if (frq < 0) { FrqAccess.ErrorNum.Add(currentError.GetComponent<Error>().DTC); FrqAccess.Frequent.Add(0); frq = FrqAccess.Frequent.Count - 1; }
		FrqAccess.Frequent[frq]++;
		SaveUsage();

		// Clears the step view and history before the start button is rewired, so the procedure
		// starts fresh at step 0.
		StartNewProcedure();
		BriefDescPanel.transform.GetChild(0).Find("show bottom bar").GetComponent<Button>().onClick.RemoveAllListeners();
		BriefDescPanel.transform.GetChild(0).Find("show bottom bar").GetComponent<Button>().onClick.AddListener(() => { ShowProcedureSteps(tempProcedure, 0); });
		BriefDescPanel.transform.GetChild(1).GetChild(1).GetComponent<Scrollbar>().value = 1;
		// Toggling the panel off and on and flipping childControlHeight make the layout
		// recalculate for the new content.
		BriefDescPanel.SetActive(false);
		BriefDescPanel.SetActive(true);
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetComponent<VerticalLayoutGroup>().childControlHeight = false;
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetComponent<VerticalLayoutGroup>().childControlHeight = true;


	}

	/// <summary>
	/// Opens a CDS code or symptom: resets report state, parses the steps JSON into a StepList
	/// whose entries carry a 1-based StepNum with part, value, tool and result lists, and lists
	/// each distinct part and tool of the procedure on the brief panel. Its start button opens
	/// ShowProcedureStepsFromCDS with 1, the value that method expects since it subtracts one.
	/// </summary>
	private void ShowBriefDescFromCDS(ErrorClass error)
	{
        Debug.Log(error.Code);       
        procedureFeedBack.ClearRepairNotes();
		ObservedServiceReport.text = "";
		StepsToAddToReport.Clear();
		PartsToAddToReport.Clear();
		ImagesToAddToReport.Clear();
		ImagesFromStepsForServiceReports.CleanLists();
		CurrentServiceReports = new ServiceReport();
		CurrentServiceReports.SerialNumber = (MachineInfo.prefix + MachineInfo.sn);
		CurrentServiceReports.DealerCode = Token.dealerCode;
		// An empty dealer code is replaced with a fixed fallback code in this flow.
		if (Token.dealerCode == "")
			CurrentServiceReports.DealerCode = "CAT";

		CurrentServiceReports.ViewerOption = "Private";
		CurrentServiceReports.Type = "CID";
		CurrentServiceReports.Guided = true;
		ServiceReportSourceCDS = true;
        Debug.Log(error.Code);
		
        // Same splitting as in ShowBriefDesc, so "27-168-3" gives "27", "168" and "3".
        int startOfCode = 0;
        int endOfCode = error.Code.IndexOf("-");
        int startOfRDF2;
        int endOfRDF2;
        int startOfFMI;
        int endOfFMI;

        if (error.Code.Contains("("))
        {
            startOfRDF2 = error.Code.IndexOf("-") + "-".Length;
            endOfRDF2 = error.Code.IndexOf("(");
            startOfFMI = error.Code.IndexOf("(") + "(".Length;
            endOfFMI = error.Code.IndexOf(")");
        }
        else
        {
            startOfRDF2 = error.Code.IndexOf("-") + "-".Length;
            endOfRDF2 = error.Code.LastIndexOf("-");
            startOfFMI = error.Code.LastIndexOf("-") + "-".Length;
            endOfFMI = error.Code.Length;
        }

        String ModuleID = error.Code.Substring(startOfCode, endOfCode - startOfCode);
        String rdf2 = error.Code.Substring(startOfRDF2, endOfRDF2 - startOfRDF2);
        String fmi2 = error.Code.Substring(startOfFMI, endOfFMI - startOfFMI);
        CurrentServiceReports.DiagnosticCode = new ServiceReport.DiagnosticCodeClass(ModuleID, rdf2, fmi2);

		CurrentServiceReports.DiagnosticDescription = error.Description;
		// AllPartsOfProcedure and CurrentError are reset here because the CDS step view reads both
		// for every step.
		AllPartsOfProcedure.Clear();
		CurrentError = error;
		for (int i = 1; i < BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).childCount; i++)
		{
			Destroy(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		for (int i = 1; i < BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(3).GetChild(1).childCount; i++)
		{
			Destroy(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(3).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		BriefDescPanel.transform.GetChild(0).Find("error number").GetComponent<Text>().text = error.Code;
		BriefDescPanel.transform.GetChild(0).Find("title").GetComponent<Text>().text = error.Description;
		BriefDescPanel.transform.GetChild(0).Find("procedure").GetComponent<Text>().text = "";
		ProcedureTitle.text = "STEP " + 1.ToString();
		// The system response is URL-unescaped for display; the possible-causes field is left
		// blank in this flow.
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(0).Find("symptoms").GetComponent<Text>().text = WWW.UnEscapeURL(error.SystemResponse);
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(1).Find("possible causes").GetComponent<Text>().text = "";


		List<string> tools = new List<string>();
		StepList StepsListObj = new StepList();
		JSONNode stepsJson = JSON.Parse(error.Steps);


		error.Steps = WWW.UnEscapeURL(error.Steps);
		// Each StepsList entry's Parts, ValuesGnumbers and Tools arrays are turned back into text
		// and reparsed; Results pairs a result ID with the next step number or "end".
		for (int i = 0; i < stepsJson["StepsList"].Count; i++)
		{

			string DescriptionID = (string)stepsJson["StepsList"][i]["DescriptionID"];
			string parts = (stepsJson["StepsList"][i]["Parts"]).ToString();
			string valuesGnumber = (stepsJson["StepsList"][i]["ValuesGnumbers"]).ToString();
			string stepTools = (stepsJson["StepsList"][i]["Tools"]).ToString();
			JSONNode results = JSON.Parse(((stepsJson["StepsList"][i]["Results"])).ToString());
			JSONNode partsString = JSON.Parse(parts);
			JSONNode valuesString = JSON.Parse(valuesGnumber);
			JSONNode toolsString = JSON.Parse(stepTools);
			List<ResultClass> res = new List<ResultClass>();
			for (int r = 0; r < results.Count; r++)
			{
				string Answer = (string)results[r]["Result"];
				string StepNumber = (string)results[r]["StepNumber"];
				res.Add(new ResultClass(Answer, StepNumber));
			}


			List<string> values = new List<string>();
			for (int v = 0; v < valuesString.Count; v++)
			{
				values.Add((string)valuesString[v]);
			}

			List<string> parts2 = new List<string>();
			for (int v = 0; v < partsString.Count; v++)
			{
				// A part enters AllPartsOfProcedure once for the whole procedure and parts2 once
				// per step; tools are deduplicated the same way, across the procedure for the
				// panel and per step.
				if (!AllPartsOfProcedure.Contains((string)partsString[v]))
					AllPartsOfProcedure.Add((string)partsString[v]);
				if (!parts2.Contains((string)partsString[v]))
				{
					parts2.Add((string)partsString[v]);

				}
			}

			List<string> toolsc = new List<string>();
			for (int v = 0; v < toolsString.Count; v++)
			{
				if (!tools.Contains((string)toolsString[v]))
				{
					tools.Add((string)toolsString[v]);

				}

				if (!toolsc.Contains((string)toolsString[v]))
				{
					toolsc.Add((string)toolsString[v]);

				}
			}

			StepClass tempstep = new StepClass(DescriptionID);
			tempstep.Parts = parts2;
			tempstep.ValuesGnumbers = values;
			tempstep.Tools = toolsc;
			tempstep.Results = res;
			// StepNum is 1-based, matching the step numbers in Results.
			tempstep.StepNum = i + 1;
			StepsListObj.StepsList.Add(tempstep);
		}

		for (int i = 0; i < AllPartsOfProcedure.Count; i++)
		{

			// Display text is cut from the raw part string, starting after the last '/' that isn't
			// the final character and ending at the last '['. "Engine/123-4567--Pump[2]" gives
			// "123-4567--Pump", and the order button searches the text before the last "--",
			// "123-4567".
			string partNumber = AllPartsOfProcedure[i];
			GameObject tempLine = Instantiate(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(0).gameObject);

			int startOfCode2 = 0;
			string newCode2 = partNumber;
			for (int z = 0; z < partNumber.Length; z++)
			{
				if (partNumber[z] == '/')
				{
					if (z != partNumber.Length - 1)
					{
						startOfCode2 = z + 1;

					}
				}
			}
			int endOfCode2 = 0;
			if (partNumber.Contains("["))
			{
				endOfCode2 = partNumber.LastIndexOf("[");
				newCode2 = partNumber.Substring(startOfCode2, endOfCode2 - startOfCode2);
			}


			// Strings without '[' reach here unchanged, so this cut after the last '/' is what
			// removes their path.
			if (newCode2.Contains("/")&&newCode2.LastIndexOf("/") != newCode2.Length)
			{
				int startOfService = newCode2.LastIndexOf("/") + 1;
				int endOfService = newCode2.Length;
				newCode2 = newCode2.Substring(startOfService, endOfService - startOfService);
			}
			tempLine.transform.GetComponent<Text>().text = newCode2;
			tempLine.transform.SetParent(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1));
			tempLine.transform.localScale = BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(2).GetChild(1).GetChild(0).localScale;
			string PartToSearch = "";
			if (MachineInfo.prefix.Contains("-"))
			{

				PartToSearch = MachineInfo.prefix;
				PartToSearch = PartToSearch.Substring(0, PartToSearch.LastIndexOf("-"));
			}
			string PartToSearchNew = newCode2;

			if (newCode2.Contains("--"))
			{
				int startOfCodePart = 0;
				int endOfCodePart = newCode2.LastIndexOf("--");
				PartToSearchNew = newCode2.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
			}
			tempLine.transform.GetComponent<Button>().onClick.AddListener(() => { order(PartToSearchNew, error.Code); });
			tempLine.SetActive(true);
		}

		// Tools use the second panel list, child 3, with its own template row at index 0.
		for (int i = 0; i < tools.Count; i++)
		{
			string tool = tools[i];
			GameObject tempLine = Instantiate(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(3).GetChild(1).GetChild(0).gameObject);
			tempLine.transform.GetComponent<Text>().text = tool;
			tempLine.transform.SetParent(BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(3).GetChild(1));
			tempLine.transform.localScale = BriefDescPanel.transform.GetChild(1).GetChild(0).GetChild(3).GetChild(1).GetChild(0).localScale;
			tempLine.SetActive(true);
		}

		BriefDescPanel.transform.GetChild(0).Find("show bottom bar").GetComponent<Button>().onClick.RemoveAllListeners();
		// The StepList is captured by this listener, so moving between steps never reparses the
		// procedure.
		BriefDescPanel.transform.GetChild(0).Find("show bottom bar").GetComponent<Button>().onClick.AddListener(() => { ShowProcedureStepsFromCDS(error, StepsListObj, 1); });
		BriefDescPanel.transform.GetChild(1).GetChild(1).GetComponent<Scrollbar>().value = 1;


		BriefDescPanel.SetActive(false);
		BriefDescPanel.SetActive(true);
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetComponent<VerticalLayoutGroup>().childControlHeight = false;
		BriefDescPanel.transform.GetChild(1).GetChild(0).GetComponent<VerticalLayoutGroup>().childControlHeight = true;
	}

	/// <summary>
	/// Only a solved outcome hands the collected per-step parts lists to the feedback panel for
	/// selection; otherwise nothing happens here.
	/// </summary>
	public void CreateServiceReportObj(bool solved)
	{
        if (solved)
        {
			Debug.Log("here");
            procedureFeedBack.AddReportsPartsToListToSelect(PartsToAddToReport);

        }
    }

	/// <summary>
	/// Called with the user's selections: replaces PartResolution with the chosen parts, stores
	/// "---" for blank or all-space notes, attaches each image as base64, then saves and shows the
	/// report.
	/// </summary>
	public void FilterPartsListRepairNotesForServiceReports(List<string> parts,string RepairNotes,List<ImageObj> ImagesBytes)
	{
		List<ServiceReport.PartResolutionClass> listToAdd = new List<ServiceReport.PartResolutionClass>();
		foreach (var item in parts)
		{
			listToAdd.Add(new ServiceReport.PartResolutionClass(item));
		}
		CurrentServiceReports.PartResolution = listToAdd;
		if (RepairNotes.Replace(" ", "") == "")
			RepairNotes = "---";
        CurrentServiceReports.RepairNotes = RepairNotes;
        for (int i = 0; i < ImagesBytes.Count; i++)
        {
            var str64 = System.Convert.ToBase64String(ImagesBytes[i].Bytes);
            CurrentServiceReports.FileReferences.Add(new ServiceReport.FileReferencesClass(str64));
        }
		SaveServiceReport(true);
    }

	/// <summary>
	/// Deduplicates PartResolution by part and keeps the parts only when the feedback panel's
	/// includePartsNotes is set. ImagesToAddToReport[i] is attached to GuidedSteps[i], which relies
	/// on both lists receiving one entry per answered step.
	/// </summary>
	public void SaveServiceReport(bool showLocally)
	{
		List<string> parts = new List<string>();
		for (int i = 0; i < CurrentServiceReports.PartResolution.Count; i++)
		{
			if(!parts.Contains(CurrentServiceReports.PartResolution[i].Part))
			parts.Add(CurrentServiceReports.PartResolution[i].Part);
		}
		CurrentServiceReports.PartResolution.Clear();
		if (procedureFeedBack.includePartsNotes)
		{
			for (int i = 0; i < parts.Count; i++)
			{
				CurrentServiceReports.PartResolution.Add(new ServiceReport.PartResolutionClass(parts[i]));
			}
		}
		CurrentServiceReports.GuidedSteps=StepsToAddToReport;
		for (int i=0;i<ImagesToAddToReport.Count;i++) { 
			CurrentServiceReports.GuidedSteps[i].FileReferences = ImagesToAddToReport[i];
		}
		Debug.Log("here");
        serviceReportsManager.SaveReport(CurrentServiceReports,true, showLocally, ServiceReportSourceCDS,true);
    }

	/// <summary>
	/// Clears the XML step view's value and part slots, keeping template child 0, and empties the
	/// back-step history; it reads currentError, so a brief description must have been opened
	/// first.
	/// </summary>
	public void StartNewProcedure()
	{
		currentError.GetComponent<Error>().DTC.ToLower();
		inMain = true;
		foreach (var item in valuesPartsList)
		{
			Destroy(item);

		}
		valuesPartsList.Clear();
		for (int i = 1; i < procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(3).childCount; i++)
		{
			Destroy(procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(3).GetChild(i).gameObject); //cleaning the list
		}
		stepsHistory.Clear();
		CurrentStepNumber = 0;
	}
	
	/// <summary>
	/// Draws one zero-based step of an XML procedure: step text, OK and Not OK texts, and one slot
	/// per value with its media icon, plus, where the step has a part at the same index, the part's
	/// name with order and locate buttons. It highlights the first slot's part, wires OK and Not OK
	/// to CheckWhatNextStep and both back buttons to stepBack, and logs the step.
	/// </summary>
	private void ShowProcedureSteps(GameObject tempProcedure, int stepNumber)
	{
		// The back button appears from the second step on.
		if (stepNumber > 0)
		{
			BackButton.SetActive(true);
		}
		else
		{
			BackButton.SetActive(false);
		}
		PartsValuesSlots.Clear();
		lastStep = stepNumber;
		inMain = false;

		resetMaterials();
		// steps, Ok, NotOk, values and parts share the step index, which GenerateErrorsFromXML
		// keeps aligned.
		procedureSubPrefab.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = tempProcedure.GetComponent<Error>().steps[stepNumber];
		procedureSubPrefab.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = tempProcedure.GetComponent<Error>().Ok[stepNumber];
		procedureSubPrefab.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<Text>().text = tempProcedure.GetComponent<Error>().NotOk[stepNumber];
		procedureSubPrefab.transform.GetChild(1).GetChild(0).GetChild(1).GetComponent<Scrollbar>().value = 1;
		procedureSubPrefab.transform.GetChild(1).GetChild(1).GetChild(1).GetComponent<Scrollbar>().value = 1;
		foreach (var item in valuesPartsList)
		{
			Destroy(item);
		}
		for (int i = 0; i < tempProcedure.GetComponent<Error>().values[stepNumber].Count; i++)
		{
			GameObject partValueSlot = Instantiate(procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(3).GetChild(0).gameObject);
			partValueSlot.SetActive(true);
			partValueSlot.transform.parent = procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(3);
			partValueSlot.transform.localScale = procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(3).GetChild(0).localScale;
			valuesPartsList.Add(partValueSlot);
			string valueNumber = "";
			string type = "";
			// A value starting with "i0" in any case is an IE link, one starting with "g0" an
			// image, and anything else info text shown in the values box; an empty value gets no
			// icon.
			if (tempProcedure.GetComponent<Error>().values[stepNumber][i] != "")
			{
				if (tempProcedure.GetComponent<Error>().values[stepNumber][i].ToLower()[0] == 'i' && tempProcedure.GetComponent<Error>().values[stepNumber][i].ToLower()[1] == '0')
				{
					partValueSlot.transform.GetChild(0).GetComponent<Image>().sprite = manualSprite;
					type = "ie";
				}
				else if (tempProcedure.GetComponent<Error>().values[stepNumber][i].ToLower()[0] == 'g' && tempProcedure.GetComponent<Error>().values[stepNumber][i].ToLower()[1] == '0')
				{
					partValueSlot.transform.GetChild(0).GetComponent<Image>().sprite = imageIconSprite;
					type = "image";
				}
				else
				{
					partValueSlot.transform.GetChild(0).GetComponent<Image>().sprite = mediaSprite;
					type = "info";
				}
				partValueSlot.transform.GetChild(0).gameObject.SetActive(true);
				partValueSlot.transform.GetChild(0).gameObject.SetActive(true);

				valueNumber = tempProcedure.GetComponent<Error>().values[stepNumber][i];
			}

			// Parts pair with values by index, so a step with more parts than values shows only as
			// many parts as it has value slots.
			if (tempProcedure.GetComponent<Error>().parts[stepNumber].Count > i)
			{
				string partNumber = tempProcedure.GetComponent<Error>().parts[stepNumber][i];
				string nameToShow = partNumber;
				List<ServiceReport.PartResolutionClass> tempList = new List<ServiceReport.PartResolutionClass>();

				for (int j = 0; j < allParts.Count; j++)
				{
					if ((allParts[j].transform.name.Contains(partNumber))||(allParts[j].transform.name.Contains((partNumber.Replace("-", "")))))
					{
						nameToShow = allParts[j].transform.name;
						nameToShow = nameToShow.Replace("--", "\n");
						break;
					}
				}
				// Each part shown in a step is also queued for the report as its own single-item
				// list, every time the step is drawn.
				tempList.Add(new ServiceReport.PartResolutionClass(nameToShow));
				PartsToAddToReport.Add(tempList);
				// A matched model name already has "--" turned into line breaks; order and
				// LocateThePart later keep only the text before the first line break or space.
				partValueSlot.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = nameToShow.Replace("--", " ");
			}

			// Order reads the slot's text at tap time, so it searches the shown name trimmed to
			// its first line.
			partValueSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { order(partValueSlot.transform.GetChild(1).GetChild(0).GetComponent<Text>().text, tempProcedure.GetComponent<Error>().DTC); });
			partValueSlot.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { LocateThePart(partValueSlot); });
			partValueSlot.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { ShowVideoOrMedia(valueNumber, type); });
			// Slots without a part hide the order and locate buttons, leaving only the value icon.
			if (partValueSlot.transform.GetChild(1).GetChild(0).GetComponent<Text>().text == "")
			{
				partValueSlot.transform.GetChild(1).gameObject.SetActive(false);
				partValueSlot.transform.GetChild(2).gameObject.SetActive(false);
			}

			PartsValuesSlots.Add(partValueSlot);
		}
		// Highlights the first slot's part on arrival, as if its locate button were tapped.
		if(PartsValuesSlots.Count>0)
		LocateThePart(PartsValuesSlots[0]);
		// Listeners are removed before new ones are added, because these buttons persist between
		// steps and would otherwise fire once for every step ever shown.
		procedureSubPrefab.transform.GetChild(1).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
		procedureSubPrefab.transform.GetChild(1).GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
		ProcedureBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
		procedureSubPrefab.transform.GetChild(1).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { CheckWhatNextStep(tempProcedure,stepNumber,"OK"); });
		procedureSubPrefab.transform.GetChild(1).GetChild(3).GetComponent<Button>().onClick.AddListener(() => { CheckWhatNextStep(tempProcedure, stepNumber, "Not OK"); });
		ProcedureBack.transform.GetComponent<Button>().onClick.AddListener(() => { stepBack(tempProcedure, this.procedureSubPrefab); });
		TroubleshootingBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
		TroubleshootingBack.transform.GetComponent<Button>().onClick.AddListener(() => { stepBack(tempProcedure, this.procedureSubPrefab); });

		ProcedureTitle.text = tempProcedure.GetComponent<Error>().procedure + " | STEP " + (stepNumber + 1).ToString();
		string DTC = tempProcedure.GetComponent<Error>().DTC;
		CurrentStepNumber= stepNumber;
		googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + DTC + ":Step = " + (stepNumber + 1).ToString());

	}
	
    /// <summary>
    /// Handles an OK or Not OK answer for an XML step. The chosen result text is searched for "Step
    /// 2", "Step 3" and upward to the step count, and the first match opens that step after pushing
    /// the current one on stepsHistory; Not OK text "go to Step 3" opens index 2. With no match the
    /// procedure ends. Either way the answered step, its result text, the observation and the
    /// images taken so far are recorded, and the input and images are cleared.
    /// </summary>
    public void CheckWhatNextStep(GameObject tempProcedure,int stepNumber,string status)
    {
        bool TroubleshootEnd = true;
        String resultDescription = "";

        // Each answer returns the view to the Steps tab with the values box closed.
        valuesBox.SetActive(false);
        StepsButton.image.color = CatColor;
        ResultsButton.image.color = Color.white;
        if (status == "OK")
        {
           
            resultDescription = (tempProcedure.GetComponent<Error>().Ok[stepNumber]);
            string code = tempProcedure.GetComponent<Error>().DTC;
            googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + code + ":Step = " + (stepNumber + 1).ToString() + " - OK");
        }
        else
        {
            resultDescription = (tempProcedure.GetComponent<Error>().NotOk[stepNumber]);
            string code = tempProcedure.GetComponent<Error>().DTC;
            googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + code + ":Step = " + (stepNumber + 1).ToString() + " - Not OK");
        }

        for (int i = 1; i < tempProcedure.GetComponent<Error>().steps.Count; i++)
        {
			string currentStep = "Step " + (i + 1).ToString();
            if (resultDescription.Contains(currentStep))
            {
                TroubleshootEnd = false;
                this.stepsHistory.Add(stepNumber);
                // The next step is drawn before this one is recorded below, so the recorded entry
                // still refers to stepNumber.
                this.ShowProcedureSteps(tempProcedure, i);
                break;
            }

        }
        this.procedureSubPrefab.transform.Find("Steps Panel").gameObject.SetActive(true);
        this.procedureSubPrefab.transform.Find("Result Panel").gameObject.SetActive(false);
        string tempObservedString = "";
        // A blank or all-space observation is stored as "---" in the report, while ObservedList
        // keeps the raw text so stepBack can restore it.
        if (ObservedServiceReport.text.Replace(" ", "") == "")
            tempObservedString = "---";
        else
            tempObservedString = ObservedServiceReport.text;

        if (status == "OK")
            StepsToAddToReport.Add(new ServiceReport.GuidedStepsClass(tempProcedure.GetComponent<Error>().steps[stepNumber], tempProcedure.GetComponent<Error>().Ok[stepNumber], tempObservedString));
        else
            StepsToAddToReport.Add(new ServiceReport.GuidedStepsClass(tempProcedure.GetComponent<Error>().steps[stepNumber], tempProcedure.GetComponent<Error>().NotOk[stepNumber], tempObservedString));
        ObservedList.Add(ObservedServiceReport.text);
        List<ServiceReport.FileReferencesClass> tempImages = new List<ServiceReport.FileReferencesClass>();
        List<ImageObj> tempImageObjList = new List<ImageObj>();
        // Images captured during this step are kept both as base64 references for the report and
        // as objects for restoring on stepBack, then the capture list is emptied.
        for (int i = 0; i < ImagesFromStepsForServiceReports.ImagesBytes.Count; i++)
        {
            var str64 = System.Convert.ToBase64String(ImagesFromStepsForServiceReports.ImagesBytes[i].Bytes);
            tempImages.Add(new ServiceReport.FileReferencesClass(str64));
            tempImageObjList.Add(ImagesFromStepsForServiceReports.ImagesBytes[i]);
        }

        ImagesToAddToReport.Add(tempImages);
        ImagesObjForAllSteps.Add(tempImageObjList);
        ImagesFromStepsForServiceReports.CleanLists();
        ObservedServiceReport.text = "";


        // FinishProcedure runs only after this last answer has been recorded.
        if (TroubleshootEnd)
           
                FinishProcedure(tempProcedure);
			
		// Both scroll views return to the top for the next step or a later reopen.
		procedureSubPrefab.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Scrollbar>().value = 1;
		procedureSubPrefab.transform.GetChild(0).GetChild(1).GetChild(4).GetComponent<Scrollbar>().value = 1;
	}

    //this is called when the procudure ends to do clean up, hide steps canvas, highlight the parts if any, show final activities canvas (replace parts)

    private void FinishProcedure(GameObject tempProcedure)
    {
        // Hides the step view, bottom bar and brief panel and shows the side list and feedback
        // panel; the back button reopens the XML procedure at lastStep, or gets no listener when
        // called with null from the CDS flow. Each queued part list is then flattened into the
        // report's PartResolution.
        YellowArrow.SetActive(true);
        procedureSubPrefab.SetActive(false);
        procedureBar.SetActive(false);
        BriefDescPanel.SetActive(false);
        ErrorsSideList.SetActive(true);
        resetMaterials();
        TroubleshootingBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
        if (tempProcedure != null)
            TroubleshootingBack.transform.GetComponent<Button>().onClick.AddListener(() => { openTheStepsProcedure(tempProcedure); });
        procedureFeedBack.ShowHideFeedback(true);
		for (int i = 0; i < PartsToAddToReport.Count; i++)
		{
			for (int j = 0; j < PartsToAddToReport[i].Count; j++)
			{
				CurrentServiceReports.PartResolution.Add(PartsToAddToReport[i][j]);
			}
		}

		modelsManager.HideShowPVZViewer(false);
    }

	/// <summary>
	/// Draws one step of a CDS procedure; stepNumber arrives 1-based and becomes an index at once,
	/// so step 3 reads StepsList[2]. Step and result texts are looked up by ID in the Steps and
	/// Results tables and URL-unescaped. Each result button pushes the current 1-based step on
	/// stepsHistory, opens its target step or finishes on "end", then records the step and result
	/// IDs. Values, error-level media and parts follow, and the back button returns to the step on
	/// top of the history.
	/// </summary>
	private void ShowProcedureStepsFromCDS(ErrorClass error, StepList StepsListObj,int stepNumber)
	{
		stepNumber = stepNumber - 1;
		PartsSlots.Clear();
		lastStep = stepNumber;
		inMain = false;
		resetMaterials();
		MachineInfo.bundleName = "TagHiddenBundle";
		string id = StepsListObj.StepsList[stepNumber].DescriptionID;
		foreach (var item in Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == id))
		{
			Debug.Log(item.ID);
		}
		// The step row must exist; real carriage returns are dropped and line feeds become the
		// platform newline.
		string step = Login.SQLiteManager.db.Table<Steps>().Where(x => x.ID == id).FirstOrDefault().step;
		step = WWW.UnEscapeURL(step);
		step = step.Replace("\r", "").Replace("\n", System.Environment.NewLine);
		procedureSubPrefab.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = step;

		for (int i = 1; i < procedureSubPrefab.transform.GetChild(2).GetChild(0).childCount; i++)
		{
			Destroy(procedureSubPrefab.transform.GetChild(2).GetChild(0).GetChild(i).gameObject); //cleaning the list
		}
		for (int i = 0; i < StepsListObj.StepsList[stepNumber].Results.Count; i++)
		{

			GameObject resultSlot = Instantiate(procedureSubPrefab.transform.GetChild(2).GetChild(0).GetChild(0).gameObject);

			resultSlot.transform.parent = procedureSubPrefab.transform.GetChild(2).GetChild(0);
			resultSlot.transform.localScale = procedureSubPrefab.transform.GetChild(2).GetChild(0).GetChild(0).localScale;
			string resultId = StepsListObj.StepsList[stepNumber].Results[i].Result;
			string valueToWrite = "";
			try
			{
				// A missing result row leaves the text empty instead of failing; backslash-r and
				// backslash-n written as text in the stored value are dropped and turned into
				// newlines respectively.
				valueToWrite = WWW.UnEscapeURL(Login.SQLiteManager.db.Table<Results>().Where(x => x.ID == resultId).FirstOrDefault().Result);
				valueToWrite = valueToWrite.Replace("\\r", "").Replace("\\n", System.Environment.NewLine);
			}
			catch { }
			resultSlot.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = valueToWrite;
			// Listener order matters: the history push runs before navigation, so the next step's
			// back button finds this step on top of the history, and the report entry is added
			// last.
			resultSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { stepsHistory.Add(stepNumber + 1); });
			if (StepsListObj.StepsList[stepNumber].Results[i].StepNumber.ToLower() == "end")
			{

				resultSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { FinishProcedure(null); });
			}
			else
			{
				// Any value other than "end" in any case must parse as an integer step number,
				// since Convert.ToInt32 throws otherwise.
				int stepToGoTo = System.Convert.ToInt32(StepsListObj.StepsList[stepNumber].Results[i].StepNumber);
				resultSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { ShowProcedureStepsFromCDS(error, StepsListObj, stepToGoTo); });
			}
			resultSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { AddStepToServiceReportFromCDS(id, resultId); });
			resultSlot.SetActive(true);

		}

		for (int i = 1; i < procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).childCount; i++)
		{
			Destroy(procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		for (int i = 1; i < procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).childCount; i++)
		{
			Destroy(procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		// Values follow the same "i0" / "g0" prefix rule as the XML view; info values keep the
		// template icon, and empty strings get no slot.
		for (int i = 0; i < StepsListObj.StepsList[stepNumber].ValuesGnumbers.Count; i++)
		{
			string valueNumber = "";
			string type = "";
			valueNumber = StepsListObj.StepsList[stepNumber].ValuesGnumbers[i];
			if (valueNumber != "")
			{
				GameObject ValueToShow = Instantiate(procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).GetChild(0).gameObject);

				ValueToShow.transform.parent = procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1);
				ValueToShow.transform.localScale = procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).GetChild(0).localScale;
				if (valueNumber.ToLower()[0] == 'i' && valueNumber.ToLower()[1] == '0')
				{
					type = "ie";
					ValueToShow.transform.GetChild(0).GetComponent<Image>().sprite = manualSprite;
				}
				else if (valueNumber.ToLower()[0] == 'g' && valueNumber.ToLower()[1] == '0')
				{
					type = "image";
					ValueToShow.transform.GetChild(0).GetComponent<Image>().sprite = imageIconSprite;
				}
				else
				{
					type = "info";
				}
				Debug.Log(valueNumber.ToLower());
				ValueToShow.transform.GetChild(0).gameObject.SetActive(true);
				ValueToShow.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { ShowVideoOrMedia(valueNumber, type); });
				ValueToShow.SetActive(true);
			}
		}

		// Error-level media from gnumberList is repeated on every step: "Gnumber" entries open as
		// images, "HTML" ones as tables, others as info text.
		for (int i = 0; i < error.Gnumbers.List.Count; i++)
		{
			if (error.Gnumbers.List[i].Number != "")
			{
				string valueNumber = error.Gnumbers.List[i].Number;
				string type = "";
				GameObject ValueToShow = Instantiate(procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).GetChild(0).gameObject);

				ValueToShow.transform.parent = procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1);
				ValueToShow.transform.localScale = procedureSubPrefab.transform.GetChild(3).GetChild(1).GetChild(1).GetChild(0).localScale;
				if (error.Gnumbers.List[i].Type== "Gnumber")
				{
					type = "image";
					ValueToShow.transform.GetChild(0).GetComponent<Image>().sprite = imageIconSprite;
					
				}					
				else if (error.Gnumbers.List[i].Type == "HTML")
				{
					type = "table";
					ValueToShow.transform.GetChild(0).GetComponent<Image>().sprite = TableSprite;
				}				
				else
				{
					type = "info";
				}				
				valueNumber = error.Gnumbers.List[i].Number;
				ValueToShow.transform.GetChild(0).gameObject.SetActive(true);
				ValueToShow.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { ShowVideoOrMedia(valueNumber, type); });
				ValueToShow.SetActive(true);
			}


		}

		// This step's parts get normal slots; names are cut the same way as on the brief panel,
		// and the order button searches the text before the last "--".
		for (int i = 0; i < StepsListObj.StepsList[stepNumber].Parts.Count; i++)
		{

			GameObject PartSlot = Instantiate(procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).GetChild(0).gameObject);
			PartSlot.transform.parent = procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1);
			PartSlot.transform.localScale = procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).GetChild(0).localScale;
			int startOfCode2 = 0;
			string newPartName = StepsListObj.StepsList[stepNumber].Parts[i];
			for (int x = 0; x < StepsListObj.StepsList[stepNumber].Parts[i].Length; x++)
			{
				if (StepsListObj.StepsList[stepNumber].Parts[i][x] == '/')
				{
					if (x != StepsListObj.StepsList[stepNumber].Parts[i].Length - 1)
					{
						startOfCode2 = x + 1;

					}
				}
			}
			int endOfCode2 = 0;
			if (StepsListObj.StepsList[stepNumber].Parts[i].Contains("["))
			{
				endOfCode2 = StepsListObj.StepsList[stepNumber].Parts[i].LastIndexOf("[");
				newPartName = StepsListObj.StepsList[stepNumber].Parts[i].Substring(startOfCode2, endOfCode2 - startOfCode2);
			}

			string partTosearch = newPartName;
			if (newPartName.Contains("--"))
			{
				int startOfCodePart = 0;
				int endOfCodePart = newPartName.LastIndexOf("--");
				partTosearch = newPartName.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
			}
			int endOfService = StepsListObj.StepsList[stepNumber].Parts[i].Length;
			string partNum = StepsListObj.StepsList[stepNumber].Parts[i].Substring(endOfCode2, endOfService - endOfCode2);


			if (newPartName.Contains("/") && newPartName.LastIndexOf("/") != newPartName.Length)
			{
				int startOfService = newPartName.LastIndexOf("/") + 1;
				int endOfPartName = newPartName.Length;
				newPartName = newPartName.Substring(startOfService, endOfPartName - startOfService);
			}
			PartSlot.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = newPartName.Replace("--", "\n");
			PartSlot.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { order(partTosearch, CurrentError.Code); });
			PartSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { LocateThePartFromCDS(PartSlot, newPartName); });
			PartSlot.SetActive(true);
			PartsSlots.Add(PartSlot);

			if (i == 0)
			{
				// The first part is highlighted with its dashes removed, the form searchInParts
				// compares against.
				LocateThePartFromCDS(PartSlot, newPartName.Replace("-", ""));
			}
		}

		for (int i = 1; i < procedureSubPrefab.transform.GetChild(3).GetChild(3).GetChild(1).childCount; i++)
		{
			Destroy(procedureSubPrefab.transform.GetChild(3).GetChild(3).GetChild(1).GetChild(i).gameObject); //cleaning the list
		}
		List<ServiceReport.PartResolutionClass> tempPartsList = new List<ServiceReport.PartResolutionClass>();
		for (int i = 0; i < AllPartsOfProcedure.Count; i++)
		{
			// The procedure's other parts follow this step's with the order button tinted white,
			// and they are what this step queues for the report.
			if (!StepsListObj.StepsList[stepNumber].Parts.Contains(AllPartsOfProcedure[i]))
			{
				GameObject PartSlot = Instantiate(procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).GetChild(0).gameObject);
				PartSlot.transform.GetChild(0).GetComponent<Image>().color = Color.white;
				PartSlot.transform.parent = procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1);
				PartSlot.transform.localScale = procedureSubPrefab.transform.GetChild(3).GetChild(2).GetChild(1).GetChild(0).localScale;
				int startOfCode2 = 0;
				string newPartName = AllPartsOfProcedure[i];
				for (int x = 0; x < AllPartsOfProcedure[i].Length; x++)
				{
					if (AllPartsOfProcedure[i][x] == '/')
					{
						if (x != AllPartsOfProcedure[i].Length - 1)
						{
							startOfCode2 = x + 1;

						}
					}
				}
				int endOfCode2 = 0;
				if (AllPartsOfProcedure[i].Contains("["))
				{
					endOfCode2 = AllPartsOfProcedure[i].LastIndexOf("[");
					newPartName = AllPartsOfProcedure[i].Substring(startOfCode2, endOfCode2 - startOfCode2);
				}

				string parTosearch = newPartName;
				if (newPartName.Contains("--"))
				{
					int startOfCodePart = 0;
					int endOfCodePart = newPartName.LastIndexOf("--");
					parTosearch = newPartName.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
				}
				int endOfService = AllPartsOfProcedure[i].Length;
				string partNum = AllPartsOfProcedure[i].Substring(endOfCode2, endOfService - endOfCode2);

				// Queued before the path cut below, so a raw string without '[' is recorded with
				// its path.
				tempPartsList.Add(new ServiceReport.PartResolutionClass(newPartName));
				if (newPartName.Contains("/") && newPartName.LastIndexOf("/") != newPartName.Length)
				{
					int startOfService = newPartName.LastIndexOf("/") + 1;
					int endOfPartName = newPartName.Length;
					newPartName = newPartName.Substring(startOfService, endOfPartName - startOfService);
				}
				PartSlot.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = newPartName.Replace("--", "\n");
				PartSlot.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { order(parTosearch, CurrentError.Code); });
				PartSlot.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { LocateThePartFromCDS(PartSlot, newPartName); });
				PartSlot.SetActive(true);
				PartsSlots.Add(PartSlot);
				// Runs only when the procedure's first part isn't in the current step, since i
				// indexes AllPartsOfProcedure.
				if (i == 0)
				{
					LocateThePartFromCDS(PartSlot, newPartName.Replace("-", ""));
				}
			}
		}
		// One list per drawn step, empty when the step uses every part of the procedure.
		PartsToAddToReport.Add(tempPartsList);

		// Step 1 starts a new history, so going back can't leave the procedure.
		if (stepNumber == 0)
		{
			stepsHistory.Clear();
			BackButton.SetActive(false);
		}
		else
			BackButton.SetActive(true);

		procedureSubPrefab.transform.GetChild(1).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
		procedureSubPrefab.transform.GetChild(1).GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
		BackButton.transform.GetComponent<Button>().onClick.RemoveAllListeners();
		// The back button pops the top entry and then redraws that 1-based step; with an empty
		// history it gets no listener.
		if (stepsHistory.Count > 0)
		{
			int previousStep = stepsHistory[stepsHistory.Count - 1];
			BackButton.transform.GetComponent<Button>().onClick.AddListener(() => { stepsHistory.RemoveAt(stepsHistory.Count - 1); });
			BackButton.transform.GetComponent<Button>().onClick.AddListener(() => { ShowProcedureStepsFromCDS(error, StepsListObj, previousStep); });
		}

		ProcedureTitle.text = "STEP " + (stepNumber + 1).ToString();
		googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + CurrentError.Code + ":Step = " + (stepNumber + 1).ToString());
		// Opens the Steps tab of the CDS layout.
		ToggleStepsResults(1);
	}

	/// <summary>
	/// Records a CDS answer as its step ID and result ID, mirroring the recording in
	/// CheckWhatNextStep so the same per-step lists stay aligned.
	/// </summary>
	private void AddStepToServiceReportFromCDS(string stepID, string resultID)
	{
		string tempObservedString = "";
		if (ObservedServiceReport.text.Replace(" ", "") == "")
			tempObservedString = "---";
		else
			tempObservedString = ObservedServiceReport.text;
		StepsToAddToReport.Add(new ServiceReport.GuidedStepsClass(stepID, resultID, tempObservedString));
		ObservedList.Add(ObservedServiceReport.text);
		List<ServiceReport.FileReferencesClass> tempImages = new List<ServiceReport.FileReferencesClass>();
		List<ImageObj> tempImageObjList = new List<ImageObj>();
        for (int i = 0; i < ImagesFromStepsForServiceReports.ImagesBytes.Count; i++)
        {
            var str64 = System.Convert.ToBase64String(ImagesFromStepsForServiceReports.ImagesBytes[i].Bytes);
            tempImages.Add(new ServiceReport.FileReferencesClass(str64));
            tempImageObjList.Add(ImagesFromStepsForServiceReports.ImagesBytes[i]);
        }
		ImagesToAddToReport.Add(tempImages);
		ImagesObjForAllSteps.Add(tempImageObjList);
		ImagesFromStepsForServiceReports.CleanLists();
		ObservedServiceReport.text = "";
	}

	/// <summary>
	/// Back-button target after an XML procedure ends: it clears the button and reopens the last
	/// shown step, whose drawing wires the button again.
	/// </summary>
	private void openTheStepsProcedure(GameObject tempProcedure)
	{
		TroubleshootingBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
		ShowProcedureSteps(tempProcedure, lastStep);

	}

	/// <summary>
	/// Switches the procedure view between tabs: 1 shows steps and 2 results, using children 3 and
	/// 2 in the CDS layout and children 0 and 1 in the XML layout; other values change nothing.
	/// </summary>
	public void ToggleStepsResults(int toggle)
	{
		if(toggle==1)
		{
			if(FromCDS)
			{
				procedureSubPrefab.transform.GetChild(3).gameObject.SetActive(true);
				procedureSubPrefab.transform.GetChild(2).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(1).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				procedureSubPrefab.transform.GetChild(0).gameObject.SetActive(true);
				procedureSubPrefab.transform.GetChild(1).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(3).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(2).gameObject.SetActive(false);
			}
		}
		else if(toggle == 2)
		{
			if (FromCDS)
			{
				procedureSubPrefab.transform.GetChild(3).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(2).gameObject.SetActive(true);
				procedureSubPrefab.transform.GetChild(1).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				procedureSubPrefab.transform.GetChild(0).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(1).gameObject.SetActive(true);
				procedureSubPrefab.transform.GetChild(3).gameObject.SetActive(false);
				procedureSubPrefab.transform.GetChild(2).gameObject.SetActive(false);
			}
		}
			
	}
	/// <summary>
	/// Puts normalMaterial back on each part with a Renderer; in model mode 1 nothing is changed,
	/// since searchInParts hands that mode's highlighting to the PVZ viewer.
	/// </summary>
	public void resetMaterials()
	{
		if (ModelsManager.ModelMode != 1)
		{
			for (int i = 0; i < allParts.Count; i++)
			{
				if (allParts[i].GetComponent<Renderer>())
					allParts[i].GetComponent<Renderer>().material = normalMaterial;
			}
		}
	}


	/// <summary>
	/// Colors the tapped tab button and whitens the other of the two.
	/// </summary>
	public void StepsResultsSelection(Button button)
	{
		button.image.color = CatColor;
		if (ResultsButton != button)
		{
			ResultsButton.image.color = Color.white;
		}
		else
		{
			StepsButton.image.color = Color.white;
		}
	}
	//back from a step ("or branching") to the previous one (only the normal one)
	private void stepBack(GameObject tempProcedure, GameObject procedure)
	{
		// With history, the previous XML step is redrawn and then popped; without it, the
		// procedure's close button (child 4, child 0) is tapped and the back button cleared. In
		// both cases the last answered step's report entries are popped and its observation and
		// images put back for editing.
		if (this.stepsHistory.Count > 0)
		{
			this.ShowProcedureSteps(tempProcedure, this.stepsHistory[this.stepsHistory.Count - 1]);
			this.stepsHistory.RemoveAt(this.stepsHistory.Count - 1);
			inMain = false;

		}
		else
		{
			procedure.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
			inMain = true;
		}
		if (inMain)
		{
			TroubleshootingBack.transform.GetComponent<Button>().onClick.RemoveAllListeners();
		}
		// ObservedList holds one entry per answered step, so its count tells whether there is an
		// answer to undo.
		if (ObservedList.Count - 1 >= 0)
		{
			List<ImageObj> tempImageObjList = ImagesObjForAllSteps[ImagesObjForAllSteps.Count - 1];
			ObservedServiceReport.text = ObservedList[ObservedList.Count - 1];
			ImagesFromStepsForServiceReports.ReadImagesAndAddToList(tempImageObjList);
			StepsToAddToReport.RemoveAt(StepsToAddToReport.Count - 1);
			if (PartsToAddToReport.Count > 0)
				PartsToAddToReport.RemoveAt(PartsToAddToReport.Count - 1);
			ImagesToAddToReport.RemoveAt(ImagesToAddToReport.Count - 1);
			ImagesObjForAllSteps.RemoveAt(ImagesObjForAllSteps.Count - 1);
			ObservedList.RemoveAt(ObservedList.Count - 1);
		}
	}

	/// <summary>
	/// Removes every dash, so "123-4567" becomes "1234567"; searchInParts compares model names
	/// against this form.
	/// </summary>
	private string FixNumbers(string partNumber)
	{
		string fixedPartnumber = "";
		for (int i = 0; i < partNumber.Length; i++)
		{
			if (partNumber[i] != '-')
			{
				fixedPartnumber += partNumber[i];
			}
		}
		return fixedPartnumber;
	}

	//reset the model
	public void resetTheModel()
	{
		// Restores the model's rotation and clears both search fields through their parent
		// InputFields.
		NormalMachine.transform.rotation = Quaternion.identity;
		CodeSearchField.transform.parent.GetComponent<InputField>().text = "";
		SymptomsSearchField.transform.parent.GetComponent<InputField>().text = "";
	}

	//2d page click code
	public InputField searchField; //input field to search on
	public Material materialToHighlight; //material that have a red colour to hightlight the part
	public Material normalMaterial; //normal colour for the other parts
	public Material transparentMaterial; //make the parts transparent,, when u first load the page and there is steps to highlight we make everything transparent then highlight the parts we need
	bool showFlag = false; //if the parts are highlighted not not
	bool flagHighlighting = false; //if we are searching for the parts to highlight
	private void showThewantedPArts(GameObject tempProcedure,int step)
	{
		List<string> stepRequeredParts = new List<string>();
		for (int i = 0; i < tempProcedure.GetComponent<Error>().parts.Count; i++)
		{
			stepRequeredParts.Add(tempProcedure.GetComponent<Error>().parts[step][i]);
		}		
	}

	public Sprite mediaSprite;
	public Sprite videoSprite;
	public Sprite manualSprite;
	public Sprite imageIconSprite;
	public Sprite TableSprite;
	public Text CodeSearchField;
	public Text SymptomsSearchField;
	Vector3 originalMachinePos;
	//searching for parts in 2d or AR
	public void order(string partNumber,string dtc)
	{
		// Only the first line of a multi-line name is searched, so "123-4567\nPump" searches
		// "123-4567"; the text goes into searchField for the parts search page, and the search is
		// logged with the code and CurrentStepNumber + 1.
		if (partNumber.Contains("\n"))
		{
			int startOfCodePart = 0;
			int endOfCodePart = partNumber.IndexOf("\n");
			partNumber = partNumber.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
		}
		searchField.text = partNumber;
		partSearchPage.GetComponent<PartsSearch>().SearchInSIS2(searchField);
		googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- Code = " + dtc + ":Step = " + (CurrentStepNumber+1).ToString() + " - Searched Part = " + partNumber);
	}

	public Sprite locator;
	public Sprite selectedLocator;
	public Text Title;
	public Text timeStamp;
	public AssetBundle bundle;
	public GameObject BriefDescPanel;
	/// <summary>
	/// Line object of the XML code last opened; StartNewProcedure and the usage counter read its
	/// Error component.
	/// </summary>
	GameObject currentError;

	//media and pictures and video shows on the screen in carved page
	private void ShowVideoOrMedia(string value, string Type)
	{
		// Dispatches on the type chosen when the slot was built. IE opens the document and info
		// shows the value itself as text. Image loads bytes from Images by case-insensitive number
		// and wraps them as a base64 data URI, and table loads stored HTML from Tables.
		if (Type == "ie")
		{
			OpenIE(value,"");
		}
		else if (Type == "info")
		{
			valuesBox.SetActive(true);
			valuesBox.transform.GetChild(1).GetComponent<Text>().text = value;
		}
		else if (Type == "image")
		{
			var str = Login.SQLiteManager.db.Table<Images>().Where(x => x.ImgNum.ToLower() == value.ToLower()).FirstOrDefault().ImgContent;
			string fullValue = string.Format("data:image;base64,{0}", System.Convert.ToBase64String(str));
			ShowImage(value,fullValue);
        }
		else if (Type == "table")
		{
			var str = Login.SQLiteManager.db.Table<Tables>().Where(x => x.ID.ToLower() == value.ToLower()).FirstOrDefault().table;
			ShowTable(str);
		}
	}

	//open the IE number
	private void OpenIE(string pdfNumber,string IeTitle)
    {
		// The IE row is looked up by case-insensitive number after trimming; any failure is
		// swallowed, and the analytics event below is sent either way.
		pdfNumber = pdfNumber.Trim();

		try
		{
            string str = System.Convert.ToString(Login.SQLiteManager.db.Table<IE>().Where(x => x.ieNumber.ToLower() == pdfNumber.ToLower()).FirstOrDefault()); ;
            string newPdfNumber = "";
            for (int i=0;i< pdfNumber.Length;i++) {
                if (pdfNumber[i] != ' ')
                {
                    newPdfNumber += pdfNumber[i];
                }
            }
            Debug.Log(pdfNumber);
            htmlViewer.ShowTheHTMLContent(str, IeTitle, pdfNumber, "","");
			
            modelsManager.HideShowPVZViewer(false);
        }
		catch { }
		googleAnalyticsManager.GoogleAnalyticsEvent("IEs:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + "- IE = " + pdfNumber);

	}
	//open the picture in the ie canvas
    private void ShowImage(string Gnumber,string Image)
    {
		// Wraps the data URI in an anchor and image tag and shows it in the HTML viewer with the
		// number as title.
		string embedHtml = "<A name=" + Gnumber + "\"><IMG SRC=" + Image + "></A>";
		htmlViewer.ShowTheHTMLContent(embedHtml, Gnumber,"","","");
	}
	private void ShowTable(string HTML)
	{
		htmlViewer.ShowTheHTMLContent(HTML, "Table", "", "", "");

	}

	//seraching and highlighting the part on the model passed from the steps
	private IEnumerator searchInParts(string partName)
	{
		
		// In model mode 1 the search goes to the PVZ viewer. Otherwise each part whose lowercase
		// name contains the lowercase, dash-free part number is highlighted with its children, and
		// an empty name highlights nothing. All work happens before the single yield.
		if (ModelsManager.ModelMode==1)
                PVZViewerTroubleshooting.SearchForPart(partName);
        else
        {
            for (int i = 0; i < allParts.Count; i++)
            {
				if (partName != "")
					if (allParts[i].name.ToLower().Contains(FixNumbers(partName.ToLower())))
					{
						HighlightProcess(allParts[i].transform);
					}
			}
		}
		
			yield return null;

	}

	private void HighlightProcess(Transform part)
	{

			// Objects whose name contains "Tag" are neither recolored nor descended into; other
			// renderers get the blinking material, and children are processed recursively.
			if (part.GetComponent<Renderer>() != null)
				if (!part.name.Contains("Tag"))
				{
					part.GetComponent<Renderer>().material = materialToHighlight;
					lastHighlightedParts.Add(part.gameObject);
					
				}
			if (part.transform.childCount > 0 && !part.name.Contains("Tag"))
			{
				foreach (Transform child in part.transform)
				{
					HighlightProcess(child);
				}
			}
	}

	Vector3 findMeshChild(GameObject part)
	{
		Vector3 position = Vector3.zero;
		for (int i = 0; i < part.transform.childCount; i++)
		{
			if (part.transform.GetComponent<Renderer>())
			{
				position = part.transform.position;
			}
			else
			{
				if (part.transform.childCount > 0)
					findMeshChild(part.transform.GetChild(0).gameObject);
			}
		}
		return position;
	}
	//passing the part value to the 2d or the AR model page to start searching for the part to highlight it
	public void LocateThePart(GameObject slot)
    {
		// Each part with a Renderer is made transparent first so only matches stand out; the slot
		// text is cut at its first line break and then at its first space, so "123-4567 Pump"
		// searches "123-4567".
		for (int i = 0; i < allParts.Count; i++)
		{
			if (allParts[i].GetComponent<Renderer>())
			{
				allParts[i].GetComponent<Renderer>().material = transparentMaterial;
			}
		}
		string partNumber = slot.transform.GetChild(1).GetChild(0).GetComponent<Text>().text;
		if (partNumber.Contains("\n"))
		{
			int startOfCodePart = 0;
			int endOfCodePart = partNumber.IndexOf("\n");
			partNumber = partNumber.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
		}
		if (partNumber.Contains(" "))
		{
			int startOfCodePart = 0;
			int endOfCodePart = partNumber.IndexOf(" ");
			partNumber = partNumber.Substring(startOfCodePart, endOfCodePart - startOfCodePart);
		}
		StartCoroutine(searchInParts(partNumber));
		// Only the chosen slot shows the selected locator icon.
		for (int j = 0; j < PartsValuesSlots.Count; j++)
		{
			if (PartsValuesSlots[j] == slot)
				PartsValuesSlots[j].transform.GetChild(2).GetChild(0).GetComponent<Image>().sprite = selectedLocator;				
			else
				PartsValuesSlots[j].transform.GetChild(2).GetChild(0).GetComponent<Image>().sprite = locator;
		}
	}

	/// <summary>
	/// CDS variant of LocateThePart: the caller supplies the part text, and locator icons are
	/// updated over PartsSlots instead of PartsValuesSlots.
	/// </summary>
	public void LocateThePartFromCDS(GameObject slot,string partNumber)
	{
		for (int i = 0; i < allParts.Count; i++)
		{
			if (allParts[i].GetComponent<Renderer>())
			{
				allParts[i].GetComponent<Renderer>().material = transparentMaterial;
			}
		}
		StartCoroutine(searchInParts(partNumber));
		for (int j = 0; j < PartsSlots.Count; j++)
		{
			if (PartsSlots[j] == slot)
				PartsSlots[j].transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = selectedLocator;
			else
				PartsSlots[j].transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = locator;
		}
	}

	//rotation handles
	public void ToggleRotation(int barStatus)
	{
		// 2 flips Rotation.OnOff, 1 sets it and 0 clears it; other values leave it unchanged.
		if (barStatus == 2)
		{
			Rotation.OnOff = !Rotation.OnOff;
		}else if (barStatus == 1)
			Rotation.OnOff = true;
		else if (barStatus == 0)
			Rotation.OnOff = false;
	}
	/// <summary>
	/// Offline, it shows a translated message and marks the machine disconnected. Online with a
	/// valid token it starts the fault-code and meter-reading requests side by side, and with an
	/// invalid token it logs the user out.
	/// </summary>
	public void GetActiveCodes()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			NoInternetActiveCodes.SetActive(false);
			if (MainManager.transform.GetComponent<MachinesManagerModule>().CheckIfTokenValid())
			{
				NoInternetActiveCodes.SetActive(false);
				StartCoroutine(GetActiveCodesEnumerator());
				StartCoroutine(GetSMUHours());
			}
			else
			{
				UserPrefrenceManager.transform.GetComponent<UserPreferences>().Logout();
			}
		}
		else
		{
			NoInternetActiveCodes.transform.GetComponent<Text>().text = MainManager.transform.GetComponent<LanguagesManager>().TranslateText("No Internet Connection.", 0, MachinesManagerModule.settings.Language);
			NoInternetActiveCodes.SetActive(true);
			MainManager.transform.GetComponent<MachinesManagerModule>().ChangeMachineConnectionStatus(false);
		}
	}

	/// <summary>
	/// Requests fault codes for a seven-day window ending at the start of tomorrow; the start is
	/// tomorrow minus 7 days, six days before today, so today is included. The serial is the prefix
	/// up to its first dash plus the number, so prefix "ABC-1" sends "ABC" followed by sn; with no
	/// dash, or one at index 0, the whole prefix is kept. A reply is parsed into active lines; on
	/// error a translated message is shown.
	/// </summary>
	private IEnumerator GetActiveCodesEnumerator()
	{
		// Disabled while the request runs; parsing a non-empty reply or an error re-enables it.
		ShowActiveCodes.interactable = false;
		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		var data = form.data;
		DateTime startSearchDate = System.DateTime.Today;
		startSearchDate = startSearchDate.AddDays(1);
		string newDateStr1 = startSearchDate.Year + "-" + startSearchDate.Month.ToString("D2") + "-" + startSearchDate.Day.ToString("D2");
		DateTime dateSevenDaysAgo = startSearchDate.AddDays(-7);
		string newDateStr2 = dateSevenDaysAgo.Year + "-" + dateSevenDaysAgo.Month.ToString("D2") + "-" + dateSevenDaysAgo.Day.ToString("D2");

		headers["Ocp-Apim-Subscription-Key"] = this.Key;
		headers["Authorization"] = "Bearer " + Token.UserToken;
		var dashIndex = MachineInfo.prefix.IndexOf("-");
		string serialnumber;

		if (dashIndex > 0)
			serialnumber = MachineInfo.prefix.Substring(0, dashIndex) + MachineInfo.sn;
		else
			serialnumber = MachineInfo.prefix + MachineInfo.sn;
		string url = APIDomains.DevcatcomDomain + "/telematics/faultCodes/?make=CAT&serialNumber=" + serialnumber + "&startTime=" + newDateStr2 + "T00:00:00.000Z&endTime=" + newDateStr1 + "T00:00:00.000Z";
		Debug.Log(url);
		WWW www = new WWW(url, null, headers);
		yield return www;
		if (www.error == null)
		{
			Debug.Log(www.text);
			MainManager.transform.GetComponent<MachinesManagerModule>().ChangeMachineConnectionStatus(true);
			ActiveCodesParsingProcess(www.text, DateTime.Now.ToString());
		}
		else
		{
			Debug.Log(www.error);
			NoInternetActiveCodes.transform.GetComponent<Text>().text = MainManager.transform.GetComponent<LanguagesManager>().TranslateText("Not product link subscribed", 0, MachinesManagerModule.settings.Language);
			NoInternetActiveCodes.SetActive(true);
			ShowActiveCodes.interactable = true;
			occurrenceCountText.gameObject.SetActive(false);
			LastReportedText.gameObject.SetActive(false);
		}
		// When connected and no code was parsed, Last Reported shows the window's start date as
		// month-day-year without zero padding.
		if (MachineInfo.connected && !foundCodes)
		{
			LastReportedText.text = "Last Reported:" + (dateSevenDaysAgo.Month) + '-' + (dateSevenDaysAgo.Day) + '-' + (dateSevenDaysAgo.Year);
			LastReportedText.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Requests up to 25 service meter readings using the same serial form and shows the first one;
	/// on error the reading stays hidden.
	/// </summary>
	private IEnumerator GetSMUHours()
	{
		ShowActiveCodes.interactable = false;
		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		var data = form.data;
		headers["Ocp-Apim-Subscription-Key"] = this.Key;
		headers["Authorization"] = "Bearer " + Token.UserToken;
		var dashIndex = MachineInfo.prefix.IndexOf("-");
		string serialnumber;

		if (dashIndex > 0)
			serialnumber = MachineInfo.prefix.Substring(0, dashIndex) + MachineInfo.sn;
		else
			serialnumber = MachineInfo.prefix + MachineInfo.sn;
		string url = APIDomains.DevcatcomDomain + "/telematics/serviceMeterReadings/?make=CAT&serialNumber=" + serialnumber + "&limit=25";
		WWW www = new WWW(url, null, headers);
		yield return www;
		if (www.error == null)
		{
			Debug.Log(www.text);
			Debug.Log(www.error);
			SMUHoursParsingProcess(www.text);
		}
		else
		{
			Debug.Log(www.error);
			Debug.Log(www.text);
			SMUHoursText.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Replaces the active lines at the top of the code list with the reply's codes. Fields join
	/// with dashes: ecmId, then cidCode or else spnCode, then fmiCode, so ("12", "34", "5") gives
	/// "12-34-5" and ecmId "12", spnCode "100", fmiCode "3" gives "12-100-3". With cidCode, fmiCode
	/// and spnCode empty, E, eidCode and the level in parentheses follow, as in "12E7(2)".
	/// Duplicates are skipped, and new lines go right after the template.
	/// </summary>
	private void ActiveCodesParsingProcess(string activeCodesData, string time)
	{
		// Indices 1 to ActiveCodesListSize - 1 are the previous active lines, since each was moved
		// to just after the template.
		for (int i = 1; i < ActiveCodesListSize; i++)
		{
			Destroy(ErrorsList.transform.GetChild(0).GetChild(i).gameObject); //cleaning the list
		}
		var activeCodesJson = JSON.Parse(activeCodesData);
		List<string> TempActiveCodesList = new List<string>();
		if (activeCodesData != "")
		{
			int activeCodeCount = 1;
			for (int i = 0; i < activeCodesJson["faultCodes"].Count; ++i)
			{
				string ErrorCode = "";
				string mid = (string)activeCodesJson["faultCodes"][i]["sourceAddress"];
				string cid = (string)activeCodesJson["faultCodes"][i]["ecmId"];
				string cidCode = (string)activeCodesJson["faultCodes"][i]["cidCode"];
				string fmiCode = (string)activeCodesJson["faultCodes"][i]["fmiCode"];
				string description = (string)activeCodesJson["faultCodes"][i]["description"];
				// Last Reported uses the first fault's startTime, cut before its "T", whichever
				// line is being built.
				string startTime = (string)activeCodesJson["faultCodes"][0]["startTime"];
				int startOfCode3 = 0;
				int endOfCode3 = startTime.LastIndexOf("T");
				startTime = startTime.Substring(startOfCode3, endOfCode3 - startOfCode3);
				LastReportedText.text = "Last Reported:" + startTime;
				LastReportedText.gameObject.SetActive(true);
				foundCodes = true;
				string occurrenceCount = (string)activeCodesJson["faultCodes"][i]["occurrenceCount"];

				string spnCode = (string)activeCodesJson["faultCodes"][i]["spnCode"];
				string CombinedError = "";
				if ((cid != "") && (cid != null))
				{
					CombinedError = cid;

				}
				if ((cidCode != "") && (cidCode != null))
				{
					if ((cid != "") && (cid != null))
					{
						CombinedError = CombinedError + "-" + cidCode;
					}
					else
						CombinedError = cidCode;

				}
				else if (spnCode != "")
				{
					CombinedError = CombinedError + "-" + spnCode;
				}

				if ((fmiCode != "") && (fmiCode != null))
				{
					if ((cid != "") || (cidCode != ""))
					{
						CombinedError = CombinedError + "-" + fmiCode;
					}
					else
						CombinedError = fmiCode;
				}

				if ((cidCode == "") || (cidCode == null))
				{
					if ((fmiCode == "") || (fmiCode == null))
					{
						string eidCode = (string)activeCodesJson["faultCodes"][i]["eidCode"];
						string level = (string)activeCodesJson["faultCodes"][i]["level"];
						CombinedError = CombinedError + 'E' + eidCode + '(' + level + ')';
					}

				}
				if (!TempActiveCodesList.Contains(CombinedError))
				{
					if (CombinedError != null)
					{
						GameObject tempLine = Instantiate(errorLineActive);
						tempLine.SetActive(true);
						tempLine.transform.SetParent(ErrorsList.transform.GetChild(0));
						tempLine.transform.localScale = errorLine.transform.localScale;
						tempLine.GetComponent<Error>().DTC = CombinedError;
						tempLine.GetComponent<Error>().description = description;
						ActiveCodesList.Add(CombinedError);
						tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = CombinedError;
						tempLine.transform.GetChild(1).GetChild(0).transform.GetComponent<Text>().text = description;
						tempLine.transform.GetChild(2).GetChild(0).transform.GetComponent<Text>().text = occurrenceCount;
						// A tap looks the combined code up among guided, unguided and fuzzy
						// matches, so the active line itself holds no procedure.
						tempLine.GetComponent<Button>().onClick.AddListener(() => { SearchInGuidedAndUnguidedCodes(CombinedError); });

						TempActiveCodesList.Add(CombinedError);
						// FuzzySearch considers only lines whose Image color is exactly white, so
						// this tint decides whether active lines take part in fuzzy matching.
						Color tempColor;
						ColorUtility.TryParseHtmlString("#659FF000", out tempColor);
						tempColor.a = 1f;
						tempLine.GetComponent<Image>().color = tempColor;
						tempLine.transform.GetChild(2).gameObject.SetActive(true);
						occurrenceCountText.gameObject.SetActive(true);

						activeCodesList.Add(new KeyValuePair<string, string>(CombinedError, description));
						// Sibling indices 1, 2 and so on keep active lines above all generated
						// lines, in reply order.
						tempLine.transform.SetSiblingIndex(activeCodeCount);
						activeCodeCount++;
						thereIsActiveCodes = true;
					}
				}
			}
			Debug.Log(activeCodeCount);
			// Stored as count plus one so the next parse removes exactly these lines.
			ActiveCodesListSize = activeCodeCount;
			ErrorsList.SetActive(false);
			ErrorsList.SetActive(true);
			ShowActiveCodes.interactable = true;
		}
	}
	/// <summary>
	/// Shows the first reading rounded to a whole number, so "1234.6" gives "SMU:1235";
	/// Math.Round's default rounds halves to even, so "1234.5" gives 1234. A missing or non-numeric
	/// reading is ignored and the label stays as it was.
	/// </summary>
	private void SMUHoursParsingProcess(string Data)
	{
		var data = JSON.Parse(Data);
		List<string> TempActiveCodesList = new List<string>();

		if (Data != "")
		{

			try
			{
				int valuetoprint = (int)Math.Round(Convert.ToDouble((string)data["serviceMeterReadings"][0]["serviceMeterReading"]));
				SMUHoursText.text = "SMU:" + valuetoprint;
				SMUHoursText.gameObject.SetActive(true);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// The occurrence column header is shown only when requested and an active code line has been
	/// created since Initialize.
	/// </summary>
	public void ShowHideOcc(bool show)
	{
		if (thereIsActiveCodes && show)
			occurrenceCountText.gameObject.SetActive(true);
		else
			occurrenceCountText.gameObject.SetActive(false);
	}
	public void ShowActiveCodeInfo()
	{
		Debug.Log("ShowActiveCodeInfo");
	}

	/// <summary>
	/// Looks a code up in order: guided lines by exact label, then the XML full-codes table and
	/// uncovered CDS events, then fuzzy matches, and offers a support ticket only when all three
	/// fail.
	/// </summary>
	private void SearchInGuidedAndUnguidedCodes(string ErrorNum)
	{
		bool gotItGuided = SearchInGuieded(ErrorNum);
		Debug.Log(gotItGuided);
		if (!gotItGuided)
		{
			bool gotItUnguided = SearchInUnGuieded(ErrorNum);
			Debug.Log(gotItUnguided);
			if (!gotItUnguided)
			{
				if (!FuzzySearch(ErrorNum))
					ShowTicketSystemScreen(ErrorNum);
			}
		}
	}

	/// <summary>
	/// Compares everything after the first dash, so "27-168-3" matches a listed "5-168-3" because
	/// both reduce to "168-3". Matches are cloned into the fuzzy screen, which is shown, and the
	/// method returns true when any match exists.
	/// </summary>
	private bool FuzzySearch(string ErrorCode)
	{

		// All children are removed here, since this container has no template row.
		for (int i = 0; i < FuzzyItemsList.transform.childCount; i++)
		{
			Destroy(FuzzyItemsList.transform.GetChild(i).gameObject);
		}
		List<GameObject> GoodMatches = new List<GameObject>();
		for (int i = 1; i < ErrorsList.transform.GetChild(0).childCount; i++)
		{
			if (ErrorsList.transform.GetChild(0).GetChild(i).GetComponent<Image>().color == Color.white)
			{
				string listedCode = ErrorsList.transform.GetChild(0).GetChild(i).GetChild(0).GetChild(0).transform.GetComponent<Text>().text;
				try
				{
					string aNormalCode = "";

					for (int j = 0; j < listedCode.Length; j++)
					{
						if (listedCode[j] == '-')
						{
							for (int z = j + 1; z < listedCode.Length; z++)
							{
								aNormalCode += listedCode[z].ToString();
							}
							break;
						}
					}

					string ErrorCodeNormal = "";
					for (int z = 0; z < ErrorCode.Length; z++)
					{

						if (ErrorCode[z] == '-')
						{
							for (int j = z + 1; j < ErrorCode.Length; j++)
							{
								ErrorCodeNormal += ErrorCode[j].ToString();
							}
							break;
						}
					}					
					if (aNormalCode == ErrorCodeNormal)
					{
						GoodMatches.Add(ErrorsList.transform.GetChild(0).GetChild(i).gameObject);
					}
				}
				catch { }
			}
		}


		if (GoodMatches.Count > 0)
		{
			for (int i = 0; i < GoodMatches.Count; i++)
			{
				// Instantiate doesn't copy listeners added at runtime with AddListener, so each
				// clone gets one that invokes the original line's button and then closes the
				// screen; index is copied per iteration so each lambda keeps its own match.
				GameObject tempSlot= Instantiate(GoodMatches[i], FuzzyItemsList.transform);
				tempSlot.transform.localScale = GoodMatches[i].transform.localScale;
				int index = i;
				tempSlot.GetComponent<Button>().onClick.AddListener(() => { GoodMatches[index].transform.GetComponent<Button>().onClick.Invoke(); });
				tempSlot.GetComponent<Button>().onClick.AddListener(() => { FuzzySearchScreen.SetActive(false); });
				tempSlot.SetActive(true);
			}
			FuzzySearchScreen.SetActive(true);
			return true;
		}
		else
			return false;
	}
	
	/// <summary>
	/// Offline, the screen opens with its send button disabled and a no-connection message; online,
	/// the button is enabled and a request message is prefilled with the code and the machine's
	/// type, prefix and serial.
	/// </summary>
	private void ShowTicketSystemScreen(string code)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			TicketsSystem.SetActive(true);
			TicketsSystem.transform.GetChild(0).GetChild(2).GetComponent<Button>().interactable = false;
			TicketsSystem.transform.GetChild(1).GetComponent<Text>().text = "No Internet Connection";
		}
		else
		{
			TicketsSystem.SetActive(true);
			TicketsSystem.transform.GetChild(0).GetChild(2).GetComponent<Button>().interactable = true;
			TicketsSystem.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "This Fault Code is not supported. Would you like to send feedback? (This process requires an internet connection)";
			TicketsSystem.transform.GetChild(0).GetChild(1).GetComponent<InputField>().text = "Please support this fault code (" + code + ") for " + MachineInfo.type + " - " + MachineInfo.prefix + MachineInfo.sn + " .";
		}
	}

	/// <summary>
	/// Shows lines whose code or description contains the keyword, ignoring case; an empty keyword
	/// matches every line, and template child 0 is never touched.
	/// </summary>
	public void SearchForError(InputField KeywordSearchField)  //search in the error list
	{
		string keyword = KeywordSearchField.text.ToLower();
		for (int i = 1; i < ErrorsList.transform.GetChild(0).childCount; i++)
		{
			if (ErrorsList.transform.GetChild(0).GetChild(i).GetChild(0).GetChild(0).GetComponent<Text>().text.ToLower().Contains(keyword) || ErrorsList.transform.GetChild(0).GetChild(i).GetChild(1).GetChild(0).GetComponent<Text>().text.ToLower().Contains(keyword))
			{
				ErrorsList.transform.GetChild(0).GetChild(i).gameObject.SetActive(true);
			}
			else
			{
				ErrorsList.transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
			}
		}
	}
	//search in the errors symptom list
	public void SearchForSymptom(InputField KeywordSearchField)
	{
		// Same filtering over symptom text; afterwards the side list is opened if collapsed so the
		// results are visible.
		string keyword = KeywordSearchField.text.ToLower();
		for (int i = 1; i < SymptomsList.transform.GetChild(0).childCount; i++)
		{
			if (SymptomsList.transform.GetChild(0).GetChild(i).GetChild(0).GetChild(0).GetComponent<Text>().text.ToLower().Contains(keyword))
			{
				SymptomsList.transform.GetChild(0).GetChild(i).gameObject.SetActive(true);
			}
			else
			{
				SymptomsList.transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
			}
		}
		if (!ErrorsSideList.transform.GetChild(0).gameObject.active)
			HideShowList();
	}
	/// <summary>
	/// Acts only when a symptoms XML was loaded: clears the code search, flips the symptoms list,
	/// and sets the code list to the opposite state so one of the two is active.
	/// </summary>
	public void ShowHideSymptoms()
	{
		if (XMLFileAllSymptoms != null)
		{
			CodeSearchField.transform.parent.GetComponent<InputField>().text = "";
			SymptomsList.SetActive(!SymptomsList.active);
			ErrorsList.SetActive(!SymptomsList.active);
		}
	}
	/// <summary>
	/// Open pins the header to the top-left with a minus sign; collapsed centers it vertically on
	/// the left with a plus sign, and the button label is translated to match.
	/// </summary>
	public void HideShowList() //hide show the codes list 
	{
		ErrorsSideList.transform.GetChild(0).gameObject.SetActive(!ErrorsSideList.transform.GetChild(0).gameObject.active);

		if (ErrorsSideList.transform.GetChild(0).gameObject.active)
		{
			sign.sprite = Minus;
			ErrosListHeader.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
			ErrosListHeader.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
			ErrosListHeader.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
			ErrosListHeader.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
			ShowHide.transform.GetChild(0).GetComponent<Text>().text = MainManager.transform.GetComponent<LanguagesManager>().TranslateText("Hide List", 0, MachinesManagerModule.settings.Language);
		}
		else
		{
			sign.sprite = Plus;
			ErrosListHeader.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
			ErrosListHeader.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
			ErrosListHeader.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
			ErrosListHeader.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
			ShowHide.transform.GetChild(0).GetComponent<Text>().text = MainManager.transform.GetComponent<LanguagesManager>().TranslateText("Show List", 0, MachinesManagerModule.settings.Language);
		}
	}

	/// <summary>
	/// Rebuilds the XML symptom lines from Col1, keeping template child 0; each tap opens that
	/// symptom's IE through SymptomPdf.
	/// </summary>
	private void PrepareSymptomsList()
	{
		for (int i = 1; i < SymptomsList.transform.GetChild(0).childCount; i++)
		{
			Destroy(SymptomsList.transform.GetChild(0).GetChild(i).gameObject); //cleaning the list
		}

		for (int i = 1; i < AllSymptomsData.Count; i++)
		{
			string symptom;
			AllSymptomsData[i].TryGetValue("Col1", out symptom);

			GameObject tempLine = Instantiate(SymptomLine);
			tempLine.transform.SetParent(SymptomsList.transform.GetChild(0));
			tempLine.transform.localScale = errorLine.transform.localScale;
			tempLine.transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text = symptom;
			tempLine.GetComponent<Button>().onClick.AddListener(() => { SymptomPdf(symptom); });
			tempLine.SetActive(true);
		}

	}

	/// <summary>
	/// Opens the Col2 IE of the first row whose Col1 equals the symptom exactly, so duplicate
	/// symptom names all open the first row's IE.
	/// </summary>
	private void SymptomPdf(string symptom)
	{
		for (int i = 1; i < AllSymptomsData.Count; i++)
		{
			string symptomFromCol;
			AllSymptomsData[i].TryGetValue("Col1", out symptomFromCol);
			if (symptom == symptomFromCol)
			{
				string IE;
				AllSymptomsData[i].TryGetValue("Col2", out IE);
				OpenIE(IE,"");
				googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ": Symptom = " + symptomFromCol + " (IE = " + IE + ")");
				break;
			}
		}
	}

	/// <summary>
	/// Exact, case-sensitive match against each guided line's label; the first match is opened by
	/// invoking its button, as a tap would.
	/// </summary>
	private bool SearchInGuieded(string ErrorCode)
	{
		for (int i = 0; i < GuidedCodes.Count; i++)
		{
			string GuidedErrorNum = GuidedCodes[i].transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text;
			if (ErrorCode == GuidedErrorNum)
			{
				GuidedCodes[i].transform.GetComponent<Button>().onClick.Invoke();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Spaces are removed from both sides before comparing with the full-codes table, so "27 - 168
	/// - 3" matches "27-168-3", and a hit opens that row's Col3 IE. Uncovered CDS event lines are
	/// then compared by exact label.
	/// </summary>
	private bool SearchInUnGuieded(string ErrorCode)
	{
		for (int i = 1; i < AllErrorsDataFull.Count; i++)
		{
			string errorNumberfromFull;
			AllErrorsDataFull[i].TryGetValue("Col1", out errorNumberfromFull);
			errorNumberfromFull = errorNumberfromFull.Replace(" ", "");
			ErrorCode = ErrorCode.Replace(" ", "");
			if (ErrorCode == errorNumberfromFull)
			{
				string IE;
				AllErrorsDataFull[i].TryGetValue("Col3", out IE);
				googleAnalyticsManager.GoogleAnalyticsEvent("Diagnostic Code:" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ": Code = " + errorNumberfromFull + " (IE = " + IE + ")");
				OpenIE(IE,"");
				return true;
			}
		}
		for (int i = 0; i < UnGuidedCodesFromCDS.Count; i++)
		{
			string GuidedErrorNum = UnGuidedCodesFromCDS[i].transform.GetChild(0).GetChild(0).transform.GetComponent<Text>().text;
			if (ErrorCode == GuidedErrorNum)
			{
				UnGuidedCodesFromCDS[i].transform.GetComponent<Button>().onClick.Invoke();
				return true;
			}
		}
		return false;
	}

	private void SaveFaultCodesArchive(string faultCode)
	{
		string savedCodes = "";
		if (File.Exists(savePath + "/errorsToSend.txt"))
		{
			savedCodes = File.ReadAllText(savePath + "/errorsToSend.txt");
			if (!savedCodes.Contains(faultCode))
				savedCodes = savedCodes + " , " + faultCode;
			File.WriteAllText((savePath + "/errorsToSend.txt"), savedCodes);
		}
		else
		{
			savedCodes = faultCode;
			File.WriteAllText((savePath + "/errorsToSend.txt"), savedCodes);
		}
	}


	/// <summary>
	/// Writes the open counters as JSON to a file named by the machine's prefix and serial in a
	/// FrequentUse folder, creating the folder on first use.
	/// </summary>
	private void SaveUsage()
	{
		if (!Directory.Exists(savePath + "/FrequentUse"))
		{
			Directory.CreateDirectory(savePath + "/FrequentUse");
		}
		string frq = JsonUtility.ToJson(FrqAccess);
		File.WriteAllText(savePath + "/FrequentUse/" + MachineInfo.prefix + MachineInfo.sn, frq);
	}
	/// <summary>
	/// Reads this machine's counters if the file exists; otherwise writes the current counters so
	/// the file exists for the next load.
	/// </summary>
	private void LoadUsage()
	{
		if (File.Exists(savePath + "/FrequentUse/" + MachineInfo.prefix + MachineInfo.sn))
		{
			string frq = File.ReadAllText(savePath + "/FrequentUse/" + MachineInfo.prefix + MachineInfo.sn);
			FrqAccess = JsonUtility.FromJson<FrequentAccess>(frq);
		}
		else
		{
			SaveUsage();
			return;
		}

	}

	/// <summary>
	/// Returns the procedure view to its Steps tab with the Steps button colored, and removes all
	/// highlighting.
	/// </summary>
	public void CloseProcedure()
	{
		StepsButton.image.color = CatColor;
		ResultsButton.image.color = Color.white;
		procedureSubPrefab.transform.Find("Steps Panel").gameObject.SetActive(true);
		procedureSubPrefab.transform.Find("Result Panel").gameObject.SetActive(false);
		resetMaterials();
	}
}

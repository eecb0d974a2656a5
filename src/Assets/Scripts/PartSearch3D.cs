/*
 * Lets the user find parts of a 3D machine model by typing a name, or by tapping a part and
 * stepping up and down its parent chain. Initialize flattens the normal model and the optional AR
 * model into allParts and gives renderers mesh colliders. Search and Update then work on that
 * list. Tapped parts are tracked in lastPartClicked, lastPartClickedParent, LevelsPart and
 * PartsLevelsList, which Update, GoLevelUpDown, ShowOnly and HideOnly all read and change.
 * AssignPartNumber writes the chosen name into both input fields. Initialize has to run before
 * Search, ShowOnly or ResetMachine, because those loop over allParts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;

public class PartSearch3D : MonoBehaviour {
	/// <summary>
	/// normalMaterial is restored by changeToNormal, transparentMaterial covers non-matching parts
	/// during a search, and highlightedMaterial has its alpha pulsed every frame in Update.
	/// </summary>
	public Material normalMaterial,highlightedMaterial,transparentMaterial;
	public InputField field;
    /// <summary>
    /// A flat depth-first list of every object in the model trees, roots included, rebuilt by
    /// Initialize.
    /// </summary>
    List<GameObject> allParts = new List<GameObject>();
	string oldField;

	/// <summary>
	/// The empty catch swallows any failure, for example a null model, which skips the rest of the
	/// try block. The four button deactivations after it still run.
	/// </summary>
	public void Initialize(){
        try
        {
            allParts.Clear();
            // The alpha is set back to fully opaque here, but Update overwrites it on every frame
            // after this.
            var c = highlightedMaterial.color;
            c.a = 1;
            highlightedMaterial.color = c;
            partsPage.transform.localPosition = new Vector3(currentWidth, partsPage.transform.localPosition.y,partsPage.transform.localPosition.z);

            AddPartsFromtheModel(ModelsManager.NormalModelPartSearch);

            // The AR model is optional, so only the normal model's tree is always walked.
            if (ModelsManager.ARModelPartSearch != null)
            {
                AddPartsFromtheModel(ModelsManager.ARModelPartSearch);
            }
            
            field.text = "";
            changeToNormal();
        }
        catch { }
        GoLevelUp.SetActive(false);
        GoLevelDown.SetActive(false);
        ShowOnlyButton.SetActive(false);
        HideOnlyButton.SetActive(false);
	}

	/// <summary>
	/// Walks the tree depth-first, adding each object before its children. A MeshCollider is added
	/// on every call to any object with a Renderer, so that the raycasts in Update can hit it.
	/// Running Initialize again therefore adds one more collider per renderer.
	/// </summary>
	void AddPartsFromtheModel(GameObject obj){
		allParts.Add(obj);
		if(obj.transform.GetComponent<Renderer>()){
			obj.AddComponent<MeshCollider>();
		}
		for(int i=0;i<obj.transform.childCount;i++){
			AddPartsFromtheModel(obj.transform.GetChild(i).gameObject);
		}
	}
    private bool stopStartNewSearch = false;

    private bool byTouch = true;
    /// <summary>
    /// Raycasts the UI event system at the pointer and reports whether any UI element lies under
    /// it. Update uses this to ignore presses and releases over the interface.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Handles three gestures on top of the highlight pulse: a tap selects a part and climbs
    /// levels, a drag is ignored, and a long press opens HoldPressPanel.
    /// </summary>
    void Update () {
		var c = highlightedMaterial.color;
		// PingPong makes the alpha rise and fall between 0 and 1, with a full cycle about every
		// 2.2 s. For example, at t=1.5 the input is 1.35 and the alpha is 0.65.
		c.a = Mathf.PingPong (Time.time*0.9f,1);
		highlightedMaterial.color = c;	

        // All picking is switched off while the marker camera is active.
        if (!MarkersCamera.active)
        {
            Ray ray;
            // A press records its start point, and only a press that starts off the UI can later
            // count as a selection. Ar3DMode 2 selects the AR camera for the rays.
            if (Input.GetMouseButtonDown(0))
            {
                mouseOrTouchPos = Input.mousePosition;

                if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 2)
                {
                    ray = ARCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }
                else
                {
                    ray = NormalCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }

                if (!IsPointerOverUIObject())
                {
                    notPartsSearchScreen = true;
                    mouseClick = false;
                }
                else
                {
                    notPartsSearchScreen = false;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // A release less than 10 pixels from the press counts as a tap. A press at
                // (100,100) released at (106,108) is exactly 10 away, so it counts as a drag.
                if (Vector3.Distance(mouseOrTouchPos, Input.mousePosition) < 10)
                {
                    mouseClick = true;

                }
                else
                {
                    mouseClick = false;
                }
            }

            RaycastHit hit;
            // If the raycast below misses, mouseClick stays true. The else branch then clears the
            // search field on each later frame until a new press off the UI resets the flag.
            if (mouseClick && notPartsSearchScreen)
            {
                if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 2)
                {
                    ray = ARCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }
                else
                {
                    ray = NormalCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }

                if (Input.GetMouseButtonUp(0) && !IsPointerOverUIObject())
                {

                    // Layer mask 512 is 1<<9, so only colliders on layer 9 are hit, within 100
                    // units.
                    if (Physics.Raycast(ray, out hit, 100, layerMask))
                    {

                        //When clicking a part

                        GameObject go = hit.transform.gameObject;

                        // Climbs from the hit collider to the nearest ancestor whose name contains
                        // "--". If no ancestor has that marker, the parent eventually becomes null
                        // and this throws.
                        while (!go.transform.name.Contains("--"))
                        {
                            go = go.transform.parent.gameObject;
                        }

                        AssignPartNumber(go.transform.name);

                        // Tapping a different part restarts the level stack with that part as its
                        // only entry.
                        if (lastPartClicked != go)
                        {
                            lastPartClicked = go;
                            lastPartClickedParent = null;
                            GoLevelUp.SetActive(true);
                            GoLevelDown.SetActive(false);
                            if (!PartsPanelFlag)
                            {
                                PartsPanelFlag = true;
                            }
                            PartsLevelsList.Clear();
                            LevelsPart = lastPartClicked;
                            PartsLevelsList.Add(LevelsPart);
                        }
                        else
                        {

                            // Tapping the same part again climbs one level per tap. The climb
                            // stops when the next parent's name contains "Clone", and at that
                            // point only the down button is shown.
                            if (lastPartClickedParent != null && lastPartClickedParent.transform.parent != null)
                            {
                                if (lastPartClickedParent.transform.parent.name.Contains("Clone"))
                                {
                                    GoLevelUp.SetActive(false);
                                    GoLevelDown.SetActive(true);
                                }
                                else
                                {
                                    lastPartClickedParent = lastPartClickedParent.transform.parent.gameObject;

                                    LevelsPart = LevelsPart.transform.parent.gameObject;

                                    PartsLevelsList.Add(LevelsPart);

                                    GoLevelDown.SetActive(true);
                                    GoLevelUp.SetActive(true);

                                    // When the current level's name matches MachineInfo.type,
                                    // ignoring case, this is the top level and the up button is
                                    // hidden.
                                    if (LevelsPart.name.ToLower() == MachineInfo.type.ToLower())
                                    {
                                        GoLevelUp.SetActive(false);
                                        GoLevelDown.SetActive(true);
                                    }
                                }
                            }
                            else if (go.transform.parent.gameObject != null)
                            {
                                lastPartClickedParent = go.transform.parent.gameObject;

                                LevelsPart = LevelsPart.transform.parent.gameObject;

                                PartsLevelsList.Add(LevelsPart);

                                GoLevelDown.SetActive(true);
                                GoLevelUp.SetActive(true);

                                if (LevelsPart.name.ToLower() == MachineInfo.type.ToLower())
                                {
                                    GoLevelUp.SetActive(false);
                                    GoLevelDown.SetActive(true);
                                }

                            }
                            // After a climb the fields show the new level's name in place of the
                            // tapped part's name.
                            if (lastPartClickedParent != null)
                            {
                                AssignPartNumber(lastPartClickedParent.transform.name);
                            }
                        }

                        byTouch = true;
                        mouseClick = false;
                    }
                }
                else
                {
                    field.text = "";
                }
            }

            // A press off the UI that hits a part starts the long-press timer and remembers the
            // hit transform.
            if (Input.GetMouseButtonDown(0) && !IsPointerOverUIObject())
            {
                if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 2)
                {
                    ray = ARCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }
                else
                {
                    ray = NormalCamera.transform.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                }

                // The anchor point is recorded only when no hold is already running, so later
                // movement is measured against the first press.
                if (!isHold)
                {
                    mouseOrTouchPos2 = Input.mousePosition;

                }

                if (Physics.Raycast(ray, out hit, 100, layerMask) && Vector3.Distance(mouseOrTouchPos2, Input.mousePosition) <= 12)
                {
                    isHold = true;
                    startTimeHolding = Time.time;
                    hittedPart = hit.transform;
                }
            }
            else if (Input.GetMouseButtonUp(0) || Vector3.Distance(mouseOrTouchPos2, Input.mousePosition) > 12)
            {
                isHold = false;
                startTimeHolding = Time.time;
            }

            // A hold lasting more than 0.9 s opens the panel. For a press at t=3.0, the panel
            // appears on the first frame after 3.9 while the button is still down.
            if (Input.GetMouseButton(0) && Time.time > startTimeHolding + .9f && hittedPart != null && isHold)
            {
                HoldPressPanel.SetActive(true);
            }

        }
	}

    /// <summary>
    /// Passing true pops the last level and makes the previous level current. After the pop, the
    /// list's last element is still indexed, so it must hold at least two entries beforehand.
    /// Passing false climbs to the next level and pushes it, which requires LevelsPart to be set.
    /// </summary>
    public void GoLevelUpDown(bool upDown)
    {
        if (upDown && PartsLevelsList.Count>0)
        {

            PartsLevelsList.RemoveAt(PartsLevelsList.Count - 1);

            if (PartsLevelsList.Count > 0)
            {
                LevelsPart = PartsLevelsList[PartsLevelsList.Count - 1];
                lastPartClickedParent = LevelsPart;
                Debug.Log(LevelsPart.transform.name);
                AssignPartNumber(LevelsPart.transform.name);
            }
            else
            {
                LevelsPart = null;
            }

            if (PartsLevelsList.Count == 1)
            {
                GoLevelDown.SetActive(false);
            }

            if (PartsLevelsList[PartsLevelsList.Count - 1].name.ToLower() != MachineInfo.type.ToLower())
            {
                GoLevelUp.SetActive(true);
            }

        }
        else
        {
            // After moving to the parent, the climb skips objects whose names lack "--" and stops
            // at the first one that has it or whose parent's name contains the machine type.
            if (LevelsPart.transform.parent)
            {
                LevelsPart = LevelsPart.transform.parent.gameObject;

                lastPartClickedParent = LevelsPart.transform.gameObject;

                Debug.Log(!LevelsPart.transform.name.Contains("--"));
                Debug.Log(LevelsPart.transform.parent.name.ToLower() != MachineInfo.type.ToLower());

                while (!LevelsPart.transform.name.Contains("--") && !(LevelsPart.transform.parent.name.ToLower()).Contains(MachineInfo.type.ToLower()))
                {
                    Debug.Log("here2");
                    LevelsPart = LevelsPart.transform.parent.gameObject;
                    lastPartClickedParent = LevelsPart.transform.gameObject;

                }

                Debug.Log(LevelsPart.transform.name);

                PartsLevelsList.Add(LevelsPart);

                AssignPartNumber(LevelsPart.transform.name);

                GoLevelDown.SetActive(true);

            }

            // Once the current level's name contains the machine type, there is nothing higher to
            // climb to.
            if ((LevelsPart.transform.name).ToLower().Contains(MachineInfo.type.ToLower()))
            {
                GoLevelUp.SetActive(false);
            }

        }
    }

    /// <summary>
    /// A stack of selection levels: index 0 is the tapped part, and the last entry is always the
    /// current LevelsPart.
    /// </summary>
    public List<GameObject> PartsLevelsList = new List<GameObject>();
    /// <summary>
    /// Only a false argument runs a search, but the analytics screen event is sent in both cases.
    /// Empty text restores the normal materials. Otherwise every renderer turns transparent, and
    /// each object whose name contains the text, ignoring case, is highlighted with its whole
    /// subtree. Typing "bolt" would highlight "Bolt--12" and all of its children.
    /// </summary>
    public void Search(bool sis){
		if (!sis) {

            if (field.text == "")
                {
                    changeToNormal();
                    selectedPart = "";
                    ShowOnlyButton.SetActive(false);
                    HideOnlyButton.SetActive(false);
                }
                else
                {
                    thereIsPart = false;

                    for (int i = 0; i < allParts.Count; i++)
                    {
                        if (allParts[i].transform.GetComponent<Renderer>())
                        {
                            allParts[i].transform.GetComponent<Renderer>().material = transparentMaterial;
                        }
                    }

                    bool matchFound = false;
                    HighlitedObjects.Clear();
                    for (int i = 0; i < allParts.Count; i++)
                    {
                        if (allParts[i].name.ToLower().Contains(field.text.ToLower()))
                        {
                            matchFound = true;
                            // When both a parent and its child match, the child's subtree is
                            // processed twice and appears twice in HighlitedObjects.
                            StartCoroutine(HighlightProcess(allParts[i].transform));
                        }

                    }
                    if (matchFound)
                    {
                        ShowOnlyButton.SetActive(true);
                        HideOnlyButton.SetActive(true);
                    }
                    else
                    {
                        ShowOnlyButton.SetActive(false);
                        HideOnlyButton.SetActive(false);
                    }
                }
   
		}
        googleAnalytics.GoogleAnalyticsScreen("Parts Information Search");
	}

    private bool itsEmpty = false;
    private bool thereIsPart = false;
	public Text textField;
	float currentWidth;

	int depth = 0;

    public GameObject partsPage;

    public int currentIndex = 0;

    private bool startFlipping = false;

    private GameObject newActivePage;

    List<GameObject> oldActivePage = new List<GameObject>();

    private bool backPressed = false;

    string selectedPart = "";

    /// <summary>
    /// Works like browser history. Pages after currentIndex are deactivated and dropped before the
    /// new page is pushed. With 3 pages and currentIndex 1, pages 1 and 2 are removed, the new page
    /// becomes entry 1, and currentIndex becomes 2. Only "" and a single space count as empty text.
    /// </summary>
    public void Forward(GameObject page)
    {
        if (field.text != "" && field.text != " ")
        {
            textField.transform.parent.GetComponent<InputField>().text = field.text;
            int pagesunDisabled = oldActivePage.Count - currentIndex;
            for (int i = currentIndex; i < oldActivePage.Count; i++)
            {
                oldActivePage[i].SetActive(false);
            }

            for (int i = 0; i < pagesunDisabled; i++)
            {
                oldActivePage.RemoveAt(oldActivePage.Count - 1);
            }
            page.SetActive(true);

            depth++;
            oldActivePage.Add(page);

            currentIndex++;

            backPressed = false;
        }

    }

    int layerMask = 512;

    Vector3 mouseOrTouchPos,mouseOrTouchPos2;

    bool mouseClick = false;
    bool flag = false;

    GameObject lastPartClicked = null;
    GameObject lastPartClickedParent = null;

    private bool PartsPanelFlag = false;

    bool isHold = false;
    public GameObject HoldPressPanel;
    float startTimeHolding = 0;

    public GoogleAnalyticsManager googleAnalytics;

    public GameObject NormalCamera,ARCamera;

    public GameObject GoLevelUp, GoLevelDown;
    private GameObject LevelsPart;
    private Transform hittedPart;

    public GameObject MarkersCamera;

    List<GameObject> HighlitedObjects = new List<GameObject>();
    public GameObject ShowOnlyButton, HideOnlyButton;

    public GameObject Manager;

    /// <summary>
    /// Needs LevelsPart, which is set only by tapping a part or changing level.
    /// </summary>
    public void HideOnly()
    {
        LevelsPart.SetActive(false);
    }

    /// <summary>
    /// Hides everything, then reactivates each ancestor up to the root, because a child of an
    /// inactive parent stays invisible. Finally it activates the selected level's whole subtree.
    /// </summary>
    public void ShowOnly()
    {
        for (int i = 0; i < allParts.Count; i++)
        {
            allParts[i].SetActive(false);
        }

        GameObject go2 = LevelsPart;
        while (go2.transform.parent != null)
        {
            Debug.Log("here3");
            go2.transform.parent.gameObject.SetActive(true);
            go2 = go2.transform.parent.gameObject;
        }

        ShowWantedParts(LevelsPart);
    }

    /// <summary>
    /// Does the same as ShowOnly for each object highlighted by the last search, so every match and
    /// its ancestors become visible together.
    /// </summary>
    public void ShowOnlyGroup()
    {
        for (int i = 0; i < allParts.Count; i++)
        {
            allParts[i].SetActive(false);
        }
        for (int j = 0; j < HighlitedObjects.Count; j++)
        {
            GameObject go2 = HighlitedObjects[j];
            while (go2.transform.parent != null)
            {
                Debug.Log("here4");
                go2.transform.parent.gameObject.SetActive(true);
                go2 = go2.transform.parent.gameObject;
            }

            ShowWantedParts(HighlitedObjects[j]);
        }
    }

    public void HideOnlyGroup()
    {
        for (int i = 0; i < HighlitedObjects.Count; i++)
        {
            HighlitedObjects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Recursively activates the object and all of its descendants. Objects with children are
    /// activated once by their parent's loop and again by their own call.
    /// </summary>
    void ShowWantedParts(GameObject obj)
    {
        obj.SetActive(true);

        if (obj.transform.childCount > 0)
        {
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                obj.transform.GetChild(i).gameObject.SetActive(true);

                if (obj.transform.GetChild(i).childCount > 0)
                {
                    ShowWantedParts(obj.transform.GetChild(i).gameObject);
                }
            }

        }
    }


    /// <summary>
    /// StartCoroutine runs each child's coroutine up to its first yield right away, so the whole
    /// subtree is recolored and recorded during the Search call. The exception is when
    /// stopStartNewSearch is set, in which case each level waits one frame first.
    /// </summary>
    IEnumerator HighlightProcess(Transform part)
    {
        HighlitedObjects.Add(part.gameObject);
        if (stopStartNewSearch)
            yield return null;
        if (part.GetComponent<Renderer>())
        {
            part.GetComponent<Renderer>().material = highlightedMaterial;
            thereIsPart = true;
        }
        if (part.transform.childCount > 0)
        {

            foreach (Transform child in part)
            {
                StartCoroutine(HighlightProcess(child));
            }
        }
        yield return null;
    }


    /// <summary>
    /// Also clears the tap selection and hides both level buttons, so a later tap starts a fresh
    /// level stack.
    /// </summary>
    void changeToNormal()
    {
        lastPartClicked = null;
        lastPartClickedParent = null;
        for (int i = 0; i < allParts.Count; i++)
        {
            if (allParts[i].transform.GetComponent<Renderer>())
            {
                allParts[i].transform.GetComponent<Renderer>().material = normalMaterial;
                thereIsPart = false;
            }
        }
        GoLevelUp.SetActive(false);
        GoLevelDown.SetActive(false);
    }

    /// <summary>
    /// Only moves the counters back. The pages beyond currentIndex stay active until the next
    /// Forward call trims them.
    /// </summary>
    public void Back()
    {
        currentIndex--;
        backPressed = true;
        depth--;
    }

    /// <summary>
    /// Removes any "(Clone)" suffix from the name, so "Gear--4(Clone)" is shown as "Gear--4" in
    /// both input fields.
    /// </summary>
    private void AssignPartNumber(string partName)
    {
        string partNumber = "";
        partNumber += partName;
        partNumber = partNumber.Replace("(Clone)", "");
        textField.transform.parent.GetComponent<InputField>().text = partNumber;
        field.text = partNumber;
        selectedPart = partNumber;
    }

    /// <summary>
    /// Resets the normal model's rotation, and in Ar3DMode 1 also restores the camera's field of
    /// view and its position from the Zoom component. It then clears the level state and
    /// reactivates every part except the root model of the mode that is not active.
    /// </summary>
    public void ResetMachine()
    {
        ModelsManager.NormalModelPartSearch.transform.eulerAngles = Vector3.zero;
        field.text = "";
        if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 1)
        {
            NormalCamera.transform.GetComponent<Camera>().GetComponent<Zoom>().normalModel.transform.parent.gameObject.SetActive(true);
            NormalCamera.transform.GetComponent<Camera>().GetComponent<Zoom>().normalModel.transform.parent.GetComponent<Rotation>().enabled = true;
            NormalCamera.transform.GetComponent<Camera>().transform.transform.GetComponent<Camera>().fieldOfView = 60;
            NormalCamera.transform.GetComponent<Camera>().transform.position = NormalCamera.transform.GetComponent<Camera>().GetComponent<Zoom>().cameraOriginalPos;
        }

        GoLevelUp.SetActive(false);
        GoLevelDown.SetActive(false);

        PartsPanelFlag = false;
        PartsLevelsList.Clear();

        for (int i = 0; i < allParts.Count; i++)
        {
            if (allParts[i] == ModelsManager.ARModelPartSearch)
            {
                if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 2)
                {
                    allParts[i].SetActive(true);
                }
            }
            else if (allParts[i] == ModelsManager.NormalModelPartSearch)
            {
                if (Manager.transform.GetComponent<ArNormalSwitch>().Ar3DMode == 1)
                {
                    allParts[i].SetActive(true);
                }
            }
            else
            {
                allParts[i].SetActive(true);
            }

        }
        
    }

    /// <summary>
    /// Copies the keyword into the search box and runs the parts page's search before calling the
    /// parent's move.
    /// </summary>
    public void SimulateSearch(Text keyword)
    {
        textField.transform.parent.GetComponent<InputField>().text = keyword.text;
        partsPage.transform.GetComponent<PartsSearch>().SearchFunction();
        partsPage.transform.parent.GetComponent<Move>().move();
    }

    bool notPartsSearchScreen = false;

    public void ShowHidePanel(GameObject showHidePanel)
    {
        showHidePanel.SetActive(!showHidePanel.active);
    }
}

/*
 * Drives a step-by-step highlight of parts on a model that exists as a normal copy and an AR copy.
 * Each changeColor call paints the next entry of two parallel lists, children included, with the
 * highlight material. On Start, on playAnimation and whenever the AR model's renderer is switched
 * on or off, the cached parts return to the normal material and the step goes back to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandIModule : MonoBehaviour
{
    public GameObject Normalmodel;
    public GameObject ARModel;

    public List<GameObject> partToHighlight = new List<GameObject>();
    public List<GameObject> partToHighlight2 = new List<GameObject>();

    /// <summary>
    /// Index into both highlight lists, so partToHighlight2 needs at least as many entries as
    /// partToHighlight.
    /// </summary>
    private int step = 0;
    public Material highlightingMaterial;
    public Material normalMaterial;
    GameObject[] allParts;
    public string animationName;
    bool arModelShown = false;
    bool options = false;

    void Start()
    {
        Destroy(GameObject.Find("LoadingCanvas"));
        var alphaColor = highlightingMaterial.color;
        // The highlight material is made fully opaque before any part uses it.
        alphaColor.a = 1f;
        highlightingMaterial.color = alphaColor;
        // Parts are cached once, so objects tagged Parts later are not reset by changeToNormal.
        allParts = GameObject.FindGameObjectsWithTag("Parts");
        resetEverything();
    }

    void Update()
    {
        // Compares the renderer state with the last seen state, so the reset runs once per switch
        // rather than every frame.
        if (ARModel.transform.GetComponent<Renderer>().enabled && !arModelShown)
        {
            arModelShown = true;
            resetEverything();
        }
        if (!ARModel.transform.GetComponent<Renderer>().enabled && arModelShown)
        {
            arModelShown = false;
            resetEverything();
        }
    }

    void resetEverything()
    {
        step = 0;
        changeToNormal();
    }

    public void playAnimation()
    {
        resetEverything();
        if (ARModel.transform.GetComponent<Renderer>().enabled)
        {
            ARModel.transform.GetComponent<Animation>()[animationName].time = 0;
            ARModel.transform.GetComponent<Animation>().Play(animationName);
        }
        else
        {
            Normalmodel.transform.GetComponent<Animation>()[animationName].time = 0;
            Normalmodel.transform.GetComponent<Animation>().Play(animationName);
        }
    }

    public void changeColor()
    {
        StartCoroutine(HighlightProcess(partToHighlight[step].transform));
        StartCoroutine(HighlightProcess(partToHighlight2[step].transform));
        // The step stops at the last index: with three parts, successive calls highlight 0, 1, 2,
        // then 2 again.
        if (step < partToHighlight.Count - 1)
            step++;
    }

    IEnumerator HighlightProcess(Transform part)
    {
        if (part.GetComponent<Renderer>())
        {
            part.GetComponent<Renderer>().material = highlightingMaterial;
        }
        if (part.transform.childCount > 0)
        {
            foreach (Transform child in part)
            {
                // Each descendant gets its own coroutine. All painting happens before the first
                // yield, so the whole subtree is coloured during the call.
                StartCoroutine(HighlightProcess(child));
            }
        }
        yield return null;
    }

    void changeToNormal()
    {
        for (int i = 0; i < allParts.Length; i++)
        {
            if (allParts[i].transform.GetComponent<Renderer>())
                if (allParts[i].name != "Cube")
                    allParts[i].transform.GetComponent<Renderer>().material = normalMaterial;
        }
    }

    public void ShowOptions(GameObject panel)
    {
        if (!options)
        {
            // Opening plays upperBar forward from its start; closing plays it backward from its
            // end and hides the panel's first grandchild.
            panel.GetComponent<Animation>()["upperBar"].speed = 1;
            panel.GetComponent<Animation>()["upperBar"].time = 0;
            options = true;
        }
        else
        {
            panel.GetComponent<Animation>()["upperBar"].speed = -1;
            panel.GetComponent<Animation>()["upperBar"].time = panel.GetComponent<Animation>()["upperBar"].length;
            options = false;
            panel.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        }
            

        panel.GetComponent<Animation>().Play();
    }
}

/*
 * Slides a side menu panel in and out by playing one legacy Animation clip, "SidePanelAnimation",
 * forward to open and backward to close. A static flag records whether the panel is open, and the
 * open and close methods check it first, so a repeated call does nothing. ResetLocation scrolls
 * the grid back to y = 0 and then opens the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;

public class SidePanelManager : MonoBehaviour
{
    //In this class, we controll the sidepanel items - ie. things like Product Information buttons, 
    //Troubleshooting, DandA etc found onmenu...
    public GameObject ProductInfo;  
    public GameObject Troubleshooting;  
    public GameObject PartSearch;
    public GameObject DandA;
    public GameObject TestAndAdjust;
    public GameObject SystemOperation;
    public GameObject Schematics;
    public GameObject WireTracing;    
    public GameObject OMM;
    public GameObject Specifications;
    public GameObject Map;

    //Side panel location and animation below:
    public static bool SidePanelFlag = false;
    public Image SidePanelArrow;
    public Sprite ArrowIN;
    public Sprite ArrowOut;
    public GameObject SidePanel;
    public GameObject Grid;
        
    public void ResetLocation()
    {
        // Only y is set to 0; x keeps its current value.
        Grid.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(Grid.transform.GetComponent<RectTransform>().anchoredPosition.x, 0);
        OpenSidePanel();
    }

    public void SidePanelAnimation()
    {
        if (!SidePanelFlag)
            OpenSidePanel();
        else
            CloseSidePanel();
    }
    public void CloseSidePanel()
    {
        if (SidePanelFlag)
        {
            // Starting at the clip's end with speed -1 plays the opening animation backwards, so
            // one clip serves both directions.
            SidePanel.transform.GetComponent<Animation>()["SidePanelAnimation"].speed = -1;
            SidePanel.transform.GetComponent<Animation>()["SidePanelAnimation"].time = SidePanel.transform.GetComponent<Animation>()["SidePanelAnimation"].length;
            SidePanelArrow.sprite = ArrowOut;
            SidePanelFlag = false;
            SidePanel.transform.GetComponent<Animation>().Play("SidePanelAnimation");
        }
    }

    public void OpenSidePanel()
    {
        if (!SidePanelFlag)
        {
            SidePanel.transform.GetComponent<Animation>()["SidePanelAnimation"].speed = 1;
            // Rewinds to the start so the clip plays forward from the closed pose, even after a
            // reversed run left time elsewhere.
            SidePanel.transform.GetComponent<Animation>()["SidePanelAnimation"].time = 0;
            SidePanelArrow.sprite = ArrowIN;
            SidePanelFlag = true;
            SidePanel.transform.GetComponent<Animation>().Play("SidePanelAnimation");
        }
    }
}

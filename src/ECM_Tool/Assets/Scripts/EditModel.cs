/*
 * Handles on-screen controls for moving, turning and zooming a machine model, or the marker
 * outline instead when the markers page is shown. Pan and rotate first work out which of four
 * models in ModelsManager is current, using the AR/3D mode and the part-search/troubleshooting
 * mode read from sibling components. They then nudge that model's local transform by a fixed step.
 * Zoom goes either to the marker component or to one of two cameras, chosen by the same
 * part-search/troubleshooting mode. SelectButton recolours a button group so the chosen button
 * stands out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EditModel : MonoBehaviour
{
    /// <summary>
    /// Set by DeterminTheModel, and stays null until a matching mode pair is seen.
    /// </summary>
    GameObject CurrentMachine;
    public List<Button> buttons;
    /// <summary>
    /// Highlight colour for the selected button; the other buttons are set to gray.
    /// </summary>
    public Color CatColor;
    public GameObject PartsSearchCamera, TroubleshootingCamera;
    public GameObject MarkersPage;
    /// <summary>
    /// Maps the two modes to a model: Ar3DMode 1 with mode 1 gives NormalModelTroubleshooting,
    /// Ar3DMode 2 with mode 2 gives ARModelPartSearch, and so on. Any other value pair leaves
    /// CurrentMachine unchanged, so the previous model, or null, is used.
    /// </summary>
    public void DeterminTheModel()
    {
        if (GetComponent<ArNormalSwitch>().Ar3DMode == 1 && GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
        {
            CurrentMachine = ModelsManager.NormalModelTroubleshooting;
        }
        else if (GetComponent<ArNormalSwitch>().Ar3DMode == 2 && GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
        {
            CurrentMachine = ModelsManager.ARModelTroubleshooting;
        }
        else if (GetComponent<ArNormalSwitch>().Ar3DMode == 1 && GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 2)
        {
            CurrentMachine = ModelsManager.NormalModelPartSearch;
        }
        else if (GetComponent<ArNormalSwitch>().Ar3DMode == 2 && GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 2)
        {
            CurrentMachine = ModelsManager.ARModelPartSearch;
        }
    }
    public void PanModel(string direction)
    {
        // The model is worked out again on every press, so the step goes to whichever model
        // matches the modes at that moment.
        DeterminTheModel();
        Vector3 _TempPos;
        // While the markers page is shown, the outline moves and the machine model is left alone.
        if (MarkersPage.active)
        {
            _TempPos = GetComponent<MarkerLocations>().Outline.transform.localPosition;
        }
        else
        {
            _TempPos = CurrentMachine.transform.localPosition;
        }
        // Each press moves 0.03 local units: x 0.50 with "left" becomes 0.47. Any direction string
        // other than the four listed changes nothing.
        if (direction == "left")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localPosition = new Vector3(_TempPos.x - 0.03f, _TempPos.y, _TempPos.z);
            }
            else
            {
                CurrentMachine.transform.localPosition = new Vector3(_TempPos.x - 0.03f, _TempPos.y, _TempPos.z);
            }
        }
        else if (direction == "right")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localPosition = new Vector3(_TempPos.x + 0.03f, _TempPos.y, _TempPos.z);
            }
            else
            {
                CurrentMachine.transform.localPosition = new Vector3(_TempPos.x + 0.03f, _TempPos.y, _TempPos.z);
            }
        }
        else if (direction == "up")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localPosition = new Vector3(_TempPos.x, _TempPos.y + 0.03f, _TempPos.z);
            }
            else
            {
                CurrentMachine.transform.localPosition = new Vector3(_TempPos.x, _TempPos.y + 0.03f, _TempPos.z);
            }
        }
        else if (direction == "down")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localPosition = new Vector3(_TempPos.x, _TempPos.y - 0.03f, _TempPos.z);
            }
            else
            {
                CurrentMachine.transform.localPosition = new Vector3(_TempPos.x, _TempPos.y - 0.03f, _TempPos.z);
            }
        }
    }
    
    public void Rotate(string direction)
    {
        DeterminTheModel();
        Vector3 _TempAngles;
        if (MarkersPage.active)
        {
            _TempAngles = GetComponent<MarkerLocations>().Outline.transform.localEulerAngles;
        }
        else
        {
            _TempAngles = CurrentMachine.transform.localEulerAngles;
        }
        // Each press turns 3 degrees: up and down change x, left and right change y, and left
        // adds. Unity reports these angles in 0 to 360, so x at 1 with "up" writes -2, which is
        // the same turn as 358.
        if (direction == "up")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localEulerAngles = new Vector3(_TempAngles.x - 3f, _TempAngles.y, _TempAngles.z);
            }
            else
            {
                CurrentMachine.transform.localEulerAngles = new Vector3(_TempAngles.x - 3f, _TempAngles.y, _TempAngles.z);
            }
        }
        else if (direction == "down")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localEulerAngles = new Vector3(_TempAngles.x + 3f, _TempAngles.y, _TempAngles.z);
            }
            else
            {
                CurrentMachine.transform.localEulerAngles = new Vector3(_TempAngles.x + 3f, _TempAngles.y, _TempAngles.z);
            }
        }
        else if (direction == "left")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localEulerAngles = new Vector3(_TempAngles.x, _TempAngles.y + 3f, _TempAngles.z);
            }
            else
            {
                CurrentMachine.transform.localEulerAngles = new Vector3(_TempAngles.x, _TempAngles.y + 3f, _TempAngles.z);
            }
        }
        else if (direction == "right")
        {
            if (MarkersPage.active)
            {
                GetComponent<MarkerLocations>().Outline.transform.localEulerAngles = new Vector3(_TempAngles.x, _TempAngles.y - 3f, _TempAngles.z);
            }
            else
            {
                CurrentMachine.transform.localEulerAngles = new Vector3(_TempAngles.x, _TempAngles.y - 3f, _TempAngles.z);
            }
        }
    }
    /// <summary>
    /// Grays every other button and gives the selected one CatColor. If the selected button's name
    /// contains reset, every button whose name contains reset is also coloured, so a reset group
    /// lights up together.
    /// </summary>
    public void SelectButton(Button selected)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (selected != buttons[i])
            {
                buttons[i].transform.GetComponent<Image>().color = Color.gray;
                if (selected.transform.name.Contains("reset") && buttons[i].transform.name.Contains("reset"))
                {
                    buttons[i].transform.GetComponent<Image>().color = CatColor;
                }
            }
            else
            {
                buttons[i].transform.GetComponent<Image>().color = CatColor;
            }
        }

    }
    public void ZoomIn()
    {
        // On the markers page, zoom is left to MarkerLocations. Otherwise mode 1 uses the
        // troubleshooting camera and any other value uses the part-search camera.
        if (MarkersPage.active)
        {
            GetComponent<MarkerLocations>().ZoomIn();
        }
        else
        {
            if (GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
            {
                TroubleshootingCamera.transform.GetComponent<Zoom>().ZoomIn();
            }
            else
            {
                PartsSearchCamera.transform.GetComponent<Zoom>().ZoomIn();
            }

        }

    }
    public void ZoomOut()
    {
        // Same routing as ZoomIn, but zooming out.
        if (MarkersPage.active)
        {
            GetComponent<MarkerLocations>().ZoomOut();
        }
        else
        {
            if (GetComponent<MachinesUIModule>().PartSearchTroubleshootingMode == 1)
            {
                TroubleshootingCamera.transform.GetComponent<Zoom>().ZoomOut();
            }
            else
            {
                PartsSearchCamera.transform.GetComponent<Zoom>().ZoomOut();
            }

        }
    }
}

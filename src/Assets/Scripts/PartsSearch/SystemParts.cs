/*
 * Sorts the child objects of four model hierarchies into fifteen fixed system slots and shows or
 * hides each slot's objects when the user switches a toggle. Slots are filled by matching
 * lowercased child names under the first child of the normal and AR troubleshooting models. The
 * parts-search objects are taken from the matching parts-search model at the same child index.
 * Initialize runs the matching once and sets each toggle in systemsButtonsList to match what was
 * found. After that, ShowHideParts and Reset read the same per-slot lists and the SystemsStatus
 * flags, so Initialize must run before either of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fifteen slots are shared across the four object lists, the status list and the first fifteen
/// children of systemsButtonsList, so index k in each one refers to the same system.
/// </summary>
public class SystemParts : MonoBehaviour
{
    public Material normalMaterial;
    public GameObject systemsButtonsList;
    /// <summary>
    /// Each of these four lists holds exactly fifteen entries after FindSystems. An entry stays
    /// null when no child name matched that slot.
    /// </summary>
    List<GameObject> TroubleshootingSystems = new List<GameObject>();
    List<GameObject> TroubleshootingARSystems = new List<GameObject>();
    List<GameObject> PartsSearchSystems = new List<GameObject>();
    List<GameObject> PartsSearchARSystems = new List<GameObject>();
    /// <summary>
    /// True means the slot's objects are currently shown. Only the normal troubleshooting model
    /// sets these flags during matching, so a slot found only in the AR model starts as false.
    /// </summary>
    List<bool> SystemsStatus = new List<bool>();

    /// <summary>
    /// Turns all fifteen toggles on and then runs the matching. If any step throws, including a
    /// missing child or a missing Toggle, the exception is caught and the remaining steps are
    /// skipped.
    /// </summary>
    public void Initialize()
    {
        try
        {
            // This assumes systemsButtonsList has at least fifteen children, each carrying a
            // Toggle component.
            for (int i = 0; i <= 14; i++)
            {
                systemsButtonsList.transform.GetChild(i).GetComponent<Toggle>().isOn = true;
            }
            // The matching then turns off the toggles of slots it could not fill, so starting them
            // all as on leaves only the found systems checked.
            FindSystems();
        }
        catch { }
    }

    /// <summary>
    /// Rebuilds every slot from scratch: it clears the lists, pads them with null and false, scans
    /// the normal model and then the AR model, syncs the toggles, and finally hides the outline
    /// slot.
    /// </summary>
    private void FindSystems()
    {
        TroubleshootingSystems.Clear();
        TroubleshootingARSystems.Clear();
        PartsSearchSystems.Clear();
        PartsSearchARSystems.Clear();
        SystemsStatus.Clear();

        // Padding to fifteen lets the loops below assign by index without going out of range.
        for (int i = 0; i < 15; i++)
        {
            TroubleshootingSystems.Add(null);
            TroubleshootingARSystems.Add(null);
            PartsSearchSystems.Add(null);
            PartsSearchARSystems.Add(null);
            SystemsStatus.Add(false);
        }

        // The matching conditions are independent ifs, so one child can fill several slots. When
        // several children match the same slot, the one with the highest index wins because it is
        // assigned last.
        for (int j = 0; j < ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).childCount; j++)
        {
            // Slot 0 accepts either a name containing both "power" and "train" or one containing
            // both "drive" and "train".
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("power") && ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("train"))
            {
                TroubleshootingSystems[0] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                // The parts-search object is taken by the same index j, so this requires
                // NormalModelPartSearch's first child to list its children in the same order as
                // the troubleshooting model. It also needs at least as many children.
                PartsSearchSystems[0] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[0] = true;
            }
            else if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("drive") && ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("train"))
            {
                TroubleshootingSystems[0] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[0] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[0] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("hydraulic"))
            {
                TroubleshootingSystems[1] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[1] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[1] = true;
            }

            // The exclusion keeps the "electrical and starting system" child for slot 12 only.
            // Without it, that child would also land in slot 2.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical") && !ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical and starting system"))
            {
                TroubleshootingSystems[2] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[2] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[2] = true;
            }

            // In the same way, "basic engine" is kept out of slot 3 so that it only fills slot 7.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("engine") && !ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("basic engine"))
            {
                TroubleshootingSystems[3] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[3] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[3] = true;
            }

            // A name must contain both "air" and "condition", and the air inlet system is excluded
            // so that it only fills slot 10.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air") && ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("condition") && !ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air inlet and exhaust system"))
            {
                TroubleshootingSystems[4] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[4] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[4] = true;
            }

            // Here either word is enough, unlike slot 0, which needs both words of a pair.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("frame") || ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("structure"))
            {
                TroubleshootingSystems[5] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[5] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[5] = true;
            }

            // The outline slot records its objects but leaves its status false, so its toggle ends
            // up off. The objects themselves are hidden at the end of this method.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("outline"))
            {
                TroubleshootingSystems[6] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[6] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            // Fills slot 7, the counterpart of the exclusion used for slot 3.
            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("basic engine"))
            {
                TroubleshootingSystems[7] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[7] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[7] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("lubrication system"))
            {
                TroubleshootingSystems[8] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[8] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[8] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("cooling system"))
            {
                TroubleshootingSystems[9] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[9] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[9] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air inlet and exhaust system"))
            {
                TroubleshootingSystems[10] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[10] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[10] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("fuel system"))
            {
                TroubleshootingSystems[11] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[11] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[11] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical and starting system"))
            {
                TroubleshootingSystems[12] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[12] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[12] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("operator station"))
            {
                TroubleshootingSystems[13] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[13] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[13] = true;
            }

            if (ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("maintenance"))
            {
                TroubleshootingSystems[14] = ModelsManager.NormalModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchSystems[14] = ModelsManager.NormalModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
                SystemsStatus[14] = true;
            }
        }

        // The AR pass uses the same rules as the normal pass but only fills the AR lists. It sets
        // no status flags, and it takes the parts-search object from ARModelPartSearch at the same
        // child index j.
        for (int j = 0; j < ModelsManager.ARModelTroubleshooting.transform.GetChild(0).childCount; j++)
        {
            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("power") && ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("train"))
            {
                TroubleshootingARSystems[0] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[0] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }
            else if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("drive") && ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("train"))
            {
                TroubleshootingARSystems[0] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[0] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("hydraulic"))
            {
                TroubleshootingARSystems[1] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[1] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical") && !ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical and starting system"))
            {
                TroubleshootingARSystems[2] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[2] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("engine") && !ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("basic engine"))
            {
                TroubleshootingARSystems[3] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[3] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air") && ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("condition") && !ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air inlet and exhaust system"))
            {
                TroubleshootingARSystems[4] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[4] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("frame") || ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("structure"))
            {
                TroubleshootingARSystems[5] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[5] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("outline"))
            {
                TroubleshootingARSystems[6] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[6] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("basic engine"))
            {
                TroubleshootingARSystems[7] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[7] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("lubrication system"))
            {
                TroubleshootingARSystems[8] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[8] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("cooling system"))
            {
                TroubleshootingARSystems[9] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[9] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("air inlet and exhaust system"))
            {
                TroubleshootingARSystems[10] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[10] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("fuel system"))
            {
                TroubleshootingARSystems[11] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[11] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("electrical and starting system"))
            {
                TroubleshootingARSystems[12] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[12] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("operator station"))
            {
                TroubleshootingARSystems[13] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[13] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }

            if (ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).name.ToLower().Contains("maintenance"))
            {
                TroubleshootingARSystems[14] = ModelsManager.ARModelTroubleshooting.transform.GetChild(0).GetChild(j).gameObject;
                PartsSearchARSystems[14] = ModelsManager.ARModelPartSearch.transform.GetChild(0).GetChild(j).gameObject;
            }
        }

        // Each toggle's check state follows SystemsStatus. Whether the button is visible depends
        // only on whether the normal troubleshooting model filled the slot, so an AR-only match
        // leaves its button hidden.
        for (int k = 0; k < SystemsStatus.Count; k++)
        {
            if (!SystemsStatus[k])
            {
                systemsButtonsList.transform.GetChild(k).GetComponent<Toggle>().isOn = false;
            }
            else
            {
                systemsButtonsList.transform.GetChild(k).GetComponent<Toggle>().isOn = true;
            }

            // For example, if the normal model has no child whose name contains "fuel system",
            // slot 11 stays null and button 11 is deactivated.
            if (TroubleshootingSystems[k] == null)
            {
                systemsButtonsList.transform.GetChild(k).gameObject.SetActive(false);
            }
            else
            {
                systemsButtonsList.transform.GetChild(k).gameObject.SetActive(true);
            }
        }
        // The outline objects in both models start hidden. The AR pair is only touched when the AR
        // model also contains an outline child.
        if (TroubleshootingSystems[6] != null)
        {
            TroubleshootingSystems[6].gameObject.SetActive(false);
            PartsSearchSystems[6].gameObject.SetActive(false);
            if (TroubleshootingARSystems[6] != null)
            {
                TroubleshootingARSystems[6].gameObject.SetActive(false);
                PartsSearchARSystems[6].gameObject.SetActive(false);
            }
            // This flag is already false, because the normal pass never sets slot 6 to true.
            // Setting it here keeps the state consistent with the objects just hidden.
            SystemsStatus[6] = false;
        }
    }

    /// <summary>
    /// Called with a slot index from 0 to 14; any other value throws an index error. It flips the
    /// slot's flag and then applies the new state to the normal pair and the AR pair, skipping a
    /// pair whose troubleshooting object is null.
    /// </summary>
    public void ShowHideParts(int systemIndex)
    {
        // For the outline slot after Initialize, the flag goes from false to true on the first
        // call, so that call shows the outline.
        SystemsStatus[systemIndex] = !SystemsStatus[systemIndex];
        if (!SystemsStatus[systemIndex])
        {
            // Only the troubleshooting object is null-checked. The parts-search object in the same
            // slot is assumed to be set, because both are assigned together during matching.
            if (TroubleshootingSystems[systemIndex] != null)
            {
                TroubleshootingSystems[systemIndex].SetActive(false);
                PartsSearchSystems[systemIndex].SetActive(false);
            }
            if (TroubleshootingARSystems[systemIndex] != null)
            {
                TroubleshootingARSystems[systemIndex].SetActive(false);
                PartsSearchARSystems[systemIndex].SetActive(false);
            }
        }
        else
        {
            if (TroubleshootingSystems[systemIndex] != null)
            {
                TroubleshootingSystems[systemIndex].SetActive(true);
                PartsSearchSystems[systemIndex].SetActive(true);
            }
            if (TroubleshootingARSystems[systemIndex] != null)
            {
                TroubleshootingARSystems[systemIndex].SetActive(true);
                PartsSearchARSystems[systemIndex].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Restores the state that Initialize leaves: slot 6 hidden with its toggle off, and every
    /// other filled slot shown with its toggle on. Slots the normal model did not fill are skipped
    /// entirely, even when the AR model has an object for them.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i <= 14; i++)
        {
            if(TroubleshootingSystems[i] != null)
            {
                // The outline slot is the one exception: Reset hides it instead of showing it,
                // which matches its starting state.
                if (i == 6)
                {
                    TroubleshootingSystems[i].SetActive(false);
                    PartsSearchSystems[i].SetActive(false);
                    if (TroubleshootingARSystems[i] != null)
                    {
                        TroubleshootingARSystems[i].SetActive(false);
                        PartsSearchARSystems[i].SetActive(false);
                    }
                    systemsButtonsList.transform.GetChild(i).GetComponent<Toggle>().isOn = false;
                    SystemsStatus[i] = false;
                }
                else
                {
                    TroubleshootingSystems[i].SetActive(true);
                    PartsSearchSystems[i].SetActive(true);
                    // The AR pair is changed only when the AR model filled this slot. The toggle
                    // and the flag below are set either way.
                    if (TroubleshootingARSystems[i] != null)
                    {
                        TroubleshootingARSystems[i].SetActive(true);
                        PartsSearchARSystems[i].SetActive(true);
                    }
                    systemsButtonsList.transform.GetChild(i).GetComponent<Toggle>().isOn = true;
                    SystemsStatus[i] = true;
                }
            }
        }
    }
}

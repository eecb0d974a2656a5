/*
 * Runs the preferences page: it edits groups of downloaded machines, picks colors and language,
 * and applies them to shared materials and settings. Color and language choices stay in private
 * fields until Save writes them to MachinesManagerModule.settings. Group membership is written to
 * each machine as soon as the group methods run. List views are rebuilt by cloning each
 * container's child 0 as a template and destroying the rest, and rows are matched to machines by
 * the text prefix plus sn.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ArabicSupport;
using Debug = UnityEngine.Debug;

public class UserPreferences : MonoBehaviour
{
    public GameObject Manager;
    public GameObject PreferencesSNList;
    public GameObject GeoColorSelector;

    public GameObject HighlightingColorSelector;
    
    public Material GeoMaterial;
    public Material HighlightMaterial;
    public Material TransparentMaterial;
    int selectedGeoColor;
    /// <summary>
    /// 2 is the fallback highlight index, also used by PreparePreferencesPage when settings hold 0.
    /// </summary>
    int selectedHighlitingColor=2;
    
    public int SelectedLanguageNumber;
    public Dropdown languagesList;
    /// <summary>
    /// Set once the second dropdown option has been run through ArabicFixer, so that reshaping
    /// happens once per component instance.
    /// </summary>
    bool fixArabicLanguageFlag;

    public InputField GroupName;
    public GameObject GeoColorList;
    public GameObject HighlightColorList;

    public static bool logout;
    /// <summary>
    /// Rebuilds the group list: destroys every row except the template at index 0, then clones the
    /// template per name in settings.Groups, copying its scale and position. Destroy takes effect
    /// at the end of the frame, so childCount stays steady during the delete loop. The outer loop
    /// body runs once, with j = 1.
    /// </summary>
    public void CreateUpdateGroups()
    {
        // to update the group list creation
        for (int j = 1; j < 2; j++)
        {
            // Delete Previous groups 
            for (int i = 1; i < this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0).childCount; i++)
            {
                Destroy(this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0).GetChild(i).gameObject);
            }
            // Creat New Groups 
            for (int i = 0; i < MachinesManagerModule.settings.Groups.Count; i++)
            {
                GameObject group = Instantiate(this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0).GetChild(0).gameObject) as GameObject;

                group.transform.GetChild(0).GetComponent<Text>().text = MachinesManagerModule.settings.Groups[i];
                group.transform.parent = this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0);
                group.transform.localScale = this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0).GetChild(0).localScale;
                group.transform.position = this.transform.GetChild(0).GetChild(0).Find("Groups").GetChild(0).GetChild(0).GetChild(0).position;

                group.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Matches rows to machines by label, e.g. prefix "AB" and sn "12" match a row reading "AB12".
    /// A checked row puts the machine in groupName, while an unchecked row moves it to "None" only
    /// if it was in that group. Rows start at index 0, so the template row is compared too.
    /// </summary>
    public void UpdateSerialNumbersGroup(Text groupName)
    {
        for (int i = 0; i < PreferencesSNList.transform.childCount; i++)
        {
            for (int j = 0; j < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; j++)
            {
                string sn = MachinesManagerModule.MachinesCollection.DownloadedMachines[j].prefix + MachinesManagerModule.MachinesCollection.DownloadedMachines[j].sn;
                if (PreferencesSNList.transform.GetChild(i).GetChild(1).GetComponent<Text>().text == sn)
                {
                    if (PreferencesSNList.transform.GetChild(i).GetComponent<Toggle>().isOn)
                    {
                        MachinesManagerModule.MachinesCollection.DownloadedMachines[j].group = groupName.text;
                    }
                    else
                    {
                        if (MachinesManagerModule.MachinesCollection.DownloadedMachines[j].group == groupName.text)
                        {
                            MachinesManagerModule.MachinesCollection.DownloadedMachines[j].group = "None";
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Rebuilds the serial list with one unchecked row per downloaded machine, keeping the template
    /// at index 0.
    /// </summary>
    public void PrepareSerialNumbers()
    {
        for (int i = 1; i < PreferencesSNList.transform.childCount; i++)
        {
            Destroy(PreferencesSNList.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; i++)
        {
            GameObject listItem = Instantiate(PreferencesSNList.transform.GetChild(0).gameObject) as GameObject;
            listItem.transform.GetChild(1).GetComponent<Text>().text = MachinesManagerModule.MachinesCollection.DownloadedMachines[i].prefix + MachinesManagerModule.MachinesCollection.DownloadedMachines[i].sn;
            listItem.transform.parent = PreferencesSNList.transform;
            listItem.transform.localScale = PreferencesSNList.transform.GetChild(0).localScale;
            listItem.transform.GetComponent<Toggle>().isOn = false;
            listItem.SetActive(true);
        }
    }

    /// <summary>
    /// Loads saved choices into the page; a stored highlight of 0 becomes 2, so index 0 is never
    /// preselected.
    /// </summary>
    public void PreparePreferencesPage()
    {
        selectedGeoColor = MachinesManagerModule.settings.GeoMaterialColor;
        selectedHighlitingColor = MachinesManagerModule.settings.HighlightingMaterialColor;
        if (selectedHighlitingColor == 0)
        {
            selectedHighlitingColor = 2;
        }

        ChooseGeoColor(selectedGeoColor);
        ChooseHighlightColor(selectedHighlitingColor);
        CreateUpdateGroups();
        SetTheLanguage();
        // Setting languagesList.value in SetTheLanguage refreshes the caption from the option text
        // as it was, so when option 1 is selected the caption is reshaped separately.
        if (!fixArabicLanguageFlag)
        {

            if (SelectedLanguageNumber == 1)
            {
                languagesList.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(
                    languagesList.options[1].text, false, false);
            }
            languagesList.options[1].text = ArabicFixer.Fix(
                languagesList.options[1].text, false, false);
            fixArabicLanguageFlag = true;
        }
    }

    public void SetTheLanguage()
    {

        SelectedLanguageNumber = MachinesManagerModule.settings.Language;
        languagesList.value = SelectedLanguageNumber;
    }

    /// <summary>
    /// Sets the static MachineInfo.group even for an empty name, and RemoveGroup later reads it.
    /// With a name, every checked row after the template puts its matching machines in the group,
    /// while unchecked rows leave machines unchanged.
    /// </summary>
    public void AddSerialsToGroup(Text groupName)
    {
        MachineInfo.group = groupName.text;
        if (groupName.text != "")
        {
            List<string> serialsToAdd = new List<string>();
            for (int i = 1; i < PreferencesSNList.transform.childCount; i++)
            {
                if (PreferencesSNList.transform.GetChild(i).GetComponent<Toggle>().isOn)
                {
                    string item = PreferencesSNList.transform.GetChild(i).GetChild(1).GetComponent<Text>().text;
                    serialsToAdd.Add(item);
                }
            }


            for (int i = 0; i < serialsToAdd.Count; i++)
            {
                for (int j = 0; j < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; j++)
                {
                    if (serialsToAdd[i] == MachinesManagerModule.MachinesCollection.DownloadedMachines[j].prefix + MachinesManagerModule.MachinesCollection.DownloadedMachines[j].sn)
                    {
                        MachinesManagerModule.MachinesCollection.DownloadedMachines[j].group = groupName.text;
                    }
                }

            }
        }
    }

    public void RemoveGroup()
    {
        // Works on MachineInfo.group, so that must be set first. List.Remove drops only the first
        // matching name and does nothing if the name is absent; member machines then fall back to
        // "None".
        MachinesManagerModule.settings.Groups.Remove(MachineInfo.group);

        for (int i = 0; i < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; i++)
        {
            if (MachinesManagerModule.MachinesCollection.DownloadedMachines[i].group == MachineInfo.group)
            {
                MachinesManagerModule.MachinesCollection.DownloadedMachines[i].group = "None";
            }
        }
        CreateUpdateGroups();
    }

    /// <summary>
    /// Reparents the selector frame onto the swatch at index color and snaps it there; color must
    /// be a valid child index of GeoColorList. The choice stays pending until Save.
    /// </summary>
    public void ChooseGeoColor(int color)
    {
        var parentFrame = GeoColorList.transform.GetChild(color).gameObject;

        GeoColorSelector.transform.parent = parentFrame.transform;
        GeoColorSelector.transform.position = parentFrame.transform.position;
        GeoColorSelector.transform.localScale = parentFrame.transform.localScale;
        selectedGeoColor = color;
    }

    public void ChooseHighlightColor(int color)
    {
        var parentFrame = HighlightColorList.transform.GetChild(color).gameObject;

        HighlightingColorSelector.transform.parent = parentFrame.transform;
        HighlightingColorSelector.transform.position = parentFrame.transform.position;
        HighlightingColorSelector.transform.localScale = parentFrame.transform.localScale;
        selectedHighlitingColor = color;
    }

    /// <summary>
    /// Commits the pending choices to settings, switches the language, then recolors the shared
    /// materials from the chosen swatch images.
    /// </summary>
    public void Save()
    {

        MachinesManagerModule.settings.GeoMaterialColor = selectedGeoColor;
        MachinesManagerModule.settings.HighlightingMaterialColor = selectedHighlitingColor;

        MachinesManagerModule.settings.Language = SelectedLanguageNumber;

        Manager.GetComponent<LanguagesManager>().ChangeLanguage(SelectedLanguageNumber);


        GeoMaterial.color = GeoColorList.transform.GetChild(selectedGeoColor).GetComponent<Image>().color;
        Color temp = GeoMaterial.color;
        // The transparent material keeps the geometry color with alpha 0.27, e.g. swatch (1, 0, 0,
        // 1) gives (1, 0, 0, 0.27).
        temp.a = 0.27f;
        TransparentMaterial.color = temp;
        HighlightMaterial.color = HighlightColorList.transform.GetChild(selectedHighlitingColor).GetComponent<Image>().color;
    }

    /// <summary>
    /// Applies the stored indices with the same coloring as Save, leaving the page's pending
    /// selections untouched.
    /// </summary>
    public void LoadMaterialColors()
    {
        var temp = GeoColorList.transform.GetChild(MachinesManagerModule.settings.GeoMaterialColor).GetComponent<Image>().color;
        GeoMaterial.color = GeoColorList.transform.GetChild(MachinesManagerModule.settings.GeoMaterialColor).GetComponent<Image>().color;
        Color temp1 = temp;
        temp1.a = 0.27f;
        TransparentMaterial.color = temp1;
        HighlightMaterial.color = HighlightColorList.transform.GetChild(MachinesManagerModule.settings.HighlightingMaterialColor).GetComponent<Image>().color;
    }




    public void SelectLanguage(Dropdown list)
    {
        SelectedLanguageNumber = list.value;
    }

    /// <summary>
    /// Like PrepareSerialNumbers, but each row starts checked when its machine is already in the
    /// named group.
    /// </summary>
    public void EditGroup(Text groupName)
    {
        GroupName.text = groupName.text;


        for (int i = 1; i < PreferencesSNList.transform.childCount; i++)
        {
            Destroy(PreferencesSNList.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < MachinesManagerModule.MachinesCollection.DownloadedMachines.Count; i++)
        {
            GameObject listItem = Instantiate(PreferencesSNList.transform.GetChild(0).gameObject) as GameObject;
            listItem.transform.GetChild(1).GetComponent<Text>().text = MachinesManagerModule.MachinesCollection.DownloadedMachines[i].prefix + MachinesManagerModule.MachinesCollection.DownloadedMachines[i].sn;
            listItem.transform.parent = PreferencesSNList.transform;
            listItem.transform.localScale = PreferencesSNList.transform.GetChild(0).localScale;
            if (MachinesManagerModule.MachinesCollection.DownloadedMachines[i].group == GroupName.text)
            {
                listItem.transform.GetComponent<Toggle>().isOn = true;
            }
            else
            {
                listItem.transform.GetComponent<Toggle>().isOn = false;
            }

            listItem.SetActive(true);
        }
    }

    /// <summary>
    /// Resets shared static state to fresh objects and defaults and empties both machine lists
    /// before the saved login files are removed.
    /// </summary>
    public void Logout()
    {

        MachinesManagerModule.Updated = false;
        MachinesManagerModule.cartsManager = new Carts();
        MachinesManagerModule.settings = new UserSettings();
        MachinesManagerModule.MachinesCollection.DownloadedMachines.Clear();
        MachinesManagerModule.MachinesCollection.JustAddedMachines.Clear();
        MachinesManagerModule.showHideFav = false;
        MachinesManagerModule.Updated = false;

        MachinesManagerModule.FilterMode = 2;
        MachinesManagerModule.GoToProductPage = false;
        logout = true;
        // File.Delete does nothing for a missing file, so these lines run whether or not each one
        // was saved.
        File.Delete(Paths.SavePath + "/lastlogin/user");
        File.Delete(Paths.SavePath + "/lastlogin/time");
        File.Delete(Paths.SavePath + "/lastlogin/catrecid");
        File.Delete(Paths.SavePath + "/lastlogin/catorgcode");
        File.Delete(Paths.SavePath + "/lastlogin/catAflcode");

        if (Directory.Exists(Paths.SavePath + "/developerMode"))
        {
            // Directory.Delete without recursion needs an empty folder, so the marker file goes
            // first.
            File.Delete(Paths.SavePath + "/developerMode/active");
            Directory.Delete(Paths.SavePath + "/developerMode");

        }

        Application.LoadLevel("Login");
    }
}

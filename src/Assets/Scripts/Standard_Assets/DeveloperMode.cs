/*
 * Unlocks a hidden developer mode. Three clicks open a code screen, and a matching code shows the
 * wifi icon and shifts the centre buttons. A flag file under the save path keeps that state across
 * launches, and Start reads it back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;


public class DeveloperMode : MonoBehaviour
{
    private int numberOfClicks;
    public GameObject SettingsList;
    public GameObject DeveloperCodeScreen;
    public InputField CodeField;
    public GameObject CentreSectionsButtons;
    public GameObject wifiIcon;
    public MachinesUIModule machinesUIManager = new MachinesUIModule();
    public Button DownloadedButton;
    public Button developerModeButton;
    private void Start() 
    {

        //make developer mode button inactive on June 1st 2021
        if (DateTime.Today.Year == 2021)
        {
            // When this check matches, Start returns early, so the saved flag is never read and
            // the icon stays hidden for that run.
            if (DateTime.Today.Month == 6)
            {
                if(DateTime.Today.Day == 1)
                {
                    developerModeButton.interactable = false;
                    HideWifi();
                    return;
                }

            }
        }

        if(Directory.Exists(Paths.SavePath + "/developerMode"))
        {
            if(File.ReadAllText(Paths.SavePath + "/developerMode/active") == "true")
            {
                ShowWifi();
            }
        }
       
    }
    public void Click()
    {
        Debug.Log("click");
        numberOfClicks++;
        // The counter resets after opening the code screen, so the screen opens again on every
        // third click.
        if (numberOfClicks == 3)
        {
            Debug.Log("Start Developer mode");
            SettingsList.SetActive(false);
            DeveloperCodeScreen.SetActive(true);
            numberOfClicks = 0;
        }
    }
    public void CheckCode()
    {
        if(CodeField.text == "0000")
        {
            ShowWifi();
        }
        // The code screen closes whether or not the code matched.
        DeveloperCodeScreen.SetActive(false);
    }
    private void ShowWifi()
    {  
        wifiIcon.SetActive(true);
        // Only x changes, to 0 here and 33 in HideWifi; y is kept.
        CentreSectionsButtons.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,CentreSectionsButtons.transform.GetComponent<RectTransform>().anchoredPosition.y);
        machinesUIManager.YellowLineAnimation(DownloadedButton.gameObject);

        // Writing the flag file lets the next Start restore this state.
        if(!Directory.Exists(Paths.SavePath + "/developerMode"))
        {
            Directory.CreateDirectory(Paths.SavePath + "/developerMode");
        }
        File.WriteAllText(Paths.SavePath + "/developerMode/active", "true");
    }

    private void HideWifi()
    {
        wifiIcon.SetActive(false);
        CentreSectionsButtons.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(33, CentreSectionsButtons.transform.GetComponent<RectTransform>().anchoredPosition.y);
        machinesUIManager.YellowLineAnimation(DownloadedButton.gameObject);
    }
}

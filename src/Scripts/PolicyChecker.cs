/*
 * Puts the first launch behind a policy screen and a cookie choice, both stored as small text
 * files under Paths.SavePath. Awake builds the paths, restores CookiesAccepted from
 * "cookiestatement" and loads the Login scene at once when that file exists and "policy" holds
 * "agreed". With a policy file but no cookie file, the cookie screen is shown. Agree writes the
 * policy file and opens the cookie screen, and CookiesAccepter saves the choice and loads Login.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class PolicyChecker : MonoBehaviour
{
    public GameObject optionsPanel;
    bool options = false;
    public Toggle checkMark;
    public Button agree;
    string savePath = "";

    public GameObject CookiesScreen;

    public static bool CookiesAccepted = false;

    void Awake()
    {
        Paths paths = new Paths();
        paths.CreatePaths();
        savePath = Paths.SavePath;
        if (File.Exists(savePath+"/cookiestatement"))
        {
            // The file holds bool.ToString output ("True" or "False"), so it is lowercased before
            // comparing; any other text counts as not accepted.
            if(File.ReadAllText(savePath + "/cookiestatement").ToLower() == "true")
                CookiesAccepted = true;
            else
                CookiesAccepted = false;

            Debug.Log(CookiesAccepted);

            if (File.Exists(savePath+"/policy") && File.ReadAllText(savePath+"/policy") == "agreed") {
		        Application.LoadLevel("Login");
            }
        }else if (File.Exists(savePath + "/policy"))
        {
            CookiesScreen.SetActive(true);
        }
    }

    public void Agree() {
        File.WriteAllText(savePath + "/policy", "agreed");
        CookiesScreen.SetActive(true);
    }

    public void Quit() {
        Application.Quit();
    }

    /// <summary>
    /// Each call alternates between playing "upperBar4" forward from 0 and backward from its end.
    /// </summary>
    public void ShowOptions()
	{
		if (!options)
		{
			optionsPanel.GetComponent<Animation>()["upperBar4"].speed = 1;
			optionsPanel.GetComponent<Animation>()["upperBar4"].time = 0;

			options = true;
		}
		else
		{
			optionsPanel.GetComponent<Animation>()["upperBar4"].speed = -1;
			optionsPanel.GetComponent<Animation>()["upperBar4"].time = optionsPanel.GetComponent<Animation>()["upperBar4"].length;

			options = false;
		}
		optionsPanel.GetComponent<Animation>().Play();
	}

	public void CheckIfUserAgreed()
	{
		if (checkMark.isOn)
		{
			agree.interactable = true;
		}
		else
		{
			agree.interactable = false;
        }
	}

    public void CookiesAccepter(bool accepted)
    {
        File.WriteAllText(savePath + "/cookiestatement", accepted.ToString());
        CookiesAccepted = accepted;
        Debug.Log(CookiesAccepted);
        Application.LoadLevel("Login");
    }

}

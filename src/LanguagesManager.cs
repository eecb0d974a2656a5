/*
 * Translates UI labels at runtime from spreadsheet text assets, where each row is one phrase and
 * column "Col" + (n + 1) holds its form in language n. Start parses the tables, runs the
 * language-1 column through ArabicFixer, and converts the scene's labels from language 0 to the
 * saved language. ChangeLanguage later converts them from the current language to a new one.
 * Labels are matched by the text they currently show, so currentLanguage must always name the
 * language they are in. The privacy policy and EULA panels are rebuilt from their own tables by
 * cloning a template paragraph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using static Login;

using System.Linq;
using UnityEngine.Networking;


using ArabicSupport;

#pragma warning disable 0219
#pragma warning disable 0162
#pragma warning disable 1998
#pragma warning disable 0414


public class LanguagesManager : MonoBehaviour
{
    ErrorsParser parser = new ErrorsParser();
    ErrorsParser policyParser = new ErrorsParser();
    ErrorsParser eulaParser = new ErrorsParser();

    
    /// <summary>
    /// Each entry is one row keyed "Col1", "Col2" and so on. Every loop below starts at index 1, so
    /// entry 0 is never matched or shown.
    /// </summary>
    public List<Dictionary<string, string>> LanguagesData = new List<Dictionary<string, string>>();

    public List<Dictionary<string, string>> PolicyData = new List<Dictionary<string, string>>();

    public List<Dictionary<string, string>> EULAData = new List<Dictionary<string, string>>();



    public TextAsset languagesExcel;
    public TextAsset PrivacyExcel;
    public TextAsset EULAExcel;


    private string savePath = "";


    private List<string> arabicList;




    public Text[] Texts;
    /// <summary>
    /// Static, and names the language the labels currently show. UpdateUI uses it to find each
    /// label's row.
    /// </summary>
    public static bool inisialized;

    public static int currentLanguage;

    /// <summary>
    /// Set by UpdateUI to the language in force before its latest switch.
    /// </summary>
    public static int oldLanguage;

    public GameObject PrivacyPolicyGrid;
    public GameObject EULAGrid;

    public GameObject Calculator;

    bool EULAPolicyFlag = false;


    




    private void Start()
    {
        
        // The saved language is only kept here until it is copied into oldLang below and used as
        // the target of the first UpdateUI.
        currentLanguage = MachinesManagerModule.settings.Language;



        // FindObjectsOfTypeAll also returns inactive Text objects, so hidden panels are translated
        // too.
        Texts = Resources.FindObjectsOfTypeAll(typeof(Text)) as Text[];
        LanguagesData = parser.GetLevel(languagesExcel.text, 11);
        
        // The policy and EULA tables are loaded and built only in scenes whose name contains
        // "main" or "Policy".
        if (Application.loadedLevelName.Contains("main") || Application.loadedLevelName.Contains("Policy"))
        {
            PolicyData = policyParser.GetLevel(PrivacyExcel.text, 11);
            EULAData = eulaParser.GetLevel(EULAExcel.text, 11);

            // Runs the language-1 column through ArabicFixer for display, leaving cells that hold
            // a single space untouched.
            for (int i = 1; i < PolicyData.Count; i++)
            {
                string s = null;
                PolicyData[i].TryGetValue("Col2", out s);

                if (s != " ")
                    PolicyData[i]["Col2"] = ArabicFixer.Fix(s, false, false);
            }

            for (int i = 1; i < EULAData.Count; i++)
            {
                string s = null;
                EULAData[i].TryGetValue("Col2", out s);

                if (s != " ")
                    EULAData[i]["Col2"] = ArabicFixer.Fix(s, false, false);
            }

            // Runs while currentLanguage still holds the saved language, so the panels are built
            // directly in that language.
            GeneratePolicyEULA();

        }

        // Scene labels are authored in language 0, so currentLanguage is forced to 0 for the
        // lookup, and UpdateUI then switches to the saved language. For example, with saved
        // language 1, labels are matched against Col1 and replaced with Col2.
        var oldLang = currentLanguage;
        currentLanguage = 0;
        
        // Col2 is fixed before UpdateUI runs, so the text it writes into labels is already
        // reshaped.
        for (int i = 1; i < LanguagesData.Count; i++)
        {
            string s;
            LanguagesData[i].TryGetValue("Col" + 2, out s);
            LanguagesData[i]["Col2"] = ArabicFixer.Fix(s, false, false);
        }


        UpdateUI(oldLang);

    }



    /// <summary>
    /// Does nothing when newLanguage is already active. UpdateUI must run first, because it moves
    /// currentLanguage to newLanguage, and GeneratePolicyEULA reads that value to pick its column.
    /// </summary>
    public void ChangeLanguage(int newLanguage)
    {
        if (currentLanguage != newLanguage)
        {
            UpdateUI(newLanguage);
            GeneratePolicyEULA();
            Calculator.transform.GetComponent<TorqueParser>().UpdateLanguage();
        }
        
    }

    public void UpdateUI(int newLanguage)
    {
        // Collected again on each call so that objects created since Start are included.
        Texts = Resources.FindObjectsOfTypeAll(typeof(Text)) as Text[];

        for (int i = 0; i < Texts.Length; i++)
        {
            // Only objects on layer 5, Unity's built-in UI layer, are translated.
            if (Texts[i].gameObject.layer == 5)
            {
                for (int j = 1; j < LanguagesData.Count; j++)
                {
                    string s = null;
                    LanguagesData[j].TryGetValue("Col" + (currentLanguage + 1), out s);

                    // Case-insensitive match against the current language's column. The first
                    // matching row wins, and the label takes that row's cell for newLanguage.
                    if (Texts[i].text.ToLower() == s.ToLower())
                    {
                        string line;
                        LanguagesData[j].TryGetValue("Col" + (newLanguage + 1), out line);
                        Texts[i].text = line;
                        break;
                    }
                }
            }
        }


        // Updated only after every label is rewritten, so the loop matched against the previous
        // language throughout.
        oldLanguage = currentLanguage;
        currentLanguage = newLanguage;
        
    }

    /// <summary>
    /// Child 0 of each grid is the template paragraph. Destroy takes effect at the end of the
    /// frame, so childCount does not shrink inside these loops, and every old paragraph is removed
    /// while new ones are appended behind them.
    /// </summary>
    void GeneratePolicyEULA()
    {
        for (int i = 1; i < PrivacyPolicyGrid.transform.childCount; i++)
        {
            Destroy(PrivacyPolicyGrid.transform.GetChild(i).gameObject);
        }
        for (int i = 1; i < EULAGrid.transform.childCount; i++)
        {
            Destroy(EULAGrid.transform.GetChild(i).gameObject);
        }

        for (int i = 1; i < PolicyData.Count; i++)
        {
            string s = null;
            PolicyData[i].TryGetValue("Col" + (currentLanguage + 1), out s);
            


            // A cell holding exactly " . " produces no paragraph.
            if (s != " . ")
            {


                GameObject paragraph = Instantiate(PrivacyPolicyGrid.transform.GetChild(0).gameObject);
                paragraph.GetComponent<Text>().text = s;
                // Language 1, the column run through ArabicFixer, gets line spacing -1, and the
                // others get 1.
                if (currentLanguage == 1)
                {
                    paragraph.GetComponent<Text>().lineSpacing = -1;
                }
                else
                {
                    paragraph.GetComponent<Text>().lineSpacing = 1;
                }

                paragraph.SetActive(true);
                // SetParent keeps world transforms here, so scale and local position are reset
                // from the template afterwards.
                paragraph.transform.SetParent(PrivacyPolicyGrid.transform);
                paragraph.transform.localScale = new Vector3(1, 1, 1);
                paragraph.transform.localPosition = PrivacyPolicyGrid.transform.GetChild(0).gameObject.transform.localPosition;
                paragraph.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
            }
        }

        for (int i = 1; i < EULAData.Count; i++)
        {
            string s = null;
            EULAData[i].TryGetValue("Col" + (currentLanguage + 1), out s);



            if (s != " . ")
            {


                GameObject paragraph = Instantiate(EULAGrid.transform.GetChild(0).gameObject);
                paragraph.GetComponent<Text>().text = s;
                
                if (currentLanguage == 1)
                {
                    paragraph.GetComponent<Text>().lineSpacing = -1;
                }
                else
                {
                    paragraph.GetComponent<Text>().lineSpacing = 1;
                }
                paragraph.SetActive(true);
                paragraph.transform.SetParent(EULAGrid.transform);
                paragraph.transform.localScale = new Vector3(1, 1, 1);
                paragraph.transform.localPosition = EULAGrid.transform.GetChild(0).gameObject.transform.localPosition;
                paragraph.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
            }
        }
    }
    /// <summary>
    /// Rewrites the existing policy paragraphs in place, with child i showing row i. Language 1 is
    /// aligned right and the others left.
    /// </summary>
    void UpdatePolicyEULA()
    {

        for (int i = 1; i < PolicyData.Count; i++)
        {
            string s = null;
            PolicyData[i].TryGetValue("Col" + (currentLanguage + 1), out s);

            PrivacyPolicyGrid.transform.GetChild(i).GetComponent<Text>().text = s;

            if (currentLanguage == 1)
            {
                PrivacyPolicyGrid.transform.GetChild(i).GetComponent<Text>().alignment = TextAnchor.UpperRight;
                PrivacyPolicyGrid.transform.GetChild(i).GetComponent<Text>().lineSpacing = -1;
            }
            else
            {
                PrivacyPolicyGrid.transform.GetChild(i).GetComponent<Text>().alignment = TextAnchor.UpperLeft;
                PrivacyPolicyGrid.transform.GetChild(i).GetComponent<Text>().lineSpacing = 1;
            }
        }


    }


    /// <summary>
    /// Maps text from oldLang to currentLanguage. Unlike UpdateUI, the loop does not stop at a
    /// match, so the last matching row wins, and with no match the input comes back unchanged.
    /// </summary>
    public string UpdateText(string text, int oldLang)
    {
        string txtOut = text;
        for (int j = 1; j < LanguagesData.Count; j++)
        {
            string s = null;
            LanguagesData[j].TryGetValue("Col" + (1 + oldLang), out s);

            if (text.ToLower() == s.ToLower())
            {
                string line;
                LanguagesData[j].TryGetValue("Col" + (currentLanguage + 1), out line);
                txtOut = line;
            }
        }

        return txtOut;
    }

    /// <summary>
    /// Same lookup with both languages given. For example, TranslateText("Save", 0, 1) returns the
    /// Col2 cell of the last row whose Col1 equals "save" ignoring case.
    /// </summary>
    public string TranslateText(string text, int fromLang, int toLang)
    {
        string txtOut = text;
        for (int j = 1; j < LanguagesData.Count; j++)
        {
            string s = null;
            LanguagesData[j].TryGetValue("Col" + (1 + fromLang), out s);

            if (text.ToLower() == s.ToLower())
            {
                string line;
                LanguagesData[j].TryGetValue("Col" + (1 + toLang), out line);
                txtOut = line;
            }
        }

        return txtOut;
    }




}

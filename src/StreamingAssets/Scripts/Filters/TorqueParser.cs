/*
 * Loads torque tables stored as spreadsheet XML text assets and shows the torque for the fastener
 * picked in two dropdowns. CheckTheInputs receives the tapped category label and matches it
 * against translated category names. The match picks a text asset, a column count and a dataType,
 * and parse flattens the table's cells into rows keyed Col1..ColN. Those rows are sorted into
 * englishList/metricList or into sizes plus DiameterTorqueList, and prepareTheOptions then fills
 * the dropdowns and calls Caluclate, which writes the value into result. dataType, levels,
 * unitsColumn and currentType are shared state set by CheckTheInputs, so the later methods read
 * whatever table it loaded last.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class TorqueParser : MonoBehaviour
{
    /// <summary>
    /// Row that parse is currently filling; it is replaced with a fresh dictionary each time a row
    /// is completed.
    /// </summary>
    Dictionary<string, string> obj;

    /// <summary>
    /// Each asset's text is handed to XmlDocument.LoadXml, and its Data elements are read in
    /// document order as table cells.
    /// </summary>
    public TextAsset ExcelAssetBolts;
    public TextAsset ButtonHeadScrews;
    public TextAsset MachineScrews;
    public TextAsset GetFasteners;

    public TextAsset FlareFittings;
    public TextAsset FlareDegree;
    public TextAsset RingFaceSeal;
    public TextAsset ThreadedDrain;
    public TextAsset TaperedPipe;
    public TextAsset AirBrake;
    public TextAsset AirConditioning;
    public TextAsset BulkHeadNuts;

    /// <summary>
    /// Translated category label kept by CheckTheInputs; prepareTheOptions compares it with "Nuts
    /// &amp; Bolts" to decide whether to hide the english toggle.
    /// </summary>
    string titleCalculator;

    public Toggle english;
    public Toggle metric;

    public GameObject drop1;
    public GameObject drop2;
    public Text result;
    /// <summary>
    /// Column that holds "english" or "metric" in dataType 0 tables, set to the table's column
    /// count so Caluclate reads the same column as CheckTheInputs.
    /// </summary>
    int unitsColumn;
    public GameObject panel1;
    public GameObject panel2;
    public GameObject panel4; // ID or Tube diameter
    public GameObject panel5;
    string kind = "";
    /// <summary>
    /// "english" or "metric", set by prepareTheOptions; Caluclate only accepts rows whose unit
    /// column equals it, and it keeps its previous value when neither list is offered.
    /// </summary>
    string currentType = "";
    public GameObject toggleGroup;
    /// <summary>
    /// parse clears and refills this same list and returns it, so the list in CheckTheInputs and
    /// this field are one object.
    /// </summary>
    List<Dictionary<string, string>> levels = new List<Dictionary<string, string>>();

    List<string> englishList = new List<string>();
    List<string> metricList = new List<string>();
    /// <summary>
    /// Dropdown entries for dataType 1 to 6; for types 1 to 5 entry i lines up with
    /// DiameterTorqueList[i], while type 6 drops duplicates so the indexes no longer line up.
    /// </summary>
    List<string> sizes = new List<string>();

    /// <summary>
    /// One dictionary per data row, header row excluded, whose keys depend on dataType (diameter,
    /// turn1/turn2, torque1..torque4, or size/type/torque).
    /// </summary>
    List<Dictionary<string, string>> DiameterTorqueList = new List<Dictionary<string, string>>();

    bool startChecking = false;

    /// <summary>
    /// Selects the layout: 0 grade and unit tables, 1 size/diameter/torque, 2 tube size with two
    /// turn columns, 3 four torque columns, 4 and 5 two torque columns, 6 lookup by size and type.
    /// </summary>
    int dataType = 0;

    public GameObject Manager;
    public GameObject Controller;
    /// <summary>
    /// Label whose entry is currently expanded by MoveTheController, or null when none is.
    /// </summary>
    Text LastSelected = null;
    

    /// <summary>
    /// Cells are packed left to right into rows of numColumns, and the counter c runs on across
    /// Data elements. Example: numColumns 3 with 7 cells gives {Col1..Col3}, {Col1..Col3}, {Col1}.
    /// Callers treat row 0 as the header.
    /// </summary>
    List<Dictionary<string, string>> parse(int numColumns, string ExcelAsset)
    {
        int c = 1;

        XmlDocument xmldoc = new XmlDocument();

        // Discards the previous table, so Caluclate can only see the rows of the most recent load.
        levels.Clear();

        xmldoc.LoadXml(ExcelAsset);

        XmlNodeList nodeList = xmldoc.GetElementsByTagName("Data"); // array of the level nodes.

        obj = new Dictionary<string, string>();

        foreach (XmlNode node in nodeList)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                // A full row is flushed only when the next cell arrives, which is why the last row
                // has to be added after the loops.
                if (c > numColumns)
                {

                    levels.Add(obj);

                    obj = new Dictionary<string, string>();

                    c = 1;
                }

                string str = "Col" + c.ToString();

                obj.Add(str, child.InnerText);

                c += 1;

            }
        }

        // Added even when partial; with no Data nodes at all the result is a single empty
        // dictionary.
        levels.Add(obj);

        return levels;
    }

    /// <summary>
    /// Applies the current language to the dropdown options and panel captions at startup.
    /// </summary>
    void Start()
    {
        UpdateLanguage();
    }

    /// <summary>
    /// Type is the label of the tapped category; it drives both table loading and the
    /// expand/collapse of the Controller.
    /// </summary>
    public void CheckTheInputs(Text Type)
    {

        // Resetting both selections to index 0 keeps the DiameterTorqueList[value] lookups in
        // prepareTheOptions and Caluclate within the new table, whose rows may be fewer.
        drop1.transform.GetComponent<Dropdown>().value = 0;
        drop2.transform.GetComponent<Dropdown>().value = 0;

        // Both this label and each category name below go through UpdateText with 0, so the
        // comparison is made on the output of the same call.
        string text = Manager.GetComponent<LanguagesManager>().UpdateText(Type.text,0);

        string txt = "";

        // Nuts and Bolts,Machine Screws,Button head and Set Screws,G.E.T FASTENERS,37 Degree Flare Fittings,45 Flare Degree Fittings,O-Ring Face Seal Fittings,Straight Threaded Drain Plug
        int numberOfColumns = 3;

        DiameterTorqueList.Clear();
        sizes.Clear();

        titleCalculator = text;

        // If no name matches, txt stays empty and dataType keeps its previous value;
        // XmlDocument.LoadXml then throws on the empty string inside parse.
        if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Nuts and Bolts", 0))
        {
            // With 4 columns a dataType 0 row is size, two grade torques, unit; the 3-column screw
            // tables are size, torque, unit.
            numberOfColumns = 4;
            txt = ExcelAssetBolts.text;
            dataType = 0;
            drop2.SetActive(true);
            panel2.SetActive(true);
           


        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Machine Screws", 0))
        {
            txt = MachineScrews.text;
            drop2.SetActive(false);
            dataType = 0;
            panel2.SetActive(false);

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Button Head and Set Screws", 0))
        {          

            txt = ButtonHeadScrews.text;
            drop2.SetActive(false);
            dataType = 0;
            panel2.SetActive(false);

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("G.E.T Fasteners", 0))
        {
           

            txt = GetFasteners.text;
            drop2.SetActive(false);

            dataType = 0;
            panel2.SetActive(false);
            // This table is switched to the english list whenever it is opened.
            english.isOn = true;

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("37 Degree Flare Fittings", 0))
        {
    
            txt = FlareFittings.text;
            drop2.SetActive(false);
            dataType = 1;
        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("45 Flare Degree Fittings", 0))
        {
            txt = FlareDegree.text;
           

            drop2.SetActive(false);
            dataType = 1;

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("O-Ring Face Seal Fittings", 0))
        {
            txt = RingFaceSeal.text;
            drop2.SetActive(false);

            // Shares the dataType 4 path in CheckTheInputs and Caluclate and differs only in the
            // drop2 labels.
            dataType = 5;
            numberOfColumns = 3;


        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Straight Threaded Drain Plug", 0))
        {
            txt = ThreadedDrain.text;
            drop2.SetActive(false);

            dataType = 6;


        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Tapered Pipe Thread Fittings", 0))
        {
            txt = TaperedPipe.text;
            drop2.SetActive(false);

            dataType = 1;
        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Air Brake Fittings", 0))
        {
            txt = AirBrake.text;
            drop2.SetActive(false);
            dataType = 2;
            numberOfColumns = 4;

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Air Conditioning Fittings", 0))
        {
            txt = AirConditioning.text;
            drop2.SetActive(false);

            dataType = 3;
            numberOfColumns = 5;

        }
        else if (text == Manager.GetComponent<LanguagesManager>().UpdateText("Bulkhead Nuts", 0))
        {
            txt = BulkHeadNuts.text;
            drop2.SetActive(false);

            dataType = 4;
            numberOfColumns = 3;

        }


        List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

        

        list = parse(numberOfColumns,txt);

        metricList.Clear();
        englishList.Clear();

        // Row 0 is skipped as the header, the unit sits in the last column, and sizes marked
        // "EMPTY" are left out of both lists.
        if (dataType == 0)
        {
            toggleGroup.SetActive(true);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Size";
            panel4.SetActive(false);
            panel5.SetActive(false);
            for (int i = 1; i < list.Count; i++)
            {
                string type;
                list[i].TryGetValue("Col" + numberOfColumns.ToString(), out type);

                string size;
                list[i].TryGetValue("Col1", out size);

                if (type == "metric" && size != "EMPTY")
                {
                    metricList.Add(size);
                }
                else if (type == "english" && size != "EMPTY")
                {
                    englishList.Add(size);
                }

            }

            // The metric toggle is hidden when the table has no metric rows; the english toggle is
            // not changed here.
            if (metricList.Count == 0)
            {
                metric.gameObject.SetActive(false);
            }
            else
            {
                metric.gameObject.SetActive(true);
            }

            unitsColumn = numberOfColumns;
            panel2.transform.GetChild(0).GetComponent<Text>().text = "Grade";

        }
        else if (dataType == 1)
        {
            panel4.SetActive(true);
            panel2.SetActive(false);
            panel5.SetActive(false);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Size";
            panel4.transform.GetChild(0).GetComponent<Text>().text = "Outer Diameter";
            toggleGroup.SetActive(false);
            // sizes and DiameterTorqueList grow together, so a drop1 index selects the matching
            // row directly.
            for (int i = 1; i < list.Count; i++)
            {
                string sizeText;
                list[i].TryGetValue("Col1", out sizeText);

                sizes.Add(sizeText);

                string diameter;
                list[i].TryGetValue("Col2", out diameter);

                string torque;
                list[i].TryGetValue("Col3", out torque);


                Dictionary<string, string> d = new Dictionary<string, string>();

                d.Add("diameter", diameter);
                d.Add("torque", torque);

                DiameterTorqueList.Add(d);
            }


        }
        else if (dataType == 2)
        {
            panel4.SetActive(true);
            panel2.SetActive(false);
            panel5.SetActive(true);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Nominal Outer Diameter of the Tube";
            panel4.transform.GetChild(0).GetComponent<Text>().text = "Turn Tightening Copper Tubing";
            toggleGroup.SetActive(false);
            // The two turn columns are shown in panel4 and panel5 by prepareTheOptions; only the
            // torque goes to result.
            for (int i = 1; i < list.Count; i++)
            {
                string sizeText;
                list[i].TryGetValue("Col1", out sizeText);
                sizes.Add(sizeText);

                string turn1;
                list[i].TryGetValue("Col2", out turn1);

                string turn2;
                list[i].TryGetValue("Col3", out turn2);

                string torque;
                list[i].TryGetValue("Col4", out torque);


                Dictionary<string, string> d = new Dictionary<string, string>();

                d.Add("turn1", turn1);
                d.Add("turn2", turn2);
                d.Add("torque", torque);

                DiameterTorqueList.Add(d);
            }
        }
        else if (dataType == 3)
        {
            panel4.SetActive(false);
            panel2.SetActive(true);
            panel5.SetActive(false);
            drop2.SetActive(true);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Size";
            panel2.transform.GetChild(0).GetComponent<Text>().text = "Type";
            toggleGroup.SetActive(false);
            // Columns 2 to 5 are stored as torque1..torque4 so that drop2 index + 1 names the key
            // in Caluclate.
            for (int i = 1; i < list.Count; i++)
            {
                string sizeText;
                list[i].TryGetValue("Col1", out sizeText);
                sizes.Add(sizeText);

                string torque1;
                list[i].TryGetValue("Col2", out torque1);

                string torque2;
                list[i].TryGetValue("Col3", out torque2);

                string torque3;
                list[i].TryGetValue("Col4", out torque3);

                string torque4;
                list[i].TryGetValue("Col5", out torque4);


                Dictionary<string, string> d = new Dictionary<string, string>();

                d.Add("torque1", torque1);
                d.Add("torque2", torque2);
                d.Add("torque3", torque3);
                d.Add("torque4", torque4);

                DiameterTorqueList.Add(d);
            }
        }
        else if (dataType == 4 || dataType == 5)
        {
            panel4.SetActive(false);
            panel2.SetActive(true);
            panel5.SetActive(false);
            drop2.SetActive(true);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Size";
            panel2.transform.GetChild(0).GetComponent<Text>().text = "Type";
            toggleGroup.SetActive(false);
            for (int i = 1; i < list.Count; i++)
            {
                string sizeText;
                list[i].TryGetValue("Col1", out sizeText);
                sizes.Add(sizeText);

                string torque1;
                list[i].TryGetValue("Col2", out torque1);

                string torque2;
                list[i].TryGetValue("Col3", out torque2);

                Dictionary<string, string> d = new Dictionary<string, string>();

                d.Add("torque1", torque1);
                d.Add("torque2", torque2);

                DiameterTorqueList.Add(d);
            }
        }
        else if (dataType == 6)
        {
            panel4.SetActive(false);
            panel2.SetActive(true);
            panel5.SetActive(false);
            drop2.SetActive(true);
            panel1.transform.GetChild(0).GetComponent<Text>().text = "Size";
            panel2.transform.GetChild(0).GetComponent<Text>().text = "Type";
            toggleGroup.SetActive(false);
            for (int i = 1; i < list.Count; i++)
            {
                string sizeText;
                list[i].TryGetValue("Col1", out sizeText);
                // Sizes repeat here, one row per type, so the dropdown lists each size once and
                // Caluclate has to search the rows by text instead of by index.
                if (!sizes.Contains(sizeText))
                {                    
                    sizes.Add(sizeText);
                }

                string size;
                list[i].TryGetValue("Col2", out size);

                string torque;
                list[i].TryGetValue("Col3", out torque);

                Dictionary<string, string> d = new Dictionary<string, string>();

                d.Add("size", sizeText);
                d.Add("type", size);
                d.Add("torque", torque);

                DiameterTorqueList.Add(d);
            }
        }


        prepareTheOptions();

        // Expands or collapses the Controller next to the tapped entry once the options are ready.
        StartCoroutine(MoveTheController(Type));

    }

    /// <summary>
    /// Rebuilds both dropdowns from the state CheckTheInputs left, translates them, and recomputes
    /// the result; being public it can be called again after a toggle or dropdown change.
    /// </summary>
    public void prepareTheOptions()
    {
        result.text = "";

        drop1.GetComponent<Dropdown>().options.Clear();
        drop2.GetComponent<Dropdown>().options.Clear();

        if (dataType == 0)
        {
            List<string> l = new List<string>();

            // The first toggle in the group offers grades 10.9 and 8.8, which map to Col2 and Col3
            // in Caluclate; otherwise only grade 8 is offered, which reads Col2.
            if (toggleGroup.transform.GetChild(0).GetComponent<Toggle>().isOn)
            {
                l.Add("10.9");
                l.Add("8.8");
            }
            else
            {
                l.Add("8");
            }

            drop2.GetComponent<Dropdown>().AddOptions(l);

            // If the title equals "Nuts & Bolts" and the second grade is selected, english is
            // hidden and metric is forced on before the size list is chosen.
            if (titleCalculator == "Nuts & Bolts" && drop2.GetComponent<Dropdown>().value == 1)
            {
                english.gameObject.SetActive(false);
                metric.isOn =true;
                english.isOn = false;
            }
            else
            {
                english.gameObject.SetActive(true);
            }

            // English wins when both toggles are on; if neither branch applies, drop1 stays empty
            // and currentType keeps its last value.
            if (english.isOn && englishList.Count > 0)
            {
                drop1.GetComponent<Dropdown>().AddOptions(englishList);
                currentType = "english";
            }
            else if (metric.isOn && metricList.Count > 0)
            {
                drop1.GetComponent<Dropdown>().AddOptions(metricList);
                currentType = "metric";
            }

        }
        else if (dataType == 1)
        {
            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            string diameter;
            // Shows the diameter of the selected row; this indexes DiameterTorqueList directly, so
            // an empty table throws ArgumentOutOfRangeException.
            DiameterTorqueList[drop1.GetComponent<Dropdown>().value].TryGetValue("diameter", out diameter);
            panel4.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = diameter;

        }
        else if (dataType == 2)
        {
            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            string turn1;
            // The turn counts for the selected tube size fill panel4 and panel5, whose captions
            // CheckTheInputs set.
            DiameterTorqueList[drop1.GetComponent<Dropdown>().value].TryGetValue("turn1", out turn1);
            panel4.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = turn1;

            string turn2;
            DiameterTorqueList[drop1.GetComponent<Dropdown>().value].TryGetValue("turn2", out turn2);
            panel5.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = turn2;

        }
        else if (dataType == 3)
        {

            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            // The order here must match torque1..torque4, since Caluclate turns drop2 index 0..3
            // into those keys.
            List<string> types = new List<string>();
            types.Add("O-Ring Fitting End");
            types.Add("Steel Tubes 45 degree flare");
            types.Add("Aluminum Tubes 45 degree flare");
            types.Add("Quick connect fittings");
            drop2.GetComponent<Dropdown>().AddOptions(types);

        }
        else if (dataType == 4)
        {
            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            List<string> types = new List<string>();
            types.Add("O-ring Face Bulkhead Nuts");
            types.Add("37 degree Flare Bulkhead Nuts");

            drop2.GetComponent<Dropdown>().AddOptions(types);

        }
        else if (dataType == 5)
        {
            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            List<string> types = new List<string>();
            types.Add("Ferrous");
            types.Add("Nonferrous");
            drop2.GetComponent<Dropdown>().AddOptions(types);
        }
        else if (dataType == 6)
        {
            drop1.GetComponent<Dropdown>().AddOptions(sizes);

            List<string> types = new List<string>();
            // These labels are compared as text with each row's Col2 value in Caluclate, so they
            // must read exactly as the table does.
            types.Add("A");
            types.Add("B");
            types.Add("C");
            types.Add("D");
            drop2.GetComponent<Dropdown>().AddOptions(types);
        }

        // Translation runs before Caluclate, which for dataType 0 and 6 compares against the
        // displayed text.
        UpdateLanguage();
        Caluclate();
    }

    /// <summary>
    /// Rewrites every option of both dropdowns in place, plus the caption Text at child 0 of each
    /// panel and dropdown, passing each through UpdateLanguageText.
    /// </summary>
    public void UpdateLanguage() {

        for (int i = 0; i < drop1.GetComponent<Dropdown>().options.Count; i++)
        {
            drop1.GetComponent<Dropdown>().options[i].text = UpdateLanguageText(drop1.GetComponent<Dropdown>().options[i].text);
        }

        for (int i = 0; i < drop2.GetComponent<Dropdown>().options.Count; i++)
        {
            drop2.GetComponent<Dropdown>().options[i].text = UpdateLanguageText(drop2.GetComponent<Dropdown>().options[i].text);
        }

        panel1.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(panel1.transform.GetChild(0).GetComponent<Text>().text);
        panel2.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(panel2.transform.GetChild(0).GetComponent<Text>().text);
        panel4.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(panel4.transform.GetChild(0).GetComponent<Text>().text);
        panel5.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(panel5.transform.GetChild(0).GetComponent<Text>().text);
        drop1.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(drop1.transform.GetChild(0).GetComponent<Text>().text);
        drop2.transform.GetChild(0).GetComponent<Text>().text = UpdateLanguageText(drop2.transform.GetChild(0).GetComponent<Text>().text);
        
    }

    /// <summary>
    /// Translates with LanguagesManager.oldLanguage as the second argument, unlike CheckTheInputs,
    /// which always passes 0.
    /// </summary>
    string UpdateLanguageText(string text) { 
        
        return Manager.GetComponent<LanguagesManager>().UpdateText(text, LanguagesManager.oldLanguage);
    }

    /// <summary>
    /// Looks up the torque for the current selections and writes it to result; dataType 0 searches
    /// levels, the other types read DiameterTorqueList.
    /// </summary>
    public void Caluclate()
    {
        string text = "";

        if (dataType == 0)
        {

            // Row 0 is the header, so the search starts at 1.
            for (int i = 1; i < levels.Count; i++)
            {
                string EorM;
                levels[i].TryGetValue("Col" + unitsColumn.ToString(), out EorM);

                string size;
                levels[i].TryGetValue("Col1", out size);

                // The size is matched against the drop1 caption text, meaning the displayed,
                // translated entry.
                if (EorM == currentType && size == drop1.transform.GetChild(0).GetComponent<Text>().text)
                {

                    if (drop2.active)
                    {
                        // Example: first toggle on and "8.8" chosen (value 1) gives Col3; with the
                        // second toggle on only "8" is listed and Col2 is read.
                        if (drop2.GetComponent<Dropdown>().value == 0 || toggleGroup.transform.GetChild(1).GetComponent<Toggle>().isOn)
                        {
                            levels[i].TryGetValue("Col2", out text);

                        }
                        else
                        {
                            levels[i].TryGetValue("Col3", out text);

                        }

                    }
                    else
                    {
                        levels[i].TryGetValue("Col2", out text);
                    }

                }

                // result is set on every row, and text keeps the last matched value, so the
                // display ends as the last matching row's torque, or empty if none matched.
                result.text = text;

                // Cells marked "EMPTY" are shown as N/A.
                if (text == "EMPTY")
                {
                    result.text = "N/A";

                }
                
            }

        }
        else if (dataType == 1)
        {
            string torque;
            DiameterTorqueList[drop1.transform.GetComponent<Dropdown>().value].TryGetValue("torque", out torque);
            result.text = torque;

        }
        else if (dataType == 2)
        {
            string torque;
            DiameterTorqueList[drop1.transform.GetComponent<Dropdown>().value].TryGetValue("torque", out torque);
            result.text = torque;
        }
        else if (dataType == 3)
        {
            string torque;
            // Example: drop2 value 2 reads key "torque3" from the row at the drop1 index.
            DiameterTorqueList[drop1.transform.GetComponent<Dropdown>().value].TryGetValue("torque" + (drop2.transform.GetComponent<Dropdown>().value + 1).ToString(), out torque);
            result.text = torque;
        }
        else if (dataType == 4 || dataType == 5)
        {
            string torque;
            DiameterTorqueList[drop1.transform.GetComponent<Dropdown>().value].TryGetValue("torque" + (drop2.transform.GetComponent<Dropdown>().value + 1).ToString(), out torque);
            result.text = torque;
        }
        else if (dataType == 6)
        {
            // Stays N/A when no row matches both dropdown texts; when several match, the last one
            // wins.
            string torque = "N/A";
            for (int i = 0; i < DiameterTorqueList.Count; i++)
            {
                string size;
                DiameterTorqueList[i].TryGetValue("size", out size);

                string type;
                DiameterTorqueList[i].TryGetValue("type", out type);

                if (drop1.GetComponent<Dropdown>().options[drop1.GetComponent<Dropdown>().value].text == size && drop2.GetComponent<Dropdown>().options[drop2.GetComponent<Dropdown>().value].text == type)
                {

                    DiameterTorqueList[i].TryGetValue("torque", out torque);
                }

            }

            result.text = torque;

        }

    }

    
   
    /// <summary>
    /// All the work happens before the single yield, so it runs in the same frame that
    /// StartCoroutine is called.
    /// </summary>
    IEnumerator MoveTheController(Text Type)
    {
        

        // Finds the tapped entry among its siblings and moves Controller to that sibling index.
        for (int i = 0; i < Type.transform.parent.parent.childCount; i++)
        {
            if (Type.transform.parent == Type.transform.parent.parent.GetChild(i)) {

                int siblingIndex = Type.transform.parent.parent.GetChild(i).GetSiblingIndex();

                Controller.transform.SetSiblingIndex(siblingIndex);
            }

        }


        // Tapping the expanded entry again hides the Controller and turns its child 3 back to -90
        // degrees.
        if (LastSelected == Type)
        {
            Controller.SetActive(false);

            LastSelected = null;
            Type.transform.parent.GetChild(3).transform.eulerAngles = new Vector3(0, 0, -90);

        }
        else
        {
            Controller.SetActive(true);

            // The previously expanded entry's child 3 is reset to -90 before the new entry is
            // turned to -270.
            if (LastSelected != null)
            {
                LastSelected.transform.parent.GetChild(3).transform.eulerAngles = new Vector3(0, 0, -90);
            }
            LastSelected = Type;

            Type.transform.parent.GetChild(3).transform.eulerAngles = new Vector3(0, 0, -270);
        }

        yield return new WaitForSeconds(0);
    }

}

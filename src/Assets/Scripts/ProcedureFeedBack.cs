/*
 * Fills a checklist of parts from grouped service report resolutions and lets the user tick parts
 * or type an extra one. It then passes the ticked names, the repair notes and the imported image
 * bytes to ErrorsManager. The first child of FilteredPartsForServiceReports is a template row: the
 * list rows are cloned from it and every loop skips it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SQLite;
using System;
using UnityEngine.EventSystems;
using static ServiceReport;
public class ProcedureFeedBack : MonoBehaviour
{
	public GameObject FeedbackScreen;
	public GameObject FilteredPartsForServiceReports;
	public InputField RepairNotesForServiceReports;
	public ErrorsManager errorsManager;
	public ImagesListManager ImagesImporterManager;
	public GameObject LoadingPage;
	public GameObject PartTextField;
	public bool includePartsNotes;
	public void IncludePartsNotes(bool include)
    {
		includePartsNotes = include;
    }
	public void ShowHideFeedback(bool show)
    {
		FeedbackScreen.SetActive(show);
    }

	public void AddReportsPartsToListToSelect(List<List<PartResolutionClass>> ReportParts)
    {
		List<string> PartList = new List<string>();

		// Starts at 1 so the template row survives. Destroy takes effect at the end of the frame,
		// so the new rows are appended after rows that are still being removed.
		for ( int i=1; i<FilteredPartsForServiceReports.transform.childCount; i++)
        {
			Destroy(FilteredPartsForServiceReports.transform.GetChild(i).gameObject);
        }

		for (int i = 0; i < ReportParts.Count; i++)
        {
			for(int j=0; j<ReportParts[i].Count; j++)
            {
				// Part names are de-duplicated across all groups, keeping the order in which they
				// are first seen.
				if(!PartList.Contains(ReportParts[i][j].Part))
                {
					PartList.Add(ReportParts[i][j].Part);
				}
            }
        }

		for(int k= 0; k<PartList.Count; k++)
        {
			GameObject Part = Instantiate(FilteredPartsForServiceReports.transform.GetChild(0).gameObject, FilteredPartsForServiceReports.transform);

			Part.transform.localScale = FilteredPartsForServiceReports.transform.GetChild(0).localScale;
			// Newlines become spaces so each name fits on one label.
			Part.transform.GetChild(0).GetChild(1).transform.GetComponent<Text>().text = PartList[k].Replace("\n", " ");

			Part.SetActive(true);
        }

		// The free-text row is added last, after the cloned part rows.
		AddPartWithTextField();
	}

	public void AddPartWithTextField()
    {
		Instantiate(PartTextField, FilteredPartsForServiceReports.transform).SetActive(true);
    }

	public void SendTheFilteredPartsList()
    {
		List<string> filteredPartList = new List<string>();

		for (int i = 1; i < FilteredPartsForServiceReports.transform.childCount; i++)
        {
			if(FilteredPartsForServiceReports.transform.GetChild(i).GetChild(0).GetComponent<Toggle>().isOn)
            {
				// Instantiate names each clone after its prefab, so this relies on the
				// PartTextField prefab's name containing TextField. Such rows give their input
				// text; other rows give their label.
				if(FilteredPartsForServiceReports.transform.GetChild(i).name.Contains("TextField"))
                {
					filteredPartList.Add(FilteredPartsForServiceReports.transform.GetChild(i).GetChild(1).GetComponent<InputField>().text);
                }
				else
                {
					filteredPartList.Add(FilteredPartsForServiceReports.transform.GetChild(i).GetChild(0).GetChild(1).GetComponent<Text>().text);
				}
				
			}
        }

		for (int i = 0; i < filteredPartList.Count; i++)
		{
			Debug.Log(filteredPartList[i]);
		}

		// The image lists are cleared and the loading page is hidden only after the list is handed
		// over.
		errorsManager.FilterPartsListRepairNotesForServiceReports(filteredPartList, RepairNotesForServiceReports.text, ImagesImporterManager.ImagesBytes);
		ImagesImporterManager.CleanLists();
		LoadingPage.SetActive(false);
	}

	public void ClearRepairNotes()
    {
		RepairNotesForServiceReports.text = "";
    }
}

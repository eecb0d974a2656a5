/*
 * Shows HTML content or a URL in a fresh copy of the UniWebView prefab over HtmlBackground, and
 * writes the title into the header's first child Text. ShowTheHTMLContent also records the opened
 * item as an unguided service report entry and saves it. ShowServiceReport toggles the report
 * panel and moves the web view between two reference rects. CloseEbook hides and destroys the web
 * view. Each open keeps only the newest copy in webviewObj, and the toggle and close act on that
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.UI;

public class HTMLViewer : MonoBehaviour
{
    public GameObject webview;
    public GameObject webviewWin;
    GameObject webviewObj;
    GameObject webviewObjWin;
    public Image Header;

    public GameObject HtmlBackground;

    public RectTransform referenceRectTransform;

    public ServiceReportsManager serviceReportsManager;

    public RectTransform referenceRectTransform2;
    public Button ReportIcon;

    /// <summary>
    /// True while the web view is laid out on referenceRectTransform2, after the report panel was
    /// toggled open.
    /// </summary>
    bool ServiceReportOpened = false;

    [Flags]
    public enum NewWindowAction
    {
        Ignore = 1, // ignores the new window and doesn't load it.
        Redirect = 2, // Redirects the initial window to the URL.
        NewBrowser = 3, // Opens the URL in a new native browser.
        NewWindow = 4 // Opens the URL in a new UniWebView component.
    }

    public void ShowTheHTMLContent(string html, string title, string IeNumber, string mediaNumber, string sectionName)
    {

        OpenHTML(html, title, IeNumber, mediaNumber, sectionName);

        // The entry gets an empty fifth argument, no file references and the current local time as
        // text. ReportIcon is shown again after OpenHTML hid it, so only this path leaves the icon
        // visible.
        serviceReportsManager.AddNewItemToUnguiedList(title, IeNumber, mediaNumber, sectionName, "", new List<ServiceReport.FileReferencesClass>(), DateTime.Now.ToString());
        serviceReportsManager.SaveUnguidedReport(false);
        ReportIcon.gameObject.SetActive(true);

    }

    public void OpenHTML(string html, string title, string IeNumber, string mediaNumber, string sectionName)
    {

        ReportIcon.gameObject.SetActive(false);

        webviewObj = Instantiate(webview);
        webviewObj.SetActive(true);

        // Loads the string with an empty base URL, then shows it with zoom enabled.
        webviewObj.GetComponent<UniWebView>().LoadHTMLString(html, "");
        webviewObj.GetComponent<UniWebView>().Show();
        webviewObj.GetComponent<UniWebView>().SetZoomEnabled(true);

        // The web view's frame follows this UI rect, and ShowServiceReport swaps it for the second
        // rect.
        webviewObj.GetComponent<UniWebView>().ReferenceRectTransform = referenceRectTransform;

        HtmlBackground.gameObject.SetActive(true);

        Header.transform.GetChild(0).GetComponent<Text>().text = title;

        // Both suffixes depend on IeNumber having something other than spaces. Title "Pump",
        // mediaNumber "M1" and IeNumber "42" give "Pump M1 (42)". A blank IeNumber leaves "Pump"
        // even when mediaNumber is set.
        if (IeNumber.Replace(" ", "") != string.Empty)
        {
            Header.transform.GetChild(0).GetComponent<Text>().text += " " + mediaNumber;
        }

        if (IeNumber.Replace(" ", "") != string.Empty)
        {
            Header.transform.GetChild(0).GetComponent<Text>().text += " (" + IeNumber + ")";
        }
    }

    public void LoadURL(string url, string title)
    {
        ReportIcon.gameObject.SetActive(false);

        Debug.Log(url);

        webviewObj = Instantiate(webview);
        webviewObj.SetActive(true);

        // Same setup as OpenHTML but loads a URL, and the header gets only the title.
        webviewObj.transform.GetComponent<UniWebView>().Load(url);
        webviewObj.transform.GetComponent<UniWebView>().Show();
        webviewObj.transform.GetComponent<UniWebView>().SetZoomEnabled(true);

        webviewObj.transform.GetComponent<UniWebView>().ReferenceRectTransform = referenceRectTransform;

        HtmlBackground.gameObject.SetActive(true);

        Header.transform.GetChild(0).GetComponent<Text>().text = title;
    }

    public void ShowServiceReport()
    {
        serviceReportsManager.ShowHideServiceReportPanel();

        // Every call flips the panel and the rect together, so ServiceReportOpened stays in step
        // with the panel only if both start closed. It needs a web view opened first.
        if (ServiceReportOpened)
        {
            webviewObj.GetComponent<UniWebView>().ReferenceRectTransform = referenceRectTransform;
            ServiceReportOpened = false;
        }
        else
        {
            webviewObj.GetComponent<UniWebView>().ReferenceRectTransform = referenceRectTransform2;
            ServiceReportOpened = true;
        }
    }

    public void CloseEbook()
    {
        // Acts on the copy from the last OpenHTML or LoadURL, so one of them must have run.
        HtmlBackground.gameObject.SetActive(false);
        webviewObj.transform.GetComponent<UniWebView>().Hide();
        Destroy(webviewObj);
    }
}

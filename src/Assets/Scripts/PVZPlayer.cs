/*
 * Bridges the app and an AngularJS page shown in a UniWebView. It unpacks and loads the plugin
 * HTML, sends search terms into the page, and polls the page each frame for a part name the page
 * wants searched, handing that name to PartsSearch as a coroutine. The layout methods move the web
 * view between four reference rectangles, chosen by a mode number and the static side panel and
 * side menu flags. Every page call goes through angular.element(...).scope(), so the page needs a
 * scope on the element with id app.
 */
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class PVZPlayer : MonoBehaviour
{
    public UniWebView webView = new UniWebView();
    public PartsSearch PartSearchModule = new PartsSearch();
    /// <summary>
    /// Key of the page now in the web view, built from prefix, serial number and file name.
    /// OpenClosePlugin reloads the page only when this key changes.
    /// </summary>
    private string LastLoadedModel = "";
    private GameObject webViewWin;

    //Parts Search
    public GameObject Zipper;
    bool usedBefore = false;
    private bool InPVZViewer;

    public RectTransform referenceRectTransform1;
    public RectTransform referenceRectTransform2;
    public RectTransform referenceRectTransform3;
    public GameObject webViewWinPrefab;
    public RectTransform referenceRectTransformClose;

    public string CopyPlugin()
    {
        // Unzips the plugin through the Zipper object's component when Directory.Exists reports
        // nothing at this path under SavePath. The returned folder is under ReadPath, which this
        // method does not check.
        if (!Directory.Exists(Paths.SavePath + "/ptcplugin10/partsearch.html"))
        {
            Debug.Log("Not Exist");
            Zipper.transform.GetComponent<Zipper>().UnZipFile();
        }
        else
            Debug.Log("Exist");

        return (Paths.ReadPath + "/ptcplugin10/");
    }

    public void LoadPlugin(string path)
    {
    }

    public void SearchForPart(string value)
    {
        Debug.Log(value);
        // Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        // are not doubled again. For example, a"b\c becomes a\"b\\c, which fits inside the
        // double-quoted JavaScript literal below. Null becomes an empty string.
        var escapedValue = (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        // Both calls are sent one after the other without waiting, and their callbacks ignore the
        // result.
        var javaCall = "angular.element(document.getElementById(\"app\")).scope().UnifyAllPartsColor();";
        webView.EvaluateJavaScript(javaCall,
        (payload) =>
        {
        });
        javaCall = "angular.element(document.getElementById(\"app\")).scope().AssignSearchFieldAndSearch(\"" + escapedValue + "\");";
        webView.EvaluateJavaScript(javaCall,
        (payload) =>
        {
        });
    }

    public void RegisterFunction()
    {
    }

    /// <summary>
    /// Set while a poll of the page is in flight, so Update sends at most one request at a time.
    /// Each callback path clears it to allow the next poll.
    /// </summary>
    bool StopRequest = false;
    void Update()
    {
        if (!StopRequest)
        {
            StopRequest = true;
            var javaCall = "angular.element(document.getElementById(\"app\")).scope().ReturnPartNameToSearch();";
            webView.EvaluateJavaScript(javaCall, (payload) =>
            {
                var keyword = payload.data;
                // A keyword made only of spaces counts as empty, so nothing is searched and
                // polling resumes.
                if (keyword.Replace(" ", "") != "")
                {
                    // The page's pending name is cleared before searching, so the next poll does
                    // not return the same keyword and start the search again.
                    javaCall = "angular.element(document.getElementById(\"app\")).scope().ClearPartNameToSearch();";
                    webView.EvaluateJavaScript(javaCall, (payload2) =>
                    {
                        SearchInSIS(keyword);
                        StopRequest = false;
                    });
                }
                else
                    StopRequest = false;
            });
        }
    }

    public void SearchInSIS(string keyword)
    {
        Debug.Log(keyword);
        StartCoroutine(PartSearchModule.SearchInSIS2Coroutine(keyword));
    }

    public void OpenClosePlugin(bool show, string filename)
    {
        Debug.Log("here2");
        // The cache is cleared on every open and every close, not only when a new page loads.
        Caching.ClearCache();
        if (show)
        {
            var path = Paths.ReadPath + "/ptcplugin10/"+filename+".html";
            webView.ReferenceRectTransform = referenceRectTransform1;
            // Reloads only when the machine or the file has changed. Otherwise the loaded page is
            // shown again with its state kept.
            if (LastLoadedModel != MachineInfo.prefix + MachineInfo.sn + filename)
            {
                webView.Load(path);
                LastLoadedModel = MachineInfo.prefix + MachineInfo.sn + filename;
            }
            webView.Show(false);
        }
        else {
            // Any exception from hiding is swallowed, so closing does not throw to the caller.
            try
            {
                if (webView != null)
                    webView.Hide(false);
               
            }
            catch { }
        }
        
    }

    public void UpdateFrame(int mode)
    {
        try
        {
            // Modes 1 to 3 pick the matching rectangle and mode 4 picks the close rectangle. Any
            // other value leaves the frame unchanged.
            if (mode == 1)
            {
                webView.ReferenceRectTransform = referenceRectTransform1;
            }
            else if (mode == 2)
            {
                webView.ReferenceRectTransform = referenceRectTransform2;
            }
            else if (mode == 3)
            {
                webView.ReferenceRectTransform = referenceRectTransform3;
            }
            else if (mode == 4)
            {
                webView.ReferenceRectTransform = referenceRectTransformClose;
            }
        } catch { }
    }

    public void ToggleFrame(int mode)
    {
        if (webView != null)
        {
            // In mode 1 the view moves only when it is not already on rectangle 1: to rectangle 3
            // with the side panel flag set, otherwise to rectangle 2. Any other mode goes to
            // rectangle 3 with the flag set, else to rectangle 1.
            if (mode == 1)
            {
                if (SidePanelManager.SidePanelFlag && webView.ReferenceRectTransform != referenceRectTransform1)
                {
                    webView.ReferenceRectTransform = referenceRectTransform3;
                }
                else if (webView.ReferenceRectTransform != referenceRectTransform1)
                {
                    webView.ReferenceRectTransform = referenceRectTransform2;
                }
            }
            else
            {
                if (SidePanelManager.SidePanelFlag)
                {
                    webView.ReferenceRectTransform = referenceRectTransform3;
                }
                else
                {
                    webView.ReferenceRectTransform = referenceRectTransform1;
                }
            }
        }
    }

    public void WarningWithPVZViewerManagament(bool active)
    {
        
        // Active forces rectangle 1. Inactive picks rectangle 3 when both the side menu and side
        // panel flags are set, keeps the current frame when only the side menu flag is set, and
        // picks rectangle 2 when the side menu is off.
        if (active)
        {
            if (webView.ReferenceRectTransform != referenceRectTransform1)
            {
                webView.ReferenceRectTransform = referenceRectTransform1;
            }
        }
        else
        {
            if (UIManager.SideMenuStatus)
            {
                if (SidePanelManager.SidePanelFlag)
                {
                    webView.ReferenceRectTransform = referenceRectTransform3;
                }
            }
            else
            {
                webView.ReferenceRectTransform = referenceRectTransform2;
            }
        }
        
    }
}

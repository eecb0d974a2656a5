/*
 * Opens two pages in an HTMLViewer: a configuration document stored as a text asset, and a
 * troubleshooting page on a device whose IP address the user types in.
 */
using UnityEngine;
using UnityEngine.UI;
public class RemoteTroubleshoot : MonoBehaviour
{
    public GameObject webviewWin;
    public GameObject webviewWinObj;
    public TextAsset document;
    public InputField IpAddress;

    public GameObject htmlViewerWin;
    public HTMLViewer htmlViewer = new HTMLViewer();

    public void OpenConfigurationDocument()
    {
        htmlViewer.OpenHTML(document.text,
            "Wi-Fi Configuration for the Product Link PL542 System",
            "",
            "",
            "");
    }

    public void OpenRemoteServicesWebPage()
    {
        // The typed address goes into the URL as entered, over plain http.
        string url = "http://"+ IpAddress.text +"/LocalTroubleshoot/php/?connectionId=local";
        htmlViewer.LoadURL(url,
            "Remote Troubleshoot"
            );
    }

    public void DestroyWinViewer()
    {
        htmlViewerWin.SetActive(false);
        // Hides the viewer window, then destroys the separate webview object.
        Destroy(webviewWinObj);
    }
}

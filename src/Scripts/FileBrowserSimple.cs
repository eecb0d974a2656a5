/*
 * Opens a file browser for XML files, starting in a fixed reports folder that is also added as a
 * quick link, and passes the first picked path to the caller's delegate. OpenBrowser sets the
 * filters and excluded extensions, then starts the coroutine, which waits until the dialog closes.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

public class FileBrowserSimple : MonoBehaviour
{
    public delegate void SomeDelegate(string parameter);

    public void OpenBrowser(SomeDelegate theDelegate)
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Text Files", ".xml", ".xml"));
        FileBrowser.SetDefaultFilter(".xml");
        FileBrowser.SetExcludedExtensions(".lnk", ".tmp", ".zip", ".rar", ".exe");
        FileBrowser.AddQuickLink("Users", "C://Users/Public/Contoso/Electronic Technician/Product Status Reports", null);

        StartCoroutine(ShowLoadDialogCoroutine(theDelegate));
    }

    
    IEnumerator ShowLoadDialogCoroutine(SomeDelegate theDelegate)
    {
        // Several files and folders may be picked, but only Result[0] reaches the delegate. If the
        // dialog is cancelled, Success is false and the delegate is not called.
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.FilesAndFolders, true, "C://Users/Public/Contoso/Electronic Technician/Product Status Reports", null, "Load Files and Folders", "Load");
        Debug.Log((FileBrowser.Success));

        if (FileBrowser.Success)
        {
            for (int i = 0; i < FileBrowser.Result.Length; i++)
                Debug.Log(FileBrowser.Result[i]);

            theDelegate(FileBrowser.Result[0]);
        }
    }
}

/*
 * Keeps the list of images attached to a report. Each image becomes an ImageObj holding its path,
 * bytes and a cloned ImageIcon button under ImagesList. Images arrive from the gallery or camera
 * through loadImageModule, from file paths, or as a saved list that replaces the current one.
 * Clicking a button shows that image in a new UniWebView copy, with the viewer's close and remove
 * buttons rewired to it. With AutoSave on, each addition calls
 * serviceReportsManager.SaveUnguidedReport(false).
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.UI;

public class ImagesListManager : MonoBehaviour
{

    public GameObject ImagesList;
    public Button ImageIcon;

    public GameObject WebViewWindows;
    public GameObject WebViewMobile;
    public GameObject ImagesViewer;

    /// <summary>
    /// In button creation order. RemoveImage and CleanLists destroy the matching buttons, so the
    /// list and the UI stay in step.
    /// </summary>
    public List<ImageObj> ImagesBytes = new List<ImageObj>();

    public Button RemoveImageButton;
    public Button CloseImageButton;
    public GameObject LoadingPage;

    public LoadImageModule loadImageModule;

    GameObject MobileWebviewObj;

    public bool AutoSave;
    public ServiceReportsManager serviceReportsManager;


    public void LoadImage()
    {
        loadImageModule.gameObject.SetActive(true);

        // Listeners are cleared before adding, so repeated LoadImage calls leave one handler per
        // button.
        loadImageModule.FromGallary.onClick.RemoveAllListeners();
        loadImageModule.FromCamera.onClick.RemoveAllListeners();

        loadImageModule.FromGallary.onClick.AddListener(() =>
        {
            OpenBrowser();
        });

        loadImageModule.FromCamera.onClick.AddListener(() =>
        {
            OpenCamera();
        });
    }
    public void OpenBrowser()
    {
        loadImageModule.OpenGallery(gameObject);
        // The module hides right after the gallery opens. On the camera path it stays visible
        // until ReadImageFromCamera hides it.
        loadImageModule.gameObject.SetActive(false);
    }


    public void OpenCamera()
    {
        loadImageModule.OpenCamera(gameObject);
    }

    /// <summary>
    /// Both callbacks take the image as a path key and byte value, add it, and then hide the
    /// module.
    /// </summary>
    public void ReadImageFromCamera(KeyValuePair<string, byte[]> image)
    {
        ReadImagesAndAddToList(image);

        loadImageModule.gameObject.SetActive(false);
    }

    public void ReadImageFromGallery(KeyValuePair<string, byte[]> image)
    {
        ReadImagesAndAddToList(image);

        loadImageModule.gameObject.SetActive(false);
    }

    void ReadImagesAndAddToList(string[] paths)
    {
        for (int i = 0; i < paths.Length; i++)
        {
            var btn = Instantiate(ImageIcon, ImagesList.transform);
            btn.gameObject.SetActive(true);

            // Reads each file fully into memory. A missing or unreadable path throws and stops the
            // loop partway.
            var bytes = File.ReadAllBytes(paths[i]);
            // imgObj is declared inside the loop, so each button's closure captures its own image.
            ImageObj imgObj = new ImageObj(paths[i], bytes, btn.gameObject);

            ImagesBytes.Add(imgObj);

            btn.onClick.AddListener(() =>
            {
                ShowImage(imgObj);
            });
        }

        if (AutoSave)
        {
            serviceReportsManager.SaveUnguidedReport(false);
        }
    }

    public void ReadImagesAndAddToList(KeyValuePair<string, byte[]> image)
    {
            var btn = Instantiate(ImageIcon, ImagesList.transform);
            btn.gameObject.SetActive(true);

        ImageObj imgObj = new ImageObj(image.Key, image.Value, btn.gameObject);

        ImagesBytes.Add(imgObj);

        btn.onClick.AddListener(() =>
        {
            ShowImage(imgObj);
        });

        if (AutoSave)
        {
            serviceReportsManager.SaveUnguidedReport(false);
        }
    }

    public void ReadImagesAndAddToList(List<ImageObj> Images)
    {
        // Replaces rather than appends, destroying the existing buttons first.
        CleanLists();
            
        for (int i = 0; i < Images.Count; i++)
        {
            var btn = Instantiate(ImageIcon, ImagesList.transform);
            btn.gameObject.SetActive(true);

            // Reading Path throws if the file no longer exists, so every saved path must still be
            // readable. The stored Bytes are what the viewer shows.
            var bytes = File.ReadAllBytes(Images[i].Path);

            ImageObj imgObj = new ImageObj(Images[i].Path, Images[i].Bytes, btn.gameObject);
            ImagesBytes.Add(imgObj);

            btn.onClick.AddListener(() =>
            {
                ShowImage(imgObj);
            });
        }

        if (AutoSave)
        {
            serviceReportsManager.SaveUnguidedReport(false);
        }
    }

    void ShowImage(ImageObj imageObj)
    {

        var bytes = imageObj.Bytes;

        // Base64 has no spaces or quotes, so the unquoted SRC value stays a single attribute. The
        // IMG is sized to fill the view.
        String urlData = String.Format("data:image;base64,{0}", Convert.ToBase64String(bytes));

        var html = "<IMG SRC=" + urlData + " width =\"100%\" height=\"100%\" >";

        // Each call creates a new web view copy, and CloseImageViewer destroys only the one last
        // stored in MobileWebviewObj.
        MobileWebviewObj = Instantiate(WebViewMobile);
        MobileWebviewObj.SetActive(true);

        MobileWebviewObj.GetComponent<UniWebView>().LoadHTMLString(html, "");
        MobileWebviewObj.GetComponent<UniWebView>().Show();

        // Cleared and rewired on each show, so close and remove act only on the image now
        // displayed.
        CloseImageButton.onClick.RemoveAllListeners();
        CloseImageButton.onClick.AddListener(() =>
        {
            CloseImageViewer();
        });

        RemoveImageButton.onClick.RemoveAllListeners();
        RemoveImageButton.onClick.AddListener(() =>
           {
               RemoveImage(imageObj);
           })
           ;

        ImagesViewer.SetActive(true);
    }

    void RemoveImage(ImageObj imageObj)
    {
        for (int i = 0; i < ImagesBytes.Count; i++)
        {
            // The match is by reference, so only the ImageObj made for that button is removed. The
            // loop stops at the first hit.
            if(imageObj == ImagesBytes[i])
            {
                Destroy(imageObj.ButtonObj);
                ImagesBytes.RemoveAt(i);
                break;
            }
        }

        CloseImageViewer();
    }
    public void CleanLists()
    {
        for (int i = 0; i < ImagesBytes.Count; i++)
        {
            Destroy(ImagesBytes[i].ButtonObj);
        }

        ImagesBytes.Clear();
    }

    public void CloseImageViewer()
    {
        ImagesViewer.SetActive(false);

        // Needs ShowImage to have run, since it acts on the web view copy that ShowImage stored.
        MobileWebviewObj.GetComponent<UniWebView>().Hide();
        Destroy(MobileWebviewObj);

    }
}



/// <summary>
/// One attached image: its source path or key, its raw bytes, and the list button that RemoveImage
/// and CleanLists destroy.
/// </summary>
public class ImageObj
{
    public string Path;
    public byte[] Bytes;
    public GameObject ButtonObj;


    public ImageObj(string path, byte[] bytes, GameObject btn)
    {
        Path = path;
        Bytes = bytes;
        ButtonObj = btn;
    }
}

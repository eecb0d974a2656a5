/*
 * Passes image requests from the UI on to CameraManager for a given object, with 2048 as the size
 * argument. The Read methods hand the resulting name-and-bytes pair to that object's
 * ImagesListManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;

using UnityEngine.SceneManagement;
using static Login;

#pragma warning disable 0219
#pragma warning disable 0414


public class LoadImageModule : MonoBehaviour
{
    public Button FromGallary;
    public Button FromCamera;

    public FileImporter WindowsImporter;


    public CameraManager cameraManager;

    public ModelsManager modelsManager;





    /// <summary>
    /// Returns a one-element array whose element is null.
    /// </summary>
    public string[] OpenBrowser()
    {
        return new string[1];


    }

    /// <summary>
    /// Also calls HideShowPVZViewer(true) once the picture is requested.
    /// </summary>
    public void OpenCamera(GameObject obj)
    {
        cameraManager.TakePicture(2048, obj);
        modelsManager.HideShowPVZViewer(true);

    }


    public void OpenGallery(GameObject obj)
    {
        
        cameraManager.PickImageFromGallery(2048, obj);
        modelsManager.HideShowPVZViewer(true);

    }

    public void ReadImageFromCamera(KeyValuePair<string, byte[]> image, GameObject obj)
    {
        obj.transform.GetComponent<ImagesListManager>().ReadImageFromCamera(image);


    }
    public void ReadImageFromGallery(KeyValuePair<string, byte[]> image, GameObject obj)
    {
        obj.transform.GetComponent<ImagesListManager>().ReadImageFromGallery(image);

    }
}

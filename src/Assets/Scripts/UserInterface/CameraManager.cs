/*
 * Gets an image from the device camera or gallery through the NativeCamera and NativeGallery
 * plugins and passes its path and bytes, with the target GameObject, to a LoadImageModule. Camera
 * shots are copied to Image1.jpg under persistentDataPath, so each new photo overwrites the last
 * one. Gallery picks keep their own path. Both callbacks do nothing when path is null, as when the
 * user cancels.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;

public class CameraManager : MonoBehaviour
{
    string ImagePath = "";
    LoadImageModule loadImageModule = new LoadImageModule();
    public void TakePicture(int maxSize,GameObject obj)
    {
        NativeCamera.TakePicture((path) =>
        {
            if (path == null)
                return;
            byte[] bytes = System.IO.File.ReadAllBytes(path);
            Debug.Log("Image path: " + path);
            File.WriteAllBytes(Application.persistentDataPath + "/Image1.jpg", bytes);
            ImagePath = Application.persistentDataPath + "/Image1.jpg";
            var image = new KeyValuePair<string, byte[]>(ImagePath, bytes);
            loadImageModule.ReadImageFromCamera(image, obj);
        }, maxSize);
    }
    public void PickImageFromGallery(int maxSize, GameObject obj)
    {
        NativeGallery.Permission permission = NativeGallery.GetImageFromGallery((path) =>
        {
            Debug.Log("Image path: " + path);
            if (path != null)
            {
                byte[] newBytes = System.IO.File.ReadAllBytes(path);
                var image = new KeyValuePair<string, byte[]>(path, newBytes);
                loadImageModule.ReadImageFromGallery(image, obj);
            }
        }, "Select a PNG image", "image/png");

        Debug.Log("Permission result: " + permission);
    }
}

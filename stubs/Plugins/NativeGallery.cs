// Stand-in for the NativeGallery plug-in (the device's gallery): the callback gets the path that the user names with
// the player's `pick <path>` (null on `pick cancel`).
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        Engine.PendingPick = ("gallery: " + title, path => callback(path));
        return Permission.Granted;
    }
}

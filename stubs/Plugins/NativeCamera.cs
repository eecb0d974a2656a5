// Stand-in for the NativeCamera plug-in (the device's camera): the callback gets the path of the picture that the
// user names with the player's `pick <path>` (null on `pick cancel`).
using UnityEngine;

public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void CameraCallback(string path);

    public static Permission TakePicture(CameraCallback callback, int maxSize = -1)
    {
        Engine.PendingPick = ("camera: take a picture", path => callback(path));
        return Permission.Granted;
    }
}

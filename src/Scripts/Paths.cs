/*
 * Finds the app's writable directory for the running platform and keeps it, together with a
 * file-URL form of it, in static fields shared across scenes. CreatePaths must run before readers
 * such as PartsSearch.Start; PolicyChecker.Awake calls it.
 */
using UnityEngine;

public class Paths 
{
    public static string Platform="";
    public static string SavePath = "";
    public static string ReadPath = "";
    public void CreatePaths()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            string androidObb;
            // On Android the directory comes from the activity's getFilesDir through JNI; the
            // using blocks release the Java references.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                androidObb = currentActivity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getCanonicalPath");
            
            Platform = "android";
            SavePath = androidObb;
            ReadPath = "file:///" + SavePath;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Platform = "ios";
            SavePath = Application.persistentDataPath;
            ReadPath = "file://" + SavePath;
        }
        else
        {
            Platform = "win";
            SavePath = Application.persistentDataPath;
            ReadPath = "file:///" + SavePath;
        }
    }
}

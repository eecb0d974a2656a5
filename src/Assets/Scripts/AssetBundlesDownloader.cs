using System.Collections;
using UnityEngine;

// Downloads the main bundle and a machine's bundle into the AssetBundles table. Written from its callers; the
// machine bundle comes with the download job.
public class AssetBundlesDownloader : MonoBehaviour
{
    public static bool stop;
    public BlobsManager blobsManager;

    public IEnumerator GetMainBundle()
    {
        string name = "machines3_" + Paths.Platform + ".unity3d";
        foreach (Blob blob in blobsManager.GetBlobID("Bundle", new Range()))
        {
            if (blob.FileName == name)
            {
                blob.bytes = blobsManager.DownloadBlob(blob.BlobRefId);
                blobsManager.SaveBlob(blob);
            }
        }
        yield return null;
    }

    public IEnumerator GetMachineBundle()
    {
        yield break;
    }
}

/*
 * Looks up bundle blobs by file name, then downloads each match's bytes and saves it through
 * BlobsManager. GetMainBundle matches the platform's main bundle. GetMachineBundle first fills
 * MachineInfo.bundleName from MachinesIndex, then fetches that bundle. Both coroutines do all
 * their work before their single yield.
 */
using System.Collections;
using UnityEngine;

// Downloads the main bundle and a machine's bundle into the AssetBundles table.
public class AssetBundlesDownloader : MonoBehaviour
{
    /// <summary>
    /// Checked only in GetMachineBundle, once for each blob; setting it skips any matching blobs
    /// not yet downloaded.
    /// </summary>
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

    // The machine's bundle, named in the main bundle's index.xml (Col2 prefix, Col3-Col4 serial range, Col5 bundle).
    public IEnumerator GetMachineBundle()
    {
        var index = GetComponent<MachinesManagerModule>().MachinesIndex;
        // Row 0 is skipped, and an already set bundleName skips the lookup. Bounds are inclusive
        // and the first matching row wins: sn "150" matches a row with Col3 "100" and Col4 "200".
        for (int i = 1; index != null && i < index.Count && MachineInfo.bundleName == ""; i++)
        {
            if (index[i]["Col2"].ToUpper() == MachineInfo.prefix.ToUpper() && long.Parse(index[i]["Col3"]) <= long.Parse(MachineInfo.sn) && long.Parse(MachineInfo.sn) <= long.Parse(index[i]["Col4"]))
                MachineInfo.bundleName = index[i]["Col5"];
        }
        foreach (Blob blob in blobsManager.GetBlobID("Bundle", new Range()))
        {
            if (!stop && blob.FileName == MachineInfo.bundleName)
            {
                blob.bytes = blobsManager.DownloadBlob(blob.BlobRefId);
                blobsManager.SaveBlob(blob);
            }
        }
        yield return null;
    }
}

using System.Collections;
using UnityEngine;

// Downloads the main bundle and a machine's bundle into the AssetBundles table. Written from its callers; its
// behaviour comes with the main screen and download jobs.
public class AssetBundlesDownloader : MonoBehaviour
{
    public static bool stop;

    public IEnumerator GetMainBundle()
    {
        yield break;
    }

    public IEnumerator GetMachineBundle()
    {
        yield break;
    }
}

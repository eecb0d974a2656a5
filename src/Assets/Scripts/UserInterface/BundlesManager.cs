/*
 * Keeps one static list of loaded asset bundles, each paired with its name, that is shared across
 * the whole app.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

public class BundlesManager : MonoBehaviour
{
    public static List<BundleClass> AllLoadedBundles = new List<BundleClass>();
}

public class BundleClass
{
    public string Name;
    public AssetBundle Bundle;

    public BundleClass(string name, AssetBundle bundle)
    {
        Name = name;
        Bundle = bundle;
    }
}

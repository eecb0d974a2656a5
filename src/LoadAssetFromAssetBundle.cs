/*
 * Swaps the machine model used by the troubleshooting and part-search views. CreateMachines first
 * destroys the previous models and frees memory. It then unloads every registered bundle and loads
 * the current machine's bundle from bytes stored in SQLite. From that bundle it instantiates a
 * normal model and an AR model for each view into static ModelsManager fields. The new bundle is
 * registered in BundlesManager so the next call unloads it.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;




using UnityEngine.UI;





using static Login;

#pragma warning disable 0219
#pragma warning disable 0162





class LoadAssetFromAssetBundle : MonoBehaviour
{
    string savePath = "";
    string path = "";
    string platform = "";

    int version;
    AssetBundle bundle;

    public GameObject TroubleshootingManager;
    public GameObject PartsSearchManager;

    public GameObject Target;

    public AssetBundle CreateMachines()
    {
        DestroyModels();
        ExtractAndCache();
        return bundle;
    }




    void ExtractAndCache()
    {

        
        // Asset names are the machine type lowercased with spaces removed, so for example "Wheel
        // Loader" becomes "wheelloader".
        string AssetBundleName = MachineInfo.type.ToLower();
        AssetBundleName = AssetBundleName.Replace(" ", "");


        platform = Paths.Platform;

        path = Paths.ReadPath;
        savePath = Paths.SavePath;
        


        // Unload(false) frees the bundle data but keeps objects already instantiated from it.
        // Exceptions are swallowed so one failing entry does not stop the rest, and the list is
        // cleared afterwards.
        for (int i = 0; i < BundlesManager.AllLoadedBundles.Count; i++)
        {
            try
            {
                BundlesManager.AllLoadedBundles[i].Bundle.Unload(false);
            }
            catch (Exception e)
            {
                
            }
            
        }

        BundlesManager.AllLoadedBundles.Clear();

        

        var name = MachineInfo.bundleName;


        // The bundle bytes come from the AssetBundles row whose name equals
        // MachineInfo.bundleName, and FirstOrDefault yields null when no row matches.
        AssetBundles storedBundle = SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == name).FirstOrDefault();
        Debug.Log("here------1");


		bundle = AssetBundle.LoadFromMemory(storedBundle.bundle);


        
        BundlesManager.AllLoadedBundles.Add(new BundleClass(name, bundle));

        Debug.Log("Instantiate normal model");
        // Reading .asset right after LoadAssetAsync waits for the load to finish, so this acts as
        // a synchronous load.
        ModelsManager.NormalModelTroubleshooting = Instantiate(bundle.LoadAssetAsync(AssetBundleName, typeof(GameObject)).asset as GameObject);
        
        Debug.Log("Instantiate AR model");
        // The AR prefab is instantiated twice so each view gets its own AR model.
        GameObject ARobj = Instantiate(bundle.LoadAssetAsync("ImageTarget_" + AssetBundleName, typeof(GameObject)).asset as GameObject);
        GameObject ARpartSearch = Instantiate(bundle.LoadAssetAsync("ImageTarget_" + AssetBundleName, typeof(GameObject)).asset as GameObject);



        // The scene's Target object takes the prefab's position, rotation and name, and then hosts
        // both AR models.
        Target.transform.position = ARobj.transform.position;
        Target.transform.rotation = ARobj.transform.rotation;
        Target.transform.name = ARobj.transform.name;


        ModelsManager.ARModelTroubleshooting = ARobj.transform.GetChild(0).gameObject;

        ModelsManager.ARTarget = Target;

        // The part-search normal model is a clone of the troubleshooting one.
        ModelsManager.NormalModelPartSearch = Instantiate(ModelsManager.NormalModelTroubleshooting);
        ModelsManager.ARModelPartSearch = ARpartSearch.transform.GetChild(0).gameObject;

        // Both AR models are moved under Target before their prefab instances are destroyed, so
        // they survive the Destroy calls below.
        ModelsManager.ARModelTroubleshooting.transform.SetParent(ModelsManager.ARTarget.transform);
        ModelsManager.ARModelPartSearch.transform.SetParent(ModelsManager.ARTarget.transform);

        Destroy(ARobj);
        Destroy(ARpartSearch);

    }


    /// <summary>
    /// Destroys all four models, then unloads assets that are no longer referenced, runs the
    /// garbage collector and clears Unity's bundle cache. Only the two troubleshooting fields are
    /// set to null.
    /// </summary>
    public void DestroyModels()
    {
        Destroy(ModelsManager.NormalModelTroubleshooting);
        Destroy(ModelsManager.ARModelTroubleshooting);

        Destroy(ModelsManager.NormalModelPartSearch);
        Destroy(ModelsManager.ARModelPartSearch);

        ModelsManager.NormalModelTroubleshooting = null;
        ModelsManager.ARModelTroubleshooting = null;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Caching.ClearCache();

    }
}

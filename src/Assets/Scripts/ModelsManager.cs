using System.Linq;
using UnityEngine;

// Keeps the machine's loaded 3D models (normal and AR copies, for troubleshooting and for parts search) and how they
// are shown. ModelMode: 0 no model, 1 the PVZ web viewer (a Model3D_PVZ blob), 3 the
// machine's bundle (its model and troubleshooting sheets; ErrorsManager reads the sheets from Bundle).
public class ModelsManager : MonoBehaviour
{
    public static GameObject NormalModelTroubleshooting;
    public static GameObject ARModelTroubleshooting;
    public static GameObject NormalModelPartSearch;
    public static GameObject ARModelPartSearch;
    public static GameObject ARTarget;
    public static int ModelMode;
    public static bool YouAreInMainScreen = true;
    public AssetBundle Bundle;
    public PVZPlayer PVZViewer;
    public GameObject TroubleshootingModel, PartSearchModel; // the models' parents (they carry Rotation)

    public void LoadModel()
    {
        LoadAssetFromAssetBundle Loader = FindObjectOfType<LoadAssetFromAssetBundle>();
        // A non-numeric serial becomes -1, which only matches a range starting at -1 or lower.
        int sn = int.TryParse(MachineInfo.sn, out int n) ? n : -1;
        // The first matching PVZ blob wins, and PVZ takes precedence over a bundle. Ranges are
        // inclusive, and int.Parse throws on a non-numeric bound.
        Blob pvz = Login.SQLiteManager.db.Table<Blob>().Where(x => x.SNprefix == MachineInfo.prefix && x.BlobType == "Model3D_PVZ")
            .FirstOrDefault(b => int.Parse(b.SnFrom) <= sn && sn <= int.Parse(b.SnTo));
        if (pvz != null)
        {
            ModelMode = 1;
            MachineInfo.ModelSNFrom = pvz.SnFrom;
            MachineInfo.ModelSNTo = pvz.SnTo;
            // The PVZ and no-model modes both destroy any models loaded from a bundle.
            Loader.DestroyModels();
            return;
        }
        // Bundle mode needs the bundle named in MachineInfo.bundleName to be stored in
        // AssetBundles already.
        if (Login.SQLiteManager.db.Table<AssetBundles>().Where(x => x.name == MachineInfo.bundleName).FirstOrDefault() == null)
        {
            ModelMode = 0;
            Loader.DestroyModels();
            return;
        }
        ModelMode = 3;
        Bundle = Loader.CreateMachines();
        // Relies on CreateMachines having filled the static models. They are moved under the
        // parents that carry Rotation.
        NormalModelTroubleshooting.transform.SetParent(TroubleshootingModel.transform);
        NormalModelPartSearch.transform.SetParent(PartSearchModel.transform);
    }

    public void UpdateFrame(int mode)
    {
        if (ModelMode == 1)
            PVZViewer.UpdateFrame(mode);
    }

    public void HideShowPVZViewer(bool show)
    {
        if (ModelMode == 1)
            PVZViewer.OpenClosePlugin(show, "partsearch");
    }

    public void OpenClosePVZViewer(int mode)
    {
        PVZViewer.CopyPlugin();
        // Doesn't check ModelMode. The viewer opens for mode 1 or 2 and closes for any other mode.
        PVZViewer.OpenClosePlugin(mode == 1 || mode == 2, "partsearch");
    }
}

using UnityEngine;

// Keeps the machine's loaded 3D models (normal and AR copies, for troubleshooting and for parts search) and how they
// are shown. Written from its callers; its behaviour comes with the troubleshooting job.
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

    public void LoadModel()
    {
    }

    public void UpdateFrame(int mode)
    {
    }

    public void HideShowPVZViewer(bool show)
    {
    }

    public void OpenClosePVZViewer(int mode)
    {
    }
}

using UnityEngine;

// Switches the model views between 3D (1) and AR (2): the normal model under its camera, or the AR copy on the
// image target.
public class ArNormalSwitch : MonoBehaviour
{
    /// <summary>
    /// 1 while the normal model is shown, 2 while the AR copy and the image target are shown.
    /// </summary>
    public int Ar3DMode = 1;

    public void Initialize()
    {
        Ar3DMode = 1;
    }

    public void ChangeTo3D(int mode)
    {
        Ar3DMode = 1;
        Show(mode, false);
    }

    public void ChangeToAR(int mode)
    {
        Ar3DMode = 2;
        Show(mode, true);
    }

    // mode 1 troubleshooting, 2 parts search: that mode's normal or AR model is shown, the other one hidden
    void Show(int mode, bool ar)
    {
        // Any mode other than 1 picks the parts-search models. Missing models are skipped, so for
        // a mode with nothing loaded only the target is toggled.
        GameObject normal = mode == 1 ? ModelsManager.NormalModelTroubleshooting : ModelsManager.NormalModelPartSearch;
        GameObject arModel = mode == 1 ? ModelsManager.ARModelTroubleshooting : ModelsManager.ARModelPartSearch;
        if (normal != null) normal.SetActive(!ar);
        if (arModel != null) arModel.SetActive(ar);
        if (ModelsManager.ARTarget != null) ModelsManager.ARTarget.SetActive(ar);
    }
}

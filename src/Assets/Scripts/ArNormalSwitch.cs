using UnityEngine;

// Switches the model views between 3D (1) and AR (2). Written from its callers; its behaviour comes with the
// troubleshooting job.
public class ArNormalSwitch : MonoBehaviour
{
    public int Ar3DMode = 1;

    public void Initialize()
    {
    }

    public void ChangeTo3D(int mode)
    {
    }

    public void ChangeToAR(int mode)
    {
    }
}

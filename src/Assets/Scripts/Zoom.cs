using UnityEngine;

// Zooms a model camera in and out. Written from its callers; its behaviour comes with the troubleshooting job.
public class Zoom : MonoBehaviour
{
    public GameObject normalModel;
    public GameObject arModel;
    public Vector3 cameraOriginalPos;

    public void Initialize(GameObject normal, GameObject ar)
    {
        normalModel = normal;
        arModel = ar;
    }

    public void ZoomIn()
    {
    }

    public void ZoomOut()
    {
    }

    public void ResetSize()
    {
    }
}

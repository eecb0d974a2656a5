using UnityEngine;

// The marker outline that locates a part on the model. Written from its callers; its behaviour comes with the
// troubleshooting job.
public class MarkerLocations : MonoBehaviour
{
    public GameObject Outline;

    public void Initialize()
    {
    }

    public void ZoomIn()
    {
    }

    public void ZoomOut()
    {
    }
}

using UnityEngine;

// The marker outline that locates a part on the model (EditModel pans, turns and scales it while the markers page
// is open).
public class MarkerLocations : MonoBehaviour
{
    public GameObject Outline;
    const float step = 0.1f;

    public void Initialize()
    {
        Outline.transform.localScale = Vector3.one; // back to the part's size
    }

    public void ZoomIn()
    {
        // Each press scales by 10%: 1, 1.1, 1.21. ZoomOut multiplies by 0.9, so in then out gives
        // 0.99, not 1.
        Outline.transform.localScale = Outline.transform.localScale * (1 + step);
    }

    public void ZoomOut()
    {
        Outline.transform.localScale = Outline.transform.localScale * (1 - step);
    }
}

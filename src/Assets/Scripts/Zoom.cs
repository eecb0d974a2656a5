using UnityEngine;

// Zooms a model camera in and out (its field of view).
public class Zoom : MonoBehaviour
{
    public GameObject normalModel;
    public GameObject arModel;
    public Vector3 cameraOriginalPos;
    const float step = 5f, min = 15f, max = 90f; // degrees of the field of view

    public void Initialize(GameObject normal, GameObject ar)
    {
        normalModel = normal;
        arModel = ar;
        cameraOriginalPos = transform.position;
    }

    public void ZoomIn()
    {
        Camera cam = GetComponent<Camera>();
        // Clamped at 15 degrees: from 18, one zoom-in gives 15, not 13.
        cam.fieldOfView = Mathf.Max(min, cam.fieldOfView - step);
    }

    public void ZoomOut()
    {
        Camera cam = GetComponent<Camera>();
        cam.fieldOfView = Mathf.Min(max, cam.fieldOfView + step);
    }

    public void ResetSize()
    {
        // The same 60 degrees that ResetMachine sets directly.
        GetComponent<Camera>().fieldOfView = 60;
        transform.position = cameraOriginalPos;
    }
}

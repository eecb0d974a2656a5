using UnityEngine;

// Slides the page it holds into view: the panel is shown at x = 0. Written from its caller (PartSearch3D.SimulateSearch,
// which moves the parts search page's parent after starting a search).
public class Move : MonoBehaviour
{
    public void move()
    {
        gameObject.SetActive(true);
        transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
    }
}

using UnityEngine;

// Slides the page it holds into view: the panel is shown at x = 0.
public class Move : MonoBehaviour
{
    public void move()
    {
        gameObject.SetActive(true);
        // Only x is reset, so the page keeps its own height and depth.
        transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
    }
}

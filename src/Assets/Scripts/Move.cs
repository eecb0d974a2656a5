using UnityEngine;

// Slides a page into view. Written from its caller; its behaviour comes with the parts-search job.
public class Move : MonoBehaviour
{
    public void move()
    {
    }
}

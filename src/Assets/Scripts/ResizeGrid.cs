using UnityEngine;
using UnityEngine.UI;


public class ResizeGrid : MonoBehaviour
{
    public float width;
    
    // Start is called before the first frame update
    void Start()
    {
        // Cells become squares of half the rect width, applied only under 300. Example: width 400
        // gives 200×200 cells; width 800 keeps the existing size.
        width = gameObject.GetComponent<RectTransform>().rect.width;
        Vector2 v = new Vector2(width/2, width/2);
        if(v.x < 300)
        {
            gameObject.GetComponent<GridLayoutGroup>().cellSize = v;
        }
    }
}

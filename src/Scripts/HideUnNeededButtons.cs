/*
 * Every frame, shows each Grid child except the first only while it sits above the lower marker
 * minus 10 units. With lower at y 100, a child at y 95 stays visible and one at y 89 is hidden.
 * Reset moves Grid back to y 0 and z 0 and keeps its x.
 */
using UnityEngine;

public class HideUnNeededButtons : MonoBehaviour
{
    public GameObject Grid;
    public GameObject lower;



    // Update is called once per frame
    void Update()
    {
            HideShow();
    }

    public void HideShow()
    {
        for (int i = 1; i < Grid.transform.childCount; i++)
        {

            if (Grid.transform.GetChild(i).transform.position.y > lower.transform.position.y - 10)
                Grid.transform.GetChild(i).gameObject.SetActive(true);
            else
                Grid.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    public void Reset()
    {
        Grid.transform.position = new Vector3(Grid.transform.position.x, 0, 0);
    }
}

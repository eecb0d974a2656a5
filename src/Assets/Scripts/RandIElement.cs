/*
 * Forwards a changeColor request to the RandIModule component on the manager object.
 */
using UnityEngine;

public class RandIElement : MonoBehaviour
{
    public GameObject manager;

    public void changeColor()
    {
        manager.transform.GetComponent<RandIModule>().changeColor();
    }
}

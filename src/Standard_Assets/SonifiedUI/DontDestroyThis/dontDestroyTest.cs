using UnityEngine;

public class dontDestroyTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Keeps this object alive when a new scene loads.
        DontDestroyOnLoad(transform.gameObject);
    }
}

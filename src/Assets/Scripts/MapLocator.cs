using UnityEngine;

// Tells whether the current machine has location information for the map. Written from its caller; its behaviour
// comes with the main screen job.
public class MapLocator : MonoBehaviour
{
    public bool DoesTheMachineHasLocationInfo()
    {
        return false;
    }
}

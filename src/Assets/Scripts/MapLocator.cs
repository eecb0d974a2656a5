using UnityEngine;

// Tells whether the current machine has location information for the map. Nothing in the project gives a
// machine's location (no server call for it, no location on Machine or MachineInfo), so none has.
public class MapLocator : MonoBehaviour
{
    /// <summary>
    /// Always false, so every machine is treated as having no location.
    /// </summary>
    public bool DoesTheMachineHasLocationInfo()
    {
        return false;
    }
}

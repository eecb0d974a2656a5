using UnityEngine;

// Shows a short message in the notification bar. Written from its caller; its behaviour comes with the ECM reports job.
public class NotificationBarManager : MonoBehaviour
{
    public void ShowNotification(string message)
    {
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Shows a short message in the notification bar (the Text of its first child) for a few seconds.
public class NotificationBarManager : MonoBehaviour
{
    public void ShowNotification(string message)
    {
        // Cancels a pending hide, so a new message stays up for its full three seconds instead of
        // vanishing early.
        StopAllCoroutines();
        StartCoroutine(ShowFor(message, 3));
    }

    IEnumerator ShowFor(string message, float seconds)
    {
        Transform bar = transform.GetChild(0);
        bar.GetComponent<Text>().text = message;
        bar.gameObject.SetActive(true);
        yield return new WaitForSeconds(seconds);
        bar.gameObject.SetActive(false);
    }
}

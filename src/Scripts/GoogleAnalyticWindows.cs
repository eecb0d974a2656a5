/*
 * Coroutine that waits one frame and does nothing with the given uri.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticWindows : MonoBehaviour
{
    public IEnumerator GetRequestForWindows(string uri)
    {
        yield return null;
    }
}

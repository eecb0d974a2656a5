/*
 * Starts GET and form POST requests through Unity's WWW, returning the request at once while a
 * coroutine waits for it and then calls onComplete.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WebRequestsHandler : MonoBehaviour
{
    string results;

    public WWW GET(string url, System.Action onComplete, Dictionary<string, string> headers)
    {
        WWW www = new WWW(url, null, headers);
        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }

    public WWW POST(string url, Dictionary<string, string> post, System.Action onComplete)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> post_arg in post)
        {
            form.AddField(post_arg.Key, post_arg.Value);
        }
        WWW www = new WWW(url, form);

        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }
    /// <summary>
    /// Calls onComplete with no arguments whether or not the request failed, so callers read the
    /// returned WWW's error; onComplete must not be null.
    /// </summary>
    private IEnumerator WaitForRequest(WWW www, System.Action onComplete)
    {
        yield return www;

        // check for errors
        if (www.error == null)
        {
            results = www.text;
        }
        else
        {
            Debug.Log(www.error);
        }
        onComplete();
    }

}

/*
 * Sends a feedback message from a form to the backend as JSON in an authenticated POST and shows
 * progress in a status label. Send checks connectivity and the session token, refreshing it once
 * if needed. SendingProccess then builds the message, and POST starts a coroutine that waits for
 * the reply.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ContactUs : MonoBehaviour
{

    public Text subject;
    public Text message;
    public Text status;
    public Text email;

    public MachinesManagerModule MachinesManager = new MachinesManagerModule();
    /// <summary>
    /// Order of checks: with no network it stops at once; a valid token sends; otherwise one
    /// refresh is tried, and only when that also fails is the user asked to log in again.
    /// </summary>
    public void Send()
    {




        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            status.text = "No Internet Connection";
            return;
        }
        if (MachinesManager.CheckIfTokenValid())
        {
            SendingProccess();
            return;
        }
        Debug.Log("try to refresh it");
        if (MachinesManager.RefreshToken())
        {
            Debug.Log("token been refreshed");
            SendingProccess();
            return;
        }
        status.text = "Session expired please re-login";
    }

    private void SendingProccess()
    {


        status.text = "Sending...Please Wait";

        Message message = new Message();
        message.subject = subject.text;
        // An empty subject is replaced by a default.
        if (message.subject == "")
        {
            message.subject = "Ticket";
        }
        // The email and message text are HTML-encoded so characters such as < or & show up as text
        // inside the HTML body.
        message.htmlbody  = " <body><br>From:" + System.Net.WebUtility.HtmlEncode(email.text) + "</br><br></br>" + System.Net.WebUtility.HtmlEncode(this.message.text) + "</body>";
        string msg = JsonUtility.ToJson(message);
        byte[] body = Encoding.UTF8.GetBytes(msg);
        Debug.Log(message.htmlbody);

        string url = APIDomains.BackEndDomain + "/api/v1/generic/feedback";
        Dictionary<string, string> headers = new Dictionary<string, string>();
        // Token.UserToken is read at send time, so a token refreshed in Send is used here.
        headers["Authorization"] = "Bearer " + Token.UserToken;
        headers["Content-Type"] = "application/json";
        POST(url, body, headers);



    }

    public WWW POST(string url, byte[] body, Dictionary<string, string> headers)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> header in headers)
        {
            form.AddField(header.Key, header.Value);
        }
        // Giving WWW a body makes it send a POST with the given headers.
        WWW www = new WWW(url, body, headers);
        StartCoroutine(WaitForRequest(www));
        return www;
    }

    IEnumerator WaitForRequest(WWW www)
    {
        // Yielding the WWW resumes once the request completes; error is null on success.
        yield return www;
        Debug.Log(www.text);
        // check for errors
        if (www.error == null)
        {
            Debug.Log(www.text);
            string result = www.text;
            status.text = "Sent to technician@support.example Thank you !";
            // On success the form is cleared and the panel hides after one second; on failure the
            // input is kept so the user can retry.
            subject.text = "";
            message.text = "";
            yield return new WaitForSeconds(1);
            transform.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log(www.error);
            status.text = "Not sent, please try again";
        }
    }










}
/// <summary>
/// Request payload serialized by JsonUtility, so the field names become the JSON keys.
/// </summary>
[System.Serializable]
public class Message
{
    public string subject;
    public string plaintextbody;
    public string htmlbody;
}

/*
 * Signs a user in through an OAuth authorization-code flow shown in a UniWebView, then admits or
 * rejects them. On each page start, the code records the SSO cookie and looks for a code and state
 * in the URL. A matching state leads to a token request, then a profile request whose claims fill
 * the static fields, then a backend validation. A validated user is stopped, sent to the update
 * page, or has their tokens and profile saved to SQLite and files before the main scene loads. A
 * rejected user sees a message, the web view is cleared, and the Login scene loads.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
 

public class Token : MonoBehaviour
{
    public static string cookies = "";
    public static string cwsUser = "";
    public static string catRecID = "";
    public static string catAflCode = "";
    public static string dealerCode = "";
    public static string catOrgDealerCode = "";
    public static string UserToken = "";
    public static string RefreshUserToken = "";
       public GameObject UniWeb;
    public GameObject UniWebWin;
    public GameObject NotAuthorizedUserMsg;

    private WWW x;
    private WWW y;
    private WWW z;
    private string clientCertPath = "";
    private X509Certificate2 adminClient;
    public BlobsManager blobManager = new BlobsManager();
    public string client_ID;
    /// <summary>
    /// This path is appended to Login.LoginDomain when StartWebview loads the web view.
    /// </summary>
    public static string url = "/as/authorization.oauth2?client_id=YOUR_CLIENT_ID&response_type=code&pfidpadapterid=OAuthAdapterCCDS&scope=openid%20profile&state=[anti-forgery-token]&redirect-uri=x-field-technician://oauth2/authorize', '_blank', 'clearcache=yes,clearsessioncache=yes'";
    public UpdateApp AppUpdater = new UpdateApp();
    private bool GotCode;
    public void StartWebview()
    {
        UserPreferences.logout = true;
        string LoginUrl = Login.LoginDomain + url;
        
        // Each page start reads the SSO cookie for the login domain and passes the URL to
        // cleanThCode.
        UniWeb.GetComponent<UniWebView>().OnPageStarted += (view, pageUrl) => { cookies = UniWebView.GetCookie(Login.LoginDomain, "SSOCookie"); cleanThCode(pageUrl); };
        UniWeb.GetComponent<UniWebView>().Load(LoginUrl, false);
        UniWeb.GetComponent<UniWebView>().Show(false, UniWebViewTransitionEdge.None, 0.4f);
        
    }

    public void DestroyWebViews()
    {
        Destroy(UniWeb);
        Destroy(UniWebWin);

    }

  

    /// <summary>
    /// Takes the code as the text between the first code= and the last &amp;, and the state as
    /// everything after state=. Example: ?code=abc&amp;state=xyz gives abc and xyz. A page whose
    /// last &amp; comes before the code's start is ignored. Without code=, IndexOf gives -1, so i1
    /// is 4.
    /// </summary>
    public void cleanThCode(string urlToUse)
    {
        string code = "";
        GotCode = true;

        string AntiForgeryToken = "";

        int i1 = urlToUse.IndexOf("code=") + "code=".Length;
        int i2 = urlToUse.LastIndexOf("&");
        if (i2 < i1)
            return;
        code = urlToUse.Substring(i1, i2 - i1);




        int i3 = urlToUse.IndexOf("state=") + "state=".Length;
        int LenghtOfurl = urlToUse.Length;
        AntiForgeryToken = urlToUse.Substring(i3, LenghtOfurl - i3);


        Exchange(code, AntiForgeryToken);

        

    }

    /// <summary>
    /// Only a state equal to UniWebView.AntiForgeryToken continues; any other state requests no
    /// token. The authorization-code grant posts client_ID, the code and the redirect URI.
    /// </summary>
    void Exchange(string code, string AntiForgeryToken)
    {
        string CorrectAntiForgery = "";
        CorrectAntiForgery = UniWebView.AntiForgeryToken;
        if (AntiForgeryToken == CorrectAntiForgery)
        {
            Dictionary<string, string> post = new Dictionary<string, string>();

            post["client_id"] = client_ID;
            post["code"] = code;
            post["redirect_uri"] = "x-field-technician://oauth2/authorize";
            post["grant_type"] = "authorization_code";

            string postUri = (Login.LoginDomain + "/as/token.oauth2");

            // GetTheTokken reads y, so it relies on the callback running only after POST has
            // returned and y has been assigned.
            y = GetComponent<WebRequestsHandler>().POST(postUri, post, GetTheTokken);


        }
        
    }

  

    /// <summary>
    /// Stores the access and refresh tokens from the reply, then uses the access token for the
    /// profile request.
    /// </summary>
    void GetTheTokken()
    {
        

        JSONNode srt = JSON.Parse(y.text);

        UserToken = (string)srt["access_token"];
        RefreshUserToken = (string)srt["refresh_token"];

        GetProfileInfo(UserToken);
    }

    void GetProfileInfo(string tokken)
    {
        WWWForm wForm = new WWWForm();
        Dictionary<string, string> header = new Dictionary<string, string>();
        var login_data = wForm.data;
        header["Authorization"] = "Bearer "+ tokken;

        string profileUrl = (Login.LoginDomain + "/idp/userinfo.openid");

    z = GetComponent<WebRequestsHandler>().GET(profileUrl, AccessOrNot, header);
    }
   
    /// <summary>
    /// The profile values must be stored before ValidateUser starts, because a successful
    /// validation writes them to disk.
    /// </summary>
    void AccessOrNot()
    {
        

        GetUserName(z.text);


       
        

        StartCoroutine(ValidateUser());
    }

    void GetUserName(string data)
    {

        Debug.Log(data);
        

        JSONNode srt = JSON.Parse(data);

        cwsUser = (string)srt["catloginid"];
         catRecID = (string)srt["catrecid"];
         catAflCode = (string)srt["catafltncode"];
         catOrgDealerCode = (string)srt["catafltnorgcode"];
         dealerCode = (string)srt["cattoplevelorgcode"];

        // A missing or empty dealer code falls back to a fixed default.
        if(dealerCode == ""||dealerCode == null||dealerCode == null)
        {
            dealerCode = "CAT";
        }




    }


    /// <summary>
    /// Returns true unless the installed version is newer than or the same as the server version.
    /// Equal strings return false at once; otherwise System.Version compares component by
    /// component, so 1.2.0 against 1.10.0 needs an update. Installed 1.2 against 1.2.0 ranks lower
    /// and also returns true. A string that Version cannot parse throws.
    /// </summary>
    bool DoYouNeedToUpdate(string oldVersion,string newVersion)
    {
        Debug.Log("current=" + oldVersion);

        Debug.Log("new=" + newVersion);
        if (oldVersion == newVersion)
        {
            return false;
        }
        else
        {
            Version installedVersion = new Version(oldVersion);
            Version serverVersion = new Version(newVersion);

            if (installedVersion.CompareTo(serverVersion) > 0)
            {
                return false;
            }
            else
            {
                return true;

            }


        }




    }
    /// <summary>
    /// Counts the user as allowed only when the request has no error and the body, in lower case,
    /// is exactly true.
    /// </summary>
    IEnumerator ValidateUser() 
    {

        string ValidateUserUrl = (APIDomains.BackEndDomain + "/api/v1/generic/validateuser");

        Dictionary<string, string> headers = new Dictionary<string, string>();

        headers["Authorization"] = ("Bearer "+ UserToken);

        WWW www = new WWW(ValidateUserUrl, null, headers);
        yield return www;
        Debug.Log(www.text);
        if (www.error == null && www.text.ToLower() == "true")
        {
            if (www.text.ToLower() == "true")
            {

                AppSettings ApplicationSettings = blobManager.GetAppSettings("App_Settings_Text");
                // The stop flag quits before the version check and before anything is saved.
                if (ApplicationSettings.stopApp == true)
                {
                    Application.Quit();
                }
                else
                {

                    string versionOnServer = ApplicationSettings.version;
                    string versionInstalled = Application.version;

                    if (DoYouNeedToUpdate(versionInstalled, versionOnServer) == true)
                    {
                        Debug.Log("You Should Update Your App");
                        AppUpdater.ShowUpdatePage();



                    }
                    else
                    {

                        // The lastlogin directory must exist before the files below are written.
                        if (!Directory.Exists(Paths.SavePath + "/lastlogin"))
                        {
                            Directory.CreateDirectory(Paths.SavePath + "/lastlogin");

                        }



                        #region testbyDB
                        // Saves the user, both tokens and the cookie through the SQLite manager
                        // after CreateLoadDB.
                        Tokens TokenObj = new Tokens();
                        TokenObj.CWSuser = cwsUser;
                        TokenObj.token = UserToken;
                        TokenObj.refreshToken = RefreshUserToken;
                        TokenObj.cookies = cookies;
                        Login.SQLiteManager.CreateLoadDB();
                        Login.SQLiteManager.InsertUpdate(TokenObj);
                        #endregion

                        File.WriteAllText(Paths.SavePath + "/lastlogin/user", cwsUser);
                        File.WriteAllText(Paths.SavePath + "/lastlogin/time", DateTime.Now.ToString());

                        // Any login domain containing qa is recorded as QA; all others are
                        // recorded as Prod.
                        if (Login.LoginDomain.Contains("qa"))
                        {

                            File.WriteAllText(Paths.SavePath + "/lastlogin/environment", "QA");

                        }
                        else
                        {
                            File.WriteAllText(Paths.SavePath + "/lastlogin/environment", "Prod");
                        }

                        File.WriteAllText(Paths.SavePath + "/lastlogin/catrecid", catRecID);
                        File.WriteAllText(Paths.SavePath + "/lastlogin/catorgcode", catOrgDealerCode);
                        File.WriteAllText(Paths.SavePath + "/lastlogin/catAflcode", catAflCode);
                        File.WriteAllText(Paths.SavePath + "/lastlogin/dealercode", dealerCode);
                        File.WriteAllText(Paths.SavePath + "/lastlogin/CDS", " ");


                        // Set only after every file is written, just before the main scene loads.
                        Login.KeysStillGood = true;

                        Application.LoadLevel("main");

                    }
                }

            }

        }

        else
        {

            // A rejected user or a failed request shows the message, clears the web view's cache
            // and cookies, destroys it, and reloads the Login scene.
            Debug.Log(www.error);
            NotAuthorizedUserMsg.SetActive(true);
            UniWeb.transform.GetComponent<UniWebView>().CleanCache();
            UniWeb.transform.GetComponent<UniWebView>().ClearCookies();
            Destroy(UniWeb);
          
                
                Application.LoadLevel("Login");

        }

    }

    /// <summary>
    /// Accepts a certificate only when validation reports no policy errors.
    /// </summary>
    private static bool TrustCertificate(System.Object sender, X509Certificate x509Certificate, X509Chain x509Chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }


    /// <summary>
    /// Returns the WWW at once. onComplete runs later, only on success, and reads the result from
    /// that returned object.
    /// </summary>
    public WWW GET(string url, Action onComplete, Dictionary<string, string> headers)
    {
        WWW request = new WWW(url, null, headers);

        StartCoroutine(WaitForRequest(request, onComplete));

        return request;
    }



    /// <summary>
    /// Sends each pair as a form field. Completion works the same way as in GET.
    /// </summary>
    public WWW POST(string url, Dictionary<string, string> post, Action onComplete)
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
    /// Errors are only logged and onComplete never runs, so a failed step ends its chain.
    /// </summary>
    private IEnumerator WaitForRequest(WWW www, Action onComplete)
    {
        yield return www;

        if (www.error == null)
        {
            onComplete();
        }
        else
        {
            Debug.Log(www.error);
        }
    }



    public void QuitTheApp()
    {
        Application.Quit();
    }


}

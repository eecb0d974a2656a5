/*
 * Decides at startup how the user gets signed in, from the network state and a cached last login.
 * Start picks the Production or QA endpoints, prepares the save folders and then calls
 * CheckTheConnection. That method reads the lastlogin files under Paths.SavePath and the cached
 * Tokens row from the SQLCipher database, copies them into the static Token fields, and then
 * either loads the "main" scene or opens the login web view. Offline, a missing file, an expired
 * login or a missing token row leaves the no-internet message showing. Update keeps polling
 * reachability, and the remaining methods check or refresh tokens and cookies with blocking web
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Login : MonoBehaviour
{
    /// <summary>
    /// One static database manager shared by every Login instance; CreateLoadDB must run before db
    /// is queried.
    /// </summary>
    public static SQLCipherManager SQLiteManager = new SQLCipherManager();
    public GameObject NoInternetMSG;
    public DateTime LoginTime;
    /// <summary>
    /// Production takes precedence over QA when both are ticked; with neither ticked, Start leaves
    /// LoginDomain and the APIDomains values as they already were.
    /// </summary>
    public bool Production;
    public bool QA;
    /// <summary>
    /// Static so the chosen mode outlives this scene when "main" is loaded.
    /// </summary>
    public static bool OfflineMode = false;
    public static bool KeysStillGood = false;
    Tokens UsersTokens = new Tokens();
    /// <summary>
    /// Static because RefreshToken builds its OAuth URL from it, and CheckTheConnection tests it
    /// for "qa" to detect an environment switch.
    /// </summary>
    public static string LoginDomain;
    Paths paths = new Paths();

    // Start is called before the first frame update
    void Start()
    {
        if (Production)
        {
            LoginDomain = "https://login.example";
            APIDomains.BackEndDomain = "https://backend.example";
            APIDomains.CDSDomain = "https://cds-api.example";
            APIDomains.SISFilesDomain = "https://sis-files.example";
            APIDomains.SISAPIsDomain = "https://sis-api.example";
            APIDomains.DevcatcomDomain = "https://services.example";
        }
        else if (QA)
        {
            LoginDomain = "https://login-qa.example";
            APIDomains.BackEndDomain = "https://backend-qa.example";
            APIDomains.CDSDomain = "https://cds-api-qa.example";
            APIDomains.SISFilesDomain = "https://sis-files-qa.example";
            APIDomains.SISAPIsDomain = "https://sis-api-qa.example";
            APIDomains.DevcatcomDomain = "https://services-qa.example";
        }
        // Runs before CheckTheConnection, which reads and deletes files under Paths.SavePath.
        paths.CreatePaths();
        CheckTheConnection();
    }

    /// <summary>
    /// Time.time of the last reachability poll, used to limit polling to one check every three
    /// seconds.
    /// </summary>
    private float lastCheckTime = 0f;

    void Update()
    {
        // Example: with lastCheckTime 3.1, the next check runs once Time.time passes 6.1.
        if (lastCheckTime + 3f < Time.time)
        {
            lastCheckTime = Time.time;
            if (CheckForInternetConnection() == false)
            {
                NoInternetMSG.SetActive(true);

                try
                {
                    // Token is looked up on this same GameObject; any exception is swallowed, so a
                    // missing component or a missing web view leaves only the message shown.
                    transform.GetComponent<Token>().DestroyWebViews();
                }
                catch (Exception)
                {
                    //No Webviews were on the screen
                }
            }
        }
    }

    /// <summary>
    /// Only reports whether the device has a network route (Unity's internetReachability); it sends
    /// no request.
    /// </summary>
    public static bool CheckForInternetConnection()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void CheckTheConnection()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            //See if there are any saved login settings
            OfflineMode = true;
            KeysStillGood = false;

            // All six lastlogin files must exist to try an offline login; catAflcode is read below
            // but not part of this check.
            if (!System.IO.File.Exists(Paths.SavePath + "/lastlogin/CDS") || !System.IO.File.Exists(Paths.SavePath + "/lastlogin/user") || !System.IO.File.Exists(Paths.SavePath + "/lastlogin/time") || !System.IO.File.Exists(Paths.SavePath + "/lastlogin/catrecid") || !System.IO.File.Exists(Paths.SavePath + "/lastlogin/catorgcode") || !System.IO.File.Exists(Paths.SavePath + "/lastlogin/dealercode"))
            {
                NoInternetMSG.SetActive(true);
                return;
            }

            LoginTime = Convert.ToDateTime(System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/time"));
            bool LoginExpired = false;
            TimeSpan TokenlastLogin = DateTime.Now - LoginTime;
            // A login older than 30 days is refused; for example, 30 days and 2 hours gives
            // TotalDays 30.08, which is over the limit.
            if (TokenlastLogin.TotalDays > 30)
            {
                LoginExpired = true;
            }

            if (LoginExpired)
            {
                NoInternetMSG.SetActive(true);
                return;
            }

            Token.cwsUser = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/user");
            Token.catRecID = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catrecid");
            Token.catOrgDealerCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catorgcode");
            Token.catAflCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catAflcode");
            Token.dealerCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/dealercode");
            Debug.Log(Token.dealerCode);

            SQLiteManager.CreateLoadDB();

            // The cached tokens are keyed by the CWS user read from the lastlogin/user file.
            if (SQLiteManager.db.Table<Tokens>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault() == null)
            {
                //No cached Token found
                NoInternetMSG.SetActive(true);
                return;
            }

            UsersTokens = SQLiteManager.db.Table<Tokens>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault();

            Token.UserToken = UsersTokens.token;
            Token.RefreshUserToken = UsersTokens.refreshToken;
            Token.cookies = UsersTokens.cookies;

            // Offline mode loads "main" with the stored tokens as they are, without checking them
            // against a server.
            SceneManager.LoadScene("main");
        }
        else
        {
            OfflineMode = false;
            bool LoginDomainChanged = false;
            if (System.IO.File.Exists(Paths.SavePath + "/lastlogin/environment"))
            {
                string lastEnvironment = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/environment");
                // The saved environment must match the domain picked in Start: a QA domain
                // (containing "qa") after "Prod", or a non-QA domain after "QA", counts as a
                // change and forces a fresh login.
                if ((LoginDomain.Contains("qa") && lastEnvironment == "Prod") ||
                    (!LoginDomain.Contains("qa") && lastEnvironment == "QA"))
                {
                    LoginDomainChanged = true;
                }
            }
            else
            {
                // With no environment file saved, logout is flagged, a fresh web view login is
                // forced, and the developerMode folder is removed after its "active" file.
                UserPreferences.logout = true;
                LoginDomainChanged = true;
                
                Debug.Log("here");
                if (System.IO.Directory.Exists(Paths.SavePath + "/developerMode"))
                {
                    System.IO.File.Delete(Paths.SavePath + "/developerMode/active");
                    System.IO.Directory.Delete(Paths.SavePath + "/developerMode");
                }
            }

            // Any environment change or missing lastlogin file sends the user to the web view
            // instead of reusing the saved login.
            if (LoginDomainChanged ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/CDS") ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/user") ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/time") ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/catrecid") ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/catorgcode") ||
                !System.IO.File.Exists(Paths.SavePath + "/lastlogin/dealercode"))
            {
                //No Login saved, open Login Webview
                transform.GetComponent<Token>().StartWebview();
                return;
            }

            Token.cwsUser = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/user");
            Token.catRecID = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catrecid");
            Token.catOrgDealerCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catorgcode");
            Token.catAflCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/catAflcode");
            Token.dealerCode = System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/dealercode");
            Debug.Log(Token.dealerCode);
            // The saved login time must parse with Convert.ToDateTime, or this call throws.
            LoginTime = Convert.ToDateTime(System.IO.File.ReadAllText(Paths.SavePath + "/lastlogin/time"));

            SQLiteManager.CreateLoadDB();
            bool LoginIsExpired = false;
            TimeSpan lastLogin = DateTime.Now - LoginTime;
            if (lastLogin.TotalDays > 30)
            {
                LoginIsExpired = true;
            }

            // The same 30-day limit as offline: an older login opens the web view instead of
            // loading "main".
            if (LoginIsExpired)
            {
                //Login is expired, open Login Webview
                transform.GetComponent<Token>().StartWebview();
                return;
            }

            if (SQLiteManager.db.Table<Tokens>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault() != null)
            {
                KeysStillGood = false;
                UsersTokens = SQLiteManager.db.Table<Tokens>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault();

                Token.UserToken = UsersTokens.token;
                Token.RefreshUserToken = UsersTokens.refreshToken;
                Token.cookies = UsersTokens.cookies;

                // The cached tokens are used as stored; they are not validated or refreshed before
                // "main" loads.
                SceneManager.LoadScene("main");
            }
            else
            {
                transform.GetComponent<Token>().StartWebview();
            }
        }
    }

    /// <summary>
    /// Loads the cached tokens for the current user, then passes if the access token and SSO cookie
    /// are both accepted; otherwise it tries a refresh and checks the cookie again.
    /// </summary>
    bool CheckIfTokenCookiesNotExpired()
    {
        UsersTokens = SQLiteManager.db.Table<Tokens>().Where(x => x.CWSuser == Token.cwsUser).FirstOrDefault();
        Token.UserToken = UsersTokens.token;
        Token.RefreshUserToken = UsersTokens.refreshToken;
        Token.cookies = UsersTokens.cookies;
        if (CheckIfTokenValid() && CheckCookies())
        {
            return true;
        }
        else if (RefreshToken() && CheckCookies())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the validate endpoint answers with no error and a body equal to
    /// "true" in any case; any error or other body gives false.
    /// </summary>
    public bool CheckIfTokenValid()
    {
        string url = APIDomains.BackEndDomain + "/api/v1/generic/validateuser";
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + Token.UserToken;
        //Sets up the WWW object
        WWW www = new WWW(url, null, headers);

        //Waits for the WWW object to load the URL
        do
        {
        } while (!www.isDone);
        // The do/while spins on isDone, so this call blocks the calling thread until the request
        // finishes.
        Debug.Log(www.text);
        if (www.error == null)
        {
            if (www.text.ToLower() == "true")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    public bool RefreshToken()
    {
        //Sets up the headers to use for the REST call
        Dictionary<string, string> headers = new Dictionary<string, string>();
        // The token endpoint takes a form-encoded body, so the refresh token is sent as a form
        // field.
        headers["Content-Type"] = "application/x-www-form-urlencoded";

        //Sets up the URL for the REST call
        string url = LoginDomain + "/as/token.oauth2";

        //Sets the body of the REST call
        byte[] bodyRaw = Encoding.UTF8.GetBytes("grant_type=refresh_token&refresh_token=" + Token.RefreshUserToken + "&scope=openid%20profile");

        //Sets up the WWW object
        WWW www = new WWW(url, bodyRaw, headers);

        //Waits for the WWW object to load the URL
        do
        {
        } while (!www.isDone);

        //Checks for any errors
        if (www.error == null)
        {
            // A successful response replaces both the access and the refresh token in the static
            // Token fields.
            JSONNode jsonNode = JSON.Parse(www.text);

            Token.UserToken = (string)jsonNode["access_token"];
            Token.RefreshUserToken = (string)jsonNode["refresh_token"];

            // The current cookies are stored unchanged next to the new tokens for the same CWS
            // user.
            Tokens newTokens = new Tokens();
            newTokens.CWSuser = Token.cwsUser;
            newTokens.token = Token.UserToken;
            newTokens.refreshToken = Token.RefreshUserToken;
            newTokens.cookies = Token.cookies;

            SQLiteManager.InsertUpdate(newTokens);
            return true;
        }

        Debug.Log("error " + www.error);
        return false;
    }

    public void CloseApp()
    {
        Application.Quit();
    }

    /// <summary>
    /// The SSO cookie counts as valid when an image request on the SIS files host, sent with it,
    /// finishes with no error; a null cookie fails without any request.
    /// </summary>
    public bool CheckCookies()
    {
        if (Token.cookies == null)
        {
            return false;
        }

        string url = APIDomains.SISFilesDomain + "/sisfiles/sisweb/images/warn.gif";

        //Sets up the headers to use for the REST call
        Dictionary<string, string> headers = new Dictionary<string, string>();

        headers["Cookie"] = "SSOCookie=" + Token.cookies;

        //Sets up the WWW object
        WWW www = new WWW(url, null, headers);

        //Waits for the WWW object to load the URL
        do
        {
        } while (!www.isDone);

        //Checks for any errors
        if (www.error == null)
        {
            return true;
        }

        Debug.Log("error " + www.error);
        return false;
    }
}

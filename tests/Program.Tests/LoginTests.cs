using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Each value of the last login is kept in its own file under lastlogin.
    /// </summary>
    static string LastLogin(string data, string file) { return File.ReadAllText(Path.Combine(data, "lastlogin", file)); }

    [Fact]
    public void FirstSignInSavesTheLoginAndOpensMain()
    {
        using (var host = TestHost.AtLogin())
        {
            Assert.Equal("main", Engine.ActiveScene);
            Assert.Null(Debug.LastException);
            Assert.Equal("tech1", LastLogin(host.DataDir, "user"));
            Assert.Equal("Prod", LastLogin(host.DataDir, "environment"));
            Assert.Equal("CR0000101", LastLogin(host.DataDir, "catrecid"));
            Assert.Equal("D140-01", LastLogin(host.DataDir, "catorgcode"));
            Assert.Equal("D140", LastLogin(host.DataDir, "catAflcode"));
            Assert.Equal("D140", LastLogin(host.DataDir, "dealercode"));
            // The saved time parses with Convert.ToDateTime and must be from this run.
            Assert.True((DateTime.Now - Convert.ToDateTime(LastLogin(host.DataDir, "time"))).TotalMinutes < 5);
            Assert.True(File.Exists(Path.Combine(host.DataDir, "lastlogin", "CDS")));
            var row = Login.SQLiteManager.db.Table<Tokens>().Where(t => t.CWSuser == "tech1").FirstOrDefault();
            Assert.Equal(Token.UserToken, row.token);
            // This value is the row's cookies, not the current token, which is checked separately.
            Assert.NotEqual("", row.cookies); // the sign-in's session cookie, which SIS files are fetched with
            Assert.True(Login.KeysStillGood);
        }
    }

    [Fact]
    public void ANewerServerVersionAsksForAnUpdateAndStopAppQuits()
    {
        // The newer server version keeps the player on Login, so nothing of the login is saved.
        using (var host = TestHost.AtLogin(null, o => o.ServerAppVersion = "2.0"))
        {
            Assert.Equal("Login", Engine.ActiveScene);
            Assert.True(host.Find("UpdateApp.UpdateAppPage").activeInHierarchy);
            Assert.False(File.Exists(Path.Combine(host.DataDir, "lastlogin", "user")));
            Assert.Contains("https://play.google.com/store/apps/details?id=com.example.mobile.fieldtechnician", host.Run("call UpdateApp.GoToStore"));
        }
        // StopApp makes the player ask to quit.
        using (var host = TestHost.AtLogin(null, o => o.StopApp = true))
            Assert.True(host.QuitRequested);
    }

    [Fact]
    public void AUserThatIsNotAllowedIsToldSoAndSentBackToLogin()
    {
        using (var host = TestHost.Start(null, o => o.SignInUser = "tech2", "Login"))
        {
            var message = host.Find("Token.NotAuthorizedUserMsg");
            var webView = host.Find("Token.UniWeb");
            // Pending output is cleared so that the wait below sees only the reload.
            host.TakeOutput();
            Assert.True(Engine.RunUntil(() => host.TakeOutput().Contains("scene loaded: Login"), 10));
            Assert.True(message.activeInHierarchy); // kept over the reloaded Login (dontDestroyTest)
            // Assert.Null would fail on a destroyed web view. Unity's == treats it as null.
            Assert.True(webView == null);
            Assert.False(File.Exists(Path.Combine(host.DataDir, "lastlogin", "user")));
        }
    }

    [Fact]
    public void AReturningUserGoesToMainWithoutTheWebViewUnlessTheEnvironmentChanged()
    {
        string data;
        // The first host only signs in to create the data directory the second one reuses.
        using (var host = TestHost.AtLogin()) data = host.DataDir;
        using (var host = TestHost.AtLogin(data))
        {
            Assert.Equal("main", Engine.ActiveScene);
            // A returning user reaches main without a fresh sign-in.
            Assert.False(Login.KeysStillGood);
            Assert.True(new Login().CheckCookies()); // the first sign-in's SIS session, after the server's restart
        }
        // A saved environment different from the server's forces a fresh sign-in, and Prod is
        // saved again.
        File.WriteAllText(Path.Combine(data, "lastlogin", "environment"), "QA");
        using (var host = TestHost.AtLogin(data))
        {
            Assert.True(Login.KeysStillGood);
            Assert.Equal("Prod", LastLogin(data, "environment"));
        }
    }

    [Fact]
    public void OfflineASavedLoginUnder30DaysOpensMainElseNoInternet()
    {
        string data;
        using (var host = TestHost.AtLogin()) data = host.DataDir;
        using (var host = TestHost.AtLogin(data, o => o.Offline = true))
        {
            Assert.Equal("main", Engine.ActiveScene);
            Assert.True(Login.OfflineMode);
        }
        // Written in the current culture's format, the same one the saved time is parsed with
        // above; 31 days is past the 30-day limit.
        File.WriteAllText(Path.Combine(data, "lastlogin", "time"), DateTime.Now.AddDays(-31).ToString());
        using (var host = TestHost.AtLogin(data, o => o.Offline = true))
        {
            Assert.Equal("Login", Engine.ActiveScene);
            Assert.True(host.Find("Login.NoInternetMSG").activeInHierarchy);
        }
        // With no saved login at all, offline always shows the message.
        using (var host = TestHost.AtLogin(null, o => o.Offline = true))
            Assert.True(host.Find("Login.NoInternetMSG").activeInHierarchy);
    }

    [Fact]
    public void LosingTheConnectionOnTheLoginScreenShowsTheNoInternetMessage()
    {
        // The update page keeps the player on Login, where the reachability check runs.
        using (var host = TestHost.AtLogin(null, o => o.ServerAppVersion = "2.0"))
        {
            Assert.False(host.Find("Login.NoInternetMSG").activeInHierarchy);
            Application.internetReachability = NetworkReachability.NotReachable;
            host.Wait(4);
            Assert.True(host.Find("Login.NoInternetMSG").activeInHierarchy);
        }
    }

    [Fact]
    public void CloseAppAndQuitTheAppEndThePlayer()
    {
        using (var host = TestHost.AtLogin(null, o => o.Offline = true))
        {
            host.Run("call Login.CloseApp");
            Assert.True(host.QuitRequested);
        }
        using (var host = TestHost.AtLogin(null, o => o.Offline = true))
        {
            host.Run("call Token.QuitTheApp");
            Assert.True(host.QuitRequested);
        }
    }

    [Fact]
    public void TheCodeIsExchangedOnlyWithTheRightState()
    {
        using (var host = TestHost.AtLogin(null, o => o.Offline = true))
        {
            // Redirects are not followed, so the Location header keeps the code and its state.
            var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var redirect = http.GetAsync(host.ServerUrl + "/as/authorization.oauth2?state=S").Result.Headers.Location.OriginalString;
            UniWebView.AntiForgeryToken = "S";
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; // the network is back for the exchange
            var token = host.Get<Token>();
            token.cleanThCode(host.ServerUrl + "/as/authorization.oauth2"); // a sign-in page, no code in it
            // A wrong state must not be exchanged, and neither must a page without a code.
            token.cleanThCode(redirect.Replace("state=S", "state=X"));
            host.Wait(1);
            Assert.Equal("", Token.UserToken);
            token.cleanThCode(redirect);
            host.Wait(1);
            Assert.NotEqual("", Token.UserToken);
        }
    }

    [Fact]
    public void ACodeThatTheSignInRefusesStartsTheSignInAgain()
    {
        // Starting at Login while offline skips the automatic sign-in, so only the refused code
        // can lead to main.
        using (var host = TestHost.Start(null, o => o.Offline = true, "Login")) // no sign-in of its own
        {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; // the network is back for the exchange
            UniWebView.AntiForgeryToken = "S";
            host.Get<Token>().cleanThCode("x-field-technician://oauth2/authorize?code=expired&state=S"); // a code the sign-in no longer knows
            Assert.True(TestHost.UntilScene("main")); // Login again, which signs in
            Assert.Null(Debug.LastException);
        }
    }

    [Fact]
    public void ASisSessionThatTheSignInNeverGaveSignsInAgainBeforeADownload()
    {
        using (var host = TestHost.AtLogin())
        {
            // A session value the sign-in never issued must be caught before a download starts.
            Token.cookies = "ss.forged";
            host.Run("call MachinesManagerModule.Download");
            Assert.True(TestHost.UntilScene("Login"));
            Assert.True(TestHost.UntilScene("main"));
            Assert.True(new Login().CheckCookies());
        }
    }

    [Fact]
    public void ARefusedRefreshTokenAnswersFalse()
    {
        using (var host = TestHost.AtLogin())
        {
            var login = new Login();
            Assert.True(login.RefreshToken());
            Token.RefreshUserToken = "rt.tech1.0.0.forged";
            // A forged refresh token answers false rather than throwing.
            Assert.False(login.RefreshToken());
        }
    }
}

/*
 * Walks the first-start screens across four player starts on one data directory: the policy check
 * and its agree button, the cookies screen with its options animation and Quit, and accepting
 * cookies, which leads to Login. The 'policy' and 'cookiestatement' files written along the way
 * decide which screen each later start shows.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PolicyTests
{
    [Fact]
    public void AgreeingToThePolicyAndCookiesLeadsToLoginAndIsRemembered()
    {
        string data;
        using (var host = TestHost.Start())
        {
            data = host.DataDir;
            Assert.Equal("Policy", Engine.ActiveScene);
            var agree = host.Find("PolicyChecker.agree").GetComponent<Button>();
            // CheckIfUserAgreed runs after each toggle, and the agree button follows the check
            // mark both ways.
            host.Run("toggle PolicyChecker.checkMark on");
            host.Run("call PolicyChecker.CheckIfUserAgreed");
            Assert.True(agree.interactable);
            host.Run("toggle PolicyChecker.checkMark off");
            host.Run("call PolicyChecker.CheckIfUserAgreed");
            Assert.False(agree.interactable);

            host.Run("call PolicyChecker.Agree");
            Assert.Equal("agreed", File.ReadAllText(Path.Combine(data, "policy")));
            Assert.True(host.Find("PolicyChecker.CookiesScreen").activeInHierarchy);

            var bar = host.Find("PolicyChecker.optionsPanel").GetComponent<Animation>()["upperBar4"];
            // ShowOptions alternates the options bar's animation speed: 1 plays it forward, -1
            // plays it back.
            host.Run("call PolicyChecker.ShowOptions");
            Assert.Equal(1, bar.speed);
            host.Run("call PolicyChecker.ShowOptions");
            Assert.Equal(-1, bar.speed);
        }

        // only the policy written: a new start shows the cookies screen; Quit ends the player
        using (var host = TestHost.Start(data))
        {
            Assert.True(host.Find("PolicyChecker.CookiesScreen").activeInHierarchy);
            host.Run("call PolicyChecker.Quit");
            Assert.True(host.QuitRequested);
        }

        using (var host = TestHost.Start(data))
        {
            Assert.Contains("scene loaded: Login", host.Run("call PolicyChecker.CookiesAccepter true"));
            Assert.Equal("True", File.ReadAllText(Path.Combine(data, "cookiestatement")));
        }

        using (var host = TestHost.Start(data))
            Assert.Contains("scene loaded: Login", host.TakeOutput());
    }

}

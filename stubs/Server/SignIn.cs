// Plain stand-in for the sign-in service (the app's LoginDomain): the OAuth authorize page, the token endpoint
// and userinfo. No password page: the authorize page signs in SignInUser at once. Users come from data/users.json.
// Tokens and the session cookie (SSOCookie, for the SIS files) are signed (HMAC-SHA256 with a secret kept in the state
// folder), so they stay valid across a restart.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn
{
    /// <summary>A user of data/users.json.</summary>
    internal sealed class User
    {
        public string catloginid { get; set; }
        public string catrecid { get; set; }
        public string catafltncode { get; set; }
        public string catafltnorgcode { get; set; }
        public string cattoplevelorgcode { get; set; }
        /// <summary>May use the app (validateuser answers true).</summary>
        public bool allowed { get; set; }
    }

    public partial class StandInServer
    {
        const string AccessKind = "at";
        const string RefreshKind = "rt";
        const string SessionKind = "ss";
        static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);

        Dictionary<string, User> users;
        byte[] secret;
        // Issued, unused codes: they live for minutes between the redirect and the exchange, so memory is enough.
        readonly ConcurrentDictionary<string, (string user, DateTime expires)> codes =
            new ConcurrentDictionary<string, (string, DateTime)>();

        void MapSignIn()
        {
            Map("GET", "/as/authorization.oauth2", Authorize);
            Map("POST", "/as/token.oauth2", TokenEndpoint);
            Map("GET", "/idp/userinfo.openid", UserInfo, bearer: true);
        }

        void LoadUsers()
        {
            List<User> list = JsonSerializer.Deserialize<List<User>>(
                File.ReadAllText(Path.Combine(DataDir, "users.json")), JsonOptions);
            users = list.ToDictionary(u => u.catloginid, StringComparer.OrdinalIgnoreCase);
            SignInUser = list.FirstOrDefault(u => u.allowed)?.catloginid;
        }

        void LoadSecret()
        {
            string path = Path.Combine(StateDir, "token-secret");
            if (!File.Exists(path))
                File.WriteAllText(path, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
            secret = Convert.FromHexString(File.ReadAllText(path).Trim());
        }

        // GET /as/authorization.oauth2?...&state=S... -> 302 x-field-technician://oauth2/authorize?code=C&state=S
        // Token.cleanThCode reads the code up to the last '&' and the state to the end, so state comes last.
        void Authorize(Call call)
        {
            string login = SignInUser;
            if (login == null || !users.ContainsKey(login))
            {
                call.Error(400, "invalid_request", "the server signs in no known user: " + login);
                return;
            }
            string code = NewId(24);
            codes[code] = (users[login].catloginid, DateTime.UtcNow + CodeLifetime);
            // the single sign-on session (SIS files): it lasts as long as the sign-in's refresh token
            call.Response.AppendCookie(new System.Net.Cookie("SSOCookie", IssueToken(SessionKind, users[login].catloginid, RefreshTokenLifetime), "/"));
            call.Redirect("x-field-technician://oauth2/authorize?code=" + code + "&state=" + RawQueryValue(call, "state"));
        }

        // POST /as/token.oauth2 (form): authorization_code + code, or refresh_token + refresh_token.
        void TokenEndpoint(Call call)
        {
            var form = call.Form;
            string grant = form["grant_type"];
            string login;
            if (grant == "authorization_code")
            {
                string code = form["code"] ?? "";
                if (!codes.TryRemove(code, out var issued) || issued.expires < DateTime.UtcNow)
                {
                    call.Error(400, "invalid_grant", "unknown, used or expired code");
                    return;
                }
                login = issued.user;
            }
            else if (grant == "refresh_token")
            {
                User user = ReadToken(RefreshKind, form["refresh_token"] ?? "");
                if (user == null)
                {
                    call.Error(400, "invalid_grant", "unknown or expired refresh token");
                    return;
                }
                login = user.catloginid;
            }
            else
            {
                call.Error(400, "unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
                return;
            }
            call.Json(new
            {
                access_token = IssueToken(AccessKind, login, AccessTokenLifetime),
                refresh_token = IssueToken(RefreshKind, login, RefreshTokenLifetime),
            });
        }

        // GET /idp/userinfo.openid (Bearer)
        void UserInfo(Call call)
        {
            User u = call.User;
            call.Json(new { u.catloginid, u.catrecid, u.catafltncode, u.catafltnorgcode, u.cattoplevelorgcode });
        }

        // ---- tokens: kind.user.expiry.nonce.signature, all URL-safe (the app sends the refresh token unescaped) ----

        string IssueToken(string kind, string login, TimeSpan lifetime)
        {
            long expires = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds();
            string payload = kind + "." + Base64Url(Encoding.UTF8.GetBytes(login)) + "." + expires + "." + NewId(6);
            return payload + "." + Sign(payload);
        }

        /// <summary>The user of a valid, unexpired token of that kind; null otherwise.</summary>
        User ReadToken(string kind, string token)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 5 || parts[0] != kind) return null;
            string payload = string.Join(".", parts, 0, 4);
            byte[] expected = Encoding.ASCII.GetBytes(Sign(payload));
            if (!CryptographicOperations.FixedTimeEquals(expected, Encoding.ASCII.GetBytes(parts[4]))) return null;
            if (!long.TryParse(parts[2], out long expires) || expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            string login;
            try { login = Encoding.UTF8.GetString(FromBase64Url(parts[1])); }
            catch (FormatException) { return null; }
            return users.TryGetValue(login, out User user) ? user : null;
        }

        string Sign(string payload) => Base64Url(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(payload)));

        static string NewId(int bytes) => Base64Url(RandomNumberGenerator.GetBytes(bytes));

        static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        /// <summary>A query value percent-decoded only ('+' stays '+'), as the web view put it in the URL.</summary>
        static string RawQueryValue(Call call, string name)
        {
            foreach (string pair in call.Request.Url.Query.TrimStart('?').Split('&'))
                if (pair.StartsWith(name + "=", StringComparison.Ordinal))
                    return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
            return "";
        }
    }
}

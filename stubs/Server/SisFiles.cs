// Replacement of the app's SIS files service (APIDomains.SISFilesDomain): /sisfiles/... paths.
// The app sends "Cookie: SSOCookie=<Token.cookies>", the cookie that the sign-in's authorize page set: every path
// answers only for a cookie that the sign-in gave and that has not expired, else 401 (the app's CheckCookies asks
// whether the warning gif loads, and signs in again when it does not).
// Pictures: /sisfiles/<g[0..2]>/<g[3..5]>/<g>.gif for the G-numbers that the data names (IE pictures of data/sis/,
// G-numbers of data/cds/ procedures): a blank GIF. Schematics: /sisfiles/schematics/<name>.pdf from data/sis/<name>.pdf.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn
{
    public partial class StandInServer
    {
        void MapSisFiles()
        {
            Map("GET", "/sisfiles/sisweb/images/warn.gif", SignedOn(call => call.Bytes(BlankGif, "image/gif")));
            Map("GET", "/sisfiles/schematics/*", SignedOn(Schematic));
            Map("GET", "/sisfiles/*", SignedOn(Picture));
        }

        /// <summary>The handler, for a request whose SSOCookie the sign-in gave and has not expired; else 401.</summary>
        Handler SignedOn(Handler handler) => call =>
        {
            if (ReadToken(SessionKind, call.Request.Cookies["SSOCookie"]?.Value ?? "") != null) handler(call);
            else call.Error(401, "invalid_session", "missing, unknown or expired SSOCookie");
        };

        void Schematic(Call call)
        {
            string name = Path.GetFileName(call.Path);
            string file = Path.Combine(DataDir, "sis", name);
            if (name.EndsWith(".pdf") && File.Exists(file)) call.Bytes(File.ReadAllBytes(file), "application/pdf");
            else call.Error(404, "not_found", "no schematic " + name);
        }

        void Picture(Call call)
        {
            Match m = Regex.Match(call.Path, "^/sisfiles/(\\w{3})/(\\w{3})/(\\w+)\\.gif$", RegexOptions.IgnoreCase);
            string g = m.Groups[3].Value.ToLowerInvariant();
            bool known = m.Success && g.StartsWith(m.Groups[1].Value.ToLowerInvariant() + m.Groups[2].Value.ToLowerInvariant())
                && (Directory.GetFiles(Path.Combine(DataDir, "sis"), "???.json").Any(f => JsonNode.Parse(File.ReadAllText(f))["images"].AsArray().Any(i => (string)i == g))
                    || AllCdsData().Any(d => Regex.IsMatch(d["procedures"]?.ToJsonString() ?? "", "\"" + g + "\"")));
            if (known) call.Bytes(BlankGif, "image/gif");
            else call.Error(404, "not_found", "no picture " + call.Path);
        }

        /// <summary>A 1x1 transparent GIF: a blank placeholder.</summary>
        static readonly byte[] BlankGif =
        {
            0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0x00, 0x00, 0x00,
            0xFF, 0xFF, 0xFF, 0x21, 0xF9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00, 0x00, 0x00,
            0x01, 0x00, 0x01, 0x00, 0x00, 0x02, 0x02, 0x44, 0x01, 0x00, 0x3B,
        };
    }
}

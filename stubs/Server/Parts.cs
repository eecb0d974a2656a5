// Replacement of the back end's SIS parts search (APIDomains.BackEndDomain /api/v1/sisdata/...) and of the SIS parts
// illustrations. Data: data/parts/manuals.json, parts manuals by serial number range ("prefix", "from", "to"), each with
// its groups; a group lists its parts, or its separate illustrations (views) that list theirs; "graphic" names a .gif
// of data/parts/, served at /sisfiles/parts/graphics/<file> (for the sign-in's SSOCookie, as the SIS files are).
// Links that the answers give (the app sends them back in the header "url"): /sisweb/parts/<media>?sn=..&keyword=..
// (the manual's groups that match), /sisweb/parts/<media>/<group> (its parts or its views), .../<group>/<n> (view n).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Web;
using System.Xml.Linq;

namespace StandIn
{
    internal sealed class PartsManual
    {
        public string mediaNumber { get; set; }
        public string mediaTitle { get; set; }
        public string prefix { get; set; }
        public int from { get; set; }
        public int to { get; set; }
        public List<PartsGroup> groups { get; set; } = new List<PartsGroup>();
    }

    internal sealed class PartsGroup
    {
        public string partName { get; set; }
        public string partNumber { get; set; }
        public string caption { get; set; }
        public string graphic { get; set; }
        public List<PartsItem> parts { get; set; } = new List<PartsItem>();
        public List<PartsGroup> illustrations { get; set; } = new List<PartsGroup>();
    }

    internal sealed class PartsItem
    {
        public string referenceNumber { get; set; }
        public string partName { get; set; }
        public string partNumber { get; set; }
        public string quantity { get; set; }
        public string comments { get; set; }
        public bool serviceable { get; set; } = true;
    }

    public partial class StandInServer
    {
        const string PartsLink = "/sisweb/parts/";

        void MapParts()
        {
            Map("GET", "/api/v1/sisdata/partsearch", PartSearch, bearer: true);
            foreach (string gif in Directory.GetFiles(Path.Combine(DataDir, "parts"), "*.gif"))
                Map("GET", "/sisfiles/parts/graphics/" + Path.GetFileName(gif), SignedOn(call => call.Bytes(File.ReadAllBytes(gif), "image/gif")));
        }

        List<PartsManual> PartsManuals() =>
            JsonSerializer.Deserialize<List<PartsManual>>(File.ReadAllText(Path.Combine(DataDir, "parts", "manuals.json")), JsonOptions);

        // GET partsearch (Bearer), headers SN = <prefix><serial> (or the prefix alone), keyword
        // -> <partManuals><partManual><mediaTitle/><mediaNumber/><link/></partManual>...</partManuals> for the manuals of
        // that serial number that hold a group or part whose name or number contains the keyword; 404 when none does.
        void PartSearch(Call call)
        {
            string sn = (call.Request.Headers["SN"] ?? "").Trim().ToUpperInvariant(), keyword = call.Request.Headers["keyword"] ?? "";
            if (sn.Length < 3 || keyword.Trim() == "") { call.Error(400, "bad_request", "the headers SN and keyword are needed"); return; }
            int serial = int.TryParse(sn.Substring(3), out int n) ? n : -1;
            var found = PartsManuals()
                .Where(m => m.prefix == sn.Substring(0, 3) && (serial < 0 || m.from <= serial && serial <= m.to))
                .Where(m => m.groups.Any(g => Matches(g, keyword)))
                .Select(m => new XElement("partManual", new XElement("mediaTitle", m.mediaTitle), new XElement("mediaNumber", m.mediaNumber),
                    new XElement("link", PartsLink + m.mediaNumber + "?sn=" + HttpUtility.UrlEncode(sn) + "&keyword=" + HttpUtility.UrlEncode(keyword))))
                .ToList();
            if (found.Count == 0) call.Text("No results found", status: 404);
            else PartsXml(call, new XElement("partManuals", found));
        }

        // GET sisurlhandler (Bearer), header url = a link of the parts answers: the manual's matching groups
        // (<part> with partName, partNumber, link, separateIllustrations), a group's views (one <part> with
        // serviceabilityIndicator false and its <separateIllustrations>), or a group's or view's parts (<part> with
        // referenceNumber, partName, partNumber, quantity, comments, serviceabilityIndicator) and <graphics>.
        void PartsUrl(Call call)
        {
            string url = call.Request.Headers["url"] ?? "";
            int at = url.IndexOf(PartsLink, StringComparison.Ordinal);
            if (at < 0) { call.Text("No results found", status: 404); return; }
            string[] pathAndQuery = url.Substring(at + PartsLink.Length).Split('?');
            string[] path = pathAndQuery[0].Split('/');
            var query = HttpUtility.ParseQueryString(pathAndQuery.Length > 1 ? pathAndQuery[1] : "");
            PartsManual manual = PartsManuals().FirstOrDefault(m => m.mediaNumber == path[0]);
            PartsGroup group = path.Length > 1 ? manual?.groups.FirstOrDefault(g => g.partNumber == path[1]) : null;
            int view = path.Length > 2 && int.TryParse(path[2], out int v) ? v : 0;
            string link = PartsLink + path[0] + "/";
            if (path.Length == 1 && manual != null)
                PartsXml(call, new XElement("parts", manual.groups.Where(g => Matches(g, query["keyword"] ?? "")).Select(g => new XElement("part",
                    new XElement("partName", g.partName), new XElement("partNumber", g.partNumber), new XElement("link", link + g.partNumber),
                    new XElement("separateIllustrations", g.illustrations.Count > 0 ? "true" : "false")))));
            else if (path.Length == 2 && group != null && group.illustrations.Count > 0)
                PartsXml(call, new XElement("parts", new XElement("part", new XElement("partName", group.partName),
                    new XElement("partNumber", group.partNumber), new XElement("serviceabilityIndicator", "false"),
                    new XElement("separateIllustrations", group.illustrations.Select((ill, i) => new XElement("separateIllustration",
                        new XElement("partName", group.partName), new XElement("partNumber", group.partNumber),
                        new XElement("link", link + group.partNumber + "/" + (i + 1)), new XElement("caption", ill.caption)))))));
            else if (path.Length == 2 && group != null || group != null && view >= 1 && view <= group.illustrations.Count)
            {
                PartsGroup shown = view > 0 ? group.illustrations[view - 1] : group;
                string graphics = "http://" + call.Request.Url.Authority + "/sisfiles/parts/graphics/" + shown.graphic;
                PartsXml(call, new XElement("parts", shown.parts.Select(p => new XElement("part",
                        new XElement("referenceNumber", p.referenceNumber), new XElement("partName", p.partName),
                        new XElement("partNumber", p.partNumber), new XElement("quantity", p.quantity), new XElement("comments", p.comments),
                        new XElement("serviceabilityIndicator", p.serviceable ? "true" : "false"))),
                    new XElement("graphics", new XElement("graphic", new XElement("link", graphics)))));
            }
            else
                call.Text("No results found", status: 404);
        }

        static bool Matches(PartsGroup g, string keyword)
        {
            string k = keyword.Replace("-", "").Trim();
            bool Has(string name, string number) =>
                name.Contains(k, StringComparison.OrdinalIgnoreCase) || number.Contains(k, StringComparison.OrdinalIgnoreCase);
            return Has(g.partName, g.partNumber) || g.parts.Concat(g.illustrations.SelectMany(i => i.parts)).Any(p => Has(p.partName, p.partNumber));
        }

        static void PartsXml(Call call, XElement root) => call.Text(root.ToString(), "application/xml; charset=utf-8");
    }
}

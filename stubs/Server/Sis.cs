// Replacement of the SIS APIs (APIDomains.SISAPIsDomain) as the app reaches them: through the back end's SIS proxy.
// Manuals: data/sis/<PREFIX>.json, {"images": [G-numbers of the IE pictures], "media": [{"infoType", "mediaNumber",
// "mediaTitle", "firstIe" (number of the media's first IE, the next ones follow), "sections": [{"sectionName",
// "ies": [titles], "pdfs": [schematic PDF per IE, optional]}]}]}. Titles in other languages: data/sis/translations.json,
// {"<lang>": {"<English>": "<translation>"}}; what has no translation stays English. The IE pages are made from their
// number and title (the troubleshooting IEs of data/cds/ too), each with a picture served by SisFiles.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace StandIn
{
    public partial class StandInServer
    {
        /// <summary>Information elements on one page of a full media answer.</summary>
        const int FullMediaPageSize = 4;
        /// <summary>The most IEs one techdoc call takes.</summary>
        const int TechdocBatch = 100;

        void MapSis()
        {
            Map("GET", "/api/v1/sisdata/sisurlhandler", SisUrlHandler, bearer: true);
            Map("POST", "/api/v1/sisdata/techdoc", Techdoc, bearer: true);
        }

        sealed class SisIe
        {
            public string Number, Title, InfoType, MediaNumber, MediaTitle, SectionName, Pdf, Image;
        }

        // GET sisurlhandler (Bearer), header "url": <SIS>/sisws/rest/v1/fullmedia/sn/<sn>/infotypeid/<id>/...?lang=<l>[&page=<n>]
        // -> XML: <fullMedia><mediaContent><document>...</document></mediaContent>[<nextPageLink><link>url of the next page</link></nextPageLink>]</fullMedia>
        void SisUrlHandler(Call call)
        {
            string url = call.Request.Headers["url"] ?? "";
            if (url.Contains(PartsLink)) { PartsUrl(call); return; } // the parts search's links (Parts.cs)
            Match m = Regex.Match(url, "/sisws/rest/v1/fullmedia/sn/([^/]+)/infotypeid/([^/]+)/");
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !m.Success) { call.Error(400, "bad_request", "not a full media url: " + url); return; }
            var query = HttpUtility.ParseQueryString(uri.Query);
            string lang = query["lang"] ?? "en";
            int page = int.TryParse(query["page"], out int p) && p > 0 ? p : 1;
            List<SisIe> all = SisIes(m.Groups[1].Value, BaseUrl(call)).Where(ie => ie.InfoType == m.Groups[2].Value).ToList();
            List<SisIe> onPage = all.Skip((page - 1) * FullMediaPageSize).Take(FullMediaPageSize).ToList();
            var tr = Translations(lang);

            XElement content = new XElement("mediaContent", ""); // written <mediaContent></mediaContent> when empty
            foreach (var media in onPage.GroupBy(ie => ie.MediaNumber))
                content.Add(new XElement("document",
                    new XElement("mediaTitle", tr(media.First().MediaTitle)),
                    new XElement("mediaNumber", media.Key),
                    new XElement("sections", media.GroupBy(ie => ie.SectionName).Select(section => new XElement("section",
                        new XElement("sectionName", tr(section.Key)),
                        new XElement("informationElements", section.Select(ie => new XElement("informationElement",
                            new XElement("ieContent", IeHtml(ie, tr)),
                            new XElement("ieControlNo", ie.Number),
                            new XElement("title", tr(ie.Title)),
                            new XElement("publishedDate", "2024-03-18")))))))));
            XElement answer = new XElement("fullMedia", content);
            if (page * FullMediaPageSize < all.Count)
            {
                query["page"] = (page + 1).ToString();
                answer.Add(new XElement("nextPageLink", new XElement("link", uri.GetLeftPart(UriPartial.Path) + "?" + query)));
            }
            call.Text(answer.ToString(SaveOptions.DisableFormatting), "application/xml; charset=utf-8");
        }

        // POST techdoc (Bearer, header Lang), {"techdoc":[{"url": <SIS>/sisws/rest/v1/techdoc/ie/<ie>/user/..., "title", "response"}]}
        // -> [{"url", "title", "response": "<techdoc><ieContent>HTML-encoded page</ieContent></techdoc>"}] ("" for an unknown IE)
        void Techdoc(Call call)
        {
            JsonArray asked;
            try { asked = JsonNode.Parse(call.Body)?["techdoc"] as JsonArray; }
            catch (JsonException) { asked = null; }
            if (asked == null) { call.Error(400, "bad_request", "no techdoc list"); return; }
            if (asked.Count > TechdocBatch) { call.Error(400, "bad_request", "at most " + TechdocBatch + " IEs a call"); return; }
            var tr = Translations(call.Request.Headers["Lang"] ?? "en");
            Dictionary<string, SisIe> known = new Dictionary<string, SisIe>();
            foreach (string file in Directory.GetFiles(Path.Combine(DataDir, "sis"), "???.json"))
                foreach (SisIe ie in SisIes(Path.GetFileNameWithoutExtension(file), BaseUrl(call)))
                    known.TryAdd(ie.Number, ie);
            var answer = new JsonArray();
            foreach (JsonNode item in asked)
            {
                string url = (string)item?["url"] ?? "";
                Match m = Regex.Match(url, "/ie/(i0\\d+)/user/");
                string response = m.Success && known.TryGetValue(m.Groups[1].Value, out SisIe ie)
                    ? "<techdoc><ieContent>" + WebUtility.HtmlEncode(IeHtml(ie, tr)) + "</ieContent></techdoc>" : "";
                answer.Add(new JsonObject { ["url"] = url, ["title"] = (string)item?["title"], ["response"] = response });
            }
            call.Text(answer.ToJsonString(), "application/json; charset=utf-8");
        }

        static string BaseUrl(Call call) => call.Request.Url.GetLeftPart(UriPartial.Authority);

        /// <summary>The IEs of a machine (sn: prefix + serial, or the prefix): its manuals, then its troubleshooting IEs.</summary>
        List<SisIe> SisIes(string sn, string baseUrl)
        {
            List<SisIe> list = new List<SisIe>();
            string prefix = sn.Length >= 3 ? sn.Substring(0, 3).ToUpperInvariant() : sn;
            string file = Path.Combine(DataDir, "sis", prefix + ".json");
            if (!File.Exists(file)) return list;
            JsonNode data = JsonNode.Parse(File.ReadAllText(file));
            List<string> images = data["images"].AsArray().Select(i => (string)i).ToList();
            foreach (JsonNode media in data["media"].AsArray())
            {
                int number = (int)media["firstIe"];
                foreach (JsonNode section in media["sections"].AsArray())
                {
                    JsonArray ies = section["ies"].AsArray(), pdfs = section["pdfs"]?.AsArray();
                    for (int i = 0; i < ies.Count; i++, number++)
                        list.Add(new SisIe
                        {
                            Number = "i0" + number, Title = (string)ies[i], InfoType = (string)media["infoType"],
                            MediaNumber = (string)media["mediaNumber"], MediaTitle = (string)media["mediaTitle"],
                            SectionName = (string)section["sectionName"], Pdf = pdfs != null && i < pdfs.Count ? (string)pdfs[i] : null,
                        });
                }
            }
            list.AddRange(TroubleshootingIes(prefix).Select(t => new SisIe { Number = t.Key, Title = t.Value }));
            for (int i = 0; i < list.Count; i++)
            {
                string g = images[i % images.Count];
                list[i].Image = baseUrl + "/sisfiles/" + g.Substring(0, 3) + "/" + g.Substring(3, 3) + "/" + g + ".gif";
            }
            return list;
        }

        /// <summary>An IE's HTML page: its title, a line on where it is from, its picture; a schematic links its PDF.</summary>
        static string IeHtml(SisIe ie, Func<string, string> tr)
        {
            string title = WebUtility.HtmlEncode(tr(ie.Title));
            string from = ie.MediaNumber != null ? WebUtility.HtmlEncode(tr(ie.MediaTitle)) + " (" + ie.MediaNumber + ")" : "Troubleshooting";
            string pdf = ie.Pdf == null ? "" : "<a title=\"Main Schematic\" onClick=\"javascript:document.location = '/sisfiles/schematics/" + ie.Pdf + ".pdf';\">Main Schematic</a>";
            return "<html><head><TITLE>" + title + "</TITLE></head><body><h2>" + title + "</h2><p>" + from + ", " + ie.Number
                + "</p>" + pdf + "<IMG SRC=\"" + ie.Image + "\"></body></html>";
        }

        /// <summary>English to the language: its entry in translations.json, else the English text.</summary>
        Func<string, string> Translations(string lang)
        {
            JsonNode all = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "sis", "translations.json")));
            JsonObject table = all[lang] as JsonObject;
            return text => table != null && table.TryGetPropertyValue(text ?? "", out JsonNode t) ? (string)t : text;
        }
    }
}

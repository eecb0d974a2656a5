// Replacement of the ECM product status report paths of the "services" API (APIDomains.DevcatcomDomain):
// /assetManagement/ecmReports/... Every call needs a subscription key (Ocp-Apim-Subscription-Key) and a Bearer token.
// A report is a PSR XML file as the service tool writes it (<id>.xml) with its listing facts beside it (<id>.json:
// name, privacyLevel, dealerCode): the seed ones in data/ecm/reports/, uploaded ones in <state>/ecm/. The serial number
// is the report's "Product ID" (else "Engine Serial Number") parameter, the generated time its DataCreationLocaleTime;
// the recreation is the XML turned into the JSON the app reads (element names in camel case, repeated parts as arrays).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandIn
{
    internal sealed class EcmReportFacts
    {
        public string name { get; set; }
        public string privacyLevel { get; set; }
        public List<string> dealerCode { get; set; }
    }

    public partial class StandInServer
    {
        static readonly string[] EcmLists = { "ECM", "Item", "Code", "Event", "Calibration", "PacketGroup", "Packet", "Qualification", "Tool" };

        string UploadedEcmDir => Path.Combine(StateDir, "ecm");

        void MapEcm()
        {
            Map("GET", "/assetManagement/ecmReports/", EcmReports, bearer: true);
            Map("POST", "/assetManagement/ecmReports/content", UploadEcmReport, bearer: true);
            Map("GET", "/assetManagement/ecmReports/*", EcmRecreation, bearer: true);
        }

        IEnumerable<string> EcmReportFiles()
        {
            foreach (string dir in new[] { Path.Combine(DataDir, "ecm", "reports"), UploadedEcmDir })
                if (Directory.Exists(dir))
                    foreach (string xml in Directory.GetFiles(dir, "*.xml")) yield return xml;
        }

        static bool HasSubscriptionKey(Call call)
        {
            // Any non-empty key passes here, whereas Azure API Management, whose header this is,
            // also answers 401 to a subscription key it doesn't know.
            if (!string.IsNullOrEmpty(call.Request.Headers["Ocp-Apim-Subscription-Key"])) return true;
            call.Json(new { statusCode = 401, message = "Access denied due to missing subscription key." }, 401);
            return false;
        }

        // GET ?make=CAT&serialNumber=ABC01234&type=PSR&startTime=..Z&endTime=..Z&sortBy=generatedTime&orderBy=DESC&offset=N
        // -> {"ecmReports":[{id, name, serialNumber, generatedTime, privacyLevel, dealerCode}]}, 404 when none matches.
        void EcmReports(Call call)
        {
            if (!HasSubscriptionKey(call)) return;
            string serial = call.Query["serialNumber"] ?? "";
            DateTime from = EcmTime(call.Query["startTime"]) ?? DateTime.MinValue, to = EcmTime(call.Query["endTime"]) ?? DateTime.MaxValue;
            var found = EcmReportFiles().Select(xml => (xml, doc: XDocument.Load(xml)))
                .Select(r => (r.xml, serial: EcmSerial(r.doc), time: EcmTime(EcmText(r.doc, "DataCreationLocaleTime")) ?? DateTime.MinValue))
                .Where(r => string.Equals(r.serial, serial, StringComparison.OrdinalIgnoreCase) && r.time >= from && r.time <= to);
            found = call.Query["orderBy"] == "ASC" ? found.OrderBy(r => r.time) : found.OrderByDescending(r => r.time);
            var reports = found.Skip(int.TryParse(call.Query["offset"], out int offset) ? offset : 0).Select(r =>
            {
                EcmReportFacts facts = JsonSerializer.Deserialize<EcmReportFacts>(File.ReadAllText(Path.ChangeExtension(r.xml, ".json")), JsonOptions);
                return new
                {
                    id = Path.GetFileNameWithoutExtension(r.xml), facts.name, serialNumber = r.serial,
                    generatedTime = r.time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture), facts.privacyLevel, facts.dealerCode,
                };
            }).ToList();
            if (reports.Count == 0) call.Json(new { message = "No ECM reports found for " + serial }, 404);
            else call.Json(new { ecmReports = reports });
        }

        // GET /assetManagement/ecmReports/<id>/recreation -> {"header":{"fileInfo":{..., id, serialNumber}}, "dataSource":{"ecm":[...]}}
        void EcmRecreation(Call call)
        {
            if (!HasSubscriptionKey(call)) return;
            string[] parts = call.Path.Split('/'); // "", assetManagement, ecmReports, <id>, recreation
            string id = parts.Length == 5 && parts[4] == "recreation" ? parts[3] : null;
            string xml = EcmReportFiles().FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id);
            if (xml == null) { call.Error(404, "not_found", "no such report: " + call.Path); return; }
            XDocument doc = XDocument.Load(xml);
            var report = (Dictionary<string, object>)EcmJson(doc.Root);
            var fileInfo = (Dictionary<string, object>)((Dictionary<string, object>)report["header"])["fileInfo"];
            fileInfo["id"] = id;
            fileInfo["serialNumber"] = EcmSerial(doc);
            call.Json(report);
        }

        // POST /assetManagement/ecmReports/content?metadata={"type":"psr"}, multipart with one PSR XML file -> {"id": new id}
        void UploadEcmReport(Call call)
        {
            if (!HasSubscriptionKey(call)) return;
            string boundary = Regex.Match(call.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            string part = boundary.Length == 0 ? null : call.Body.Split("--" + boundary).FirstOrDefault(p => p.Contains("filename="));
            int start = part == null ? -1 : part.IndexOf("\r\n\r\n");
            XDocument doc = null;
            try { if (start >= 0) doc = XDocument.Parse(part.Substring(start + 4).TrimEnd('\r', '\n')); } catch (System.Xml.XmlException) { }
            string serial = doc == null || doc.Descendants("ECM").FirstOrDefault() == null ? null : EcmSerial(doc);
            if (serial == null || EcmTime(EcmText(doc, "DataCreationLocaleTime")) == null)
            {
                call.Json(new { message = "The file is not a product status report with a serial number and a creation time." }, 400);
                return;
            }
            string id = Guid.NewGuid().ToString();
            Directory.CreateDirectory(UploadedEcmDir);
            File.WriteAllText(Path.Combine(UploadedEcmDir, id + ".json"), JsonSerializer.Serialize(new EcmReportFacts
            {
                name = Path.GetFileName(Regex.Match(part, "filename=\"?([^\";\r\n]+)").Groups[1].Value.Replace('\\', '/')),
                privacyLevel = "Private",
                dealerCode = new List<string> { call.User.catafltncode },
            }));
            doc.Save(Path.Combine(UploadedEcmDir, id + ".xml"));
            call.Json(new { id });
        }

        static string EcmText(XDocument doc, string element) => doc.Descendants(element).FirstOrDefault()?.Value;

        static string EcmSerial(XDocument doc)
        {
            var items = doc.Descendants("ParameterData").Elements("Item").ToList();
            string Value(string description) => items.FirstOrDefault(i => (string)i.Element("Description") == description)?.Element("Value")?.Value;
            return Value("Product ID") ?? Value("Engine Serial Number");
        }

        static DateTime? EcmTime(string text) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime t) ? t : null;

        /// <summary>An element as JSON: text for a leaf, else an object of its children (list parts as arrays).</summary>
        static object EcmJson(XElement e)
        {
            if (!e.HasElements) return e.Value;
            var json = new Dictionary<string, object>();
            foreach (var group in e.Elements().GroupBy(c => c.Name.LocalName))
            {
                bool list = EcmLists.Contains(group.Key) && e.Name.LocalName != "DiagnosticClockInformation";
                json[Regex.Replace(group.Key, "^[A-Z]+?(?=[A-Z][a-z]|$)|^[A-Z]", m => m.Value.ToLowerInvariant())] =
                    list ? group.Select(EcmJson).ToList() : EcmJson(group.First());
            }
            return json;
        }
    }
}

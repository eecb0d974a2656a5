// Replacement of the app's CDS service (APIDomains.CDSDomain): /MachineDiagnosticServices/... paths.
// Blobs: data/blobs/<BlobType>/index.json lists that type's blobs; each entry's "File" (default: FileName) is a file
// in the same folder. Optional SNP, SNBegin, SNEnd, SNPType in an entry tie it to a serial number range.
// A "Bundle" blob is the folder data/bundles/<FileName without extension>/, zipped when asked for with the FileName as
// the archive's comment (the engine stand-in's AssetBundle: entries are the assets, the comment is the bundle's name);
// {today-N} in its .xml sheets is the date N days before today.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn
{
    internal sealed class BlobEntry
    {
        public string BlobRefId { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public string Platform { get; set; }
        public string MediaNo { get; set; }
        public string File { get; set; }
        public string SNP { get; set; }
        public string SNBegin { get; set; }
        public string SNEnd { get; set; }
        public string SNPType { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] public string BlobType { get; set; }
    }

    public partial class StandInServer
    {
        const string AppSettingsBlobType = "App_Settings_Text";
        const string BundleBlobType = "Bundle";

        void MapCds()
        {
            Map("POST", "/MachineDiagnosticServices/BlobSchematics/SearchMasterBlob", SearchMasterBlob, bearer: true);
            Map("GET", "/MachineDiagnosticServices/BlobSchematics/DownloadBlobData", DownloadBlobData, bearer: true);
            Map("GET", "/MachineDiagnosticServices/SNPrefix/SNPDetails", SnpDetails, bearer: true);
            Map("GET", "/DraveLin/codes/AllCodes", AllCodes, bearer: true);
            Map("GET", "/DraveLin/symptoms/Allsymptoms", AllSymptoms, bearer: true);
            Map("GET", "/DraveLin/Procedures/FetchProcedureDetails", call => Procedure(call, call.Query["codeId"], "ProcedureDetails"), bearer: true);
            Map("GET", "/DraveLin/Symptoms/FetchSymptomsDetails", call => Procedure(call, call.Query["SymptomID"], "SymptomDetails"), bearer: true);
            Map("GET", "/DraveLin/Paragraph/FetchParagraph", Paragraph, bearer: true);
            Map("GET", "/DraveLin/tables/viewTable", ViewTable, bearer: true);
        }

        // POST SearchMasterBlob (Bearer), JSON {"blobType":..} or {"blobType":.., "SNP":.., "SNBegin":.., "SNEnd":.., "SNPType":..}
        // -> {"content":{"data":{"schematicBlobs":[{BlobRefId, FileName, Description, BlobType, Platform, MediaNo}]}}}
        void SearchMasterBlob(Call call)
        {
            JsonElement request;
            try { request = JsonDocument.Parse(call.Body).RootElement; }
            catch (JsonException) { call.Error(400, "bad_request", "the body is not JSON"); return; }
            string type = Field(request, "blobType");
            if (type == "") { call.Error(400, "bad_request", "blobType is missing"); return; }
            string snp = Field(request, "SNP"), snpType = Field(request, "SNPType");
            string begin = Field(request, "SNBegin"), end = Field(request, "SNEnd");

            var found = Blobs(type)
                .Where(b => Matches(b.SNP, snp) && Matches(b.SNPType, snpType) && Overlaps(b.SNBegin, b.SNEnd, begin, end))
                .Select(b => new { b.BlobRefId, b.FileName, b.Description, b.BlobType, b.Platform, b.MediaNo })
                .ToList();
            call.Json(new { content = new { data = new { schematicBlobs = found } } });
        }

        // GET DownloadBlobData?blobRefID=<id> (Bearer) -> {"Blob":"<base64 of the file>"}
        void DownloadBlobData(Call call)
        {
            string id = call.Query["blobRefID"] ?? "";
            BlobEntry blob = BlobTypes().SelectMany(Blobs).FirstOrDefault(b => b.BlobRefId == id);
            if (blob == null) { call.Error(404, "not_found", "no blob " + id); return; }
            byte[] bytes = blob.BlobType == BundleBlobType ? ZipBundle(blob.FileName)
                : File.ReadAllBytes(Path.Combine(DataDir, "blobs", blob.BlobType, blob.File ?? blob.FileName));
            if (blob.BlobType == AppSettingsBlobType)
                bytes = ApplySettingsOverrides(bytes);
            call.Json(new { Blob = Convert.ToBase64String(bytes) });
        }

        /// <summary>The files of data/bundles/(name without extension)/ as a zip archive whose comment is the name.</summary>
        byte[] ZipBundle(string name)
        {
            string dir = Path.Combine(DataDir, "bundles", Path.GetFileNameWithoutExtension(name));
            MemoryStream stream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                zip.Comment = name;
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string entry = Path.GetRelativePath(dir, file).Replace('\\', '/');
                    if (!file.EndsWith(".xml")) { zip.CreateEntryFromFile(file, entry); continue; }
                    // a date written {today-N} in a sheet is N days before the day it is served (the catalogue's "just added")
                    string text = Regex.Replace(File.ReadAllText(file), @"\{today-(\d+)\}",
                        m => DateTime.Today.AddDays(-int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-dd"));
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open())) writer.Write(text);
                }
            }
            return stream.ToArray();
        }

        /// <summary>The app settings JSON with AppVersion / StopApp put in when they are set.</summary>
        byte[] ApplySettingsOverrides(byte[] bytes)
        {
            if (AppVersion == null && StopApp == null) return bytes;
            JsonNode settings = JsonNode.Parse(bytes);
            if (AppVersion != null) settings["version"] = AppVersion;
            if (StopApp != null) settings["stopApp"] = StopApp.Value;
            return Encoding.UTF8.GetBytes(settings.ToJsonString());
        }

        /// <summary>The blob types: the folder names under data/blobs.</summary>
        IEnumerable<string> BlobTypes()
        {
            string dir = Path.Combine(DataDir, "blobs");
            return Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName) : Enumerable.Empty<string>();
        }

        /// <summary>The blobs of one type (none for an unknown type).</summary>
        IEnumerable<BlobEntry> Blobs(string type)
        {
            if (!BlobTypes().Contains(type, StringComparer.Ordinal)) return Enumerable.Empty<BlobEntry>();
            string index = Path.Combine(DataDir, "blobs", type, "index.json");
            if (!File.Exists(index)) return Enumerable.Empty<BlobEntry>();
            List<BlobEntry> list = JsonSerializer.Deserialize<List<BlobEntry>>(File.ReadAllText(index), JsonOptions);
            foreach (BlobEntry b in list) b.BlobType = type;
            return list;
        }

        static string Field(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() : "";

        /// <summary>An empty value on either side does not filter.</summary>
        static bool Matches(string have, string asked) =>
            string.IsNullOrEmpty(have) || string.IsNullOrEmpty(asked) || string.Equals(have, asked, StringComparison.OrdinalIgnoreCase);

        /// <summary>The blob's serial number range meets the asked one (a missing or non-numeric bound does not filter).</summary>
        static bool Overlaps(string haveBegin, string haveEnd, string askBegin, string askEnd)
        {
            if (long.TryParse(haveBegin, out long hb) && long.TryParse(askEnd, out long ae) && hb > ae) return false;
            if (long.TryParse(askBegin, out long ab) && long.TryParse(haveEnd, out long he) && ab > he) return false;
            return true;
        }
    }

    // Troubleshooting (DraveLin) and serial number ranges: data/cds/<PREFIX>.json, {"ranges": [SNPDetails rows],
    // "SNBegin", "SNEnd", "modules": [{"mid", "description", "firstIe", "components": [[cid, text]], "failures":
    // [[fmi, text]], "events": [[number, level, text]]}], "symptoms": [{"symptomID", "description", "ies": [[ie, title]]}],
    // "procedures": {"<codeID or symptomID>": {"systemResponse", "steps": [{"DescriptionID", "ValuesGnumbers",
    // "Results", "parts"}], "gnumbers": [[number, type]]}}, "paragraphs": {id: text}, "tables": {id: html}}.
    // A module's codes are each component with each failure; a code or event without a procedure is not covered
    // and links its own IE (numbered from firstIe); a symptom with a procedure is covered.
    public partial class StandInServer
    {
        JsonNode CdsData(string prefix)
        {
            string file = Path.Combine(DataDir, "cds", (prefix ?? "").ToUpperInvariant() + ".json");
            return prefix != null && Regex.IsMatch(prefix, "^[A-Za-z0-9]+$") && File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        IEnumerable<JsonNode> AllCdsData() =>
            Directory.GetFiles(Path.Combine(DataDir, "cds"), "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f)));

        static readonly string NoRecords = "{\"message\":\"No records found.\",\"content\":{\"data\":null}}";

        static string Data(object data) => JsonSerializer.Serialize(new { message = "Success", content = new { data } }, JsonOptions);

        // GET SNPDetails?SNP=<prefix> -> {"content":{"data":{"SNPList":[{SNP, SNBegin, SNEnd, SNPType, updatedTime}]}}}
        void SnpDetails(Call call) =>
            call.Text(Data(new { SNPList = CdsData(call.Query["SNP"])?["ranges"] ?? new JsonArray() }), "application/json");

        /// <summary>The machine's troubleshooting data when it has codes for the asked serial number range, else null.</summary>
        JsonNode CdsCodesData(Call call)
        {
            JsonNode data = CdsData(call.Query["SNP"]);
            return data?["modules"] != null && Overlaps((string)data["SNBegin"], (string)data["SNEnd"], call.Query["SNBegin"], call.Query["SNEnd"]) ? data : null;
        }

        // GET AllCodes?SNP=&SNBegin=&SNEnd= -> {"content":{"data":{"SerialNumberList":[{"modules":[{mid, description, codesList, eventList}]}]}}}
        void AllCodes(Call call)
        {
            JsonNode data = CdsCodesData(call);
            call.Text(data == null ? NoRecords : Data(new { SerialNumberList = new[] { new { modules = Modules(data) } } }), "application/json");
        }

        // GET Allsymptoms?SNP=&SNBegin=&SNEnd= -> {"content":{"data":{"SerialNumberList":[{"symptoms":[{symptomID, description, isCovered, SymLinks}]}]}}}
        void AllSymptoms(Call call)
        {
            JsonNode data = CdsCodesData(call);
            call.Text(data == null ? NoRecords : Data(new { SerialNumberList = new[] { new { symptoms = Symptoms(data) } } }), "application/json");
        }

        static JsonArray Links(params (string ie, string title)[] links) =>
            new JsonArray(links.Select(l => (JsonNode)new JsonObject { ["title"] = l.title, ["ieControlNumber"] = l.ie, ["mediaNumber"] = "", ["SISLink"] = "" }).ToArray());

        static JsonArray Modules(JsonNode data)
        {
            JsonObject procedures = data["procedures"] as JsonObject ?? new JsonObject();
            JsonArray modules = new JsonArray();
            foreach (JsonNode m in data["modules"].AsArray())
            {
                string mid = (string)m["mid"];
                int ie = (int)m["firstIe"];
                JsonArray codes = new JsonArray(), events = new JsonArray();
                foreach (JsonNode c in m["components"].AsArray())
                    foreach (JsonNode f in m["failures"].AsArray())
                    {
                        string id = mid + "-" + c[0] + "-" + f[0], text = c[1] + " - " + f[1];
                        bool covered = procedures.ContainsKey(id);
                        codes.Add(new JsonObject
                        {
                            ["cidDescription"] = (string)c[1], ["fmiDescription"] = (string)f[1], ["component"] = (string)c[0],
                            ["failure"] = (string)f[0], ["failureType"] = "FMI", ["componentType"] = "CID",
                            ["isCovered"] = covered ? "true" : "false", ["description"] = text, ["codeID"] = id,
                            ["SISLinks"] = covered ? Links() : Links(("i0" + ie++, text)),
                        });
                    }
                foreach (JsonNode e in m["events"]?.AsArray() ?? new JsonArray())
                {
                    string id = mid + "-E" + e[0];
                    bool covered = procedures.ContainsKey(id);
                    events.Add(new JsonObject
                    {
                        ["eventid"] = (string)e[0], ["failure"] = (string)e[1], ["failureType"] = "Event", ["eventType"] = "E",
                        ["isCovered"] = covered ? "true" : "false", ["Description"] = (string)e[2], ["codeID"] = id,
                        ["SISLinks"] = covered ? Links() : Links(("i0" + ie++, (string)e[2])),
                    });
                }
                modules.Add(new JsonObject { ["mid"] = mid, ["description"] = (string)m["description"], ["codesList"] = codes, ["eventList"] = events });
            }
            return modules;
        }

        static JsonArray Symptoms(JsonNode data)
        {
            JsonObject procedures = data["procedures"] as JsonObject ?? new JsonObject();
            return new JsonArray((data["symptoms"]?.AsArray() ?? new JsonArray()).Select(s => (JsonNode)new JsonObject
            {
                ["symptomID"] = (string)s["symptomID"], ["description"] = (string)s["description"],
                ["isCovered"] = procedures.ContainsKey((string)s["symptomID"]) ? "true" : "false",
                ["SymLinks"] = new JsonArray(new JsonObject { ["SISLinks"] = Links((s["ies"]?.AsArray() ?? new JsonArray()).Select(l => ((string)l[0], (string)l[1])).ToArray()) }),
            }).ToArray());
        }

        /// <summary>The IEs that a machine's troubleshooting links (CDS codes, events, symptoms, procedure steps; the
        /// IE column of its bundle's sheets) with their titles.</summary>
        IEnumerable<KeyValuePair<string, string>> TroubleshootingIes(string prefix)
        {
            JsonNode data = CdsData(prefix);
            if (data?["modules"] != null)
                foreach (JsonNode link in Modules(data).SelectMany(m => m["codesList"].AsArray().Concat(m["eventList"].AsArray()))
                    .Concat(Symptoms(data).Select(s => s["SymLinks"][0])).SelectMany(c => c["SISLinks"].AsArray()))
                    yield return new KeyValuePair<string, string>((string)link["ieControlNumber"], (string)link["title"]);
            foreach (JsonNode p in (data?["procedures"] as JsonObject)?.Select(p => p.Value) ?? Enumerable.Empty<JsonNode>())
                foreach (JsonNode v in p["steps"].AsArray().SelectMany(s => s["ValuesGnumbers"].AsArray()).Where(v => ((string)v).StartsWith("i0")))
                    yield return new KeyValuePair<string, string>((string)v, "Troubleshooting Step");
            string index = Path.Combine(DataDir, "bundles", "machines3_win", "index.xml");
            Match row = Regex.Match(File.ReadAllText(index), ">" + prefix + "<.*?>([^<>]+)\\.unity3d<");
            string bundle = Path.Combine(DataDir, "bundles", row.Groups[1].Value);
            if (row.Success && Directory.Exists(bundle))
                foreach (string sheet in Directory.GetFiles(bundle, "*.xml"))
                    foreach (Match ie in Regex.Matches(File.ReadAllText(sheet), ">(i0\\d+)<"))
                        yield return new KeyValuePair<string, string>(ie.Groups[1].Value, "Troubleshooting Procedure");
        }

        // GET FetchProcedureDetails?codeId= / FetchSymptomsDetails?SymptomID= -> {"content":{"data":{"<kind>":{codeID
        // or symptomID, systemResponse, stepsList, gnumberList}}}}; the two lists are JSON text with '' for quotes.
        void Procedure(Call call, string id, string kind)
        {
            JsonNode p = AllCdsData().Select(d => d["procedures"]?[id ?? ""]).FirstOrDefault(x => x != null);
            if (p == null) { call.Text(NoRecords, "application/json"); return; }
            JsonArray steps = p["steps"].AsArray();
            var list = steps.Select((s, i) => new
            {
                DescriptionID = (string)s["DescriptionID"], Parts = (s["parts"]?.AsArray() ?? new JsonArray()).Select(v => (string)v).ToArray(), Tools = new string[0],
                ValuesGnumbers = s["ValuesGnumbers"].AsArray().Select(v => (string)v),
                Results = s["Results"].AsArray().Select((r, j) => new { Result = (string)r, StepNumber = j == 0 && i + 1 < steps.Count ? (i + 2).ToString() : "end" }),
            });
            var gnumbers = new { List = (p["gnumbers"]?.AsArray() ?? new JsonArray()).Select(g => new { Number = (string)g[0], Type = (string)g[1] }) };
            var details = new Dictionary<string, object>
            {
                [kind == "SymptomDetails" ? "symptomID" : "codeID"] = id, ["modifier"] = "", ["systemResponse"] = (string)p["systemResponse"],
                ["stepsList"] = JsonSerializer.Serialize(new { StepsList = list }).Replace("\"", "''"),
                ["gnumberList"] = JsonSerializer.Serialize(gnumbers).Replace("\"", "''"),
            };
            call.Text(Data(new Dictionary<string, object> { [kind] = details }), "application/json");
        }

        // GET FetchParagraph?paragraphId= -> {"content":{"data":{paragraphId, paragraphDescription: URL-escaped text}}}
        void Paragraph(Call call)
        {
            string id = call.Query["paragraphId"] ?? "";
            string text = AllCdsData().Select(d => (string)d["paragraphs"]?[id]).FirstOrDefault(t => t != null);
            if (text == null) call.Error(404, "not_found", "no paragraph " + id);
            else call.Text(Data(new { paragraphId = id, paragraphDescription = Uri.EscapeDataString(text) }), "application/json");
        }

        // GET viewTable?tableid= -> {"content":{"data":{"HTML": URL-escaped table}}}
        void ViewTable(Call call)
        {
            string id = call.Query["tableid"] ?? "";
            string html = AllCdsData().Select(d => (string)d["tables"]?[id]).FirstOrDefault(t => t != null);
            if (html == null) call.Error(404, "not_found", "no table " + id);
            else call.Text(Data(new { HTML = Uri.EscapeDataString(html) }), "application/json");
        }
    }
}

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
}

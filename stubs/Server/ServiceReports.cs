// Replacement of the CDS service reports store (APIDomains.CDSDomain), one store behind both path families:
// /CatDiagnosticServices/ServiceReport/... (what ServiceReportsManager sends) and /DraveLin/ServiceReport/...
// (what ServiceReportsOnlineViewer reads). A report is kept as the JSON that FetchServiceReport answers:
// {ServiceReportId, ReportType ("ServiceReport" guided, "ActionReport" unguided), DealerCode, CreatedBy, CreatedTime
// (yyyy-MM-ddTHH:mm:ss), SerialNumber, ReportTitle, DiagnosticCode, DiagnosticDescription, RepairNotes, PartResolution,
// FileReferences, GuidedSteps [{ServiceReportStepId, Step, Result, Observed, FileReferences}], UnGuidedSteps
// [{ServiceReportStepId, MediaNumber, IE, IETitle, ActionNote, InfoType, DateTime, FileReferences}]}; an attachment as
// the download's answer {fileContent (base64), fileName, fileType, ServiceReportId, StepOrActionReportId}.
// Seed: data/servicereports/<id>.json and attachments/<fileRefId>.json (other dealers' reports too); what the app
// sends: <state>/servicereports/ in the same layout.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
    public partial class StandInServer
    {
        readonly object reportsLock = new object();

        void MapServiceReports()
        {
            Map("POST", "/CatDiagnosticServices/ServiceReport/AddGuidedServiceReport", call => AddServiceReport(call, true), bearer: true);
            Map("POST", "/CatDiagnosticServices/ServiceReport/AddUnGuidedServiceReport", call => AddServiceReport(call, false), bearer: true);
            Map("POST", "/CatDiagnosticServices/ServiceReport/UploadServiceReportAttachment", UploadAttachment, bearer: true);
            Map("POST", "/DraveLin/ServiceReport/SearchServiceReport", SearchServiceReports, bearer: true);
            Map("GET", "/DraveLin/ServiceReport/FetchServiceReport", FetchServiceReport, bearer: true);
            Map("GET", "/DraveLin/ServiceReport/DownloadServiceReportAttachment", DownloadAttachment, bearer: true);
        }

        string ReportsDir(string sub = "") => Path.Combine(StateDir, "servicereports", sub);

        /// <summary>A kept file by id, from the state folder first, then the seed data; null when there is none.</summary>
        string ReportFile(string sub, string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("..")) return null;
            return new[] { ReportsDir(sub), Path.Combine(DataDir, "servicereports", sub) }
                .Select(d => Path.Combine(d, id + ".json")).FirstOrDefault(File.Exists);
        }

        static JsonNode Body(Call call)
        {
            try { return JsonNode.Parse(call.Body) as JsonObject; }
            catch (JsonException) { return null; }
        }

        // POST Add(Un)GuidedServiceReport (Bearer), the app's ServiceReport JSON -> {"content":{"data":{ServiceReportId,
        // Steps:[{ServiceReportStepId, StepId | IETitle}]}}}
        void AddServiceReport(Call call, bool guided)
        {
            JsonNode r = Body(call);
            if (r == null) { call.Error(400, "bad_request", "the body is not a report"); return; }
            string id = Guid.NewGuid().ToString();
            string dealer = (string)r["DealerCode"];
            var steps = new JsonArray();
            var report = new JsonObject
            {
                ["ServiceReportId"] = id,
                ["ReportType"] = guided ? "ServiceReport" : "ActionReport",
                ["DealerCode"] = string.IsNullOrEmpty(dealer) ? call.User.cattoplevelorgcode : dealer,
                ["CreatedBy"] = call.User.catloginid,
                ["CreatedTime"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                ["SerialNumber"] = (string)r["SerialNumber"] ?? "",
                ["ReportTitle"] = (string)r["ReportTitle"] ?? "",
                ["DiagnosticCode"] = r["DiagnosticCode"]?.DeepClone() ?? new JsonObject { ["MID"] = "", ["ComponentId"] = "", ["Failure"] = "" },
                ["DiagnosticDescription"] = (string)r["DiagnosticDescription"] ?? "",
                ["RepairNotes"] = (string)r["RepairNotes"] ?? "",
                ["ViewerOption"] = (string)r["ViewerOption"] ?? "",
                ["PartResolution"] = r["PartResolution"]?.DeepClone() ?? new JsonArray(),
                ["FileReferences"] = new JsonArray(), // the app's FileRefIds hold image data: the attachments come apart
            };
            var kept = new JsonArray();
            foreach (JsonNode s in (r[guided ? "GuidedSteps" : "UnGuidedSteps"] as JsonArray) ?? new JsonArray())
            {
                string stepId = Guid.NewGuid().ToString();
                JsonObject step = guided
                    ? new JsonObject { ["Step"] = (string)s["StepId"], ["Result"] = (string)s["ResultId"], ["Observed"] = (string)s["Observed"] }
                    : new JsonObject { ["MediaNumber"] = (string)s["MediaNumber"], ["IE"] = (string)s["IE"], ["IETitle"] = (string)s["IETitle"],
                        ["ActionNote"] = (string)s["ActionNote"], ["InfoType"] = (string)s["InfoType"], ["DateTime"] = (string)s["DateTime"] };
                step["ServiceReportStepId"] = stepId;
                step["FileReferences"] = new JsonArray();
                kept.Add(step);
                steps.Add(guided ? new JsonObject { ["ServiceReportStepId"] = stepId, ["StepId"] = (string)s["StepId"] }
                    : new JsonObject { ["ServiceReportStepId"] = stepId, ["IETitle"] = (string)s["IETitle"] });
            }
            report["GuidedSteps"] = guided ? kept : new JsonArray();
            report["UnGuidedSteps"] = guided ? new JsonArray() : kept;
            lock (reportsLock) Keep("", id, report);
            call.Text(Data(new { ServiceReportId = id, Steps = steps }), "application/json");
        }

        void Keep(string sub, string id, JsonNode node)
        {
            Directory.CreateDirectory(ReportsDir(sub));
            File.WriteAllText(Path.Combine(ReportsDir(sub), id + ".json"), node.ToJsonString(JsonOptions));
        }

        // POST UploadServiceReportAttachment (Bearer) {ServiceReportId, [ServiceReportStepId], FileName, FileType,
        // FileContentBase64: [byte values]} -> {"content":{"data":{"fileRefId"}}}; the id joins the report's or step's FileReferences
        void UploadAttachment(Call call)
        {
            JsonNode a = Body(call);
            byte[] bytes;
            try { bytes = a?["FileContentBase64"]?.AsArray().Select(b => (byte)b.GetValue<int>()).ToArray(); }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException) { bytes = null; }
            if (bytes == null || bytes.Length == 0) { call.Error(400, "bad_request", "no file content"); return; }
            string reportId = (string)a["ServiceReportId"], stepId = (string)a["ServiceReportStepId"];
            lock (reportsLock)
            {
                string file = ReportFile("", reportId);
                if (file == null) { call.Error(404, "not_found", "no service report " + reportId); return; }
                JsonNode report = JsonNode.Parse(File.ReadAllText(file));
                JsonNode owner = stepId == null ? report
                    : ((report["GuidedSteps"] as JsonArray) ?? new JsonArray()).Concat((report["UnGuidedSteps"] as JsonArray) ?? new JsonArray())
                        .FirstOrDefault(s => (string)s["ServiceReportStepId"] == stepId);
                if (owner == null) { call.Error(404, "not_found", "no step " + stepId + " in report " + reportId); return; }
                string fileRefId = Guid.NewGuid().ToString("N");
                Keep("attachments", fileRefId, new JsonObject
                {
                    ["fileContent"] = Convert.ToBase64String(bytes), ["fileName"] = (string)a["FileName"], ["fileType"] = (string)a["FileType"],
                    ["ServiceReportId"] = reportId, ["StepOrActionReportId"] = stepId,
                });
                owner["FileReferences"].AsArray().Add(new JsonObject { ["FileRefId"] = fileRefId });
                Keep("", reportId, report);
                call.Text(Data(new { fileRefId }), "application/json");
            }
        }

        /// <summary>Every kept report, the state's over the seed's of the same id.</summary>
        JsonNode[] AllReports()
        {
            lock (reportsLock)
                return new[] { ReportsDir(), Path.Combine(DataDir, "servicereports") }.Where(Directory.Exists)
                    .SelectMany(d => Directory.GetFiles(d, "*.json")).GroupBy(Path.GetFileName)
                    .Select(g => JsonNode.Parse(File.ReadAllText(g.First()))).ToArray();
        }

        // POST SearchServiceReport (Bearer) {"FromDate", "ToDate"} (yyyy-MM-dd, both days included; empty = open) ->
        // {"content":{"data":{"searchServiceReports":[{ServiceReportId, DealerCode, SerialNumber, DiagnosticCode, CreatedBy,
        // ReportType, CreatedTime}]}}}, newest first; every dealer's (the app keeps its own dealer's)
        void SearchServiceReports(Call call)
        {
            JsonNode q = Body(call);
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            string f = (string)q?["FromDate"], t = (string)q?["ToDate"];
            if (q == null || !string.IsNullOrWhiteSpace(f) && !DateTime.TryParse(f, CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
                || !string.IsNullOrWhiteSpace(t) && !DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
            {
                call.Error(400, "bad_request", "FromDate and ToDate are dates (yyyy-MM-dd)");
                return;
            }
            var found = AllReports()
                .Select(r => (r, when: DateTime.Parse((string)r["CreatedTime"], CultureInfo.InvariantCulture)))
                .Where(x => x.when.Date >= from.Date && x.when.Date <= to.Date).OrderByDescending(x => x.when)
                .Select(x => new JsonObject
                {
                    ["ServiceReportId"] = (string)x.r["ServiceReportId"], ["DealerCode"] = (string)x.r["DealerCode"],
                    ["SerialNumber"] = (string)x.r["SerialNumber"], ["DiagnosticCode"] = x.r["DiagnosticCode"]?.DeepClone(),
                    ["CreatedBy"] = (string)x.r["CreatedBy"], ["ReportType"] = (string)x.r["ReportType"], ["CreatedTime"] = (string)x.r["CreatedTime"],
                }).ToArray();
            call.Text(Data(new { searchServiceReports = found }), "application/json");
        }

        // GET FetchServiceReport?ServiceReportId= (Bearer) -> {"content":{"data":<the kept report>}}
        void FetchServiceReport(Call call)
        {
            string file;
            lock (reportsLock) file = ReportFile("", call.Query["ServiceReportId"]);
            if (file == null) call.Error(404, "not_found", "no service report " + call.Query["ServiceReportId"]);
            else call.Text(Data(JsonNode.Parse(File.ReadAllText(file))), "application/json");
        }

        // GET DownloadServiceReportAttachment?fileRefId= (Bearer) -> the kept attachment, top level (no content/data)
        void DownloadAttachment(Call call)
        {
            string file;
            lock (reportsLock) file = ReportFile("attachments", call.Query["fileRefId"]);
            if (file == null) call.Error(404, "not_found", "no attachment " + call.Query["fileRefId"]);
            else call.Text(File.ReadAllText(file), "application/json");
        }
    }
}

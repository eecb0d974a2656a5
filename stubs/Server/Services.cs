// Replacement of the app's "services" API (APIDomains.DevcatcomDomain): /telematics/... paths.
// Telematics machines: data/telematics/machines.json, [{"serialNumber": "<prefix><sn>", "subscribed": bool,
// "faultCodes": [{..., "daysAgo": n}], "serviceMeterReadings": [{"serviceMeterReading": "h", "daysAgo": n}]}]: a
// code's or reading's time is n days before now. A machine with "subscribed": false has no Product Link subscription.
// As the API gateway does, every call needs a subscription key (Ocp-Apim-Subscription-Key, the app's Key field).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
    internal sealed class TelematicsMachine
    {
        public string serialNumber { get; set; }
        public bool subscribed { get; set; } = true;
        public List<Dictionary<string, JsonElement>> faultCodes { get; set; } = new List<Dictionary<string, JsonElement>>();
        public List<Dictionary<string, JsonElement>> serviceMeterReadings { get; set; } = new List<Dictionary<string, JsonElement>>();
    }

    public partial class StandInServer
    {
        void MapServices()
        {
            Map("GET", "/telematics/faultCodes/", FaultCodes, bearer: true);
            Map("GET", "/telematics/serviceMeterReadings/", ServiceMeterReadings, bearer: true);
        }

        // GET /telematics/faultCodes/?make=CAT&serialNumber=<prefix><sn>[&startTime=..&endTime=..][&limit=N] (Bearer,
        // subscription key) -> {"faultCodes":[codes started in the window, up to N]}; {"message":"No Record Found"} for
        // a machine not in the data; 403 for a machine without a subscription.
        void FaultCodes(Call call) => Telematics(call, "faultCodes", "startTime");

        // GET /telematics/serviceMeterReadings/?make=CAT&serialNumber=..&limit=N -> {"serviceMeterReadings":[newest first]}
        void ServiceMeterReadings(Call call) => Telematics(call, "serviceMeterReadings", "readingTime");

        void Telematics(Call call, string list, string timeField)
        {
            if (string.IsNullOrEmpty(call.Request.Headers["Ocp-Apim-Subscription-Key"]))
            {
                call.Json(new { statusCode = 401, message = "Access denied due to missing subscription key." }, 401);
                return;
            }
            string serial = call.Query["serialNumber"] ?? "";
            TelematicsMachine machine = JsonSerializer.Deserialize<List<TelematicsMachine>>(
                    File.ReadAllText(Path.Combine(DataDir, "telematics", "machines.json")), JsonOptions)
                .FirstOrDefault(m => string.Equals(m.serialNumber, serial, StringComparison.OrdinalIgnoreCase));
            if (machine == null) { call.Json(new { message = "No Record Found" }); return; }
            if (!machine.subscribed) { call.Json(new { message = "The machine " + serial + " has no Product Link subscription." }, 403); return; }
            DateTime from = Time(call.Query["startTime"], DateTime.MinValue), to = Time(call.Query["endTime"], DateTime.MaxValue);
            int limit = int.TryParse(call.Query["limit"], out int n) ? n : int.MaxValue;
            var items = (list == "faultCodes" ? machine.faultCodes : machine.serviceMeterReadings)
                .Select(item =>
                {
                    var copy = item.Where(kv => kv.Key != "daysAgo").ToDictionary(kv => kv.Key, kv => (object)kv.Value);
                    DateTime at = DateTime.UtcNow.AddDays(-item["daysAgo"].GetDouble());
                    copy[timeField] = at.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                    return (at, copy);
                })
                .Where(x => x.at >= from && x.at < to).OrderByDescending(x => x.at).Take(limit).Select(x => x.copy);
            call.Json(new Dictionary<string, object> { [list] = items });
        }

        static DateTime Time(string value, DateTime otherwise) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime t) ? t : otherwise;
    }
}

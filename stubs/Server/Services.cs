// Replacement of the app's "services" API (APIDomains.DevcatcomDomain): /telematics/... paths.
// Telematics machines: data/telematics/machines.json, [{"serialNumber": "<prefix><sn>", "faultCodes": [{...}]}].
// As the API gateway does, every call needs a subscription key (Ocp-Apim-Subscription-Key, the app's Key field).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
    internal sealed class TelematicsMachine
    {
        public string serialNumber { get; set; }
        public List<JsonElement> faultCodes { get; set; }
    }

    public partial class StandInServer
    {
        void MapServices()
        {
            Map("GET", "/telematics/faultCodes/", FaultCodes, bearer: true);
        }

        // GET /telematics/faultCodes/?make=CAT&serialNumber=<prefix><sn>&...&limit=N (Bearer, subscription key)
        // -> {"faultCodes":[up to N codes]} for a telematics machine, {"message":"No Record Found"} for any other.
        void FaultCodes(Call call)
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
            int limit = int.TryParse(call.Query["limit"], out int n) ? n : int.MaxValue;
            call.Json(new { faultCodes = machine.faultCodes.Take(limit) });
        }
    }
}

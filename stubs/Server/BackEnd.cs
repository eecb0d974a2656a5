// Replacement of the app's back-end service (APIDomains.BackEndDomain): /api/v1/... paths.
// Feedback messages are kept in <state>/feedback/, one JSON file each.
using System;
using System.IO;
using System.Text.Json;

namespace StandIn
{
    public partial class StandInServer
    {
        void MapBackEnd()
        {
            Map("GET", "/api/v1/generic/validateuser", ValidateUser, bearer: true);
            Map("POST", "/api/v1/generic/feedback", Feedback, bearer: true);
        }

        // GET /api/v1/generic/validateuser (Bearer): "true" for a user allowed to use the app, else 401.
        void ValidateUser(Call call)
        {
            if (call.User.allowed)
                call.Text("true");
            else
                call.Error(401, "not_authorized", call.User.catloginid + " may not use the app");
        }

        // POST /api/v1/generic/feedback (Bearer) {"subject","plaintextbody","htmlbody"}: kept with the sender and time.
        void Feedback(Call call)
        {
            JsonElement message;
            try { message = JsonDocument.Parse(call.Body).RootElement; }
            catch (JsonException) { call.Error(400, "invalid_request", "the body is not JSON"); return; }
            string dir = Path.Combine(StateDir, "feedback");
            Directory.CreateDirectory(dir);
            string id = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + NewId(6);
            File.WriteAllText(Path.Combine(dir, id + ".json"),
                JsonSerializer.Serialize(new { from = call.User.catloginid, received = DateTime.UtcNow, message }, JsonOptions));
            call.Json(new { id });
        }
    }
}

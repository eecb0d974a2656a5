// Replacement of the DSN ticket search (TelepathyLabManager.DSNDomain): GET /search?q=<keywords> with Basic
// authorisation. Tickets: data/dsn/tickets.json, each in the shape the app reads plus "category" (its path in the
// category tree, e.g. ["Engine", "Fuel System", "Injectors"]). The account: data/dsn/account.json {user, password}.
// A ticket matches when every keyword is in one of its values (any case); the summary is the category tree of the
// matches, each node with the numbers of the tickets under it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
    public partial class StandInServer
    {
        void MapDsn()
        {
            Map("GET", "/search", DsnSearch);
        }

        // GET /search?q=fuel pressure (Basic) -> {"ticket_resolutions_summary":[tree], "tickets":[matches]}
        void DsnSearch(Call call)
        {
            JsonNode account = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "dsn", "account.json")));
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes((string)account["user"] + ":" + (string)account["password"]));
            if (call.Request.Headers["Authorization"] != expected)
            {
                call.Response.AddHeader("WWW-Authenticate", "Basic realm=\"dsn\"");
                call.Error(401, "unauthorized", "wrong or missing user name and password");
                return;
            }
            string[] words = (call.Query["q"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var matches = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "dsn", "tickets.json"))).AsArray()
                .Where(t => words.Length > 0 && words.All(w => Values(t).Any(v => v.Contains(w, StringComparison.OrdinalIgnoreCase))))
                .ToList();
            var summary = new JsonArray();
            foreach (JsonNode ticket in matches)
            {
                JsonArray level = summary;
                foreach (string name in ticket["category"].AsArray().Select(n => (string)n))
                {
                    JsonNode node = level.FirstOrDefault(n => (string)n["name"] == name);
                    if (node == null)
                        level.Add(node = new JsonObject { ["name"] = name, ["ticket_numbers"] = new JsonArray(), ["sub_categories"] = new JsonArray() });
                    node["ticket_numbers"].AsArray().Add((string)ticket["ticket_num"]);
                    level = node["sub_categories"].AsArray();
                }
                ticket.AsObject().Remove("category");
            }
            call.Json(new JsonObject { ["ticket_resolutions_summary"] = summary, ["tickets"] = new JsonArray(matches.Select(t => t.DeepClone()).ToArray()) });
        }

        /// <summary>Every string value in a JSON tree.</summary>
        static IEnumerable<string> Values(JsonNode node)
        {
            if (node is JsonObject o) return o.SelectMany(p => Values(p.Value));
            if (node is JsonArray a) return a.SelectMany(Values);
            return node == null ? Enumerable.Empty<string>() : new[] { node.ToString() };
        }
    }
}

// Stands in for the two web APIs the wallet reads, answering from the "assets" and "kitties" entries of the --data
// file, kept in the APIs' shapes: OpenSea's GET /api/v1/assets (owner, asset_contract_address, order_by=token_id,
// order_direction) and CryptoKitties' GET /kitties (offset, limit, owner_wallet_address). A query parameter that is
// given, even empty, keeps only the entries with that address. A kitty's image is its "image_png" (base64), served at
// /kitties/{id}/image, and its image_url points there.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Services
{
    static class WebApis
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/assets", (HttpRequest r) =>
            {
                var assets = List("assets").Where(a => Has(a, r.Query, "owner", "owner") && Has(a, r.Query, "asset_contract_address", "asset_contract"));
                Func<JsonNode, long> token = a => long.Parse(a["token_id"].ToString());
                if (r.Query["order_by"] == "token_id")
                    assets = r.Query["order_direction"] == "desc" ? assets.OrderByDescending(token) : assets.OrderBy(token);
                return Json(new JsonObject { ["assets"] = new JsonArray(assets.ToArray()) });
            });
            app.MapGet("/kitties", (HttpRequest r) =>
            {
                int.TryParse(r.Query["offset"], out int offset);
                var kitties = List("kitties").Where(k => Has(k, r.Query, "owner_wallet_address", "owner")).Skip(offset)
                    .Take(int.TryParse(r.Query["limit"], out int limit) ? limit : 20).ToArray();
                foreach (var k in kitties)
                {
                    k.AsObject().Remove("image_png");
                    k["image_url"] = r.Scheme + "://" + r.Host + "/kitties/" + k["id"] + "/image";
                }
                return Json(new JsonObject { ["offset"] = offset, ["results"] = new JsonArray(kitties) });
            });
            app.MapGet("/kitties/{id}/image", (string id) =>
            {
                var image = List("kitties").FirstOrDefault(k => k["id"]?.ToString() == id)?["image_png"];
                return image == null ? Results.NotFound() : Results.Bytes(Convert.FromBase64String(image.ToString()), "image/png");
            });
        }

        // The entries of the data file under key, each apart from the file's tree.
        static JsonNode[] List(string key) => Program.DataFile == null ? new JsonNode[0]
            : JsonNode.Parse(File.ReadAllText(Program.DataFile))?[key]?.AsArray().Select(n => n.DeepClone()).ToArray() ?? new JsonNode[0];

        static bool Has(JsonNode entry, IQueryCollection query, string parameter, string field) =>
            !query.ContainsKey(parameter) || string.Equals(entry[field]?["address"]?.ToString(), query[parameter], StringComparison.OrdinalIgnoreCase);

        static IResult Json(JsonObject answer) => Results.Text(answer.ToJsonString(), "application/json");
    }
}

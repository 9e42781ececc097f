// Stands in for the developers' LAN asset-bundle server: GET /AssetBundlesRacebox answers the "AssetBundlesRacebox"
// entry of the --data file (JSON {"files": [{"filename", "url"}]}), an empty list when there is none.
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Services
{
    static class AssetBundles
    {
        public static void Map(WebApplication app) => app.MapGet("/AssetBundlesRacebox", () =>
        {
            var data = Program.DataFile == null ? null : JsonNode.Parse(File.ReadAllText(Program.DataFile))?["AssetBundlesRacebox"];
            return Results.Text(data?.ToJsonString() ?? "{\"files\":[]}", "application/json");
        });
    }
}

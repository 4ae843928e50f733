// Stand-in for the TMDb API (v3), which these machines cannot reach. It serves the three calls
// that MovieApiService makes, from the small catalogue in catalogue.json:
//   GET /search/multi?query=...   films, series and people whose title or name holds the query
//   GET /movie/{id}, GET /tv/{id} details by id and kind; credits with append_to_response=credits
// The api_key and language parameters are ignored. Start it with
//   dotnet run --project stubs/TmdbStub --urls http://127.0.0.1:5055
// and point the program at it with TMDB_BASE_URL=http://127.0.0.1:5055.
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")))!.AsArray();

app.MapGet("/search/multi", (string? query) =>
{
    var results = new JsonArray();
    foreach (var entry in catalogue)
    {
        string title = (string?)entry!["title"] ?? (string?)entry["name"] ?? "";
        if (string.IsNullOrWhiteSpace(query) || !title.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)) continue;
        var result = entry.DeepClone().AsObject();
        result.Remove("credits");
        results.Add(result);
    }
    return Results.Json(new JsonObject { ["page"] = 1, ["results"] = results });
});

IResult Details(string kind, int id, string? appendToResponse)
{
    var entry = catalogue.FirstOrDefault(e => (string?)e!["media_type"] == kind && (int?)e["id"] == id);
    if (entry == null)
        return Results.Json(new JsonObject { ["success"] = false, ["status_message"] = "The resource you requested could not be found." }, statusCode: 404);

    var details = entry.DeepClone().AsObject();
    details.Remove("media_type");
    if (appendToResponse == null || !appendToResponse.Split(',').Contains("credits")) details.Remove("credits");
    return Results.Json(details);
}

app.MapGet("/movie/{id:int}", (int id, [Microsoft.AspNetCore.Mvc.FromQuery(Name = "append_to_response")] string? append) => Details("movie", id, append));
app.MapGet("/tv/{id:int}", (int id, [Microsoft.AspNetCore.Mvc.FromQuery(Name = "append_to_response")] string? append) => Details("tv", id, append));

app.Run();

using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

// Tests share static state (App.baseUrl, later Forms), so test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The lessons API stand-in on a fresh temp copy of stubs/ApiServer/sample, db.json changed by
/// <c>edit</c>: <c>await using var server = await LessonsServer.StartAsync(db => ...);</c>
/// </summary>
public sealed class LessonsServer : IAsyncDisposable
{
    static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample");
    readonly WebApplication app;
    public string Folder { get; }
    public string Url => app.Urls.First();

    LessonsServer(WebApplication app, string folder) { this.app = app; Folder = folder; }

    public static async Task<LessonsServer> StartAsync(Action<JsonObject> edit = null)
    {
        string folder = Directory.CreateTempSubdirectory("lessons-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "media"));
        foreach (var f in Directory.GetFiles(Path.Combine(Sample, "media")))
            File.Copy(f, Path.Combine(folder, "media", Path.GetFileName(f)));
        var db = JsonNode.Parse(File.ReadAllText(Path.Combine(Sample, "db.json"))).AsObject();
        edit?.Invoke(db);
        File.WriteAllText(Path.Combine(folder, "db.json"), db.ToJsonString());
        var app = LessonsApi.Create(folder, new[] { "--urls", "http://127.0.0.1:0" });
        await app.StartAsync();
        return new LessonsServer(app, folder);
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}

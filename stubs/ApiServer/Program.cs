// Stand-in for the lessons web API the app calls (ApiServices), started with a data folder:
//   dotnet run --project stubs/ApiServer -- <dataFolder> [--urls http://127.0.0.1:5077]
// <dataFolder>/db.json holds the data (read at each request); <dataFolder>/media/ is served under /media/.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

// Builds and runs a small web server over a data folder whose db.json is parsed again on each
// request outside /media, so edits show up without a restart. Files under the folder's media
// directory are served as static files, and any other /media path reaches the middleware and gets
// 404. The middleware checks the Token header and stores the parsed data and the matching user in
// HttpContext.Items for the handlers. The handlers copy records, make relative media paths
// absolute on the request's own host, and embed teachers with their lesson counts.
LessonsApi.Create(args[0], args[1..]).Run();

public static class LessonsApi
{
    static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static WebApplication Create(string dataFolder, string[] args)
    {
        string root = Path.GetFullPath(dataFolder), media = Path.Combine(root, "media"), file = Path.Combine(root, "db.json");
        if (!File.Exists(file)) throw new FileNotFoundException("No db.json in the data folder", file);
        bool hasMedia = Directory.Exists(media);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = root, WebRootPath = hasMedia ? media : root });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        var types = new FileExtensionContentTypeProvider();
        types.Mappings[".wav"] = "audio/wav";
        if (hasMedia)
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(media), RequestPath = "/media", ContentTypeProvider = types, ServeUnknownFileTypes = true, DefaultContentType = "application/octet-stream" });

        // /media/ is open (a missing file is 404). Elsewhere "Authorization: Token <t>" must hold
        // a user's token for /user/sibkets/ and the admin token for the rest, else 401.
        app.Use(async (c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/media")) { c.Response.StatusCode = 404; return; }
            var db = JsonNode.Parse(File.ReadAllText(file));
            string auth = c.Request.Headers.Authorization.ToString();
            string token = auth.StartsWith("Token ") ? auth.Substring(6).Trim() : null;
            var user = token == null ? null : List(db, "users").FirstOrDefault(u => (string)u["token"] == token);
            bool ok = c.Request.Path.StartsWithSegments("/user/sibkets") ? user != null : token != null && token == (string)db["admintoken"];
            if (!ok) { c.Response.StatusCode = 401; return; }
            c.Items["db"] = db;
            c.Items["user"] = user;
            await next();
        });

        app.MapGet("/sibkets/", (HttpContext c) => Reply(Sibkets(c)));
        app.MapGet("/teachers/", (HttpContext c) => Reply(new JsonArray(List(Db(c), "teachers").Select(t => (JsonNode)Teacher(c, t)).ToArray())));
        app.MapGet("/adverts/", (HttpContext c) => Reply(new JsonArray(List(Db(c), "adverts").Select(a => (JsonNode)Links(c, a, "banner")).ToArray())));
        app.MapGet("/api/appversion/", (HttpContext c) =>
        {
            var v = List(Db(c), "appversions").FirstOrDefault(a => a["id"]?.ToString() == c.Request.Query["appid"]);
            return v == null ? Results.NotFound() : Reply(v);
        });
        app.MapGet("/user/sibkets/", (HttpContext c) =>
        {
            var ids = List((JsonNode)c.Items["user"], "sibkets").Select(i => i.ToString()).ToList();
            var all = List(Db(c), "sibkets");
            return Reply(new JsonArray(ids.Select(id => all.FirstOrDefault(s => s["id"]?.ToString() == id)).Where(s => s != null)
                .Select(s => (JsonNode)new JsonObject { ["sibket"] = Sibket(c, s) }).ToArray()));
        });
        return app;
    }

    // Query as ApiServices sends it: search, else teacherid, else all; then featured, new, page (10 a page).
    static JsonArray Sibkets(HttpContext c)
    {
        var q = c.Request.Query;
        IEnumerable<JsonNode> list = List(Db(c), "sibkets");
        if (!string.IsNullOrEmpty(q["search"]))
            list = list.Where(s => ((string)s["title"] ?? "").Contains(q["search"].ToString(), StringComparison.OrdinalIgnoreCase));
        else if (!string.IsNullOrEmpty(q["teacherid"]))
            list = list.Where(s => s["teacherid"]?.ToString() == q["teacherid"]);
        if (q.ContainsKey("featured"))
            list = list.Where(s => s["featured"]?.GetValue<bool>() == true);
        list = q.ContainsKey("new")
            ? list.OrderByDescending(s => DateTimeOffset.Parse((string)s["dateposted"], System.Globalization.CultureInfo.InvariantCulture)).ThenByDescending(s => (int)s["id"])
            : list.OrderBy(s => (int)s["id"]);
        if (int.TryParse(q["page"], out int page))
            list = list.Skip((Math.Max(page, 1) - 1) * 10).Take(10);
        return new JsonArray(list.Select(s => (JsonNode)Sibket(c, s)).ToArray());
    }

    static JsonObject Sibket(HttpContext c, JsonNode s)
    {
        var o = Links(c, s, "audiofile", "videofile", "banner");
        var t = List(Db(c), "teachers").FirstOrDefault(t => t["id"]?.ToString() == s["teacherid"]?.ToString());
        o.Remove("teacherid");
        o["teacher"] = t == null ? null : Teacher(c, t);
        return o;
    }

    static JsonObject Teacher(HttpContext c, JsonNode t)
    {
        var o = Links(c, t, "image");
        o["sibketscount"] = List(Db(c), "sibkets").Count(s => s["teacherid"]?.ToString() == t["id"]?.ToString());
        return o;
    }

    // Copy of n with relative media paths made absolute on this server's own address.
    static JsonObject Links(HttpContext c, JsonNode n, params string[] keys)
    {
        var o = n.DeepClone().AsObject();
        foreach (var k in keys)
        {
            string v = (string)o[k];
            if (v != null && !v.Contains("://"))
                o[k] = $"{c.Request.Scheme}://{c.Request.Host}/{v.TrimStart('/')}";
        }
        return o;
    }

    static JsonNode Db(HttpContext c) => (JsonNode)c.Items["db"];
    static JsonArray List(JsonNode n, string key) => n?[key]?.AsArray() ?? new JsonArray();
    static IResult Reply(JsonNode n) => Results.Text(n.ToJsonString(Options), "application/json; charset=utf-8");
}

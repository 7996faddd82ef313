using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using PhoneDevice;
using ValroLia;
using Xunit;

/// <summary>
/// The app launched on the device stand-in against its own copy of the lessons API, the adverts
/// left out unless asked for: <c>await using var app = await AppSession.LaunchAsync();</c>
/// </summary>
public sealed class AppSession : IAsyncDisposable
{
    public LessonsServer Server { get; private set; }
    public Phone Phone { get; private set; }
    public string Screen { get; private set; }

    public static async Task<AppSession> LaunchAsync(Action<JsonObject> edit = null, bool adverts = false)
    {
        var server = await LessonsServer.StartAsync(db =>
        {
            if (!adverts)
                db["adverts"] = new JsonArray();
            edit?.Invoke(db);
        });
        App.baseUrl = server.Url;
        var session = new AppSession { Server = server, Phone = new Phone() };
        session.Screen = await Task.Run(session.Phone.Launch);
        return session;
    }

    public string Do(string command) => Screen = Phone.Do(command);

    /// <summary>Taps the first numbered item whose text holds <c>text</c>.</summary>
    public string Tap(string text) => Do(Number(text));

    public string Number(string text)
    {
        var match = Regex.Match(Screen, @"^\[(\d+)\] .*" + Regex.Escape(text), RegexOptions.Multiline);
        Assert.True(match.Success, "no item '" + text + "' on the screen:\n" + Screen);
        return match.Groups[1].Value;
    }

    public async ValueTask DisposeAsync()
    {
        Phone.Dispose();
        await Server.DisposeAsync();
    }
}

// Stands in for Android's WebView (android.webkit); here Debian's chromium, headless, over the DevTools protocol.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Android.Webkit;

public class WebView : Android.Views.View
{
    static readonly object gate = new();
    static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(10) };
    static Process browser;
    static string dataDir, root; // root: http://127.0.0.1:<DevTools port>
    static WebView() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Shutdown();

    readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> pending = new();
    readonly SemaphoreSlim sendLock = new(1, 1);
    ClientWebSocket ws;
    string id;
    int next;
    Task ready; // tab creation, then each navigation, chained in call order

    public WebView(Android.Content.Context context) : base(context)
    {
    }

    /// <summary>
    /// Holds the last URL asked for; Android's Url gives the page actually shown, after redirects.
    /// </summary>
    public string Url { get; private set; }

    public void LoadUrl(string url)
    {
        Url = url;
        lock (pending) { var prev = ready; ready = Task.Run(() => Go(prev, url)); }
    }

    async Task Go(Task prev, string url)
    {
        try { if (prev != null) await prev; } catch { } // a failed step must not block later ones
        if (ws?.State != WebSocketState.Open)
        {
            var req = new HttpRequestMessage(HttpMethod.Put, $"{Browser()}/json/new?about:blank");
            var tab = JsonDocument.Parse(await (await http.SendAsync(req)).Content.ReadAsStringAsync()).RootElement;
            id = tab.GetProperty("id").GetString();
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(tab.GetProperty("webSocketDebuggerUrl").GetString()), default);
            ws = socket;
            _ = Task.Run(() => Receive(socket));
        }
        await Send("Page.navigate", new JsonObject { ["url"] = url }); // answered once the new document commits
        for (int i = 0; i < 100 && await EvaluateNow("document.readyState") != "\"complete\""; i++) // the page's load, up to 10 s
            await Task.Delay(100);
    }

    /// <summary>
    /// Hands back the result as a JSON string in a task, and "null" on any failure; Android's
    /// EvaluateJavascript passes it to a callback instead.
    /// </summary>
    public async Task<string> EvaluateJavascript(string script)
    {
        try
        {
            // Waits first for every queued navigation and its load; Android runs the script in
            // whatever page is current.
            try { await ready; } catch { }
            return await EvaluateNow(script);
        }
        catch { return "null"; } // no tab, navigation in progress, browser gone
    }

    async Task<string> EvaluateNow(string script)
    {
        var r = await Send("Runtime.evaluate", new JsonObject { ["expression"] = script, ["returnByValue"] = true, ["awaitPromise"] = false });
        // no "value" for undefined, NaN, Infinity, functions: JSON.stringify gives null/nothing too
        return r.TryGetProperty("exceptionDetails", out _) || !r.GetProperty("result").TryGetProperty("value", out var v) ? "null" : v.GetRawText();
    }

    public void Destroy()
    {
        ws?.Abort(); ws = null;
        try { if (id != null && root != null) http.GetAsync($"{root}/json/close/{id}").Wait(2000); } catch { }
    }

    async Task<JsonElement> Send(string method, JsonObject args)
    {
        var socket = ws ?? throw new InvalidOperationException("no tab");
        int n = Interlocked.Increment(ref next);
        var tcs = pending[n] = new(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(new JsonObject { ["id"] = n, ["method"] = method, ["params"] = args });
            await sendLock.WaitAsync();
            try { await socket.SendAsync(bytes, WebSocketMessageType.Text, true, default); }
            finally { sendLock.Release(); }
            var reply = await tcs.Task.WaitAsync(TimeSpan.FromSeconds(30));
            return reply.TryGetProperty("error", out var e) ? throw new InvalidOperationException(e.ToString()) : reply.GetProperty("result");
        }
        finally { pending.TryRemove(n, out _); }
    }

    async Task Receive(ClientWebSocket socket)
    {
        var buf = new byte[1 << 16];
        var msg = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await socket.ReceiveAsync(buf, default);
                if (r.MessageType == WebSocketMessageType.Close) break;
                msg.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var m = JsonDocument.Parse(msg.ToArray()).RootElement;
                msg.SetLength(0);
                if (m.TryGetProperty("id", out var n) && pending.TryRemove(n.GetInt32(), out var tcs)) tcs.TrySetResult(m);
            } // events (no id) ignored
        }
        catch { }
        foreach (var tcs in pending.Values) tcs.TrySetException(new WebSocketException("tab closed"));
    }

    static string Browser()
    {
        lock (gate)
        {
            if (root != null) return root;
            dataDir = Directory.CreateTempSubdirectory("webview-").FullName;
            var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("CHROMIUM") ?? "/usr/bin/chromium") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-sync --autoplay-policy=no-user-gesture-required --remote-debugging-port=0".Split(' '))
                psi.ArgumentList.Add(a);
            psi.ArgumentList.Add("--user-data-dir=" + dataDir);
            browser = Process.Start(psi);
            browser.BeginOutputReadLine(); browser.BeginErrorReadLine(); // drain and drop its logging
            var portFile = Path.Combine(dataDir, "DevToolsActivePort");
            for (int i = 0; i < 600 && !browser.HasExited; i++, Thread.Sleep(50)) // up to 30 s
                if (File.Exists(portFile) && int.TryParse(File.ReadLines(portFile).FirstOrDefault(), out var port) && port > 0)
                    return root = $"http://127.0.0.1:{port}";
            Shutdown();
            throw new InvalidOperationException("chromium did not start");
        }
    }

    public static void Shutdown()
    {
        lock (gate)
        {
            try { if (browser is { HasExited: false }) { browser.Kill(true); browser.WaitForExit(5000); } } catch { }
            try { if (dataDir != null) Directory.Delete(dataDir, true); } catch { }
            browser = null; dataDir = root = null;
        }
    }
}

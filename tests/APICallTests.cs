/*
 * Drives APICall's shared request queue against an HttpListener on a free loopback port. It checks
 * what was sent, and in what order, from the server's own log of requests. The constructor starts
 * the listener and a background thread running Serve, and it creates the APICall component once.
 * Each test queues calls and then steps frames until its callbacks have set local variables. It
 * then compares Received with the paths it expects. Dispose closes the listener, which makes the
 * blocked GetContext throw and ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// APICall's queue against an HTTP listener on loopback, its frames run by the stand-in engine's loop.
public class APICallTests : IDisposable {
    static readonly byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg==");
    static readonly byte[] jpg = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4z8AAAAMBAQD3A0FDAAAAAElFTkSuQmCC");
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Shared by the serving thread and the test thread, so every access locks it. Each entry is
    /// the raw URL with the request body appended, so a POST to /form with body a=1 is logged as
    /// /forma=1.
    /// </summary>
    readonly List<string> received = new List<string>();
    /// <summary>
    /// A fresh free port per test instance keeps an earlier test's listener from answering. The
    /// trailing slash is required of HttpListener prefixes.
    /// </summary>
    readonly string address = "http://127.0.0.1:" + Frames.FreePort() + "/";

    public APICallTests() {
        listener.Prefixes.Add(address);
        listener.Start();
        // A background thread, so a thread blocked in GetContext can't keep the test process
        // alive.
        new Thread(Serve) { IsBackground = true }.Start();
        // APICall.Instance is static and outlives each test instance, so only the first test to
        // run creates the component.
        if (APICall.Instance == null) {
            new GameObject("APICall").AddComponent<APICall>();
        }
    }

    // Records each request's address and body; answers a 3x2 image for .png, a 1x1 one for .jpg, 404 for /missing.
    void Serve() {
        try {
            while (true) {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                lock (received) {
                    // The body is read before answering; a GET adds an empty string.
                    received.Add(context.Request.RawUrl + new StreamReader(context.Request.InputStream).ReadToEnd());
                }
                context.Response.StatusCode = path == "/missing" ? 404 : 200;
                // Image paths get image bytes. Every other path, /missing included, gets "ok "
                // plus the decoded q parameter: ?q=a+b%26c answers ok a b&c.
                context.Response.OutputStream.Write(path.EndsWith(".png") ? png : path.EndsWith(".jpg") ? jpg : Encoding.UTF8.GetBytes("ok " + context.Request.QueryString["q"]));
                context.Response.Close();
            }
        }
        catch (Exception) {
            // The listener was closed.
        }
    }

    /// <summary>
    /// A copy taken under the lock, so assertions don't race with requests still arriving.
    /// </summary>
    string[] Received() {
        lock (received) {
            return received.ToArray();
        }
    }

    public void Dispose() {
        listener.Close();
    }

    [Fact]
    public void GetSendsEscapedParametersAndAnErrorRunsTheErrorCallback() {
        string answer = null;
        bool failed = false;
        // The space is sent as + and & as %26. The expected URL ends in &, so each pair is
        // followed by one.
        APICall.GET(address + "find", new Dictionary<string, string> { { "q", "a b&c" } }, request => answer = request.downloadHandler.text);
        // The third argument is the error callback. The 404 sets isHttpError, and answer keeping
        // the first call's text shows the success callback didn't run.
        APICall.GET(address + "missing", request => answer = "no error", request => failed = request.isHttpError);
        Frames.RunUntil(() => failed);
        Assert.Equal(new[] { "/find?q=a+b%26c&", "/missing" }, Received());
        Assert.Equal("ok a b&c", answer);
    }

    [Fact]
    public void CallsGoOneAtATimeHighPriorityRightAfterTheOneInFlight() {
        int answered = 0;
        foreach (string name in new[] { "a", "b", "c" }) {
            APICall.GET(address + name, request => answered++);
        }
        // The fourth argument marks the call high priority, which moves it ahead of the waiting b
        // and c.
        APICall.GET(address + "h", request => answered++, null, true);
        // Promotes the queued call whose address holds /c. Being promoted later than h, it lands
        // ahead of h, behind the a already in flight.
        APICall.ChangeToHighPriority("/c");
        Frames.RunUntil(() => answered == 4);
        Assert.Equal(new[] { "/a", "/c", "/h", "/b" }, Received());
    }

    [Fact]
    public void PostSendsItsFields() {
        bool answered = false;
        // Fields go form-encoded in the body in the order given, with the space as +.
        APICall.POST(address + "form", new Dictionary<string, string> { { "name", "ann lee" }, { "score", "10" } }, request => answered = true);
        Frames.RunUntil(() => answered);
        Assert.Equal(new[] { "/formname=ann+lee&score=10" }, Received());
    }

    [Fact]
    public void SpriteAndTextureOfOneAddressShareOneDownload() {
        Sprite sprite = null, chained = null;
        Texture2D texture = null;
        // Both card.png requests must share one download. back.jpg is first asked for with no
        // callback, and the later sprite request reuses that download; only two requests reach the
        // server.
        APICall.GetSprite(address + "card.png", result => sprite = result);
        APICall.GetTexture2D(address + "card.png", result => texture = result);
        APICall.GetTexture2D(address + "back.jpg");
        APICall.GetSprite(address + "back.jpg", result => chained = result);
        Frames.RunUntil(() => sprite != null && texture != null && chained != null);
        Assert.Equal(new[] { "/card.png", "/back.jpg" }, Received());
        // The sprite's rect matches the 3x2 image served for .png paths.
        Assert.Equal((3f, 2f), (sprite.rect.width, sprite.rect.height));
        Assert.Equal((3, 2), (texture.width, texture.height));
        Assert.Equal((1f, 1f), (chained.rect.width, chained.rect.height));
    }

    [Fact]
    public void CancelAllDropsQueuedCallsButKeepsImageDownloads() {
        int images = 0;
        string error = null;
        APICall.GET(address + "b", request => { });
        APICall.GetTexture2D(address + "a.png", texture => images++, request => error = request.url);
        APICall.GET(address + "d", request => { });
        APICall.GetTexture2D(address + "c.jpg", texture => images++);
        // b is the first call and may already be in flight. CancelAll must drop the plain GETs,
        // let both image downloads finish, and not run a.png's error callback.
        APICall.CancelAll();
        Frames.RunUntil(() => images == 2);
        Assert.Null(error);
        // The call in flight may have reached the server before it was aborted.
        Assert.Equal(new[] { "/a.png", "/c.jpg" }, Received().Where(path => path != "/b"));
    }
}

/*
 * Each test starts an in-process web server on a free loopback port, launches a player session
 * against its URL with its own temporary data folder, then steps frames until a UI condition
 * holds. It then asserts on scene objects, the stored trial row, the settings JSON and log lines.
 * A request hook lets a test capture the UI at the moment the player's request reaches the server.
 * Serve must run before Launch when a server is needed, and Dispose stops the server and deletes
 * the folder afterwards.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MVC.Login.Pipelines;
using Newtonsoft.Json;
using Server;
using Shared;
using SQLite;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The launch, through the player's LaunchScene, against the server stand-in in-process; a fresh data folder each.</summary>
public class LaunchTests : IDisposable
{
    /// <summary>
    /// A new GUID path per test instance, so tests never share a database or settings file; it is
    /// created lazily by the player or by the test itself.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private WebApplication _server;
    /// <summary>
    /// Assigned by a test before Serve; the middleware reads it per request, so a handler set later
    /// still runs for later requests.
    /// </summary>
    private Action<HttpContext> _onRequest;

    private string Serve(params string[] args)
    {
        // Port 0 lets the OS choose a free port; the extra arguments follow the URL flag, so tests
        // pass server settings such as "--ArcGisKey=".
        _server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(args).ToArray());
        // Runs the hook before the rest of the pipeline, so whatever the hook records reflects the
        // player's state while that request is still pending.
        _server.Use((context, next) => { _onRequest?.Invoke(context); return next(context); });
        // Blocks until the server is listening, so the URL below carries the real bound port.
        Task.Run(() => _server.StartAsync()).Wait();
        // The trailing slash is added because the player receives a base URL.
        return _server.Urls.First() + "/";
    }

    private PlayerSession Launch(string url) => new PlayerSession(_dir, url);

    /// <summary>Runs frames until done() (at most 10 s): the player's own settling can end before a launch's first request has started.</summary>
    private static void Until(Func<bool> done)
    {
        // done() is checked before each frame; the loop ends silently after 10000 ms, so the
        // asserts that follow report the actual failure.
        for (var clock = Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < 10000; Thread.Sleep(1)) UnityHost.Frame();
    }

    public void Dispose()
    {
        if (_server != null) Task.Run(() => _server.StopAsync()).Wait();
        // Recursive delete removes the database, the settings file and anything else the player
        // wrote.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>The loaded scene's object named "Parent/Name" (its direct parent).</summary>
    private static GameObject Obj(string path) => UnityHost.Objects.Single(o => o.transform.parent?.gameObject.name + "/" + o.name == path);
    /// <summary>
    /// Unlike Obj, inactive objects are ignored and no match yields false rather than throwing.
    /// </summary>
    private static bool Shown(string path) => UnityHost.Objects.Any(o => o.activeInHierarchy && o.transform.parent?.gameObject.name + "/" + o.name == path);
    private static string Text(string path) => Obj(path).GetComponent<TextMeshProUGUI>().text;
    private SQLiteConnection Db() => new SQLiteConnection(Path.Combine(_dir, "help_users_desk.db"));
    private string SettingsFile => Path.Combine(_dir, "user_settings.json");
    private UserSettingsData Saved => JsonConvert.DeserializeObject<UserSettingsData>(File.ReadAllText(SettingsFile));

    [Fact]
    public void FirstLaunchGoesBusyActivatesTheTrialAndContinueReachesDevelopScene()
    {
        // The connect screen's state while the server is being pinged: the pipeline waits on that request.
        bool? busy = null;
        _onRequest = c =>
        {
            // ??= keeps the state seen at the first ping only; later pings cannot overwrite it.
            if (c.Request.Path == "/ping")
                busy ??= Shown("ConnectView/SpinnerView") && !Shown("ConnectView/RetryBtn") && !Shown("ConnectView/QuitBtn");
        };
        var s = Launch(Serve());
        Until(() => Shown("LoginPanel/TrialText"));
        Assert.True(busy);

        string row;
        // Single also checks that exactly one trial row exists after the first launch.
        using (var db = Db()) row = db.Table<TrialRecord>().Single().EncryptedData;
        Assert.Equal(row, Saved.Trial);
        var start = DateTime.Parse(Encrypter.Decrypt(row), null, DateTimeStyles.RoundtripKind);
        // A start within the last minute shows the trial was created during this launch and not
        // earlier.
        Assert.InRange(DateTime.UtcNow - start, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Equal("Trial activated: 14 days left", Text("LoginPanel/TrialText"));
        Assert.True(Shown("LoginPanel/ContinueBtn"));

        s.Run("click LoginPanel/ContinueBtn");
        Until(() => UnityHost.ActiveScene == "DevelopScene");
        Assert.Contains(UnityHost.LogLines, l => l.EndsWith("CheckArcgisStage"));
        Assert.Equal("DevelopScene", UnityHost.ActiveScene);
    }

    [Fact]
    public void NextLaunchShowsDaysLeftAndAnEditedTrialRowShows404()
    {
        var url = Serve();
        // The first launch creates the trial; the second must read it back and report the
        // remaining days.
        Launch(url);
        Until(() => Shown("LoginPanel/TrialText"));
        Launch(url);
        Until(() => Shown("LoginPanel/TrialText"));
        Assert.Equal("Trial: 14 days left", Text("LoginPanel/TrialText"));

        // A later start written into the row only (as a user extending the trial would).
        using (var db = Db())
            db.Execute("UPDATE Trial SET EncryptedData = ?", Encrypter.Encrypt(DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)));
        Launch(url);
        // Waiting for either outcome lets the assert below name which screen actually appeared.
        Until(() => Shown("Root/Text") || Shown("LoginPanel/TrialText"));
        Assert.Contains("404", Text("Root/Text"));
        Assert.True(Shown("Root/ExitBtn"));
        Assert.False(Shown("LoginPanel/LoginBtn"));
    }

    [Fact]
    public void ExpiredTrialHasNoContinueAndAnEmptyEmailDoesNotGetPast()
    {
        // Fifteen days before now is past the 14-day trial that the other tests report.
        var trial = Encrypter.Encrypt(DateTime.UtcNow.AddDays(-15).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        Directory.CreateDirectory(_dir);
        using (var db = Db())
        {
            db.CreateTable<TrialRecord>();
            db.Insert(new TrialRecord { EncryptedData = trial });
        }
        // The row and the file hold the same string, so the trial's age is the only thing that
        // differs from a fresh trial.
        File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(new UserSettingsData { Trial = trial }));

        var s = Launch(Serve());
        Until(() => Shown("LoginPanel/TrialText"));
        Assert.Equal("Trial expired. Please sign in", Text("LoginPanel/TrialText"));
        Assert.False(Shown("LoginPanel/ContinueBtn"));

        // No text follows the field name, so the email stays empty.
        s.Run("type EmailInput");
        s.Run("click LoginBtn");
        Until(() => Shown("LoginPanel/LoginBtn") || UnityHost.ActiveScene == "DevelopScene");
        // Still being on LaunchScene after the wait shows the empty email stopped the sign-in.
        Assert.Equal("LaunchScene", UnityHost.ActiveScene);
        Assert.True(Shown("LoginPanel/LoginBtn"));
    }

    [Fact]
    public void ServerDownShowsLoginFailedWhoseContinueLoadsDevelopScene()
    {
        // Binding and releasing an ephemeral port yields a port with no listener, so every request
        // fails to connect.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        var s = Launch($"http://127.0.0.1:{port}/");
        Until(() => Shown("LoginFailedView/ContinueBtn"));
        Assert.True(Shown("LoginFailedView/ContinueBtn"));
        Assert.Contains(UnityHost.LogLines, l => l.StartsWith("[Log] Statistics: server connection absences "));

        s.Run("click LoginFailedView/ContinueBtn");
        Until(() => UnityHost.ActiveScene == "DevelopScene");
        Assert.Equal("DevelopScene", UnityHost.ActiveScene);
    }

    [Fact]
    public void NewerVersionOffersTheDownloadAndContinueResumesThePipeline()
    {
        // The server advertises version 2.0.0 with a download link; the pipeline pauses on the
        // offer before the trial screen.
        var s = Launch(Serve("--LastAppVersionWin=2.0.0", "--AppDownloadPathWin=https://downloads.test/new-win.zip"));
        Until(() => Shown("NewAppVersionView/DownloadBtn") || Shown("LoginPanel/TrialText"));
        Assert.True(Shown("NewAppVersionView/DownloadBtn"));
        Assert.False(Shown("LoginPanel/TrialText"));

        s.Run("click NewAppVersionView/DownloadBtn");
        // The download click only records the URL; the view stays open until Continue is clicked.
        Assert.Equal(new[] { "https://downloads.test/new-win.zip" }, UnityHost.OpenedUrls);

        s.Run("click NewAppVersionView/ContinueBtn");
        Until(() => Shown("LoginPanel/TrialText"));
        Assert.False(Shown("NewAppVersionView/DownloadBtn"));
        Assert.Equal("Trial activated: 14 days left", Text("LoginPanel/TrialText"));
    }

    [Fact]
    public void SignInStoresTheUserAndTheNextLaunchSkipsTheTrial()
    {
        var url = Serve();
        var s = Launch(url);
        Until(() => Shown("LoginPanel/LoginBtn"));
        s.Run("type EmailInput user@example.com");
        s.Run("type PasswordInput wrong");
        s.Run("click LoginBtn");
        Until(() => Shown("Root/Text") || UnityHost.ActiveScene == "DevelopScene");
        Assert.StartsWith("E-mail not found", Text("Root/Text"));

        // Retry closes the error box and returns to the login form, without offering the trial's
        // Continue.
        s.Run("click SystemBoxView/RetryBtn");
        Assert.False(Shown("Root/Text"));
        Assert.True(Shown("LoginPanel/LoginBtn"));
        Assert.False(Shown("LoginPanel/ContinueBtn"));

        s.Run("type PasswordInput secret1");
        s.Run("click LoginBtn");
        Until(() => UnityHost.ActiveScene == "DevelopScene");
        Assert.Equal("DevelopScene", UnityHost.ActiveScene);
        // The settings file now holds the server's user id and the hash that ServerApp.PassHash
        // gives for the accepted password.
        Assert.Equal(("1", ServerApp.PassHash("secret1")), (Saved.Id, Saved.PassHash));

        Launch(url);
        // With stored credentials, the next launch signs in and reaches DevelopScene without the
        // login form.
        Until(() => UnityHost.ActiveScene == "DevelopScene" || Shown("LoginPanel/LoginBtn"));
        Assert.Equal("DevelopScene", UnityHost.ActiveScene);
        Assert.Equal("user@example.com", UserHolder.UserInfo.Email);
    }

    [Fact]
    public void BlankArcGisKeyShowsMapUnavailable()
    {
        // An empty key value makes the map check fail after Continue, and the player stays in
        // LaunchScene.
        var s = Launch(Serve("--ArcGisKey="));
        Until(() => Shown("LoginPanel/ContinueBtn"));
        s.Run("click LoginPanel/ContinueBtn");
        Until(() => Shown("Root/Text") || UnityHost.ActiveScene == "DevelopScene");
        Assert.Equal("Map service unavailable.", Text("Root/Text"));
        Assert.True(Shown("Root/ContinueBtn") && Shown("Root/ExitBtn"));
        Assert.Equal("LaunchScene", UnityHost.ActiveScene);
    }
}

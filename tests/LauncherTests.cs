/*
 * Runs the launcher's scene in-process and checks the text it shows and the files and preferences
 * it leaves. HOME points at a fresh temporary folder and STUB_SERVER at a chosen address. The
 * static constructor puts the stubs bin folder first on PATH for every test. StartServer launches
 * stubs/server.py with python3 on a free port, repoints STUB_SERVER, and steps frames until the
 * port accepts connections. Install chains StartServer, a scene build and the wait for txtAllSet.
 * Private VersionChecker fields are read by reflection to find where the game was unpacked.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using SunCubeStudio.Localization;
using UnityEngine;
using Xunit;

// The launcher's jobs through the stand-in player's scene, the download server stand-in and a temporary HOME.
public class LauncherTests : IDisposable {
    /// <summary>
    /// Static field initializers run before the static constructor's body, so stubs is set when
    /// PATH is built from it.
    /// </summary>
    static readonly string stubs = FindStubs();
    /// <summary>
    /// A new folder for each test, deleted with its contents in Dispose.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory().FullName;
    Process server;

    static LauncherTests() {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public LauncherTests() {
        // HOME points at this test's empty folder, so no installed game or saved files carry over
        // between tests.
        Environment.SetEnvironmentVariable("HOME", home);
        // No server answers here until StartServer.
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:" + Frames.FreePort());
    }

    static string FindStubs() {
        string folder = AppContext.BaseDirectory;
        // Walks up from the test binaries to the folder holding Launcher.csproj; stubs sits beside
        // it.
        while (!File.Exists(Path.Combine(folder, "Launcher.csproj"))) {
            folder = Path.GetDirectoryName(folder);
        }
        return Path.Combine(folder, "stubs");
    }

    void StartServer() {
        int port = Frames.FreePort();
        // The server gets its port and 2.0, the version the first test later expects saved under
        // gv.
        var startInfo = new ProcessStartInfo("python3") { ArgumentList = { Path.Combine(stubs, "server.py"), port.ToString(), "2.0" } };
        server = Process.Start(startInfo);
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:" + port);
        // Retries a TCP connect each frame, so the scene isn't built before the server listens.
        // RunUntil fails the test after 20 seconds.
        Frames.RunUntil(() => {
            try {
                new TcpClient("127.0.0.1", port).Dispose();
                return true;
            }
            catch (SocketException) {
                return false;
            }
        });
    }

    public void Dispose() {
        // server stays null in tests that never call StartServer.
        server?.Kill();
        Directory.Delete(home, true);
    }

    static string Text(string key) {
        return LocalizationService.Instance.GetTextByKey(key);
    }

    static string Shown {
        get { return VersionChecker.Instance.LoadingText.text; }
    }

    /// <summary>
    /// Reads a private instance string field of VersionChecker.Instance by name.
    /// </summary>
    static string Field(string name) {
        return (string)typeof(VersionChecker).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(VersionChecker.Instance);
    }

    void Install() {
        StartServer();
        Player.BuildScene();
        Frames.RunUntil(() => Shown == Text("txtAllSet"));
    }

    [Fact]
    public void FirstStartInstallsTheGameAndTheNextStartIsUpToDate() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A comma for the decimal separator, while the server sends the archive's size with a dot.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try {
            Install();
        }
        finally {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.True(File.Exists(Field("pathToApp")));
        Assert.True(VersionChecker.Instance.Play.gameObject.activeSelf);
        // gv holds the installed version; 0 is the fallback when nothing was saved.
        Assert.Equal("2.0", PlayerPrefs.GetString("gv", "0"));

        // A second scene build in the same HOME finds 2.0 installed, reports txtUptoDate and still
        // shows Play.
        Player.BuildScene();
        Frames.RunUntil(() => Shown == Text("txtUptoDate"));
        Assert.True(VersionChecker.Instance.Play.gameObject.activeSelf);
    }

    [Fact]
    public void RepairDownloadsAndUnpacksAgain() {
        Install();
        File.Delete(Field("pathToApp"));
        // Repair must hide Play at once, before any frame runs, then download and unpack the
        // deleted app again.
        Player.Command("repair");
        Assert.False(VersionChecker.Instance.Play.gameObject.activeSelf);
        Frames.RunUntil(() => Shown == Text("txtAllSet"));
        Assert.True(File.Exists(Field("pathToApp")));
    }

    [Fact]
    public void WithNoServerItAsksToCheckTheInternet() {
        Player.BuildScene();
        Frames.RunUntil(() => Shown == Text("txtCheckInternet"));
        // With no server, the progress slider stays hidden and Repair stays enabled for another
        // try.
        Assert.False(VersionChecker._Slider.gameObject.activeSelf);
        Assert.True(VersionChecker.Instance.Repair.enabled);
    }

    [Fact]
    public void PlayFailsWithNoGameAndStartsTheInstalledGameThenQuits() {
        StartServer();
        Player.BuildScene();
        // Play before the game is installed shows txtCheckInternet straight away and doesn't end
        // the frame loop.
        Player.Command("play");
        Assert.Equal(Text("txtCheckInternet"), Shown);
        Assert.False(FrameLoop.Ended);

        Frames.RunUntil(() => Shown == Text("txtAllSet"));
        // Once installed, play ends the loop and writes path.txt at once. started.txt may appear
        // only later, so it is waited for.
        Player.Command("play");
        Assert.True(FrameLoop.Ended);
        string mainPath = Field("mainPath");
        Assert.True(File.Exists(Path.Combine(mainPath, "path.txt")));
        Frames.RunUntil(() => File.Exists(Path.Combine(mainPath, "started.txt")));
    }

    [Fact]
    public void ASecondLauncherQuitsAtOnce() {
        // Runs the built Launcher binary as separate processes. The first line of the first
        // process's output is awaited, so it is running before the second starts.
        var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Launcher")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process first = Process.Start(startInfo)) {
            first.StandardOutput.ReadLine();
            using (Process second = Process.Start(startInfo)) {
                // The second must exit within 10 seconds while the first keeps running; quit on
                // standard input then ends the first.
                Assert.True(second.WaitForExit(10000));
            }
            Assert.False(first.HasExited);
            first.StandardInput.WriteLine("quit");
            Assert.True(first.WaitForExit(10000));
        }
    }

    [Fact]
    public void TheSplashPicksTheSystemLanguageSavesTheScreenAndPlaysTheIntro() {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo("it-IT");
        try {
            Transform intro = Player.BuildScene().transform.Find("Intro");
            // Waits for the three cards to reach their final x positions and for text to appear.
            // Exact float comparison means the animation must end on these values.
            Frames.RunUntil(() => intro.Find("Cards_Group/ace").localPosition.x == -310 && intro.Find("Cards_Group/king").localPosition.x == -43
                && intro.Find("Cards_Group/jack").localPosition.x == 553 && Shown != string.Empty);
            Assert.Equal(0.39f, intro.Find("Logo").localScale.x);
            Assert.Equal("Controlla la tua connessione a internet.", Shown);
            // The splash stores Screen.width under the player's resolution-width key.
            Assert.Equal(Screen.width, PlayerPrefs.GetInt("Screenmanager Resolution Width", 0));
        }
        finally {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}

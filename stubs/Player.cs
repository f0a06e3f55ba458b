// Stand-in for the Unity player: builds the launcher's one scene as its scene file would (art left out),
// runs its frames until Application.Quit, takes typed commands (play, repair, quit) and prints the screen
// as one line each time it changes.
using System;
using System.Collections.Concurrent;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Player {
    public static void Main() {
        BuildScene();
        var commands = new ConcurrentQueue<string>();
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                commands.Enqueue(line.Trim());
            }
            commands.Enqueue("quit");
        }) { IsBackground = true }.Start();

        string shown = null;
        while (!FrameLoop.Ended) {
            FrameLoop.Step();
            while (commands.TryDequeue(out string command)) {
                Command(command);
            }
            string screen = ScreenLine();
            if (screen != shown) {
                Console.WriteLine(shown = screen);
            }
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// Loads the scene: what a scene loaded before started ends, then the objects are made in an order
    /// that lets each Awake find what it uses. Returns the root, which holds SplashOpening and
    /// VersionChecker.
    /// </summary>
    public static GameObject BuildScene() {
        FrameLoop.LoadScene();
        // Unity's runtime answers SpecialFolder.Personal with HOME; .NET on Linux with the documents folder.
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        new GameObject("APICall").AddComponent<APICall>();
        new GameObject("Unzipper").AddComponent<Unzipper>();

        var root = new GameObject("Launcher");
        foreach (string path in new[] { "Intro", "Intro/sunburstBig", "Intro/Logo", "Intro/shine", "Intro/shine2" }) {
            Child(root, path).AddComponent<Image>();
        }
        foreach (string path in new[] { "Intro/Cards_Group", "Intro/Cards_Group/ace", "Intro/Cards_Group/king", "Intro/Cards_Group/jack", "Opening" }) {
            Child(root, path);
        }
        Child(root, "Intro/Play").AddComponent<Button>();
        Child(root, "Intro/Repair").AddComponent<Button>();
        Child(root, "Opening/Loading").AddComponent<TextMeshProUGUI>();
        Slider slider = Child(root, "Opening/Slider").AddComponent<Slider>();

        root.AddComponent<SplashOpening>().slider = slider;
        root.AddComponent<VersionChecker>().slider = slider;
        return root;
    }

    static GameObject Child(GameObject root, string path) {
        int slash = path.LastIndexOf('/');
        var child = new GameObject(path.Substring(slash + 1));
        child.transform.parent = slash < 0 ? root.transform : root.transform.Find(path.Substring(0, slash));
        return child;
    }

    // A hidden or disabled button takes no click, as on screen.
    public static void Command(string command) {
        VersionChecker launcher = VersionChecker.Instance;
        Button button = command == "play" ? launcher.Play : command == "repair" ? launcher.Repair : null;
        if (command == "quit") {
            Application.Quit();
        }
        else if (button == null) {
            Console.WriteLine("commands: play, repair, quit");
        }
        else if (button.enabled && button.gameObject.activeSelf) {
            button.onClick.Invoke();
        }
    }

    public static string ScreenLine() {
        VersionChecker launcher = VersionChecker.Instance;
        return string.Format("[{0}] slider {1:0.00} {2} | play {3} | repair {4}", launcher.LoadingText.text,
            launcher.slider.value, launcher.slider.gameObject.activeSelf ? "shown" : "hidden",
            launcher.Play.gameObject.activeSelf ? "shown" : "hidden", launcher.Repair.enabled ? "enabled" : "disabled");
    }
}

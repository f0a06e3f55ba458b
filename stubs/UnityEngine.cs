// Stand-in for Unity's engine (UnityEngine): objects, components, the frame loop with coroutines and
// Invoke, PlayerPrefs, Application, SystemInfo and Screen. Plain: it draws nothing. Only the members
// that the scripts and the stand-in player call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    /// <summary>
    /// There is no == override, so a destroyed component here still differs from null; in Unity, an
    /// Object equals null once destroyed.
    /// </summary>
    public class Object {
        public string name;

        /// <summary>
        /// Only components are removed, with no OnDisable or OnDestroy; a GameObject passed in is
        /// left as it is, whereas Unity destroys it with its children.
        /// </summary>
        public static void DestroyImmediate(Object obj) {
            if (obj is Component component) {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target) {
            ((target as Component)?.gameObject ?? (GameObject)target).dontDestroyOnLoad = true;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;

        public GameObject(string name) {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable runs and the object's coroutines go on,
        /// whereas Unity stops them on deactivation.
        /// </summary>
        public void SetActive(bool value) {
            activeSelf = value;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        // Calls the component's Awake and OnEnable at once and its Start before the next frame.
        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour) {
                FrameLoop.SendMessage(behaviour, "Awake");
                if (!behaviour.destroyed) {
                    FrameLoop.SendMessage(behaviour, "OnEnable");
                    FrameLoop.pendingStarts.Add(behaviour);
                }
            }
            return component;
        }
    }

    public class Component : Object {
        internal bool destroyed;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class Transform : Component {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;

        public Transform parent {
            get { return parentTransform; }
            set {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Finds a descendant by a path of names such as "Intro/Logo"; null when there is none.
        public Transform Find(string path) {
            Transform found = this;
            foreach (string part in path.Split('/')) {
                found = found?.children.FirstOrDefault(child => child.gameObject.name == part);
            }
            return found;
        }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            return FrameLoop.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return FrameLoop.Start(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName) {
            foreach (Coroutine coroutine in FrameLoop.coroutines.Where(c => c.owner == this && c.methodName == methodName)) {
                coroutine.done = true;
            }
        }

        /// <summary>
        /// The delay counts in wall-clock seconds from FrameLoop.Now, as does WaitForSeconds, and
        /// the call runs at the first Step after it is due; Unity uses scaled game time.
        /// </summary>
        public void Invoke(string methodName, float time) {
            FrameLoop.invokes.Add((this, methodName, FrameLoop.Now + time));
        }
    }

    public class YieldInstruction {
    }

    public class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal string methodName;
        internal IEnumerator routine;
        internal Func<bool> ready;
        internal bool done;
    }

    /// <summary>
    /// allowSceneActivation is never read, and every operation reports done with progress 1 at
    /// once; Unity holds a scene load at 0.9 while it is false.
    /// </summary>
    public class AsyncOperation : YieldInstruction {
        public bool allowSceneActivation;
        public virtual bool isDone { get { return true; } }
        public virtual float progress { get { return 1f; } }
    }

    /// <summary>
    /// The engine's frame loop, one Step a frame, driven by the stand-in player and the tests.
    /// </summary>
    public static class FrameLoop {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string methodName, double due)> invokes = new List<(MonoBehaviour, string, double)>();

        internal static double Now { get { return clock.Elapsed.TotalSeconds; } }

        /// <summary>True once Application.Quit is called; no frame runs after it.</summary>
        public static bool Ended { get; internal set; }

        public static void Step() {
            if (Ended) {
                return;
            }
            float deltaTime = (float)(Now - lastFrame);
            lastFrame = Now;

            MonoBehaviour[] starting = pendingStarts.ToArray();
            pendingStarts.Clear();
            foreach (MonoBehaviour behaviour in starting.Where(b => !b.destroyed)) {
                SendMessage(behaviour, "Start");
            }

            foreach (Coroutine coroutine in coroutines.ToArray()) {
                if (!coroutine.done && coroutine.ready()) {
                    MoveNext(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);

            var due = invokes.Where(i => i.due <= Now).ToArray();
            invokes.RemoveAll(i => i.due <= Now);
            foreach (var invoke in due.Where(i => !i.owner.destroyed)) {
                SendMessage(invoke.owner, invoke.methodName);
            }

            LeanTween.Update(deltaTime);
        }

        // A new scene: what the last one started ends, but for objects marked DontDestroyOnLoad.
        internal static void LoadScene() {
            Predicate<MonoBehaviour> unloaded = b => !b.gameObject.dontDestroyOnLoad;
            pendingStarts.RemoveAll(unloaded);
            coroutines.RemoveAll(c => unloaded(c.owner));
            invokes.RemoveAll(i => unloaded(i.owner));
            LeanTween.cancelAll();
            lastFrame = Now;
            Ended = false;
        }

        // Calls a message method such as Awake by name, as Unity does; an exception is logged.
        internal static void SendMessage(MonoBehaviour behaviour, string methodName) {
            try {
                behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
            var coroutine = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            MoveNext(coroutine);
            if (!coroutine.done) {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        // Runs the coroutine to its next yield and works out when it may go on.
        static void MoveNext(Coroutine coroutine) {
            try {
                if (!coroutine.routine.MoveNext()) {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e) {
                coroutine.done = true;
                Debug.LogError(e);
                return;
            }
            switch (coroutine.routine.Current) {
                case WaitForSeconds wait:
                    double until = Now + wait.seconds;
                    coroutine.ready = () => Now >= until;
                    break;
                case AsyncOperation operation:
                    coroutine.ready = () => operation.isDone;
                    break;
                case Coroutine nested:
                    coroutine.ready = () => nested.done;
                    break;
                case IEnumerator nestedRoutine:
                    Coroutine started = Start(coroutine.owner, nestedRoutine, null);
                    coroutine.ready = () => started.done;
                    break;
                // A WWW lands here and resumes after one frame, done or not; in Unity a WWW waits
                // until isDone.
                default:
                    coroutine.ready = () => true;
                    break;
            }
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Kept as JSON in $HOME/.config/unity3d/company/product/prefs, written on every Set.
    /// </summary>
    public static class PlayerPrefs {
        static string FilePath {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", Application.companyName, Application.productName, "prefs");
            }
        }

        static Dictionary<string, string> Load() {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        static void Save(string key, string value) {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value ?? string.Empty;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs));
        }

        public static string GetString(string key, string defaultValue) {
            return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) {
            Save(key, value);
        }

        public static int GetInt(string key, int defaultValue) {
            return Load().TryGetValue(key, out string value) && int.TryParse(value, out int number) ? number : defaultValue;
        }

        public static void SetInt(string key, int value) {
            Save(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }

    public enum SystemLanguage {
        English,
        Italian,
        Portuguese,
        Unknown
    }

    public static class Application {
        /// <summary>
        /// These are fixed here: the company is DefaultCompany and the product is the entry
        /// assembly's name. Unity reads both from the Player Settings.
        /// </summary>
        public static string companyName { get { return "DefaultCompany"; } }
        public static string productName { get { return Assembly.GetEntryAssembly()?.GetName().Name; } }

        /// <summary>
        /// Only three languages are told apart, and any other UI language gives Unknown, where
        /// Unity names many more, such as French.
        /// </summary>
        public static SystemLanguage systemLanguage {
            get {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
                    case "pt":
                        return SystemLanguage.Portuguese;
                    case "it":
                        return SystemLanguage.Italian;
                    case "en":
                        return SystemLanguage.English;
                    default:
                        return SystemLanguage.Unknown;
                }
            }
        }

        public static void Quit() {
            FrameLoop.Ended = true;
        }
    }

    public enum OperatingSystemFamily {
        Other,
        MacOSX,
        Windows,
        Linux
    }

    public static class SystemInfo {
        public static OperatingSystemFamily operatingSystemFamily {
            get {
                return OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture; } }
    }

    // The stand-in window.
    public static class Screen {
        /// <summary>
        /// These are plain fields that change no window; Unity's width and height are read-only and
        /// give the real size, and setting fullScreen there switches the mode.
        /// </summary>
        public static int width = 1366;
        public static int height = 768;
        public static bool fullScreen = false;
    }

    public class Texture2D : Object {
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            return new Sprite { rect = rect };
        }
    }
}

// Stand-in for the Unity engine (not available here): the player, i.e. the host's part: scenes, prefabs, the frame loop and
// the typed commands (stdin or Execute) that stand in for the mouse, the keyboard and the window.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly object printLock = new object();
        static StringBuilder capture;
        static bool inFrame, quitRequested, quitting, focusSent;
        internal static string pendingScene;

        public static string[] Arguments { get; private set; } = new string[0];
        public static bool HasQuit { get; private set; }

        // A scene: its builder makes the GameObjects; Awake/OnEnable run when it returns.
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // A prefab asset: built once, no lifecycle, not in the scene. Instantiate runs the builder again.
        public static GameObject Prefab(string name, Func<GameObject> build)
        {
            GameObject asset;
            if (prefabs.TryGetValue(name, out asset)) return asset;
            World.buildingAsset++;
            try { asset = build(); }
            finally { World.buildingAsset--; }
            asset.name = name;
            asset.builder = build;
            prefabs[name] = asset;
            return asset;
        }

        // Starts the player and runs ~60 frames a second, applying typed commands between frames, until the application quits.
        public static int Run(string firstScene, string[] args)
        {
            Start(firstScene, args);
            var lines = new ConcurrentQueue<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true };
            reader.Start();
            var clock = Stopwatch.StartNew();
            double last = 0, notBefore = 0;
            while (!HasQuit)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                string command;
                if (frameStart >= notBefore && lines.TryDequeue(out command))   // one command a frame
                {
                    double seconds;
                    string[] words = command.Trim().Split(' ');
                    if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        notBefore = frameStart + seconds;
                    else Apply(command);
                }
                if (HasQuit) break;
                double now = clock.Elapsed.TotalSeconds;
                // Unlike a Unity frame, this frame has no rendering; it only advances Time and
                // runs the script passes, coroutines, timers, deferred destroys and any pending
                // scene load.
                Frame((float)Math.Min(now - last, 1 / 3.0));
                last = now;
                int sleep = (int)((frameStart + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0) Thread.Sleep(sleep);
            }
            return 0;
        }

        // Tests: the same start as Run, without the loop.
        public static void Start(string firstScene, string[] args)
        {
            Arguments = args ?? new string[0];
            HasQuit = false;
            Screen.Reset();
            LoadSceneNow(firstScene);
        }

        public static void Step(int frames = 1, float deltaTime = 1 / 60f)
        {
            for (int i = 0; i < frames && !HasQuit; i++) Frame(deltaTime);
        }

        // Tests: frames of 1/60 s game time, ~5 ms real time each, until done() or the real-time timeout.
        public static bool StepUntil(Func<bool> done, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds && !HasQuit)
            {
                if (done()) return true;
                Frame(1 / 60f);
                Thread.Sleep(5);
            }
            return done();
        }

        // One command, as typed on stdin; returns what it printed. "wait <s>" runs frames for s seconds of game time.
        public static string Execute(string command)
        {
            var previous = capture;
            capture = new StringBuilder();
            try
            {
                double seconds;
                string[] words = command.Trim().Split(' ');
                if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    Step((int)Math.Ceiling(seconds * 60));
                else Apply(command);
                return capture.ToString();
            }
            finally { capture = previous; }
        }

        // Tests: destroys everything and forgets scenes, prefabs, time, input, screen and the quit state.
        public static void Reset()
        {
            if (!HasQuit)
            {
                World.DestroyAll(false);
                World.ProcessDestroys();
            }
            World.Clear();
            scenes.Clear();
            prefabs.Clear();
            pendingScene = null;
            inFrame = quitRequested = quitting = focusSent = HasQuit = false;
            Arguments = new string[0];
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.EndFrame();
            Screen.Reset();
            PlayerPrefs.Forget();
            lock (Application.OpenedURLs) Application.OpenedURLs.Clear();
            Application.ClearLogListeners();
            GUIUtility.Reset();
        }

        internal static void Print(string line)
        {
            lock (printLock)
            {
                Console.Out.WriteLine(line);
                if (capture != null) capture.AppendLine(line);
            }
        }

        static void LoadSceneNow(string name)
        {
            Action build;
            if (name == null || !scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            World.DestroyAll(true);
            World.BeginBuild();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { World.EndBuild(); }
        }

        static void Frame(float deltaTime)
        {
            if (HasQuit) return;
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.deltaTime = deltaTime;
                Time.time += deltaTime;
                World.StartPass();
                if (!focusSent)
                {
                    focusSent = true;
                    World.SendToAll("OnApplicationFocus", true);
                }
                World.UpdatePass();
                Coroutines.Resume();
                Coroutines.RunTimers();
                World.ProcessDestroys();
                if (pendingScene != null)
                {
                    string scene = pendingScene;
                    pendingScene = null;
                    LoadSceneNow(scene);
                    World.ProcessDestroys();
                }
            }
            finally
            {
                inFrame = false;
                Input.EndFrame();
            }
            // A quit requested during the frame waits until the frame has finished, including any
            // scene load it queued; then Quit destroys every object and the loop stops.
            if (quitRequested) Quit();
        }

        // Application.Quit: at the end of the frame, or at once between frames.
        internal static void RequestQuit()
        {
            if (inFrame) quitRequested = true;
            else Quit();
        }

        static void Quit()
        {
            if (HasQuit || quitting) return;
            quitting = true;
            World.DestroyAll(false);
            World.ProcessDestroys();
            quitting = quitRequested = false;
            HasQuit = true;
        }

        // ---- commands ----
        static void Apply(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                string path, text;
                switch (verb)
                {
                    case "click":
                        Click(FindPath(rest));
                        break;
                    case "type":
                        path = SplitPath(rest, out text);
                        TypeInto(FindPath(path), text);
                        break;
                    case "key":
                        KeyCode key;
                        if (Enum.TryParse(rest, true, out key)) Input.Press(key);
                        else Print("[Player] unknown key: " + rest);
                        break;
                    case "hover":
                        path = SplitPath(rest, out text);
                        Hover(FindPath(path), text.Trim() != "off");
                        break;
                    case "focus":
                        World.SendToAll("OnApplicationFocus", rest != "off");
                        break;
                    case "resize":
                        string[] size = rest.Split(new[] { ' ', 'x' }, StringSplitOptions.RemoveEmptyEntries);
                        Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), false);
                        break;
                    case "screen":
                        foreach (GameObject root in World.roots.ToArray()) PrintTree(root, 0);
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Print("[Player] unknown command: " + line);
                        break;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            // Unity handles input inside a frame: what it destroyed is gone before the next frame runs
            if (!inFrame) World.ProcessDestroys();
        }

        // The path, quoted if it holds spaces, and what follows it.
        static string SplitPath(string rest, out string after)
        {
            int end;
            string path;
            if (rest.StartsWith("\""))
            {
                end = rest.IndexOf('"', 1);
                if (end < 0) end = rest.Length;
                path = rest.Substring(1, end - 1);
                end++;
            }
            else
            {
                end = rest.IndexOf(' ');
                if (end < 0) end = rest.Length;
                path = rest.Substring(0, end);
            }
            after = end < rest.Length ? rest.Substring(end + 1) : "";
            return path;
        }

        // The first active object (hierarchy order) whose full path ends with the given names.
        static GameObject FindPath(string path)
        {
            string ignored;
            if (path.StartsWith("\"")) path = SplitPath(path, out ignored);
            string[] names = path.Trim('/').Split('/');
            foreach (GameObject go in World.AllInHierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                Transform t = go.transform;
                int i = names.Length - 1;
                while (i >= 0 && t != null && t.name == names[i]) { i--; t = t.parentValue; }
                if (i < 0) return go;
            }
            Print("[Player] no active object: " + path);
            return null;
        }

        static void Click(GameObject go)
        {
            if (go == null) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || (c is Behaviour b && !b.enabled)) continue;
                if (c is Button button)
                {
                    if (button.interactable) button.onClick.Invoke();
                    else Print("[Player] not interactable: " + go.name);
                }
                if (c is Toggle toggle && toggle.interactable) toggle.isOn = !toggle.isOn;
                if (c is IPointerClickHandler handler) handler.OnPointerClick(new PointerEventData());
            }
        }

        static void TypeInto(GameObject go, string text)
        {
            if (go == null) return;
            InputField field = go.GetComponent<InputField>();
            if (field == null || !field.interactable) { Print("[Player] no input field to type into: " + go.name); return; }
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }

        static void Hover(GameObject go, bool on)
        {
            if (go == null) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || (c is Behaviour b && !b.enabled)) continue;
                if (on && c is IPointerEnterHandler enter) enter.OnPointerEnter(new PointerEventData());
                if (!on && c is IPointerExitHandler exit) exit.OnPointerExit(new PointerEventData());
            }
        }

        static void PrintTree(GameObject go, int depth)
        {
            if (go.destroyed || !go.activeSelf || (go.hideFlags & HideFlags.HideInHierarchy) != 0) return;
            var line = new StringBuilder(new string(' ', depth * 2)).Append(go.name);
            foreach (Component c in go.components)
            {
                if (c.destroyed || (c is Behaviour b && !b.enabled)) continue;
                if (c is Text t) line.Append(" Text \"").Append((t.text ?? "").Replace("\n", "\\n")).Append('"');
                else if (c is InputField f) line.Append(" InputField [").Append(f.text).Append(']');
                else if (c is Toggle toggle) line.Append(toggle.isOn ? " Toggle [x]" : " Toggle [ ]");
                else if (c is Button button) line.Append(button.interactable ? " Button" : " Button (disabled)");
                else if (c is Image image && image.sprite != null) line.Append(" Image <").Append(image.sprite.name).Append('>');
                if (c is Image filled && filled.fillAmount < 1) line.Append(" fill ").Append(filled.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                else if (c is RawImage raw && raw.texture != null) line.Append(" RawImage <").Append(raw.texture.name).Append('>');
            }
            Print(line.ToString());
            foreach (Transform child in go.transform.children.ToArray()) PrintTree(child.gameObject, depth + 1);
        }
    }
}

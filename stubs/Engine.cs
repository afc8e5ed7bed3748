// Stand-in for the Unity player that hosts the scripts: the frame loop, the build list of scenes and
// SceneManager, and the engine services the scripts call (Time, Debug, PlayerPrefs, Cursor, Application, Gizmos).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The host's side: what Unity itself does around the scripts.
    public static class Engine
    {
        static List<(string name, Action build)> buildList = new List<(string, Action)>();
        internal static int pendingScene = -1;
        internal static Scene activeScene;
        public static bool running { get; internal set; }

        // Starts the engine on a build list of scenes, each a name and the code that builds its objects
        // (the stand-in for the scene file): runs [RuntimeInitializeOnLoadMethod] methods, then loads scene 0.
        public static void Start(params (string name, Action build)[] scenes)
        {
            GameObject.all.Clear();
            Mirror.NetworkServer.Reset();
            Physics.Reset();
            PlayerPrefs.floats.Clear();
            InputSystem.InputAction.values.Clear();
            SceneManager.Reset();
            pendingScene = -1;
            Cursor.lockState = CursorLockMode.None;
            Time.time = 0;
            Time.frameCount = 0;
            buildList = scenes.ToList();
            running = true;
            foreach (var type in Assembly.Load("Assembly-CSharp").GetTypes())
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
            Load(0);
        }

        // A prefab asset: an object outside the scene, copied into it by Instantiate.
        public static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count && running; i++) Step();
        }

        static void Step()
        {
            Time.frameCount++;
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                Load(index);
            }
            foreach (var b in Behaviours())
                if (!b.started && Usable(b)) { b.started = true; b.Starting(); Call(b, "Start"); }
            foreach (var b in Behaviours()) if (b.started && Usable(b)) Call(b, "FixedUpdate");
            Physics.Simulate(Time.deltaTime);
            foreach (var b in Behaviours()) if (b.started && Usable(b)) Call(b, "Update");
            foreach (var c in Live().ToList()) if (c.gameObject.live) c.Tick();
            Time.time += Time.deltaTime;
        }

        static List<MonoBehaviour> Behaviours() => Live().OfType<MonoBehaviour>().ToList();
        // A scene's networked object stays disabled until the server spawns it, as in Mirror.
        static bool Usable(MonoBehaviour b) =>
            b.enabled && b.gameObject.live && !b.destroyed && (Mirror.NetworkServer.active || b.GetComponent<Mirror.NetworkIdentity>() == null);
        internal static IEnumerable<Component> Live() => GameObject.all.Where(g => g.live).SelectMany(g => g.components);

        static void Load(int index)
        {
            foreach (var g in GameObject.all.Where(g => g.transform.parent == null && !g.persistent && !g.isPrefab).ToList())
                Object.Destroy(g);
            activeScene = new Scene(buildList[index].name, index);
            buildList[index].build();
            SceneManager.Loaded(activeScene);
        }

        internal static int IndexOf(string sceneName) => buildList.FindIndex(s => s.name == sceneName);
        internal static int sceneCount => buildList.Count;

        internal static void Awake(GameObject g)
        {
            if (!g.live) return;
            foreach (var c in g.components.ToList())
                if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            foreach (var child in g.transform.children.ToList()) Awake(child.gameObject);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Finds a method by name, private ones of base classes too, as Unity does for its messages.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                methods[(type, name)] = m;
            }
            return m;
        }

        // Calls a message; an exception in a script is logged and the frame goes on, as in Unity.
        internal static void Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
        public static void Break() { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static float GetFloat(string key, float defaultValue = 0) => floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        public static void Quit() => Engine.running = false;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    // Loads take effect at the start of the next frame, as Unity's LoadScene does.
    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(string sceneName) => LoadScene(Engine.IndexOf(sceneName));

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.sceneCount)
                Debug.LogError("Scene " + sceneBuildIndex + " couldn't be loaded because it is not in the build list");
            else
                Engine.pendingScene = sceneBuildIndex;
        }

        internal static void Loaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Reset() => sceneLoaded = null;
    }
}

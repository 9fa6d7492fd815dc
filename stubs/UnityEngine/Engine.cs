/*
 * Not Unity API: the hooks that the host (example/) and the tests use to play the engine's part.
 * They register scene and prefab builders, set the screen and device id, feed input, run frames
 * and send the application to the background and back. Runtime below is the engine's player loop
 * that stands in for Unity's: life cycle messages, coroutines, Invoke, destroys, scenes, prefabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Scene builders by name ("Scenes/MainMenu"); SceneManager.LoadSceneAsync calls them.
        public static void RegisterScene(string name, Action build) { Runtime.scenes[name] = build; }
        // Prefab builders by Resources path ("prefabs/Notif"); Resources.Load gives the prefab,
        // Instantiate builds a fresh copy with the builder, named NAME(Clone).
        public static void RegisterPrefab(string path, Func<GameObject> build) { Runtime.prefabs[path] = build; }
        // Loads a scene now (the host's first scene), as SceneManager.LoadScene would.
        public static void LoadScene(string name) { Runtime.LoadSceneNow(name); }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; Runtime.LayoutCanvases(); }
        public static void SetDeviceId(string id) { SystemInfo.deviceUniqueIdentifier = id; }
        // Mouse button 0 held or not at a screen point; Input reports the press and release edges.
        public static void SetMouse(float x, float y, bool down) { Input.mousePosition = new Vector3(x, y, 0); Input.mouseNext = down; }
        // A key held down for the next frame only.
        public static void PressKey(KeyCode key) { Input.keysNext.Add(key); }
        // One frame: input, Start, Update, coroutines, Invoke, destroys, scene loads.
        public static void Frame(float deltaTime) { Runtime.Frame(deltaTime); }
        // OnApplicationPause(paused) to every behaviour.
        public static void Pause(bool paused) { Runtime.Broadcast("OnApplicationPause", paused); }
        // OnApplicationQuit to every behaviour.
        public static void Quit() { Runtime.Broadcast("OnApplicationQuit"); }
        // Set once Application.Quit has been called.
        public static bool quitRequested => Application.quitFlag;
        // The live root objects in creation order (for the host's screen and clicks).
        public static List<GameObject> Roots() { return new List<GameObject>(Runtime.roots); }
        // The folder Resources.Load reads text files from (default: Resources next to the program).
        public static string resourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
    }

    internal static class Runtime
    {
        internal class Pending { public MonoBehaviour owner; public string method; public float at; }

        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        internal static Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Pending> invokes = new List<Pending>();
        internal static string sceneToLoad;
        static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static int building;
        static List<List<GameObject>> contexts = new List<List<GameObject>>();
        static List<Behaviour> deferred = new List<Behaviour>();
        static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // Messages and Invoke targets are found by name, private or not, on the class or its bases.
        static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == argc) { found = m; break; }
            return methods[(type, name, argc)] = found;
        }

        internal static void Send(Behaviour b, string name, params object[] args)
        {
            MethodInfo m = Method(b.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Created(GameObject g)
        {
            roots.Add(g);
            if (contexts.Count > 0) contexts[contexts.Count - 1].Add(g);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour m) behaviours.Add(m);
            if (!(c is Behaviour b)) return;
            // While a builder runs, Awake and OnEnable of each added behaviour wait until the
            // outermost builder returns. At any other time they run at once, as Unity's
            // AddComponent does on an active object.
            if (building > 0) { b.pending = true; deferred.Add(b); }
            else Sync(b);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void Sync(Behaviour b)
        {
            if (b.pending || b.destroyed || b.go.asset) return;
            bool act = b.go.activeInHierarchy;
            if (act && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                act = !b.destroyed && b.go.activeInHierarchy;
            }
            if (act && b.enabledFlag)
            {
                if (!b.onEnabled) { b.onEnabled = true; Send(b, "OnEnable"); }
            }
            else if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
            if (!b.go.activeInHierarchy && b is MonoBehaviour mb) StopCoroutines(mb);
        }

        internal static void SyncTree(GameObject g)
        {
            foreach (Component c in g.comps.ToArray()) if (c is Behaviour b) Sync(b);
            foreach (Transform k in g.tr.kids.ToArray()) SyncTree(k.go);
        }

        // Runs a builder; Awake/OnEnable of what it adds wait for EndBuild.
        static GameObject Build(Func<GameObject> builder, bool asAsset)
        {
            building++;
            List<GameObject> made = new List<GameObject>();
            contexts.Add(made);
            GameObject root;
            try { root = builder(); }
            finally
            {
                contexts.RemoveAt(contexts.Count - 1);
                if (asAsset) foreach (GameObject g in made) { g.asset = true; roots.Remove(g); }
            }
            return root;
        }

        static void EndBuild()
        {
            if (--building > 0) return;
            List<Behaviour> list = deferred;
            deferred = new List<Behaviour>();
            foreach (Behaviour b in list) b.pending = false;
            foreach (Behaviour b in list) Sync(b);
        }

        internal static GameObject Prefab(string path)
        {
            if (prefabAssets.TryGetValue(path, out GameObject g)) return g;
            if (!prefabs.TryGetValue(path, out Func<GameObject> builder)) return null;
            try { g = Build(builder, true); } finally { EndBuild(); }
            g.builder = builder;
            return prefabAssets[path] = g;
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject src = (GameObject)original, g;
            try
            {
                // Unity copies the original's current state, but here the copy is rebuilt from the
                // prefab's builder. Changes made to the original after it was built are not
                // carried over, and an object with no builder cannot be instantiated.
                g = Build(src.builder, false);
                g.builder = src.builder;
                g.name = src.name + "(Clone)";
                if (parent != null) g.tr.SetParent(parent, false);
            }
            finally { EndBuild(); }
            return g;
        }

        internal static void LoadSceneNow(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
            foreach (GameObject r in roots.ToArray()) if (!r.keep) DestroyNow(r);
            try { Build(() => { build(); LayoutCanvases(); return null; }, false); } finally { EndBuild(); }
        }

        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            // Only GameObjects can be destroyed here. Unity's Destroy also takes components and
            // assets, but any other object fails this cast.
            GameObject g = (GameObject)o;
            if (g.destroyed) return;
            List<Behaviour> all = new List<Behaviour>();
            CollectBehaviours(g, all);
            foreach (Behaviour b in all) if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
            foreach (Behaviour b in all) if (b.awoken) Send(b, "OnDestroy");
            if (g.destroyed) return;
            MarkDestroyed(g);
            if (g.tr.parentT != null) g.tr.parentT.kids.Remove(g.tr); else roots.Remove(g);
        }

        static void CollectBehaviours(GameObject g, List<Behaviour> all)
        {
            foreach (Component c in g.comps) if (c is Behaviour b) all.Add(b);
            foreach (Transform k in g.tr.kids) CollectBehaviours(k.go, all);
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.comps) Forget(c);
            foreach (Transform k in g.tr.kids) MarkDestroyed(k.go);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m)
            {
                StopCoroutines(m);
                invokes.RemoveAll(p => p.owner == (object)m);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive GameObject, but here the first
            // step runs whatever the owner's state. The frame loop ends the coroutine later if the
            // owner is inactive.
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.frame = Time.frameCount;
            try
            {
                if (c.routine.MoveNext()) c.wait = c.routine.Current;
                else c.done = true;
            }
            catch (Exception e) { c.done = true; Debug.LogException(e); }
        }

        internal static void StopCoroutines(MonoBehaviour m)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)m) c.done = true;
        }

        static bool Live(Behaviour b) => !b.destroyed && !b.go.asset && b.awoken && b.go.activeInHierarchy;
        static bool Running(MonoBehaviour m) => Live(m) && m.enabledFlag;

        internal static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.BeginFrame();
            LayoutCanvases();
            MonoBehaviour[] snap = behaviours.ToArray();
            foreach (MonoBehaviour m in snap)
                if (!m.started && Running(m)) { m.started = true; Send(m, "Start"); }
            foreach (MonoBehaviour m in snap) if (m.started && Running(m)) Send(m, "Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.frame >= Time.frameCount) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                // Only an unfinished WWW holds a coroutine back, and any other yielded value
                // resumes it on the next frame. Unity honours waits such as WaitForSeconds or a
                // nested coroutine.
                if (c.wait is WWW w && !w.isDone) continue;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (Pending p in invokes.ToArray())
            {
                if (p.at <= Time.time && invokes.Remove(p)) Send(p.owner, p.method);
            }
            foreach (MonoBehaviour m in snap) if (m.started && Running(m)) Send(m, "LateUpdate");
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            behaviours.RemoveAll(m => m.destroyed);
            if (sceneToLoad != null)
            {
                string s = sceneToLoad;
                sceneToLoad = null;
                LoadSceneNow(s);
            }
            Input.EndFrame();
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour m in behaviours.ToArray()) if (Live(m)) Send(m, message, args);
        }

        // A root canvas covers the screen as a screen-space overlay canvas does: its world units are pixels.
        internal static void LayoutCanvases()
        {
            foreach (GameObject r in roots)
            {
                Canvas c = r.GetComponent<Canvas>();
                if (c == null || !(r.tr is RectTransform rt)) continue;
                float s = r.GetComponent<UI.CanvasScaler>().Factor();
                rt.localRotation = Quaternion.identity;
                rt.localScale = new Vector3(s, s, s);
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
                rt.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            }
        }
    }
}

/*
 * Stand-in for Unity's player loop and runtime statics (Time, SceneManager/Scene/LoadSceneMode,
 * Screen/Resolution, Application, Resources, Debug), written from the plug-in's callers, plus the
 * stand-in host API `UnityEngine.Engine` that drives frames for the host and the tests:
 *   Engine.Step() / Step(frames): one frame each: Time advances 1/60 s unscaled (deltaTime scaled
 *     by Time.timeScale), frameCount + 1; Start before a behaviour's first Update, then Update,
 *     coroutines, LateUpdate on active and enabled behaviours; then pending Destroy calls take
 *     effect and the input "this frame" flags of earlier presses run out.
 *   Engine.Quit(): OnApplicationQuit to every behaviour.
 *   Engine.Reset(): destroys every object (DontDestroyOnLoad ones too), new empty scene, time back to
 *     0 and timeScale 1, input released and gamepads removed, EventSystem.current null,
 *     SceneManager.sceneLoaded listeners dropped, Application.lastOpenedURL and Engine.Exceptions
 *     cleared; used by tests between cases.
 *   Engine.LoadScene(name): destroys the objects not kept (DontDestroyOnLoad or HideFlags.DontSave),
 *     makes a new active scene with a new handle and that name, fires SceneManager.sceneLoaded.
 *   Engine.Exceptions: exceptions thrown by messages (Awake, Update, ...) and coroutines, which are
 *     logged and swallowed as Unity does; tests can assert it stays empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> pending = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool stepping;
        // Frames completed since the process started; never reset, so input flags can run out by it.
        static long completed;

        public static void Step()
        {
            if (stepping) throw new InvalidOperationException("Engine.Step was called from inside a frame.");
            stepping = true;
            try
            {
                Time.advance();
                List<Behaviour> live = behaviours();
                foreach (Behaviour b in live)
                {
                    if (!b.isActiveAndEnabled || b.started) continue;
                    b.started = true;
                    if (send(b, "Start") is IEnumerator routine && b is MonoBehaviour owner) startCoroutine(owner, routine);
                }
                foreach (Behaviour b in live)
                    if (b.isActiveAndEnabled && b.started) send(b, "Update");
                tickCoroutines();
                foreach (Behaviour b in live)
                    if (b.isActiveAndEnabled && b.started) send(b, "LateUpdate");
                flush();
            }
            finally
            {
                stepping = false;
                completed++;
            }
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Quit()
        {
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour && c.awakened && !c.destroyed) send(c, "OnApplicationQuit");
        }

        public static void Reset()
        {
            pending.Clear();
            foreach (GameObject go in objects.ToArray())
                if ((object)go.transform.parentTransform == null) destroyNow(go);
            objects.Clear();
            coroutines.Clear();
            SceneManager.reset();
            Time.reset();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.removeAll();
            EventSystem.reset();
            Application.lastOpenedURL = null;
            Exceptions.Clear();
        }

        public static void LoadScene(string name)
        {
            flush();
            foreach (GameObject go in objects.ToArray())
            {
                bool kept = go.kept || (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave;
                if ((object)go.transform.parentTransform == null && !kept) destroyNow(go);
            }
            SceneManager.load(name);
        }

        // ----- object registry -----

        internal static void register(GameObject go) => objects.Add(go);

        internal static List<T> find<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (go is T self) found.Add(self);
                foreach (Component c in go.components)
                    if (c is T item && !c.destroyed) found.Add(item);
            }
            return found;
        }

        static List<Behaviour> behaviours()
        {
            List<Behaviour> live = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is Behaviour b) live.Add(b);
            }
            return live;
        }

        // ----- activation -----

        // Brings the behaviours of go and its children in line with their active/enabled state:
        // Awake once active, then OnEnable/OnDisable as isActiveAndEnabled changes.
        internal static void sync(GameObject go)
        {
            if (Object.isNull(go)) return;
            foreach (Component c in go.components.ToArray()) syncComponent(c);
            foreach (Transform child in go.transform.children.ToArray()) sync(child.gameObject);
        }

        internal static void syncComponent(Component c)
        {
            if (c.destroyed || c is Transform || (object)c.gameObject == null) return;
            if (!c.awakened && c.gameObject.activeInHierarchy)
            {
                c.awakened = true;
                send(c, "Awake");
            }
            if (c is Behaviour b && !b.destroyed)
            {
                bool should = b.awakened && b.enabled && b.gameObject.activeInHierarchy;
                if (should == b.enabledState) return;
                b.enabledState = should;
                send(b, should ? "OnEnable" : "OnDisable");
            }
        }

        // ----- destruction -----

        internal static void destroyLater(Object obj)
        {
            if (Object.isNull(obj) || pending.Contains(obj)) return;
            pending.Add(obj);
        }

        static void flush()
        {
            while (pending.Count > 0)
            {
                Object next = pending[0];
                pending.RemoveAt(0);
                destroyNow(next);
            }
        }

        internal static void destroyNow(Object obj)
        {
            if (Object.isNull(obj)) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                collect(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.enabledState)
                        {
                            b.enabledState = false;
                            send(b, "OnDisable");
                        }
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c.awakened && !c.destroyed) send(c, "OnDestroy");
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy a Transform component; destroy its GameObject instead.");
            }
            else if (obj is Component component)
            {
                if (component is Behaviour b && b.enabledState)
                {
                    b.enabledState = false;
                    send(b, "OnDisable");
                }
                if (component.awakened) send(component, "OnDestroy");
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children) collect(child.gameObject, into);
        }

        // ----- messages -----

        // Calls the parameterless method of that name, any access, the most derived one; exceptions
        // are logged and kept in Exceptions, as Unity logs and goes on.
        internal static object send(Component target, string name)
        {
            MethodInfo method = message(target.GetType(), name);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                report(e.InnerException ?? e);
                return null;
            }
        }

        static MethodInfo message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            messages[(type, name)] = found;
            return found;
        }

        internal static void report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ----- coroutines -----

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void advance(Coroutine co)
        {
            co.resumeAt = -1f;
            // Resumed no earlier than the next frame.
            co.frame = completed + (stepping ? 1 : 0);
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    report(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other)
                {
                    if (other.done) continue;
                    co.waitingFor = other;
                    return;
                }
                // WaitForSeconds sets a resume time. Any other yielded value, null or
                // WaitForEndOfFrame included, resumes on the next frame's coroutine pass, unlike
                // Unity, where WaitForEndOfFrame resumes at the end of the same frame.
                if (yielded is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
                return;
            }
            co.done = true;
        }

        static void tickCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || completed < co.frame) continue;
                if (Object.isNull(co.owner) || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (co.waitingFor != null)
                {
                    if (!co.waitingFor.done) continue;
                    co.waitingFor = null;
                }
                else if (co.resumeAt >= 0f && Time.time < co.resumeAt - 1e-4f)
                {
                    continue;
                }
                advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ----- input frame flags -----

        // The step after which a press or release made now stops counting as "this frame": the next
        // step to finish, or, when made inside a step, the one after it.
        internal static long flagExpiry() => completed + (stepping ? 2 : 1);

        internal static bool flagLive(long expiry) => completed < expiry;
    }

    public static class Time
    {
        const float frame = 1f / 60f;
        static double scaledTime;
        static double realTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; } = frame;
        public static float unscaledDeltaTime { get; private set; } = frame;
        public static float time => (float)scaledTime;
        public static float unscaledTime => (float)realTime;
        public static int frameCount { get; private set; }

        internal static void advance()
        {
            frameCount++;
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            realTime += frame;
            scaledTime += deltaTime;
        }

        internal static void reset()
        {
            timeScale = 1f;
            deltaTime = frame;
            unscaledDeltaTime = frame;
            scaledTime = 0;
            realTime = 0;
            frameCount = 0;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;

        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, where Screen.width and Screen.height
        /// report the current window or screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;

        /// <summary>
        /// A fixed list of three sizes is built anew on each read, unlike Unity, which lists the
        /// modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };
    }

    public static class Application
    {
        // Stand-in: the address last passed to OpenURL (no browser is opened).
        public static string lastOpenedURL;

        public static void OpenURL(string url) => lastOpenedURL = url;
    }

    public static class Resources
    {
        /// <summary>
        /// Returns only GameObjects in the engine registry and their components, inactive ones
        /// included and destroyed ones skipped, unlike Unity, which also returns loaded assets such
        /// as prefabs, materials and textures.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.find<T>(true).ToArray();
    }

    public static class Debug
    {
        /// <summary>
        /// Every level writes a prefixed line to standard output rather than to Unity's console or
        /// log file. LogException is internal here, whereas Unity's Debug.LogException is public.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[Unity] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Unity] Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("[Unity] Error: " + message);
        internal static void LogException(Exception e) => Console.WriteLine("[Unity] Exception: " + e);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal Scene(int handle, string name)
        {
            this.handle = handle;
            this.name = name;
        }

        public int handle { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        static int lastHandle;
        static Scene active = new Scene(++lastHandle, "");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        internal static void load(string name)
        {
            active = new Scene(++lastHandle, name);
            // The mode passed is always Single, and no additive load is offered, unlike Unity's
            // SceneManager.LoadScene, which takes a LoadSceneMode.
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void reset()
        {
            active = new Scene(++lastHandle, "");
            sceneLoaded = null;
        }
    }
}

/*
 * Stand-in for Unity's object model (Object, HideFlags, GameObject, Component, Behaviour,
 * MonoBehaviour), written from the plug-in's callers; no renderer. Destroyed objects compare equal
 * to null as in Unity; Destroy takes effect at the end of the current (or next) Engine.Step,
 * DestroyImmediate at once. Awake/OnEnable/OnDisable/OnDestroy run as objects are added,
 * activated, enabled and destroyed (Awake only once the object is active in the hierarchy, as in
 * Unity); Engine (Engine.cs) runs Start/Update/LateUpdate and coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only three of Unity's HideFlags values are declared; they keep Unity's numbers.
    /// </summary>
    public enum HideFlags
    {
        None = 0,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public class Object
    {
        static int lastId;

        /// <summary>
        /// IDs here count up from 1 over every object made, copies included; Unity gives objects
        /// created at run time negative IDs.
        /// </summary>
        int instanceId = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        // A component shares its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component c && (object)c.gameObject != null ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value;
                else objectName = value ?? "";
            }
        }

        public int GetInstanceID() => instanceId;

        internal void renew()
        {
            instanceId = ++lastId;
            destroyed = false;
        }

        internal static bool isNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = isNull(a), bNull = isNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => !isNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && isNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.destroyLater(obj);

        public static void DestroyImmediate(Object obj) => Engine.destroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!isNull(go)) go.transform.root.gameObject.kept = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (isNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return (T)Cloning.instantiate(original);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (T found in Engine.find<T>(includeInactive)) return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.find<T>(false).ToArray();
    }

    public sealed class GameObject : Object
    {
        // Set while a component is constructed, so Component's constructor can pick up its owner.
        [ThreadStatic] internal static GameObject building;

        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool kept;

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            if (components != null)
                foreach (Type type in components) rect |= typeof(RectTransform).IsAssignableFrom(type) || RequiresRect.on(type);
            attach(rect ? typeof(RectTransform) : typeof(Transform));
            Engine.register(this);
            if (components == null) return;
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        // For Instantiate: a GameObject without any component yet.
        internal GameObject(string name, bool blank)
        {
            this.name = name;
        }

        /// <summary>
        /// Unity's transform is never null; here it is null while the object has no components,
        /// which only the blank constructor used by Instantiate leaves.
        /// </summary>
        public Transform transform => components.Count > 0 ? components[0] as Transform : null;

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !selfActive) return false;
                Transform parent = transform?.parentTransform;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) replaceTransform();
                return transform;
            }
            if (RequiresRect.on(componentType) && !(transform is RectTransform)) replaceTransform();
            Component component = attach(componentType);
            Engine.syncComponent(component);
            return component;
        }

        Component attach(Type type)
        {
            GameObject previous = building;
            building = this;
            Component component;
            try { component = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { building = previous; }
            components.Add(component);
            return component;
        }

        // A RectTransform takes the place of the plain Transform, keeping its links and values.
        void replaceTransform()
        {
            Transform old = transform;
            GameObject previous = building;
            building = this;
            RectTransform rect;
            try { rect = new RectTransform(); }
            finally { building = previous; }
            rect.localScale = old.localScale;
            rect.parentTransform = old.parentTransform;
            rect.children = old.children;
            foreach (Transform child in rect.children) child.parentTransform = rect;
            if ((object)old.parentTransform != null)
            {
                List<Transform> siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            components[0] = rect;
            rect.localPosition = old.localPosition;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found && !c.destroyed) return found;
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T item && !c.destroyed) found.Add(item);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T found in inChildren<T>(includeInactive)) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => new List<T>(inChildren<T>(includeInactive)).ToArray();

        internal IEnumerable<T> inChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (T found in GetComponents<T>()) yield return found;
            foreach (Transform child in transform.children.ToArray())
                foreach (T found in child.gameObject.inChildren<T>(includeInactive)) yield return found;
        }

        // The first component on an active object, this one or a parent.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; (object)t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal bool awakened;

        public Component()
        {
            owner = GameObject.building;
        }

        internal void setOwner(GameObject go) => owner = go;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        // Whether OnEnable has run and OnDisable not since; Unity's isActiveAndEnabled.
        internal bool enabledState;
        internal bool started;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                Engine.syncComponent(this);
            }
        }

        public bool isActiveAndEnabled => enabledState && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine to its first yield now, then on from Engine.Step after Update.
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
    }

    /// <summary>
    /// Unity's Coroutine and WaitForSeconds derive from YieldInstruction; these two derive only
    /// from object.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal float resumeAt = -1f;
        internal long frame;
        internal Coroutine waitingFor;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Marks the components that need a RectTransform (Unity's RequireComponent on the UI types).
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    internal sealed class RequiresRect : Attribute
    {
        internal static bool on(Type type) => type.IsDefined(typeof(RequiresRect), true);
    }
}

// Stand-in for UnityEngine's core types: plain C# so the plug-in builds and runs outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        static int nextId;
        internal bool dead;
        int id = ++nextId;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && dead;
        public static implicit operator bool(Object o) => o is not null && !o.dead;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.dead, bn = b is null || b.dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) { if (o) Engine.doomed.Add(o); }
        public static void Destroy(Object o, float t) { if (t <= 0) Destroy(o); else if (o) Engine.timed.Add((Time.time + t, o)); }
        public static void DestroyImmediate(Object o) { if (o) o.Kill(); }
        /// <summary>
        /// This does nothing here; Unity moves the object's root into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        internal virtual void Kill() => dead = true;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject g) return (T)(Object)g.Clone(parent);
            if (original is Component c)
            {
                var go = c.gameObject.Clone(parent);
                return (T)(Object)go.comps[c.gameObject.comps.IndexOf(c)];
            }
            // Other objects are shallow copies, so reference fields such as lists stay shared with
            // the original; Unity copies their serialized data instead.
            var o = (T)original.MemberwiseClone();
            o.SetId(); o.name = original.name + "(Clone)";
            return o;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var o = Instantiate(original, parent);
            var t = o is GameObject g ? g.transform : ((Component)(Object)o).transform;
            t.position = position; t.rotation = rotation;
            return o;
        }
        internal void SetId() => id = ++nextId;

        public static T[] FindObjectsByType<T>(FindObjectsSortMode m) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, m);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode m) where T : Object
            => GameObject.all.Where(g => g && (inactive == FindObjectsInactive.Include || g.activeInHierarchy))
                .SelectMany(g => typeof(T) == typeof(GameObject) ? new Object[] { g } : g.comps.Where(c => c).Cast<Object>()).OfType<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.None).FirstOrDefault();
    }

    public partial class ScriptableObject : Object
    {
        /// <summary>
        /// This just calls the constructor, so no Awake or OnEnable runs; Unity calls both on a new
        /// ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> comps = new();
        bool active = true;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when assigning a tag the project has
        /// not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            transform = new Transform();
            Attach(transform);
            foreach (var t in components) AddComponent(t);
        }
        GameObject(string name, bool rect) { this.name = name; all.Add(this); }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool on)
        {
            if (on == active) return;
            var was = Behaviours(true).Where(b => b.isActiveAndEnabled).ToList();
            active = on;
            foreach (var b in Behaviours(true)) if (on && b.isActiveAndEnabled && !was.Contains(b)) b.Enable(); else if (!on && was.Contains(b)) b.Call("OnDisable");
        }
        IEnumerable<MonoBehaviour> Behaviours(bool deep) => (deep ? GetComponentsInChildren<MonoBehaviour>(true) : GetComponents<MonoBehaviour>()).ToList();

        void Attach(Component c)
        {
            c.gameObject = this; c.name = name; comps.Add(c);
            // Awake runs at once even when the object is inactive, and SetActive never calls it
            // later; Unity delays Awake until the object first becomes active.
            if (c is MonoBehaviour m) { Engine.behaviours.Add(m); m.Call("Awake"); if (m.isActiveAndEnabled) m.Call("OnEnable"); }
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            if (c is Transform nt) { if (transform is RectTransform || !(c is RectTransform)) return transform; comps.Remove(transform); nt.Adopt(transform); transform = nt; comps.Insert(0, nt); nt.gameObject = this; return nt; }
            Attach(c);
            return c;
        }
        public T GetComponent<T>() => comps.Where(c => c).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => c && t.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => comps.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool inactive = false) => GetComponentsInChildren<T>(inactive).FirstOrDefault();
        public void GetComponentsInChildren<T>(bool inactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(inactive)); }
        public T[] GetComponentsInChildren<T>(bool inactive = false)
        {
            var r = new List<T>();
            void Walk(Transform t) { if (!inactive && !t.gameObject.activeInHierarchy) return; r.AddRange(t.gameObject.GetComponents<T>()); foreach (var k in t.kids.ToList()) Walk(k); }
            Walk(transform);
            return r.ToArray();
        }
        public T GetComponentInParent<T>(bool inactive = false)
        {
            for (var t = transform; t != null; t = t.parent) if (inactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        /// <summary>
        /// The inactive argument is ignored, so components on inactive parents are always included;
        /// Unity leaves them out unless the argument is true.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool inactive = false)
        {
            var r = new List<T>();
            for (var t = transform; t != null; t = t.parent) r.AddRange(t.gameObject.GetComponents<T>());
            return r.ToArray();
        }
        public bool CompareTag(string t) => tag == t;
        /// <summary>
        /// Only the whole name is matched, whereas Unity treats a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name);

        internal GameObject Clone(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var g = CloneTree(parent, map);
            g.name = name + "(Clone)";
            foreach (var c in map.Values.OfType<MonoBehaviour>()) { c.Call("Awake"); if (c.isActiveAndEnabled) c.Call("OnEnable"); }
            return g;
        }
        GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(name, false) { layer = layer, tag = tag, active = active, hideFlags = hideFlags };
            foreach (var c in comps)
            {
                // Fields are copied as they are, so a reference to another object in this
                // hierarchy still points at the original rather than its copy; Unity's Instantiate
                // retargets such references to the copies.
                var k = c.Copy(g);
                map[c] = k;
                if (k is Transform t) { g.transform = t; t.parentT = null; }
                else if (k is MonoBehaviour m) Engine.behaviours.Add(m);
            }
            g.transform.SetParent(parent, false);
            foreach (var kid in transform.kids) kid.gameObject.CloneTree(g.transform, map);
            return g;
        }
        internal override void Kill()
        {
            if (dead) return;
            foreach (var k in transform.kids.ToList()) k.gameObject.Kill();
            foreach (var c in comps.ToList()) c.Kill();
            dead = true; all.Remove(this);
            transform.SetParent(null);
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal virtual Component Copy(GameObject g) { var c = (Component)MemberwiseClone(); c.SetId(); c.gameObject = g; c.dead = false; g.comps.Add(c); return c; }
        internal override void Kill()
        {
            if (dead) return;
            if (this is MonoBehaviour m) { if (m.isActiveAndEnabled) m.Call("OnDisable"); m.Call("OnDestroy"); }
            dead = true; gameObject.comps.Remove(this);
        }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => gameObject.TryGetComponent(out c);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool inactive = false) => gameObject.GetComponentInChildren<T>(inactive);
        public T[] GetComponentsInChildren<T>(bool inactive = false) => gameObject.GetComponentsInChildren<T>(inactive);
        public void GetComponentsInChildren<T>(bool inactive, List<T> result) => gameObject.GetComponentsInChildren(inactive, result);
        public T GetComponentInParent<T>(bool inactive = false) => gameObject.GetComponentInParent<T>(inactive);
        public T[] GetComponentsInParent<T>(bool inactive = false) => gameObject.GetComponentsInParent<T>(inactive);
        public bool CompareTag(string t) => gameObject.tag == t;
    }

    public partial class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (value == on) return;
                bool was = isActiveAndEnabled; on = value;
                if (this is MonoBehaviour m) { if (!was && isActiveAndEnabled) m.Enable(); else if (was && !value) m.Call("OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => on && !dead && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;
        static readonly Dictionary<(Type, string), MethodInfo> cache = new();
        internal void Enable() => Call("OnEnable");
        internal void Call(string method)
        {
            var t = GetType();
            if (!cache.TryGetValue((t, method), out var mi))
            {
                for (var b = t; b != null && b != typeof(MonoBehaviour) && mi == null; b = b.BaseType)
                    mi = b.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                cache[(t, method)] = mi;
            }
            if (mi == null) return;
            try { mi.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        public static void print(object m) => Debug.Log(m);

        internal readonly List<System.Collections.IEnumerator> routines = new();
        /// Runs the routine up to its first yield now; the frame loop resumes it each frame after that.
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (Step(routine)) routines.Add(routine);
            return new Coroutine();
        }
        public void StopAllCoroutines() => routines.Clear();
        internal static bool Step(System.Collections.IEnumerator r)
        {
            if (r.Current is WaitForSeconds w && Time.time < w.until) return true;
            return r.MoveNext();
        }
    }

    public sealed class Coroutine { }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float until;
        /// <summary>
        /// The deadline is fixed when this object is built, so one instance yielded again later
        /// does not wait; Unity counts the time from each yield.
        /// </summary>
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public partial class Transform : Component, System.Collections.IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> kids = new();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        internal void Adopt(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; parentT = o.parentT; kids.AddRange(o.kids); foreach (var k in kids) k.parentT = this; if (parentT != null) parentT.kids[parentT.kids.IndexOf(o)] = this; }
        internal override Component Copy(GameObject g) { var c = (Transform)base.Copy(g); c.kids = new(); return c; }

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public System.Collections.IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldStays)
        {
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            parentT?.kids.Remove(this);
            parentT = p;
            p?.kids.Add(this);
            if (worldStays) { rotation = wr; position = wp; var s = parentT == null ? Vector3.one : parentT.lossyScale; ls = new Vector3(s.x == 0 ? 0 : ws.x / s.x, s.y == 0 ? 0 : ws.y / s.y, s.z == 0 ? 0 : ws.z / s.z); }
        }
        public void SetAsLastSibling() { if (parentT != null) { parentT.kids.Remove(this); parentT.kids.Add(this); } }
        public void SetAsFirstSibling() { if (parentT != null) { parentT.kids.Remove(this); parentT.kids.Insert(0, this); } }
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.kids.IndexOf(this);
        public void SetSiblingIndex(int i) { if (parentT != null) { parentT.kids.Remove(this); parentT.kids.Insert(Math.Clamp(i, 0, parentT.kids.Count), this); } }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/')) { t = t.kids.FirstOrDefault(k => k.gameObject.name == part); if (t == null) return null; }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position); var s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 d) => rotation * Vector3.Scale(lossyScale, d);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Translate(Vector3 d) => position += rotation * d;
        public void Rotate(Vector3 e) => lr = lr * Quaternion.Euler(e);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 p) => rotation = Quaternion.LookRotation(p - position);
        public void LookAt(Transform t) => LookAt(t.position);
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    }

    public static partial class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup, timeScale = 1f, fixedDeltaTime = 0.02f, fixedTime;
        public static int frameCount;
        public static double timeAsDouble => time;
        public static double unscaledTimeAsDouble => unscaledTime;
        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
    }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> down = new(), held = new(), next = new(), up = new();
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKey(KeyCode k) => held.Contains(k) || down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
    }

    public static partial class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogWarning(object m) => Console.WriteLine("Warning: " + m);
        public static void LogError(object m) => Console.Error.WriteLine("Error: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    /// Drives the frame loop in place of the engine: time, Start/Update/LateUpdate/OnGUI, deferred Destroy.
    public static partial class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Object> doomed = new();
        internal static readonly List<(float, Object)> timed = new();

        public static void Press(KeyCode k) => Input.next.Add(k);

        public static void Frame(float dt = 1f / 60f)
        {
            Input.up.Clear(); Input.up.UnionWith(Input.down);
            Input.down.Clear(); Input.down.UnionWith(Input.next); Input.next.Clear();
            Time.unscaledDeltaTime = dt; Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt; Time.realtimeSinceStartup += dt; Time.time += Time.deltaTime; Time.frameCount++;
            behaviours.RemoveAll(b => b.dead);
            foreach (var b in behaviours.ToList()) if (b.isActiveAndEnabled && !b.started) { b.started = true; b.Call("Start"); }
            Run("Update");
            // Routines are only stepped while their behaviour is active and enabled, so
            // deactivating the object or setting enabled to false pauses them until re-enabled;
            // Unity stops coroutines when the GameObject is deactivated and keeps them running
            // when only the behaviour is disabled.
            foreach (var b in behaviours.ToList()) if (b.isActiveAndEnabled) b.routines.RemoveAll(r => !MonoBehaviour.Step(r));
            Run("LateUpdate");
            foreach (var c in Camera.allCameras) Rendering.RenderPipelineManager.RenderCamera(c);
            foreach (var k in Input.down) Gui(new Event { type = EventType.KeyDown, keyCode = k });
            Gui(new Event { type = EventType.Layout });
            Gui(new Event { type = EventType.Repaint });
            Event.current = null;
            foreach (var t in timed.ToList()) if (t.Item1 <= Time.time) { timed.Remove(t); doomed.Add(t.Item2); }
            foreach (var o in doomed.ToList()) o.Kill();
            doomed.Clear();
        }
        static void Gui(Event e) { Event.current = e; Run("OnGUI"); }
        static void Run(string m) { foreach (var b in behaviours.ToList()) if (b.started && b.isActiveAndEnabled) b.Call(m); }
    }
}

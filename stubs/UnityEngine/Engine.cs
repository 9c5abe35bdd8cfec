// Stand-in for the Unity player loop: a host calls Engine.Frame (or Engine.Run) to advance time one
// frame at a time; components get Awake, OnEnable, Start, FixedUpdate, Update, coroutines,
// Invoke calls, OnDisable and OnDestroy as Unity gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator m_routine;
        internal MonoBehaviour m_owner;
        internal float m_wakeTime;
        internal Coroutine m_waitingFor;
        internal bool m_done;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => i.Owner == this);
        public void CancelInvoke(string methodName) => Engine.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);
    }

    public static class Engine
    {
        internal sealed class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        internal static readonly List<GameObject> Objects = new();
        internal static readonly List<PendingInvoke> Invokes = new();
        private static readonly List<Coroutine> s_coroutines = new();
        private static readonly List<(Object obj, float due)> s_destroys = new();
        private static readonly HashSet<Object> s_awake = new(ReferenceEqualityComparer.Instance);
        private static readonly HashSet<Object> s_started = new(ReferenceEqualityComparer.Instance);
        private static float s_fixedTime;

        /// <summary>Unloads the scene (its objects get OnDisable and OnDestroy) and sets the clock back to zero.</summary>
        public static void Reset()
        {
            // Objects made while others are torn down are unloaded too.
            for (int pass = 0; pass < 10 && Objects.Any(g => g); pass++)
                foreach (var go in Objects.ToArray().Where(g => g && g.transform.parent == null)) DestroyNow(go);
            Objects.Clear();
            Invokes.Clear();
            s_coroutines.Clear();
            s_destroys.Clear();
            s_awake.Clear();
            s_started.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            s_fixedTime = 0f;
        }

        /// <summary>Runs frames of the given length until the given number of seconds has passed.</summary>
        public static void Run(float seconds, float frameLength = 0.1f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += frameLength) Frame(frameLength);
        }

        /// <summary>Advances the clock by one frame and runs that frame's messages.</summary>
        public static void Frame(float frameLength = 0.1f)
        {
            Time.deltaTime = frameLength * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            var live = Behaviours().ToList();
            foreach (var b in live.Where(b => !s_started.Contains(b) && b.isActiveAndEnabled))
            {
                s_started.Add(b);
                Send(b, "Start");
            }
            // Inside FixedUpdate deltaTime is the fixed step, as in Unity.
            Time.deltaTime = Time.fixedDeltaTime;
            // As many fixed steps run as the frame covers, with no cap such as Unity's
            // maximumDeltaTime: a 1 s frame at the 0.02 s step gives 50 FixedUpdate calls.
            while (s_fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f)
            {
                s_fixedTime += Time.fixedDeltaTime;
                foreach (var b in live.Where(b => b && b.isActiveAndEnabled && s_started.Contains(b))) Send(b, "FixedUpdate");
            }
            Time.deltaTime = frameLength * Time.timeScale;
            foreach (var b in live.Where(b => b && b.isActiveAndEnabled && s_started.Contains(b))) Send(b, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (var b in live.Where(b => b && b.isActiveAndEnabled && s_started.Contains(b))) Send(b, "LateUpdate");
            foreach (var d in s_destroys.Where(d => d.due <= Time.time).ToList())
            {
                s_destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            Objects.ToArray().Where(g => g).SelectMany(g => g.m_components.ToArray()).OfType<MonoBehaviour>().Where(b => b);

        /// <summary>Calls the most derived declaration of a message on a component, if it has one.</summary>
        public static void Send(Object target, string message, params object[] args)
        {
            var method = FindMessage(target.GetType(), message, args.Length);
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, args);
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Update and LateUpdate included, where Unity does not run Awake, Update or
                // LateUpdate as coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new();

        /// <summary>The most derived declaration of a message, looked up once per type.</summary>
        private static MethodInfo FindMessage(Type targetType, string message, int argCount)
        {
            lock (s_messages)
            {
                if (s_messages.TryGetValue((targetType, message, argCount), out var found)) return found;
                for (var type = targetType; type != null && type != typeof(MonoBehaviour) && found == null; type = type.BaseType)
                    found = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
                return s_messages[(targetType, message, argCount)] = found;
            }
        }

        internal static void SendToAll(GameObject go, string message, object value)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>())
            {
                if (value == null) Send(b, message);
                else Send(b, message, value);
            }
        }

        internal static bool IsAwake(Object o) => s_awake.Contains(o);

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!s_awake.Add(b)) return;
            Send(b, "Awake");
            if (b && b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active && b.gameObject.activeInHierarchy)
                {
                    if (!s_awake.Contains(b)) Wake(b);
                    else if (b.enabled) Send(b, "OnEnable");
                }
                else if (!active && s_awake.Contains(b) && b.enabled) Send(b, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_destroys.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
                go.transform.parent?.m_children.Remove(go.transform);
                go.m_destroyed = true;
                Objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && s_awake.Contains(b))
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            c.m_destroyed = true;
            Invokes.RemoveAll(i => i.Owner == c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_routine = routine, m_owner = owner };
            Step(co);
            if (!co.m_done) s_coroutines.Add(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            try
            {
                if (!co.m_routine.MoveNext())
                {
                    co.m_done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.m_done = true;
                Debug.LogException(e);
                return;
            }
            switch (co.m_routine.Current)
            {
                case WaitForSeconds w: co.m_wakeTime = Time.time + w.m_seconds; break;
                case Coroutine inner: co.m_waitingFor = inner; break;
                case IEnumerator nested: co.m_waitingFor = StartCoroutine(co.m_owner, nested); break;
                // Any other yielded value, null or another YieldInstruction, waits only for the
                // next coroutine pass; for a routine started in Start or Update that pass comes
                // later in the same frame, where Unity resumes yield null one frame later.
                default: co.m_wakeTime = Time.time; break;
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done || !co.m_owner || !co.m_owner.gameObject.activeInHierarchy)
                {
                    s_coroutines.Remove(co);
                    continue;
                }
                if (co.m_waitingFor != null && !co.m_waitingFor.m_done) continue;
                if (co.m_waitingFor == null && co.m_wakeTime > Time.time + 1e-4f) continue;
                co.m_waitingFor = null;
                Step(co);
                if (co.m_done) s_coroutines.Remove(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            Invokes.Add(new PendingInvoke { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });

        private static void RunInvokes()
        {
            foreach (var inv in Invokes.ToArray())
            {
                if (inv.Due > Time.time + 1e-4f || !Invokes.Contains(inv)) continue;
                if (!inv.Owner)
                {
                    Invokes.Remove(inv);
                    continue;
                }
                if (inv.Repeat > 0f) inv.Due += inv.Repeat;
                else Invokes.Remove(inv);
                if (inv.Owner.isActiveAndEnabled || inv.Repeat <= 0f) CallByName(inv.Owner, inv.Method);
            }
        }

        private static void CallByName(MonoBehaviour owner, string method)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) continue;
                try { m.Invoke(owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        /// <summary>Copies an object, or a whole hierarchy with its components' fields, as Instantiate does.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go)
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var copy = CopyHierarchy(go, parent, map, true);
                foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                    CopyFields(pair.Key, pair.Value, map);
                if (parent == null) copy.transform.SetPositionAndRotation(go.transform.position, go.transform.rotation);
                if (copy.activeInHierarchy) ActiveChanged(copy, true);
                return copy;
            }
            if (original is Component c)
            {
                var copyGo = (GameObject)Clone(c.gameObject, parent);
                return copyGo.m_components[c.gameObject.m_components.IndexOf(c)];
            }
            var so = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            CopyFields(original, so, new Dictionary<Object, Object>());
            so.name = original.name;
            return so;
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map, bool top)
        {
            var copy = new GameObject(top ? source.name + "(Clone)" : source.name) { layer = source.layer, tag = source.tag };
            copy.m_activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.m_components.Skip(1).Where(c => c))
            {
                var cc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.m_children.ToArray()) CopyHierarchy(child.gameObject, copy.transform, map, false);
            return copy;
        }

        /// <summary>
        /// Every instance field is copied, private and non-serialized ones too, and references into
        /// the copied hierarchy are pointed at their copies; Unity copies only serialized fields
        /// and gives arrays and lists their own copies, while here Material arrays get new Material
        /// objects, which Unity's Instantiate does not make, and other arrays and lists are shared
        /// with the original.
        /// </summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == nameof(Component.m_gameObject)) continue;
                    var value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    else if (value is Material[] materials) value = materials.Select(m => new Material(m) { name = m.name }).ToArray();
                    f.SetValue(to, value);
                }
            }
        }
    }
}

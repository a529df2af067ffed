// Stand-in for the Unity player loop: it keeps the scene's objects and calls the scripts'
// messages in the engine's order, runs coroutines, destroys at the end of the frame and reloads
// scenes through the host's builder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The frame loop and the life cycle of objects.</summary>
    internal static class Engine
    {
        /// <summary>
        /// Keeps the scene's objects, scripts and colliders in shared lists and drives them one
        /// frame at a time. Frame runs Start, Update, triggers, coroutines, LateUpdate and OnGUI,
        /// then does queued destroys and any pending scene load. Scripts' message methods are found
        /// by reflection and cached per type. BuildScene and CloneTree hold waking back until a
        /// whole hierarchy exists.
        /// </summary>
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> destroyLater = new List<(Object, float)>();
        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<MonoBehaviour, int> guiDepth = new Dictionary<MonoBehaviour, int>();
        static int building;
        static int? pendingScene;

        internal static int ActiveScene;
        internal static Action<int> SceneBuilder;

        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit, OnTriggerEnter, OnTriggerStay, OnTriggerExit;
        }

        static Messages For(Type t)
        {
            if (messages.TryGetValue(t, out var m)) return m;
            return messages[t] = new Messages
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                Update = Find(t, "Update"), LateUpdate = Find(t, "LateUpdate"), OnGUI = Find(t, "OnGUI"),
                OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"), OnApplicationQuit = Find(t, "OnApplicationQuit"),
                OnTriggerEnter = Find(t, "OnTriggerEnter"), OnTriggerStay = Find(t, "OnTriggerStay"), OnTriggerExit = Find(t, "OnTriggerExit"),
            };
        }

        static MethodInfo Find(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (method != null) return method;
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged and play goes on, as in the engine.</summary>
        static object Send(MonoBehaviour b, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static void ComponentAdded(Component c)
        {
            if (c is Collider col) Colliders.Add(col);
            if (!(c is MonoBehaviour b)) return;
            Behaviours.Add(b);
            if (building == 0 && b.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Has the host build a scene; as on a scene load, its scripts wake only once all of it stands.</summary>
        internal static void BuildScene(int index)
        {
            ActiveScene = index;
            building++;
            try
            {
                SceneBuilder?.Invoke(index);
            }
            finally
            {
                building--;
            }
            foreach (var b in Behaviours.ToArray())
                if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, For(b.GetType()).Awake);
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, For(b.GetType()).OnEnable);
        }

        internal static void EnabledChanged(Behaviour b, bool was)
        {
            if (!(b is MonoBehaviour mb) || building > 0) return;
            if (!mb.awoken)
            {
                // A script switched on before its object ever woke waits for the object.
                return;
            }
            bool now = b.isActiveAndEnabled;
            if (!was && now) Send(mb, For(mb.GetType()).OnEnable);
            else if (was && !now) Send(mb, For(mb.GetType()).OnDisable);
        }

        /// <summary>Wakes or disables the scripts below an object whose activity has changed.</summary>
        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (building > 0 || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (was == now) return;
            foreach (var t in Subtree(go.transform))
            {
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.destroyed) continue;
                    if (now) Wake(b);
                    else if (b.awoken && b.enabled)
                    {
                        Send(b, For(b.GetType()).OnDisable);
                        StopCoroutines(b);
                    }
                }
            }
        }

        /// <summary>The object and those of its children that are switched on themselves, depth first.</summary>
        static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToArray())
                if (c.gameObject.activeSelf)
                    foreach (var d in Subtree(c)) yield return d;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyLater(Object obj, float at) => destroyLater.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var comp in go.components.ToArray()) DestroyComponent(comp, active);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
                return;
            }
            if (obj is Transform tr)
            {
                DestroyNow(tr.gameObject);
                return;
            }
            if (obj is Component component)
            {
                DestroyComponent(component, component.gameObject.activeInHierarchy);
                component.gameObject.Detach(component);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b)
            {
                if (active && b.awoken && b.enabled) Send(b, For(b.GetType()).OnDisable);
                if (b.awoken) Send(b, For(b.GetType()).OnDestroy);
                StopCoroutines(b);
                Behaviours.Remove(b);
                guiDepth.Remove(b);
            }
            if (c is Collider col) Colliders.Remove(col);
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because " + owner?.name + " is inactive");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null) co.done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        /// <summary>Runs a coroutine to its next wait, entering nested routines at once.</summary>
        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            co.resumedFrame = Time.frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void StepCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.resumedFrame == Time.frameCount || !Ready(co)) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>One frame of <paramref name="seconds"/> unscaled seconds, in the engine's order.</summary>
        internal static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            // deltaTime is not capped here, unlike Unity, which limits it to
            // Time.maximumDeltaTime.
            Time.deltaTime = seconds * Time.timeScale;
            Time.unscaledTime += seconds;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            InputState.BeginFrame();

            foreach (var b in Behaviours.ToArray())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (Send(b, For(b.GetType()).Start) is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (var b in Behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) Send(b, For(b.GetType()).Update);
            // Triggers are sent once a frame, after Update. Unity sends them from its fixed
            // physics step, which comes before Update and can run zero or several times a frame.
            Physics.StepTriggers(SendTrigger);
            StepCoroutines();
            foreach (var b in Behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) Send(b, For(b.GetType()).LateUpdate);
            RunGui();

            foreach (var (obj, at) in destroyLater.ToArray())
                if (Time.time >= at) { destroyLater.Remove((obj, at)); QueueDestroy(obj); }
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            if (pendingScene.HasValue) LoadNow(pendingScene.Value);
            InputState.EndFrame();
        }

        static void SendTrigger(Collider trigger, Collider other, string message)
        {
            foreach (var b in trigger.gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!b.isActiveAndEnabled) continue;
                var m = For(b.GetType());
                Send(b, message == "Enter" ? m.OnTriggerEnter : message == "Stay" ? m.OnTriggerStay : m.OnTriggerExit, other);
            }
        }

        /// <summary>OnGUI for each event of the frame: the input events, then Repaint, each after a Layout.</summary>
        static void RunGui()
        {
            var events = InputState.TakeGuiEvents();
            events.Add(new Event { type = EventType.Repaint });
            GUI.ClearScreen();
            foreach (var e in events)
            {
                GuiPass(new Event { type = EventType.Layout, mousePosition = e.mousePosition });
                GuiPass(e);
            }
        }

        static void GuiPass(Event e)
        {
            var callers = Behaviours.Where(b => b.started && b.isActiveAndEnabled && For(b.GetType()).OnGUI != null).ToList();
            int Depth(MonoBehaviour b) => guiDepth.TryGetValue(b, out var d) ? d : 0;
            // Repaint draws the deepest first; input reaches the top-most first.
            callers = (e.type == EventType.Repaint || e.type == EventType.Layout
                ? callers.OrderByDescending(Depth) : callers.OrderBy(Depth)).ToList();
            foreach (var b in callers)
            {
                if (!b.isActiveAndEnabled) continue;
                Event.current = e;
                GUI.BeginCall(Depth(b));
                Send(b, For(b.GetType()).OnGUI);
                guiDepth[b] = GUI.depth;
            }
            Event.current = null;
        }

        internal static void LoadScene(int index) => pendingScene = index;

        /// <summary>Destroys every object and has the host build the scene.</summary>
        static void LoadNow(int index)
        {
            pendingScene = null;
            // Every root object is destroyed, with none kept across the load, whereas Unity keeps
            // objects marked with DontDestroyOnLoad.
            foreach (var go in Objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            BuildScene(index);
        }

        /// <summary>Sends OnApplicationQuit to every live script.</summary>
        internal static void Quit()
        {
            foreach (var b in Behaviours.ToArray())
                if (b.awoken) Send(b, For(b.GetType()).OnApplicationQuit);
        }

        /// <summary>Drops every object and all engine state, for a fresh start in the same process.</summary>
        internal static void Reset()
        {
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            Colliders.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            destroyLater.Clear();
            guiDepth.Clear();
            pendingScene = null;
        }

        /// <summary>Copies a game object's hierarchy, with its saved fields; the copies wake together.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is GameObject go) return CloneTree(go, parent, worldPositionStays);
            if (original is Component c)
            {
                var copy = CloneTree(c.gameObject, parent, worldPositionStays);
                int index = c.gameObject.components.IndexOf(c);
                return copy.components[index];
            }
            return original.ShallowCopy();
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            building++;
            try
            {
                copy = CopyObjects(original, map);
                copy.name = original.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            }
            finally
            {
                building--;
            }
            if (copy.activeInHierarchy)
                foreach (var t in Subtree(copy.transform))
                    foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) Wake(b);
            return copy;
        }

        static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components)
                if (!(c is Transform) && !c.destroyed) map[c] = copy.AddComponent(c.GetType());
            foreach (var child in original.transform.children)
                CopyObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            if (!original.activeSelf) copy.SetActive(false);
            return copy;
        }

        /// <summary>Copies what the engine would save: a script's public and [SerializeField] fields, every field of an engine component.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            bool script = from is MonoBehaviour;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                // A field holding a plain class object is copied by reference here, so the clone
                // and the original share it, while Unity's Instantiate gives the clone its own
                // copy of a serializable class. Public fields of types Unity does not serialize,
                // such as a dictionary, are copied as well, where Unity leaves the clone with the
                // value its initializer set.
                default: return value;
            }
        }
    }
}

// Part of the Unity stand-in: the engine's frame loop and object registry, which Unity itself would run.
// Engine.Step advances frames for the host and the tests; Engine.Reset clears all state between tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly MainThreadContext s_Context = new MainThreadContext();
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Messages = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        static readonly object s_FrameWait = new object();
        static bool s_InFrame;

        /// <summary>Bumped whenever objects or components appear, go, move in the hierarchy or change activation,
        /// so that stand-ins may cache what they gather from the scene (the physics stand-in's colliders).</summary>
        internal static int s_StructureVersion;

        sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float at;
            public float repeat;
        }

        /// <summary>The game time one Step advances (unscaled); 1/60 s unless the host or a test sets it.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>Runs the given number of frames in Unity's order: Start for new scripts, fixed steps (FixedUpdate,
        /// physics, WaitForFixedUpdate), Update, Invoke, coroutines, await continuations, LateUpdate, deferred Destroy,
        /// WaitForEndOfFrame.</summary>
        public static void Step(int frames = 1)
        {
            InstallContext();
            if (s_InFrame) throw new InvalidOperationException("Engine.Step cannot be called from inside a frame.");
            for (int i = 0; i < frames; i++) RunFrame();
        }

        /// <summary>Steps frames until done() holds or maxFrames ran; returns done(). Between frames it waits up to
        /// 1 ms of real time for work posted from other threads (network replies), so real I/O can finish.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            InstallContext();
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
                if (!done() && s_Context.IsEmpty) s_Context.WaitForWork(1);
            }
            return done();
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too), calling only OnDisable/OnDestroy, and resets
        /// Time, Random (seed 0), Resources registrations, the in-memory PlayerPrefs and the kept analytics events and shares, for test isolation.</summary>
        public static void Reset()
        {
            InstallContext();
            // What a script makes while the others are torn down (an OnDisable that starts a tween) goes too.
            while (s_GameObjects.Exists(go => !go.m_Destroyed && go.m_Transform.m_Parent == null))
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) DestroyNow(so);
            s_GameObjects.Clear();
            s_ScriptableObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Invokes.Clear();
            s_Context.Clear();
            ResetHook?.Invoke();
            Physics2D.ResetState();
            Input.ResetAll();
            Time.ResetClock();
            // Seed 0 makes Random give the same sequence after every Reset; Unity seeds it with a
            // varying value at startup.
            Random.InitState(0);
            Resources.Clear();
            PlayerPrefs.ClearCache();
            Analytics.Analytics.events.Clear();
            global::NativeShare.shares.Clear();
            FrameDeltaTime = 1f / 60f;
        }

        /// <summary>Other stand-ins (physics, input, UI) reset their own state here.</summary>
        internal static event Action ResetHook;

        /// <summary>Destroys the root objects not kept by DontDestroyOnLoad (for a scene change).</summary>
        public static void UnloadSceneObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && !go.m_IsPrefabAsset) DestroyNow(go);
        }

        public static bool IsDontDestroyOnLoad(GameObject go) => go != null && go.transform.root.gameObject.m_DontDestroyOnLoad;

        /// <summary>The root objects alive now (scene roots and DontDestroyOnLoad ones), in creation order.</summary>
        public static GameObject[] RootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_IsPrefabAsset) roots.Add(go);
            return roots.ToArray();
        }

        static void InstallContext()
        {
            if (SynchronizationContext.Current != s_Context)
            {
                SynchronizationContext.SetSynchronizationContext(s_Context);
                s_Context.MainThreadId = Environment.CurrentManagedThreadId;
            }
        }

        /// <summary>Runs the action on the frame loop's thread: at once if called there (or before there is a frame
        /// loop), else at the next frame.</summary>
        internal static void RunOnMainThread(Action action)
        {
            if (s_Context.MainThreadId == -1 || Environment.CurrentManagedThreadId == s_Context.MainThreadId) action();
            else s_Context.Post(_ => action(), null);
        }

        static void RunFrame()
        {
            s_InFrame = true;
            try
            {
                // What the host or a test destroyed between frames goes first, as at the end of
                // the frame before.
                ProcessDestroyQueue();
                // Game time moves by the set FrameDeltaTime each frame, not by the real time
                // elapsed as in Unity, so steps that take any wall-clock time still advance
                // Time.time by exactly one fixed amount.
                Time.BeginFrame(FrameDeltaTime);
                SceneManagement.SceneManager.LoadNextPending();
                RunStarts();
                while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
                {
                    Time.BeginFixedStep();
                    try
                    {
                        SendToAll("FixedUpdate");
                        Physics2D.Simulate();
                        ResumeCoroutines(typeof(WaitForFixedUpdate));
                    }
                    finally { Time.EndFixedStep(); }
                }
                RunStarts();
                // RunFrame itself sends scripts only FixedUpdate, Update and LateUpdate; it sends
                // no OnGUI, which Unity calls each frame for its immediate-mode GUI.
                SendToAll("Update");
                RunInvokes();
                ResumeCoroutines(null);
                s_Context.RunPending();
                SendToAll("LateUpdate");
                ProcessDestroyQueue();
                ResumeCoroutines(typeof(WaitForEndOfFrame));
                ProcessDestroyQueue();
            }
            finally { s_InFrame = false; }
        }

        // ---------------------------------------------------------------- registry

        /// <summary>Creating objects happens on the frame loop's thread, so the main-thread context is installed there
        /// at once: awaits in Awake or Start then come back to the frame loop.</summary>
        internal static void Register(GameObject go)
        {
            s_StructureVersion++;
            InstallContext();
            s_GameObjects.Add(go);
        }

        /// <summary>The scene's objects (prefab assets and their children left out).</summary>
        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && !go.m_Transform.root.m_GameObject.m_IsPrefabAsset) yield return go;
        }

        internal static int RootSiblingIndex(GameObject go) => Array.IndexOf(RootGameObjects(), go);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in LiveGameObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static T[] Cast<T>(List<object> items, Type type)
        {
            var list = new List<T>();
            foreach (object o in items) if (type.IsInstanceOfType(o)) list.Add((T)o);
            return list.ToArray();
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = Component.s_Constructing;
            Component.s_Constructing = go;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = go;
                return c;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally { Component.s_Constructing = previous; }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent requires a Component type, not " + type);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) ReplaceTransform(go, (RectTransform)CreateComponent(go, typeof(RectTransform)));
                return go.m_Transform;
            }
            if (type.IsAbstract)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            Component c = CreateComponent(go, type);
            if (c is MonoBehaviour) SerializationRules.FillDefaults(c);
            go.m_Components.Add(c);
            s_StructureVersion++;
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                if (go.activeInHierarchy) AwakeAndEnable(mb);
            }
            return c;
        }

        static void ReplaceTransform(GameObject go, RectTransform rt)
        {
            Transform old = go.m_Transform;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_HasCollider = old.m_HasCollider;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in old.m_Children) child.m_Parent = rt;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            rt.MarkDirty(true);
        }

        internal static ScriptableObject CreateScriptableObject(Type type)
        {
            InstallContext();
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationRules.FillDefaults(so);
            s_ScriptableObjects.Add(so);
            CallMessage(so, "Awake");
            CallMessage(so, "OnEnable");
            return so;
        }

        // ---------------------------------------------------------------- lifecycle

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                CallMessage(mb, "OnEnable");
                QueueStart(mb);
            }
        }

        static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_StartQueue.Add(mb);
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (CallMessage(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
                }
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            s_StructureVersion++;
            if (active) Activate(go);
            else Deactivate(go, true);
        }

        /// <summary>Wakes the scripts the hierarchy holds when it turns active; an object an Awake
        /// instantiates into it was woken by Instantiate, and is not enabled twice.</summary>
        static void Activate(GameObject go)
        {
            var scripts = new List<MonoBehaviour>();
            CollectActive(go, scripts);
            foreach (MonoBehaviour mb in scripts)
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        static void CollectActive(GameObject go, List<MonoBehaviour> scripts)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour mb && !mb.m_Destroyed) scripts.Add(mb);
            foreach (Transform child in go.m_Transform.m_Children)
                if (child.m_GameObject.m_ActiveSelf) CollectActive(child.m_GameObject, scripts);
        }

        static void Deactivate(GameObject go, bool root)
        {
            if (go.m_Destroyed || (!root && !go.m_ActiveSelf)) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                {
                    StopCoroutines(mb, _ => true);
                    if (mb.m_Enabled) CallMessage(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) Deactivate(child.m_GameObject, false);
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            s_StructureVersion++;
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            if (enabled)
            {
                CallMessage(mb, "OnEnable");
                QueueStart(mb);
            }
            else CallMessage(mb, "OnDisable");
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy)
                    CallMessage(mb, message);
            if (s_Behaviours.Count > 64 && s_Behaviours.Exists(b => b.m_Destroyed)) s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        /// <summary>Calls a message method on every enabled script of the object (used for OnTransformParentChanged and the like).</summary>
        internal static void SendToBehaviours(GameObject go, string message, object arg = null)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                    CallMessage(mb, message, arg, arg != null);
        }

        static MethodInfo FindMessage(Type type, string name, int parameterCount) => s_Messages.GetOrAdd((type, name, parameterCount), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == key.Item2 && m.GetParameters().Length == key.Item3 && !m.ContainsGenericParameters) return m;
            return null;
        });

        /// <summary>Calls a message method found by name (any access, any return type); an exception is logged as Unity does.
        /// A returned Task is watched so that its exception is logged too.</summary>
        internal static object CallMessage(object target, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = withArg ? FindMessage(target.GetType(), name, 1) ?? FindMessage(target.GetType(), name, 0) : FindMessage(target.GetType(), name, 0);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is Task task) ObserveTask(task);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void ObserveTask(Task task)
        {
            if (task.IsCompleted) { if (task.IsFaulted) Debug.LogException(task.Exception.InnerException); return; }
            task.ContinueWith(t => Debug.LogException(t.Exception.InnerException), CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        internal static object InvokeByName(MonoBehaviour mb, string methodName, object value, bool forCoroutine)
        {
            MethodInfo m = (value != null ? FindMessage(mb.GetType(), methodName, 1) : null) ?? FindMessage(mb.GetType(), methodName, 0)
                ?? FindMessage(mb.GetType(), methodName, 1);
            if (m == null)
            {
                Debug.LogError((forCoroutine ? "Coroutine '" : "Trying to Invoke method: ") + mb.GetType().Name + "." + methodName + (forCoroutine ? "' couldn't be started!" : " couldn't be called."));
                return null;
            }
            return CallMessage(mb, methodName, value, m.GetParameters().Length == 1);
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = mb, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.m_LastStepFrame = Time.frameCount;
            co.m_Waiting = null;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        co.m_Waiting = s_FrameWait;
                        return;
                    case IEnumerator inner:
                        co.m_Stack.Push(inner);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Waiting = other;
                        return;
                    case WaitForSeconds w:
                        co.m_ResumeAt = Time.time + w.m_Seconds;
                        co.m_Waiting = w;
                        return;
                    default:
                        co.m_Waiting = y is AsyncOperation || y is WaitForEndOfFrame || y is WaitForFixedUpdate ? y : s_FrameWait;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            foreach (Coroutine waiter in s_Coroutines.ToArray())
                if (!waiter.m_Done && waiter.m_Waiting == co) Advance(waiter);
        }

        /// <summary>Resumes the coroutines whose wait is over: kind null is the per-frame pass (null, WaitForSeconds,
        /// AsyncOperation, custom instructions); else WaitForFixedUpdate or WaitForEndOfFrame.</summary>
        static void ResumeCoroutines(Type kind)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; s_Coroutines.Remove(co); continue; }
                object w = co.m_Waiting;
                bool ready;
                if (kind != null) ready = w != null && w.GetType() == kind;
                else if (co.m_LastStepFrame >= Time.frameCount) ready = false;
                else if (w == s_FrameWait) ready = true;
                else if (w is WaitForSeconds) ready = Time.time >= co.m_ResumeAt;
                else if (w is AsyncOperation op) ready = op.isDone;
                else if (w is Coroutine other) ready = other.m_Done;
                else ready = false;
                if (ready) Advance(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner != (object)mb || co.m_Done || !match(co)) continue;
                co.m_Done = true;
                s_Coroutines.Remove(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { target = mb, method = method, at = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            s_Invokes.RemoveAll(e => e.target == (object)mb && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            s_Invokes.Exists(e => e.target == (object)mb && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.target.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (Time.time < e.at) continue;
                if (e.repeat > 0f) e.at += e.repeat;
                else s_Invokes.Remove(e);
                InvokeByName(e.target, e.method, null, false);
            }
        }

        // ---------------------------------------------------------------- destruction

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj is null || obj.m_Destroyed) return;
            s_DestroyQueue.Add((obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            foreach (var entry in s_DestroyQueue.ToArray())
            {
                if (Time.time + 1e-6f < entry.at) continue;
                s_DestroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            s_StructureVersion++;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.m_GameObject.m_Components.Remove(c);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    so.OnDestroyedByEngine();
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnDestroyedByEngine();
                    break;
            }
        }

        static void DestroyComponent(Component c, bool disable)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (disable && mb.m_Awoken && mb.m_Enabled && mb.m_GameObject.activeInHierarchy) CallMessage(mb, "OnDisable");
                StopCoroutines(mb, _ => true);
                CancelInvoke(mb, null);
                if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
            c.OnDestroyedByEngine();
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) Deactivate(go, true);
            var all = new List<GameObject>();
            void Collect(GameObject g)
            {
                all.Add(g);
                foreach (Transform child in g.m_Transform.m_Children) Collect(child.m_GameObject);
            }
            Collect(go);
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    DestroyComponent(c, false);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
                g.OnDestroyedByEngine();
            }
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? pose)
        {
            if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldPositionStays, pose);
                case Component c:
                {
                    GameObject clone = CloneGameObject(c.m_GameObject, parent, worldPositionStays, pose);
                    return clone.m_Components[c.m_GameObject.m_Components.IndexOf(c)];
                }
                case ScriptableObject so:
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    SerializationRules.CopySerializedFields(so, copy, null, 0);
                    SerializationRules.FillDefaults(copy);
                    copy.name = so.name + "(Clone)";
                    s_ScriptableObjects.Add(copy);
                    CallMessage(copy, "Awake");
                    CallMessage(copy, "OnEnable");
                    return copy;
                }
                default:
                    return original.CloneForInstantiate();
            }
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? pose)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CopyTree(original, map, pairs);
            foreach (var (from, to) in pairs)
            {
                if (SerializationRules.IsStandIn(from.GetType())) CopyStandInFields(from, to, map);
                else
                {
                    if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
                    SerializationRules.CopySerializedFields(from, to, map, 0);
                    SerializationRules.FillDefaults(to);
                }
            }
            root.name = original.name + "(Clone)";
            Transform rt = root.m_Transform;
            if (parent != null && !parent.m_Destroyed)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            rt.MarkDirty(true);
            if (pose.HasValue)
            {
                rt.position = pose.Value.position;
                rt.rotation = pose.Value.rotation;
            }
            else if (parent != null && worldPositionStays)
            {
                rt.position = original.m_Transform.position;
                rt.rotation = original.m_Transform.rotation;
            }
            s_StructureVersion++;
            if (root.activeInHierarchy) Activate(root);
            return root;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(original.name, true)
            {
                tag = original.tag,
                layer = original.layer,
                isStatic = original.isStatic,
            };
            go.m_ActiveSelf = original.m_ActiveSelf;
            map[original] = go;
            if (original.m_Transform is RectTransform) ReplaceTransform(go, (RectTransform)CreateComponent(go, typeof(RectTransform)));
            CopyStandInFields(original.m_Transform, go.m_Transform, map);
            go.m_Transform.MarkDirty(true);
            map[original.m_Transform] = go.m_Transform;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = CreateComponent(go, c.GetType());
                go.m_Components.Add(copy);
                if (copy is MonoBehaviour mb) s_Behaviours.Add(mb);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.m_Transform.m_Children)
            {
                GameObject childCopy = CopyTree(child.m_GameObject, map, pairs);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        /// <summary>Copies a stand-in component's own state (fields below Component, hierarchy links excepted).</summary>
        static void CopyStandInFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.Name == nameof(Transform.m_Parent) || f.Name == nameof(MonoBehaviour.m_Awoken)
                        || f.Name == nameof(MonoBehaviour.m_Started) || f.Name == nameof(MonoBehaviour.m_StartQueued)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, SerializationRules.CloneValue(f.GetValue(from), map, 0));
                }
            }
        }

        // ---------------------------------------------------------------- main-thread SynchronizationContext

        /// <summary>The frame loop thread's SynchronizationContext: await continuations run during the next frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            readonly SemaphoreSlim m_Signal = new SemaphoreSlim(0);
            public int MainThreadId = -1;

            public bool IsEmpty => m_Queue.IsEmpty;

            public override void Post(SendOrPostCallback d, object state)
            {
                m_Queue.Enqueue((d, state));
                m_Signal.Release();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == MainThreadId) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void WaitForWork(int milliseconds)
            {
                // A signal left without its work (a post raced a drain) is used up, so waits wait again.
                if (m_Signal.Wait(milliseconds) && !m_Queue.IsEmpty) m_Signal.Release();
            }

            /// <summary>Runs the work posted before this call; work posted meanwhile waits for the next frame.</summary>
            public void RunPending()
            {
                int count = m_Queue.Count;
                for (int i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
                {
                    m_Signal.Wait(0);
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear()
            {
                while (m_Queue.TryDequeue(out _)) m_Signal.Wait(0);
            }
        }
    }
}

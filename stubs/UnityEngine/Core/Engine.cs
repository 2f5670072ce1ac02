// Stand-in for UnityEngine (Unity engine): the player loop behind the host's Frame(). Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> GameObjects = new List<GameObject>();
        internal static List<Component> Components = new List<Component>();
        internal static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Assembly s_Stub = typeof(Object).Assembly;
        static float s_FixedAccum;
        internal static int FixedSteps;
        internal static int Version;

        internal class InvokeEntry
        {
            internal string method;
            internal float due, repeat;
        }

        internal static void Reset()
        {
            foreach (GameObject go in GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            GameObjects = new List<GameObject>();
            Components = new List<Component>();
            Behaviours = new List<MonoBehaviour>();
            s_Destroys.Clear();
            s_FixedAccum = 0f;
        }

        internal static void Added(Component c)
        {
            Version++;
            Components.Add(c);
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Host.Exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        static MethodInfo Find(Type type, string method)
        {
            if (s_Methods.TryGetValue((type, method), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length <= 1 && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                if (found != null) break;
            }
            s_Methods[(type, method)] = found;
            return found;
        }

        internal static bool Has(MonoBehaviour mb, string method) { return Find(mb.GetType(), method) != null; }

        internal static void Call(MonoBehaviour mb, string method, object arg)
        {
            MethodInfo m = Find(mb.GetType(), method);
            if (m == null) return;
            try
            {
                // Any message that returns IEnumerator is started as a coroutine here, Awake and
                // Update included, while Unity runs only some messages, such as Start, as
                // coroutines.
                object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Awoken) return;
            mb.m_Awoken = true;
            Call(mb, "Awake", null);
            if (mb.enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
        }

        // The object and the descendants whose own active flags are set.
        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Subtree(child.gameObject, list);
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || go.m_Scene == null || go.m_Scene.building) return;
            List<GameObject> list = new List<GameObject>();
            Subtree(go, list);
            foreach (GameObject g in list)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (now)
                    {
                        if (!mb.m_Awoken) Wake(mb);
                        else if (mb.enabled) Call(mb, "OnEnable", null);
                    }
                    else
                    {
                        if (mb.m_Awoken && mb.enabled) Call(mb, "OnDisable", null);
                        mb.StopAllCoroutines();
                    }
                }
        }

        internal static void WakeScene(SceneData scene)
        {
            foreach (GameObject go in GameObjects.ToArray())
                if (go.m_Scene == scene && go.m_Transform.m_Parent == null && go.activeInHierarchy)
                {
                    List<GameObject> list = new List<GameObject>();
                    Subtree(go, list);
                    foreach (GameObject g in list)
                        foreach (Component c in g.m_Components.ToArray())
                            if (!c.m_Destroyed && g.activeInHierarchy) Wake(c);
                }
        }

        // Unity's serializer: which fields a component's copy and a new component's defaults concern.
        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return SerializableType(f.FieldType);
        }
        static bool SerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            return Element(t);
        }
        static bool Element(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == s_Stub) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
        }
        static bool Core(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);
        }
        static IEnumerable<FieldInfo> Fields(Type type, bool all)
        {
            for (Type t = type; t != null && !Core(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (all ? !f.IsStatic : Serialized(f)) yield return f;
        }

        internal static void FillSerialized(object o) { FillSerialized(o, 0); }
        static void FillSerialized(object o, int depth)
        {
            // Nesting stops after eight levels (depths 0 through 7), while Unity's serializer goes
            // down to ten levels before it stops.
            if (depth > 7 || o.GetType().Assembly == s_Stub) return;
            foreach (FieldInfo f in Fields(o.GetType(), false))
            {
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string) || f.FieldType.IsValueType) continue;
                object value = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0)
                    : f.FieldType.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) == null ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(f.FieldType) : Activator.CreateInstance(f.FieldType, true);
                if (!f.FieldType.IsArray && !f.FieldType.IsGenericType) FillSerialized(value, depth + 1);
                f.SetValue(o, value);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all)
        {
            foreach (FieldInfo f in Fields(src.GetType(), all))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, all));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool all)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, all), i);
                return copy;
            }
            Type t = v.GetType();
            if (v is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in list) copy.Add(CopyValue(e, map, all));
                return copy;
            }
            if (v is IDictionary dict)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, all);
                return copy;
            }
            // A UnityEvent field gets a fresh empty instance in the copy, while Unity's
            // Instantiate carries the event's persistent listeners over to the clone.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            // Reference-type values whose type comes from this stub assembly and is not an Object
            // are shared by original and copy, while Unity's Instantiate gives the clone its own
            // deserialized instance.
            if (t.IsValueType || t.Assembly == s_Stub) return v;
            object clone = Activator.CreateInstance(t, true);
            CopyFields(v, clone, map, all);
            return clone;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject) && !(original is Component)) return original.CloneObject();
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            SceneData scene = parent != null ? parent.gameObject.m_Scene : SceneManager.TargetScene;
            GameObject root = Clone(source, scene, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                bool all = p.Key.GetType().Assembly == s_Stub;
                CopyFields(p.Key, p.Value, map, all);
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.m_Transform;
            Vector3 worldPos = source.m_Transform.position;
            Quaternion worldRot = source.m_Transform.rotation;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (worldSpace && parent != null)
            {
                rt.position = worldPos;
                rt.rotation = worldRot;
            }
            if (root.activeInHierarchy && !scene.building)
            {
                List<GameObject> list = new List<GameObject>();
                Subtree(root, list);
                foreach (GameObject g in list)
                    foreach (Component c in g.m_Components.ToArray())
                        if (!c.m_Destroyed && g.activeInHierarchy) Wake(c);
            }
            return map[original];
        }

        static GameObject Clone(GameObject source, SceneData scene, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(true);
            go.name = source.name;
            go.layer = source.layer;
            go.tag = source.tag;
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.m_Scene = scene;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                Added(copy);
                map[c] = copy;
                if (c is Transform t)
                {
                    Transform ct = (Transform)copy;
                    go.m_Transform = ct;
                    ct.localPosition = t.localPosition;
                    ct.localRotation = t.localRotation;
                    ct.localScale = t.localScale;
                }
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                GameObject cc = Clone(child.gameObject, scene, map, pairs);
                cc.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            Version++;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.m_ActiveSelf = false;
                    ActivationChanged(go, true);
                }
                DestroyTree(go);
                Transform p = go.m_Transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.m_Transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                    return;
                }
                if (c is MonoBehaviour mb && mb.m_Awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                    mb.StopAllCoroutines();
                    Call(mb, "OnDestroy", null);
                }
                c.m_Destroyed = true;
                c.gameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                {
                    mb.StopAllCoroutines();
                    Call(mb, "OnDestroy", null);
                }
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        static MonoBehaviour[] Live()
        {
            return Behaviours.FindAll(mb => !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.gameObject.activeInHierarchy).ToArray();
        }

        static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in Live())
                if (!mb.m_Destroyed && mb.enabled && mb.gameObject.activeInHierarchy && Has(mb, method)) Call(mb, method, null);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Live())
                if (!mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Call(mb, "Start", null);
                }
        }

        static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb.m_Coroutines.Count == 0 || mb.m_Destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine c in mb.m_Coroutines.ToArray())
                    if (c.Ready(phase)) c.Step();
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb.m_Invokes.Count == 0 || mb.m_Destroyed) continue;
                foreach (InvokeEntry e in mb.m_Invokes.ToArray())
                {
                    if (e.due > Time.time || !mb.m_Invokes.Contains(e)) continue;
                    if (e.repeat > 0f) e.due += e.repeat;
                    else mb.m_Invokes.Remove(e);
                    MethodInfo m = Find(mb.GetType(), e.method);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.method + " couldn't be called.");
                    else Call(mb, e.method, null);
                }
            }
        }

        internal static void Frame(float dt)
        {
            SceneManager.ProcessPending();
            Time.BeginFrame(dt);
            Rewired.ReInput.RaiseInputSourceUpdate();
            RunStarts();
            s_FixedAccum += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && s_FixedAccum >= Time.fixedDeltaTime)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                FixedSteps++;
                Time.BeginFixed();
                Broadcast("FixedUpdate");
                PhysicsWorld.FixedStep();
                RunCoroutines(Coroutine.Wait.FixedUpdate);
                Time.EndFixed();
            }
            RunStarts();
            Broadcast("Update");
            RunCoroutines(Coroutine.Wait.Frame);
            RunInvokes();
            Broadcast("LateUpdate");
            // OnGUI runs once per frame here, while Unity calls it at least twice per frame, once
            // for the Layout event and once for Repaint, and again for each input event.
            Broadcast("OnGUI");
            RunCoroutines(Coroutine.Wait.EndOfFrame);
            foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
                if (d.Value <= Time.time)
                {
                    s_Destroys.Remove(d);
                    if (d.Key) DestroyNow(d.Key);
                }
            SceneManager.ProcessPending();
            GameObjects.RemoveAll(g => g.m_Destroyed);
            Components.RemoveAll(c => c.m_Destroyed);
            Behaviours.RemoveAll(c => c.m_Destroyed);
        }

        internal static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }
    }
}

// Stand-in for the Unity engine API, written from the game's calls: the scene, the frame loop
// (Awake, Start, Update, Invoke, coroutines, OnGUI, the destroy queue) and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>Active objects only, by name or by a path from a root such as "GameApp/DP_NPC".</summary>
        internal static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                if (slash >= 0)
                {
                    if (root.name == name.Substring(0, slash))
                    {
                        Transform t = root.transform.Find(name.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                else
                {
                    GameObject found = FindIn(root.transform, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        static GameObject FindIn(Transform t, string name)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return null;
            }
            if (t.gameObject.name == name)
            {
                return t.gameObject;
            }
            foreach (Transform child in t.children)
            {
                GameObject found = FindIn(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    internal static class Frame
    {
        class Callbacks
        {
            internal MethodInfo Awake, Start, Update, OnGUI;
        }

        class Timer
        {
            internal MonoBehaviour owner;
            internal MethodInfo method;
            internal float due;
            internal float repeat;
        }

        static readonly Dictionary<Type, Callbacks> _callbacks = new Dictionary<Type, Callbacks>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly HashSet<Component> _awoken = new HashSet<Component>();
        static readonly HashSet<Component> _started = new HashSet<Component>();
        static readonly List<Timer> _timers = new List<Timer>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();

        static Callbacks CallbacksOf(Type type)
        {
            Callbacks cb;
            if (!_callbacks.TryGetValue(type, out cb))
            {
                cb = new Callbacks
                {
                    Awake = Find(type, "Awake"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    OnGUI = Find(type, "OnGUI"),
                };
                _callbacks[type] = cb;
            }
            return cb;
        }

        /// <summary>Private instance methods by name, base classes included.</summary>
        internal static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static void Register(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null)
            {
                return;
            }
            Callbacks cb = CallbacksOf(b.GetType());
            if (cb.Start != null || cb.Update != null || cb.OnGUI != null)
            {
                _behaviours.Add(b);
            }
        }

        internal static void Unregister(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                _behaviours.Remove(b);
            }
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour && _awoken.Add(c))
            {
                Call((MonoBehaviour)c, CallbacksOf(c.GetType()).Awake);
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Awake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                AwakeTree(child.gameObject);
            }
        }

        static void Call(MonoBehaviour b, MethodInfo m)
        {
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Exception(e.InnerException);
            }
        }

        static bool Alive(MonoBehaviour b)
        {
            return !b.destroyed && b.gameObject.activeInHierarchy;
        }

        internal static void Step()
        {
            MonoBehaviour[] snapshot = _behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (Alive(b) && _started.Add(b))
                {
                    Call(b, CallbacksOf(b.GetType()).Start);
                }
            }
            foreach (MonoBehaviour b in snapshot)
            {
                if (Alive(b) && _started.Contains(b))
                {
                    Call(b, CallbacksOf(b.GetType()).Update);
                }
            }
            foreach (Timer t in _timers.ToArray())
            {
                if (Time.time >= t.due && Alive(t.owner))
                {
                    t.due += t.repeat;
                    Call(t.owner, t.method);
                }
            }
            foreach (Coroutine c in _coroutines.ToArray())
            {
                // A coroutine whose owner is inactive or destroyed is only skipped here, and it
                // resumes once the owner is active again, unlike Unity, which stops every
                // coroutine of a GameObject when that GameObject is deactivated.
                if (!Alive(c.owner))
                {
                    continue;
                }
                // Only a yielded WWW holds a coroutine back. Any other yielded value, such as
                // WaitForSeconds or another coroutine, resumes it on the next frame, unlike Unity,
                // which waits for the time to pass or for the inner coroutine to end.
                WWW www = c.routine.Current as WWW;
                if (www != null && !www.isDone)
                {
                    continue;
                }
                Advance(c);
            }
            foreach (MonoBehaviour b in snapshot)
            {
                if (Alive(b) && _started.Contains(b))
                {
                    Call(b, CallbacksOf(b.GetType()).OnGUI);
                }
            }
            for (int i = 0; i < _destroyQueue.Count; i++)
            {
                if (_destroyQueue[i].Value <= Time.time)
                {
                    Object obj = _destroyQueue[i].Key;
                    _destroyQueue.RemoveAt(i--);
                    if (obj != null)
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            _timers.Add(new Timer { owner = owner, method = Find(owner.GetType(), methodName), due = Time.time + time, repeat = repeatRate });
        }

        /// <summary>Runs to the first yield at once, then a step a frame; a yielded WWW holds it until done.</summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    _coroutines.Remove(c);
                }
            }
            catch (Exception e)
            {
                _coroutines.Remove(c);
                Debug.Exception(e);
            }
        }
    }

    /// <summary>Instantiate: copies the hierarchy, its components and their serialized fields.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject;
            if (source == null)
            {
                // Instantiate of a component or any other non-GameObject throws here, unlike
                // Unity, which copies it too (a component together with its whole GameObject).
                throw new NotSupportedException("Instantiate copies GameObjects only: " + original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
            }
            Frame.AwakeTree(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.SetActiveSilently(source.activeSelf);
            go.layer = source.layer;
            if (parent != null)
            {
                go.transform.Detach();
                go.transform.AttachTo(parent);
            }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(go);
                    go.components.Add(copy);
                    Frame.Register(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (!serialized || f.IsNotSerialized || f.IsInitOnly || !Serializable(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(to, Remap(f.GetValue(from), f.FieldType, map));
                }
            }
        }

        /// <summary>The kinds of field Unity serializes: values, objects, and lists or arrays of them.</summary>
        static bool Serializable(Type type)
        {
            // UnityEvent fields are left out of the copy here, so a clone keeps whatever value its
            // new component's constructor gave the field. Unity, by contrast, serializes
            // UnityEvent fields and copies their persistent listeners on Instantiate.
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(Events.UnityEvent).IsAssignableFrom(type))
            {
                return false;
            }
            Type element = ElementOf(type);
            if (element != null)
            {
                return ElementOf(element) == null && Serializable(element);
            }
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType;
        }

        static Type ElementOf(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        static object Remap(object value, Type type, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            IList list = value as IList;
            if (list != null && ElementOf(type) != null)
            {
                IList copy = type.IsArray ? (IList)Array.CreateInstance(ElementOf(type), list.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                {
                    object item = Remap(list[i], ElementOf(type), map);
                    if (type.IsArray)
                    {
                        copy[i] = item;
                    }
                    else
                    {
                        copy.Add(item);
                    }
                }
                return copy;
            }
            // An instance of a Serializable class is handed over by reference, so the original and
            // the clone share it, unlike Unity, which copies such instances by value.
            return value;
        }
    }
}

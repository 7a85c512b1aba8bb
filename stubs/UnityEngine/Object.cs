// Stand-in for the Unity engine API, written from the game's calls: the object model (Object,
// GameObject, Component, Transform, MonoBehaviour) and the attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get { return NameOf(); }
            set { Rename(value); }
        }

        internal virtual string NameOf() { return objectName; }
        internal virtual void Rename(string value) { objectName = value; }

        /// <summary>A destroyed object equals null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroyed after t seconds of scaled time.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj != null)
            {
                Frame.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        /// <summary>A deep copy named "…(Clone)", with references inside the copy pointing into the copy.</summary>
        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original);
        }

        /// <summary>
        /// The body is empty, so this call has no effect here; Unity keeps the target alive when
        /// another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isAsset;
        readonly Transform _transform;
        bool _active = true;

        public GameObject(string name) : this(name, false)
        {
        }

        /// <summary>An asset object (a prefab loaded from a bundle) is kept out of the scene.</summary>
        internal GameObject(string name, bool asset)
        {
            objectName = name;
            isAsset = asset;
            _transform = new Transform();
            _transform.Attach(this);
            components.Add(_transform);
            if (!asset)
            {
                Scene.roots.Add(this);
            }
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _active; } }
        /// <summary>
        /// Any int is stored as given, whereas Unity accepts only layers 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        internal bool activeInHierarchy
        {
            get
            {
                if (!_active || destroyed)
                {
                    return false;
                }
                Transform p = _transform.parent;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        internal void SetActiveSilently(bool value)
        {
            _active = value;
        }

        public void SetActive(bool value)
        {
            _active = value;
            if (value)
            {
                Frame.AwakeTree(this);
            }
        }

        public static GameObject Find(string name)
        {
            return Scene.Find(name);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component c = AddComponentSilently(type);
            if (activeInHierarchy)
            {
                Frame.Awake(c);
            }
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Frame.Register(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _transform.GetComponentsInChildren<T>();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            _transform.Detach();
            MarkDestroyed();
        }

        void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
                Frame.Unregister(c);
            }
            foreach (Transform child in _transform.children)
            {
                child.gameObject.MarkDestroyed();
            }
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go)
        {
            _gameObject = go;
        }

        public Transform transform { get { return _gameObject.transform; } }
        public GameObject gameObject { get { return _gameObject; } }

        internal override string NameOf() { return _gameObject.name; }
        internal override void Rename(string value) { _gameObject.name = value; }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        /// <summary>Self first, then the children depth-first; inactive objects are skipped.</summary>
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeInHierarchy && !t.gameObject.isAsset)
            {
                return;
            }
            foreach (Component c in t.gameObject.components)
            {
                if (c is T && !c.destroyed)
                {
                    found.Add((T)(object)c);
                }
            }
            foreach (Transform child in t.children)
            {
                Collect(child, found);
            }
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                gameObject.DestroyNow();
                return;
            }
            destroyed = true;
            _gameObject.components.Remove(this);
            Frame.Unregister(this);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Frame.StartCoroutine(this, routine);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Frame.InvokeRepeating(this, methodName, time, repeatRate);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        /// <summary>
        /// Only a setter exists here, so the angles cannot be read back, whereas Unity's
        /// localEulerAngles can also be read.
        /// </summary>
        public Vector3 localEulerAngles
        {
            set { _localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        internal Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.PointToWorld(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.PointToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return PointToWorld(position);
        }

        internal Vector3 PointToWorld(Vector3 local)
        {
            return position + Quaternion.Rotate(rotation, Vector3.Scale(lossyScale, local));
        }

        internal Vector3 PointToLocal(Vector3 world)
        {
            return Vector3.Divide(Quaternion.Rotate(Quaternion.Inverse(rotation), world - position), lossyScale);
        }

        public Vector3 forward { get { return Quaternion.Rotate(rotation, Vector3.forward); } }
        public Vector3 right { get { return Quaternion.Rotate(rotation, Vector3.right); } }

        /// <summary>Setting the parent keeps the world pose; the child goes last among its siblings.</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                for (Transform p = value; p != null; p = p._parent)
                {
                    if (p == this)
                    {
                        return;
                    }
                }
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                Detach();
                _parent = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                else if (!gameObject.isAsset)
                {
                    Scene.roots.Add(gameObject);
                }
                position = worldPosition;
                rotation = worldRotation;
                _localScale = value == null ? worldScale : Vector3.Divide(worldScale, value.lossyScale);
                if (gameObject.activeInHierarchy)
                {
                    Frame.AwakeTree(gameObject);
                }
            }
        }

        internal void AttachTo(Transform parent)
        {
            _parent = parent;
            parent.children.Add(this);
        }

        internal void Detach()
        {
            if ((object)_parent != null)
            {
                _parent.children.Remove(this);
            }
            else
            {
                Scene.roots.Remove(gameObject);
            }
            _parent = null;
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>A '/'-separated path of direct children, inactive ones included; null if missing.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string segment in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.gameObject.name == segment)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// With Space.World this stub pre-multiplies the local rotation, which matches Unity only
        /// when no parent rotation applies; Unity turns the object about a world-space axis applied
        /// to its world rotation.
        /// </summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            _localRotation = relativeTo == Space.Self
                ? _localRotation * Quaternion.AngleAxis(angle, axis)
                : Quaternion.AngleAxis(angle, axis) * _localRotation;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped, whereas Unity keeps it in the attribute's readonly tooltip
        /// field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped, whereas Unity keeps them in the attribute's readonly min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

// Stand-in for the Unity engine API, written from the game's calls: ray and capsule casts
// against enabled box colliders on the masked layers. Rigidbody is plain storage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; internal set; }
        internal float distance;
    }

    public class Collider : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        internal static readonly List<BoxCollider> all = new List<BoxCollider>();

        public BoxCollider()
        {
            all.Add(this);
        }

        public Vector3 center { get; internal set; }
        public Vector3 size { get; internal set; } = Vector3.one;

        internal bool Queryable(int layerMask)
        {
            return enabled && !destroyed && gameObject.activeInHierarchy && (layerMask & (1 << gameObject.layer)) != 0;
        }

        /// <summary>Entry distance of the segment from a to b into the box grown by radius, or -1.</summary>
        internal float Intersect(Vector3 a, Vector3 b, float radius)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 scale = transform.lossyScale;
            Vector3 origin = transform.PointToWorld(center);
            Vector3 la = Quaternion.Rotate(inverse, a - origin);
            Vector3 lb = Quaternion.Rotate(inverse, b - origin);
            Vector3 half = new Vector3(Math.Abs(size.x * scale.x) / 2 + radius, Math.Abs(size.y * scale.y) / 2 + radius, Math.Abs(size.z * scale.z) / 2 + radius);
            float t0 = 0f;
            float t1 = 1f;
            if (!Slab(la.x, lb.x, half.x, ref t0, ref t1) || !Slab(la.y, lb.y, half.y, ref t0, ref t1) || !Slab(la.z, lb.z, half.z, ref t0, ref t1))
            {
                return -1f;
            }
            return t0 * (b - a).magnitude;
        }

        static bool Slab(float from, float to, float half, ref float t0, ref float t1)
        {
            float d = to - from;
            if (Math.Abs(d) < 1e-6f)
            {
                return from >= -half && from <= half;
            }
            float ta = (-half - from) / d;
            float tb = (half - from) / d;
            if (ta > tb)
            {
                float tmp = ta;
                ta = tb;
                tb = tmp;
            }
            t0 = Math.Max(t0, ta);
            t1 = Math.Min(t1, tb);
            return t0 <= t1;
        }
    }

    /// <summary>
    /// mass starts at 0 here, not 1 as in Unity, and AddForce, AddTorque, MovePosition and
    /// MoveRotation have empty bodies, so nothing ever moves the body, unlike Unity, which applies
    /// them in its physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; }

        public void AddForce(Vector3 force)
        {
        }

        public void AddTorque(Vector3 torque)
        {
        }

        public void MovePosition(Vector3 position)
        {
        }

        public void MoveRotation(Quaternion rot)
        {
        }
    }

    public class Physics
    {
        static IEnumerable<BoxCollider> Colliders(int layerMask)
        {
            BoxCollider.all.RemoveAll(box => box.destroyed);
            foreach (BoxCollider box in BoxCollider.all)
            {
                if (box.Queryable(layerMask))
                {
                    yield return box;
                }
            }
        }

        /// <summary>The nearest box the ray meets within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 end = origin + direction.normalized * maxDistance;
            float best = float.MaxValue;
            foreach (BoxCollider box in Colliders(layerMask))
            {
                // A box that contains the origin is met at distance 0 here, while Unity's Raycast
                // does not detect colliders its origin lies inside.
                float d = box.Intersect(origin, end, 0f);
                if (d >= 0 && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = box, point = origin + direction.normalized * d, distance = d };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Every box met by the capsule from point1 to point2 swept along direction.</summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            int steps = Math.Max(1, (int)Math.Ceiling(maxDistance / 0.1f));
            foreach (BoxCollider box in Colliders(layerMask))
            {
                for (int i = 0; i <= steps; i++)
                {
                    Vector3 offset = dir * (maxDistance * i / steps);
                    if (box.Intersect(point1 + offset, point2 + offset, radius) >= 0)
                    {
                        // The point stored is the box's position, not the contact point Unity
                        // gives, and the distance is that of the first sampled step, taken in
                        // steps of at most 0.1.
                        hits.Add(new RaycastHit { collider = box, point = box.transform.position, distance = maxDistance * i / steps });
                        break;
                    }
                }
            }
            return hits.ToArray();
        }
    }
}

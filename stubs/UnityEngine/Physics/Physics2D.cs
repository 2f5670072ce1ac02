// Stand-in for UnityEngine (Unity engine): 2D physics queries over box and circle colliders. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    [System.Flags] public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4 }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask, useDepth;
        public LayerMask layerMask;
        public float minDepth, maxDepth;
    }

    // A collider in world space on the XY plane: a convex quad (box) or a circle, at depth z.
    internal struct Shape2
    {
        public Vector2[] p;
        public Vector2 c, min, max;
        public float r, z;

        public static Shape2 Quad(Vector2[] p, float z)
        {
            Shape2 s = new Shape2 { p = p, z = z, min = p[0], max = p[0] };
            foreach (Vector2 v in p)
            {
                s.c += v / 4f;
                s.min = new Vector2(Mathf.Min(s.min.x, v.x), Mathf.Min(s.min.y, v.y));
                s.max = new Vector2(Mathf.Max(s.max.x, v.x), Mathf.Max(s.max.y, v.y));
            }
            return s;
        }

        public static Shape2 Circle(Vector2 c, float r, float z)
        {
            return new Shape2 { c = c, r = r, z = z, min = c - Vector2.one * r, max = c + Vector2.one * r };
        }

        // Outward unit normal of edge i (zero for a degenerate edge).
        public Vector2 Normal(int i)
        {
            Vector2 e = p[(i + 1) % 4] - p[i];
            Vector2 n = new Vector2(e.y, -e.x).normalized;
            return Vector2.Dot(n, p[i] - c) < 0f ? -n : n;
        }

        public bool Contains(Vector2 q)
        {
            if (p == null) return (q - c).sqrMagnitude <= r * r;
            for (int i = 0; i < 4; i++)
                if (Vector2.Dot(Normal(i), q - p[i]) > 1e-6f) return false;
            return true;
        }

        public float Distance(Vector2 q)
        {
            if (p == null) return Mathf.Max(0f, (q - c).magnitude - r);
            if (Contains(q)) return 0f;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector2 a = p[i], e = p[(i + 1) % 4] - a;
                float t = e.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(q - a, e) / e.sqrMagnitude) : 0f;
                best = Mathf.Min(best, (q - (a + e * t)).magnitude);
            }
            return best;
        }

        // Ray o + d*t (d unit or zero): entry distance and surface normal; inside when o lies in the shape.
        public bool Ray(Vector2 o, Vector2 d, out float t, out Vector2 n, out bool inside)
        {
            t = 0f;
            n = -d;
            inside = Contains(o);
            if (inside || d == Vector2.zero) return inside;
            if (p == null)
            {
                Vector2 m = o - c;
                float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
                if (b > 0f || disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                n = (o + d * t - c).normalized;
                return true;
            }
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector2 en = Normal(i);
                if (en == Vector2.zero) continue;
                float num = Vector2.Dot(en, p[i] - o), den = Vector2.Dot(en, d);
                if (Mathf.Abs(den) < 1e-9f)
                {
                    if (num < 0f) return false;
                    continue;
                }
                float ti = num / den;
                if (den < 0f) { if (ti > enter) { enter = ti; n = en; } }
                else exit = Mathf.Min(exit, ti);
            }
            t = enter;
            return enter >= 0f && enter <= exit;
        }

        public static bool Overlap(Shape2 a, Shape2 b)
        {
            if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y) return false;
            if (a.p == null) return b.Distance(a.c) <= a.r;
            if (b.p == null) return a.Distance(b.c) <= b.r;
            for (int k = 0; k < 8; k++)
            {
                Vector2 axis = k < 4 ? a.Normal(k) : b.Normal(k - 4);
                float amin = float.PositiveInfinity, amax = float.NegativeInfinity, bmin = amin, bmax = amax;
                for (int i = 0; i < 4; i++)
                {
                    float pa = Vector2.Dot(axis, a.p[i]), pb = Vector2.Dot(axis, b.p[i]);
                    amin = Mathf.Min(amin, pa); amax = Mathf.Max(amax, pa);
                    bmin = Mathf.Min(bmin, pb); bmax = Mathf.Max(bmax, pb);
                }
                if (amax < bmin || bmax < amin) return false;
            }
            return true;
        }
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector2 offset;

        internal virtual Shape2 Shape() { return Shape2.Circle(transform.TransformPoint(offset), 0f, transform.position.z); }
        internal bool Live { get { return !m_Destroyed && enabled && gameObject.activeInHierarchy; } }

        internal Rigidbody2D Body()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody2D b = t.GetComponent<Rigidbody2D>();
                if (b != null) return b;
            }
            return null;
        }

        public Bounds bounds
        {
            get
            {
                if (!Live) return new Bounds(Vector3.zero, Vector3.zero);
                Shape2 s = Shape();
                return new Bounds(new Vector3((s.min.x + s.max.x) / 2f, (s.min.y + s.max.y) / 2f, s.z), s.max - s.min);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2 Shape()
        {
            Vector2 h = size / 2f;
            Vector2[] p = new Vector2[4];
            for (int i = 0; i < 4; i++)
                p[i] = transform.TransformPoint(offset + new Vector2(i == 1 || i == 2 ? h.x : -h.x, i >= 2 ? h.y : -h.y));
            return Shape2.Quad(p, transform.position.z);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2 Shape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2.Circle(transform.TransformPoint(offset), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), transform.position.z);
        }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;
        public CollisionDetectionMode2D collisionDetectionMode;
        /// <summary>
        /// These fields are only stored, and this stub never moves a body under gravity or drag,
        /// unlike Unity, where a dynamic Rigidbody2D is moved by both each physics step.
        /// </summary>
        public float drag, gravityScale = 1f;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// The stub moves the transform at once, whereas Unity's MovePosition applies the move
        /// during the next physics update.
        /// </summary>
        public void MovePosition(Vector2 position) { this.position = position; }

        // Colliders (non-trigger, passing the filter) that overlap any collider attached to this body.
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
        {
            List<Collider2D> all = Component.AllLive<Collider2D>().FindAll(c => c.Live);
            List<Shape2> mine = all.FindAll(c => c.Body() == this).ConvertAll(c => c.Shape());
            float lo = Mathf.Min(filter.minDepth, filter.maxDepth), hi = Mathf.Max(filter.minDepth, filter.maxDepth);
            int n = 0;
            foreach (Collider2D c in all)
            {
                if (n >= results.Length) break;
                if (c.isTrigger || c.Body() == this) continue;
                if (filter.useLayerMask && (filter.layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float z = c.transform.position.z;
                if (filter.useDepth && (z < lo || z > hi)) continue;
                Shape2 s = c.Shape();
                if (mine.Exists(m => Shape2.Overlap(m, s))) results[n++] = c;
            }
            return n;
        }
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;

        static IEnumerable<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            float lo = Mathf.Min(minDepth, maxDepth), hi = Mathf.Max(minDepth, maxDepth);
            foreach (Collider2D c in Component.AllLive<Collider2D>())
            {
                if (!c.Live || (c.isTrigger && !queriesHitTriggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float z = c.transform.position.z;
                if (z >= lo && z <= hi) yield return c;
            }
        }

        static List<RaycastHit2D> RayAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            Vector2 d = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask, minDepth, maxDepth))
            {
                float t;
                Vector2 n;
                bool inside;
                if (!c.Shape().Ray(origin, d, out t, out n, out inside) || (inside && !queriesStartInColliders) || t > distance) continue;
                hits.Add(new RaycastHit2D { collider = c, point = origin + d * t, normal = n, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return RayAll(origin, direction, distance, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            List<RaycastHit2D> hits = RayAll(origin, direction, distance, layerMask, minDepth, maxDepth);
            int n = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Quaternion q = Quaternion.Euler(0f, 0f, angle);
            Vector2[] p = new Vector2[4];
            for (int i = 0; i < 4; i++)
                p[i] = point + (Vector2)(q * new Vector2(i == 1 || i == 2 ? size.x / 2f : -size.x / 2f, i >= 2 ? size.y / 2f : -size.y / 2f));
            Shape2 box = Shape2.Quad(p, 0f);
            return Candidates(layerMask, minDepth, maxDepth).FirstOrDefault(c => Shape2.Overlap(box, c.Shape()));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Shape2 circle = Shape2.Circle(point, radius, 0f);
            return Candidates(layerMask, minDepth, maxDepth).Where(c => Shape2.Overlap(circle, c.Shape())).ToArray();
        }
    }
}

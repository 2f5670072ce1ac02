// Stand-in for UnityEngine (Unity engine): 3D physics queries over box, sphere and capsule colliders. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Vector2 textureCoord;

        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody b = collider.Body();
                return b != null ? b.transform : collider.transform;
            }
        }
    }

    // A collider in world space: an oriented box (centre c, rotation q, half size h) or a segment a..b swept by radius r.
    internal struct Shape3
    {
        public bool box;
        public Vector3 c, h, a, b;
        public Quaternion q;
        public float r;

        static readonly Vector3[] Axes = { Vector3.right, Vector3.up, Vector3.forward };

        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        public static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 e = b - a;
            return e.sqrMagnitude > 0f ? a + e * Mathf.Clamp01(Vector3.Dot(p - a, e) / e.sqrMagnitude) : a;
        }

        // Nearest point of the inner shape (box, or the bare segment).
        public Vector3 CoreClosest(Vector3 p)
        {
            if (!box) return OnSegment(p, a, b);
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            return c + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
        }

        public Vector3 Closest(Vector3 p)
        {
            Vector3 k = CoreClosest(p), v = p - k;
            return v.magnitude <= r ? p : k + v.normalized * r;
        }

        public bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            if ((Closest(o) - o).sqrMagnitude < 1e-12f) return false;
            if (box)
            {
                Quaternion iq = Quaternion.Inverse(q);
                Vector3 lo = iq * (o - c), ld = iq * d;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float oi = Get(lo, i), di = Get(ld, i), hi = Get(h, i);
                    if (Mathf.Abs(di) < 1e-9f)
                    {
                        if (Mathf.Abs(oi) > hi) return false;
                        continue;
                    }
                    float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                    if (Mathf.Min(t1, t2) > enter) { enter = Mathf.Min(t1, t2); n = q * (Axes[i] * (di > 0f ? -1f : 1f)); }
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }
                t = enter;
                return enter >= 0f && enter <= exit;
            }
            t = float.PositiveInfinity;
            SphereHit(o, d, a, ref t);
            SphereHit(o, d, b, ref t);
            Vector3 e = b - a;
            if (e.sqrMagnitude > 0f)
            {
                Vector3 u = e.normalized, m = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
                float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, mp), disc = qb * qb - 4f * qa * (mp.sqrMagnitude - r * r);
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa), y = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && y >= 0f && y * y <= e.sqrMagnitude && tc < t) t = tc;
                }
            }
            if (float.IsPositiveInfinity(t)) return false;
            Vector3 hit = o + d * t;
            n = (hit - OnSegment(hit, a, b)).normalized;
            return true;
        }

        void SphereHit(Vector3 o, Vector3 d, Vector3 s, ref float t)
        {
            Vector3 m = o - s;
            float bb = Vector3.Dot(m, d), disc = bb * bb - (m.sqrMagnitude - r * r);
            if (bb <= 0f && disc >= 0f) t = Mathf.Min(t, -bb - Mathf.Sqrt(disc));
        }

        public static bool Overlap(Shape3 x, Shape3 y)
        {
            float rx = x.box ? x.h.magnitude : (x.b - x.a).magnitude / 2f + x.r;
            float ry = y.box ? y.h.magnitude : (y.b - y.a).magnitude / 2f + y.r;
            Vector3 cx = x.box ? x.c : (x.a + x.b) / 2f, cy = y.box ? y.c : (y.a + y.b) / 2f;
            if ((cx - cy).magnitude > rx + ry) return false;
            if (x.box && y.box) return BoxesOverlap(x, y);
            if (x.box) { Shape3 t = x; x = y; y = t; }
            // x is a swept segment: the distance from y to a point along it is convex, so narrow down its minimum.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (y.CoreDistance(Vector3.Lerp(x.a, x.b, m1)) <= y.CoreDistance(Vector3.Lerp(x.a, x.b, m2))) hi = m2;
                else lo = m1;
            }
            return y.CoreDistance(Vector3.Lerp(x.a, x.b, (lo + hi) / 2f)) <= x.r + y.r + 1e-5f;
        }

        float CoreDistance(Vector3 p) { return (p - CoreClosest(p)).magnitude; }

        static bool BoxesOverlap(Shape3 x, Shape3 y)
        {
            List<Vector3> axes = new List<Vector3>();
            for (int i = 0; i < 3; i++) { axes.Add(x.q * Axes[i]); axes.Add(y.q * Axes[i]); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    axes.Add(Vector3.Cross(x.q * Axes[i], y.q * Axes[j]));
            Vector3 between = y.c - x.c;
            foreach (Vector3 l in axes)
            {
                if (l.sqrMagnitude < 1e-9f) continue;
                float rx = 0f, ry = 0f;
                for (int i = 0; i < 3; i++)
                {
                    rx += Get(x.h, i) * Mathf.Abs(Vector3.Dot(x.q * Axes[i], l));
                    ry += Get(y.h, i) * Mathf.Abs(Vector3.Dot(y.q * Axes[i], l));
                }
                if (Mathf.Abs(Vector3.Dot(between, l)) > rx + ry) return false;
            }
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Shape3 Shape() { Vector3 p = transform.position; return new Shape3 { a = p, b = p }; }
        internal bool Live { get { return !m_Destroyed && enabled && gameObject.activeInHierarchy; } }

        internal Rigidbody Body()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Rigidbody b = t.GetComponent<Rigidbody>();
                if (b != null) return b;
            }
            return null;
        }

        public Vector3 ClosestPoint(Vector3 position) { return Shape().Closest(position); }

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape3 Shape()
        {
            Vector3 s = AbsScale(transform);
            return new Shape3 { box = true, c = transform.TransformPoint(center), q = transform.rotation, h = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) / 2f };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape3 Shape()
        {
            Vector3 s = AbsScale(transform), p = transform.TransformPoint(center);
            return new Shape3 { a = p, b = p, r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override Shape3 Shape()
        {
            // The capsule is always centred on the transform position and always runs along the
            // local Y axis, whereas Unity's CapsuleCollider also has center and direction
            // properties, which this stub lacks.
            Vector3 s = AbsScale(transform), p = transform.position, up = transform.rotation * Vector3.up;
            float r = radius * Mathf.Max(s.x, s.z), half = Mathf.Max(0f, height * s.y / 2f - r);
            return new Shape3 { a = p - up * half, b = p + up * half, r = r };
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// UseGlobal is treated here like Collide, so triggers are skipped only for Ignore; in
        /// Unity, UseGlobal follows the Physics.queriesHitTriggers setting, which this stub does
        /// not have.
        /// </summary>
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            foreach (Collider c in Component.AllLive<Collider>())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore))
                    yield return c;
        }

        static List<RaycastHit> RayAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            Vector3 d = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                float t;
                Vector3 n;
                if (c.Shape().Ray(origin, d, out t, out n) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = origin + d * t, normal = n, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = RayAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Hits are sorted nearest first here, whereas Unity's RaycastNonAlloc does not
            // guarantee any order for the hits it writes.
            List<RaycastHit> hits = RayAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction).Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Mathf.Min(all.Length, results.Length);
            System.Array.Copy(all, results, n);
            return n;
        }
    }
}

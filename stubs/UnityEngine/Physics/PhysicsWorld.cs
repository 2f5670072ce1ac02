// Stand-in for UnityEngine (Unity engine): trigger messages, computed once per fixed step. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        class Pair
        {
            public Component a, b;
            public bool flat;
        }

        static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

        internal static void FixedStep()
        {
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();

            List<Collider2D> c2 = Component.AllLive<Collider2D>().FindAll(c => c.Live);
            List<Shape2> s2 = c2.ConvertAll(c => c.Shape());
            Collect(now, true, c2.ConvertAll(c => (Component)c), c2.ConvertAll(c => c.isTrigger), c2.ConvertAll(c => (Component)c.Body()),
                (i, j) => Shape2.Overlap(s2[i], s2[j]));

            List<Collider> c3 = Component.AllLive<Collider>().FindAll(c => c.Live);
            List<Shape3> s3 = c3.ConvertAll(c => c.Shape());
            Collect(now, false, c3.ConvertAll(c => (Component)c), c3.ConvertAll(c => c.isTrigger), c3.ConvertAll(c => (Component)c.Body()),
                (i, j) => Shape3.Overlap(s3[i], s3[j]));

            // A pair that stopped touching exits; in 3D only when both colliders are still there (Unity sends no exit on disable or destroy).
            foreach (KeyValuePair<long, Pair> kv in touching)
                if (!now.ContainsKey(kv.Key) && (kv.Value.flat || (Live(kv.Value.a) && Live(kv.Value.b))))
                    Send(kv.Value, "OnTriggerExit");
            Dictionary<long, Pair> before = touching;
            touching = now;
            foreach (KeyValuePair<long, Pair> kv in now)
                Send(kv.Value, before.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static void Collect(Dictionary<long, Pair> now, bool flat, List<Component> cs, List<bool> trigger, List<Component> body, System.Func<int, int, bool> overlap)
        {
            for (int i = 0; i < cs.Count; i++)
            {
                if (!trigger[i]) continue;
                for (int j = 0; j < cs.Count; j++)
                {
                    if (j == i || (trigger[j] && j < i)) continue;
                    if (body[i] == null ? body[j] == null : body[i] == body[j]) continue;
                    if (!overlap(i, j)) continue;
                    Component a = cs[i], b = cs[j];
                    if (a.GetInstanceID() > b.GetInstanceID()) { a = cs[j]; b = cs[i]; }
                    now[((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID()] = new Pair { a = a, b = b, flat = flat };
                }
            }
        }

        static bool Live(Component c)
        {
            return c is Collider2D c2 ? c2.Live : ((Collider)c).Live;
        }

        static void Send(Pair p, string message)
        {
            if (p.flat) message += "2D";
            Deliver(p.a, p.b, message);
            Deliver(p.b, p.a, message);
        }

        // To the collider's GameObject, and to its rigidbody's GameObject when that is another one.
        static void Deliver(Component self, Component other, string message)
        {
            if (self == null) return;
            GameObject go = self.gameObject;
            Component body = self is Collider2D c2 ? (Component)c2.Body() : ((Collider)self).Body();
            if (go.activeInHierarchy) go.SendEngineMessage(message, other);
            if (body != null && body.gameObject != go && body.gameObject.activeInHierarchy) body.gameObject.SendEngineMessage(message, other);
        }
    }
}

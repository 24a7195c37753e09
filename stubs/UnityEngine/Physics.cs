// Stand-in for the Unity engine, which can't run here: plain physics with rigid bodies, axis-aligned box
// colliders centred on their object, triggers and ray casts. It is not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true, isKinematic;
        public float mass = 1, maxDepenetrationVelocity = 10;
        internal Vector3 force, torque;

        // Unity's default force mode: applied over the next physics step.
        public void AddForce(Vector3 f) => force += f;
        public void AddTorque(Vector3 t) => torque += t;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        // A body resting on a surface loses this times g of horizontal speed each second.
        const float Friction = 0.5f;
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<BoxCollider> Colliders() => PlayerLoop.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<BoxCollider>()).Where(c => c.enabled).ToList();

        static bool Apart(BoxCollider a, Vector3 pa, BoxCollider b, Vector3 pb, int axis) =>
            Math.Abs(pa[axis] - pb[axis]) >= (a.size[axis] + b.size[axis]) / 2;

        static bool Overlap(BoxCollider a, Vector3 pa, BoxCollider b, Vector3 pb) =>
            !Apart(a, pa, b, pb, 0) && !Apart(a, pa, b, pb, 1) && !Apart(a, pa, b, pb, 2);

        // Moves the bodies, then handles each pair that starts to overlap in this step: triggers get
        // OnTriggerEnter; otherwise the moving body is pushed out and both get OnCollisionEnter. A pair
        // already overlapping when the step starts is left as it is.
        internal static void Step(float dt)
        {
            var start = new Dictionary<Rigidbody, Vector3>();
            foreach (Rigidbody r in PlayerLoop.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()))
            {
                if (r == null || r.isKinematic)
                {
                    if (r != null) r.force = r.torque = Vector3.zero;
                    continue;
                }
                start[r] = r.transform.position;
                r.velocity += (r.useGravity ? gravity * dt : Vector3.zero) + r.force * (dt / r.mass);
                r.angularVelocity += r.torque * dt;
                r.force = r.torque = Vector3.zero;
                r.transform.position += r.velocity * dt;
            }

            List<BoxCollider> colliders = Colliders();
            // The body that moved each collider in this step, or null.
            Dictionary<Collider, Rigidbody> moving = colliders.ToDictionary(c => (Collider)c,
                c => c.attachedRigidbody is Rigidbody r && start.ContainsKey(r) ? r : null);
            Vector3 Before(Collider c) => moving[c] is Rigidbody r ? start[r] : c.transform.position;

            var now = new HashSet<(Collider, Collider)>();
            var messages = new List<Action>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i], b = colliders[j];
                    if (moving[a] == moving[b] || !Overlap(a, a.transform.position, b, b.transform.position))
                        continue;
                    var pair = ((Collider)a, (Collider)b);
                    if (Overlap(a, Before(a), b, Before(b)))
                    {
                        if (touching.Contains(pair)) now.Add(pair);
                        continue;
                    }
                    now.Add(pair);
                    bool enter = !touching.Contains(pair);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (enter) messages.Add(() => { Tell(a, "OnTriggerEnter", b); Tell(b, "OnTriggerEnter", a); });
                        continue;
                    }
                    if (moving[a] != null) PushOut(a, b, Before(a), Before(b), dt);
                    else PushOut(b, a, Before(b), Before(a), dt);
                    if (enter) messages.Add(() => { Tell(a, "OnCollisionEnter", new Collision(b)); Tell(b, "OnCollisionEnter", new Collision(a)); });
                }
            touching = now;
            messages.ForEach(m => m());
        }

        static void Tell(Collider c, string message, object arg) => c.gameObject.components.ToList().ForEach(x => PlayerLoop.Send(x, message, arg));

        // Out along the shallowest axis on which the two were apart before the step; the speed into
        // the surface is lost, and a body resting on top loses speed to friction.
        static void PushOut(BoxCollider body, BoxCollider other, Vector3 before, Vector3 otherBefore, float dt)
        {
            Vector3 p = body.transform.position, o = other.transform.position;
            int axis = 1;
            float depth = float.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                float d = (body.size[k] + other.size[k]) / 2 - Math.Abs(p[k] - o[k]);
                if (Apart(body, before, other, otherBefore, k) && d < depth)
                {
                    axis = k;
                    depth = d;
                }
            }
            float side = before[axis] >= otherBefore[axis] ? 1 : -1;
            p[axis] += side * depth;
            body.transform.position = p;
            Rigidbody r = body.attachedRigidbody;
            Vector3 v = r.velocity;
            if (v[axis] * side < 0) v[axis] = 0;
            if (axis == 1 && side > 0)
            {
                float speed = MathF.Sqrt(v.x * v.x + v.z * v.z), slowed = Math.Max(0, speed - Friction * -gravity.y * dt);
                if (speed > 0) { v.x *= slowed / speed; v.z *= slowed / speed; }
            }
            r.velocity = v;
        }

        // The nearest enabled collider on the ray, triggers included.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (BoxCollider c in Colliders())
            {
                float near = 0, far = best;
                for (int k = 0; k < 3; k++)
                {
                    float lo = c.transform.position[k] - c.size[k] / 2, hi = lo + c.size[k], o = ray.origin[k], d = ray.direction[k];
                    if (Math.Abs(d) < 1e-9f)
                    {
                        if (o < lo || o > hi) far = -1;
                        continue;
                    }
                    near = Math.Max(near, Math.Min((lo - o) / d, (hi - o) / d));
                    far = Math.Min(far, Math.Max((lo - o) / d, (hi - o) / d));
                }
                if (near <= far)
                {
                    best = near;
                    hit = new RaycastHit { collider = c };
                }
            }
            return hit.collider != null;
        }
    }
}

// Stand-in for Unity's physics (PhysX): box colliders, axis-aligned at the transform's position (rotation ignored),
// rigidbodies that fall and come to rest on solid colliders, trigger messages, raycasts and overlap queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal (Vector3 min, Vector3 max) box
        {
            get
            {
                var c = transform.position + center;
                return (c - size / 2, c + size / 2);
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        /// <summary>
        /// Sets the transform position at once, while Unity's MovePosition applies the move during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        // The layer collision matrix: layers that pass through each other and send no trigger messages.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
            else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
        }

        internal static void Reset()
        {
            ignoredLayers.Clear();
            touching = new HashSet<(BoxCollider, BoxCollider)>();
        }

        static List<BoxCollider> Colliders() => Engine.Live().OfType<BoxCollider>().Where(c => c.enabled).ToList();
        static bool Ignored(Collider a, Collider b) => ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer));

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            var (amin, amax) = a.box;
            var (bmin, bmax) = b.box;
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        // One physics step: bodies move, solid overlaps are pushed apart, then trigger messages go out.
        internal static void Simulate(float dt)
        {
            var colliders = Colliders();
            foreach (var body in Engine.Live().OfType<Rigidbody>().Where(r => !r.isKinematic).ToList())
            {
                if (body.useGravity) body.velocity += gravity * dt;
                body.transform.position += body.velocity * dt;
                foreach (var own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body).ToList())
                    foreach (var other in colliders.Where(c => !c.isTrigger && c.attachedRigidbody != body && !Ignored(own, c)))
                        PushOut(body, own, other);
            }

            var now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && !Ignored(a, b) && Overlap(a, b))
                        now.Add((a, b));
                }
            var before = touching;
            touching = now;
            foreach (var pair in now) Notify(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in before)
                if (!now.Contains(pair) && pair.Item1.enabled && pair.Item2.enabled && pair.Item1.gameObject.live && pair.Item2.gameObject.live)
                    Notify(pair, "OnTriggerExit");
        }

        static void PushOut(Rigidbody body, BoxCollider own, BoxCollider other)
        {
            var (amin, amax) = own.box;
            var (bmin, bmax) = other.box;
            int axis = 0;
            float depth = float.MaxValue, sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float down = amax[i] - bmin[i], up = bmax[i] - amin[i];
                if (down <= 0 || up <= 0) return;
                if (down < depth) { depth = down; axis = i; sign = -1; }
                if (up < depth) { depth = up; axis = i; sign = 1; }
            }
            var push = Vector3.zero;
            push[axis] = sign * depth;
            body.transform.position += push;
            var v = body.velocity;
            if (v[axis] * sign < 0) { v[axis] = 0; body.velocity = v; }
        }

        // Sent to the scripts of both objects, and of the object of each one's Rigidbody.
        static void Notify((BoxCollider a, BoxCollider b) pair, string message)
        {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        static void Send(Collider c, Collider other, string message)
        {
            c.gameObject.SendMessage(message, other);
            var body = c.attachedRigidbody;
            if (body != null && body.gameObject != c.gameObject) body.gameObject.SendMessage(message, other);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        /// <summary>
        /// With no layer mask given, this overload passes ~0, so colliders on every layer are hit,
        /// including the Ignore Raycast layer. Unity's default mask leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(origin, direction, out hitInfo, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);

        // The nearest hit first; a ray that starts inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0) return false;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                var (min, max) = c.box;
                float near = 0, far = float.MaxValue;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) inside = false;
                    if (Math.Abs(dir[i]) < 1e-9f)
                    {
                        if (origin[i] < min[i] || origin[i] > max[i]) far = -1;
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (inside || near > far || near > best) continue;
                best = near;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * near, distance = near, collider = c };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders().Where(c =>
            {
                var (min, max) = c.box;
                var closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                return (layerMask & (1 << c.gameObject.layer)) != 0 && (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray<Collider>();
    }
}

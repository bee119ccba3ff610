// Stand-in for the Unity engine: plain physics (colliders, casts and overlaps, CharacterController, Rigidbody, HingeJoint, trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
    }

    /// <summary>A world-space shape: an oriented box, or a core segment (a point for a sphere) with a radius.</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 c, he, a, b;
        public Quaternion q;
        public float r;

        public static Shape Box(Vector3 c, Quaternion q, Vector3 he) => new Shape { box = true, c = c, q = q, he = he };
        public static Shape Core(Vector3 a, Vector3 b, float r) => new Shape { a = a, b = b, r = r };

        public Bounds Bounds
        {
            get
            {
                if (!box) { var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.extents += Vector3.one * r; return bb; }
                Vector3 x = q * new Vector3(he.x, 0, 0), y = q * new Vector3(0, he.y, 0), z = q * new Vector3(0, 0, he.z);
                return new Bounds(c, 2f * new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)));
            }
        }

        public static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float l = ab.sqrMagnitude;
            return l < 1E-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        /// <summary>Signed distance from a point (negative inside) and the outward direction there.</summary>
        public float Sdf(Vector3 p, out Vector3 n)
        {
            if (!box)
            {
                Vector3 s = OnSegment(a, b, p), d = p - s; float m = d.magnitude;
                n = m > 1E-6f ? d / m : Vector3.up;
                return m - r;
            }
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            Vector3 o = new Vector3(Mathf.Abs(l.x) - he.x, Mathf.Abs(l.y) - he.y, Mathf.Abs(l.z) - he.z);
            if (o.x > 0 || o.y > 0 || o.z > 0)
            {
                Vector3 cl = new Vector3(Mathf.Clamp(l.x, -he.x, he.x), Mathf.Clamp(l.y, -he.y, he.y), Mathf.Clamp(l.z, -he.z, he.z));
                Vector3 d = l - cl; float m = d.magnitude; n = q * (d / m);
                return m;
            }
            int axis = o.x > o.y ? (o.x > o.z ? 0 : 2) : (o.y > o.z ? 1 : 2);
            Vector3 ln = Vector3.zero; ln[axis] = Mathf.Sign(l[axis]); n = q * ln;
            return o[axis];
        }

        public Vector3 Closest(Vector3 p) { float d = Sdf(p, out var n); return d > 0 ? p - n * d : p; }

        /// <summary>The smallest distance from a core segment to this shape (ternary search on a convex function).</summary>
        public float SegmentDistance(Vector3 sa, Vector3 sb, out Vector3 onSeg, out Vector3 n)
        {
            float lo = 0f, hi = 1f;
            if ((sb - sa).sqrMagnitude > 1E-10f)
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Sdf(Vector3.LerpUnclamped(sa, sb, m1), out _) <= Sdf(Vector3.LerpUnclamped(sa, sb, m2), out _)) hi = m2; else lo = m1;
                }
            onSeg = Vector3.LerpUnclamped(sa, sb, (lo + hi) * 0.5f);
            return Sdf(onSeg, out n);
        }

        /// <summary>Ray test; an origin inside the shape is no hit.</summary>
        public bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.zero;
            if (Sdf(o, out _) <= 0f) return false;
            if (box)
            {
                Quaternion iq = Quaternion.Inverse(q);
                Vector3 lo = iq * (o - c), ld = iq * d;
                float tmin = 0f, tmax = max; int hitAxis = -1; float sign = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(ld[i]) < 1E-9f) { if (Mathf.Abs(lo[i]) > he[i]) return false; continue; }
                    float t1 = (-he[i] - lo[i]) / ld[i], t2 = (he[i] - lo[i]) / ld[i];
                    float s = -1f;
                    if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                    if (t1 > tmin) { tmin = t1; hitAxis = i; sign = s; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (hitAxis < 0) return false;
                Vector3 ln = Vector3.zero; ln[hitAxis] = sign; n = q * ln; t = tmin;
                return true;
            }
            // Capsule or sphere: nearest of the cylinder side and the two end spheres.
            float best = float.MaxValue;
            foreach (var centre in new[] { a, b })
            {
                Vector3 m = o - centre; float bq = Vector3.Dot(m, d), cq = m.sqrMagnitude - r * r, disc = bq * bq - cq;
                if (disc >= 0) { float tt = -bq - Mathf.Sqrt(disc); if (tt >= 0 && tt < best) best = tt; }
            }
            Vector3 ax = b - a; float al = ax.magnitude;
            if (al > 1E-6f)
            {
                Vector3 u = ax / al, oc = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), op = oc - u * Vector3.Dot(oc, u);
                float A = dp.sqrMagnitude, B = 2 * Vector3.Dot(dp, op), C = op.sqrMagnitude - r * r, disc = B * B - 4 * A * C;
                if (A > 1E-12f && disc >= 0)
                {
                    float tt = (-B - Mathf.Sqrt(disc)) / (2 * A);
                    float h = Vector3.Dot(oc + d * tt, u);
                    if (tt >= 0 && h >= 0 && h <= al && tt < best) best = tt;
                }
            }
            if (best > max) return false;
            t = best; Sdf(o + d * t, out n);
            return true;
        }
    }

    public class Collider : Component
    {
        [NonSerialized] bool on = true;
        public bool enabled { get => on; set => on = value; }
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        /// <summary>
        /// Unity's material getter gives a copy owned by this collider; this stub returns the
        /// shared material itself, so editing it here changes every collider that shares it.
        /// </summary>
        public PhysicsMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Shape Shape => default;
        public Bounds bounds => Shape.Bounds;
        internal bool Live => on && !destroyed && gameObject.InScene && gameObject.activeInHierarchy;
        internal Vector3 AbsScale { get { var s = transform.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        internal Shape CapsuleShape(Vector3 center, float radius, float height, int direction)
        {
            var s = AbsScale;
            float rs = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
            float hs = s[direction], r = radius * rs, half = Mathf.Max(0f, height * hs * 0.5f - r);
            Vector3 axis = Vector3.zero; axis[direction] = 1f;
            Vector3 c = transform.TransformPoint(center), dir = transform.rotation * axis;
            return Shape.Core(c - dir * half, c + dir * half, r);
        }
    }

    public class PhysicsMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Shape Shape => Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size * 0.5f, AbsScale));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Shape Shape { get { var s = AbsScale; var c = transform.TransformPoint(center); return Shape.Core(c, c, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z))); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Shape Shape => CapsuleShape(center, radius, height, direction);
    }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        internal override Shape Shape => CapsuleShape(center, radius, height, 1);

        /// <summary>Moves in an up, a side and a down pass, as the engine's controller does, sliding along what it hits.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) return collisionFlags;          // too short to move: nothing changes
            Vector3 start = transform.position;
            var flags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            var side = new Vector3(motion.x, 0, motion.z);
            foreach (var pass in new[] { new Vector3(0, Mathf.Max(0, motion.y), 0), side, new Vector3(0, Mathf.Min(0, motion.y), 0) })
                if (pass != Vector3.zero) flags |= Pass(pass, hits);
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            foreach (var h in hits) Engine.SendToObject(gameObject, "OnControllerColliderHit", h);
            return flags;
        }

        CollisionFlags Pass(Vector3 motion, List<ControllerColliderHit> hits)
        {
            var flags = CollisionFlags.None;
            float cosSlope = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
            Vector3 remaining = motion;
            int steps = Mathf.Max(1, Mathf.CeilToInt(motion.magnitude / Mathf.Max(0.05f, radius * 0.5f)));
            for (int i = 0; i < steps; i++)
            {
                Vector3 moved = remaining / (steps - i);
                transform.position += moved;
                remaining -= moved;
                for (int iter = 0; iter < 4; iter++)
                {
                    bool any = false;
                    foreach (var other in Physics.Solids(this))
                    {
                        if (!Physics.Penetration(Shape, other.Shape, out var n, out float depth)) continue;
                        any = true;
                        transform.position += n * (depth + 1E-4f);
                        if (n.y >= cosSlope) flags |= CollisionFlags.Below; else if (n.y < -0.5f) flags |= CollisionFlags.Above; else flags |= CollisionFlags.Sides;
                        float into = Vector3.Dot(remaining, n);
                        if (into < 0) remaining -= n * into;
                        if (!hits.Any(h => h.collider == other))
                            hits.Add(new ControllerColliderHit { controller = this, collider = other, normal = n, point = other.Shape.Closest(transform.position + center), moveDirection = motion.normalized });
                    }
                    if (!any) break;
                }
            }
            return flags;
        }

    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;
        public float sleepThreshold { get; set; } = 0.005f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Unity works out the centre of mass from all of the body's colliders, or uses a set
        /// centerOfMass. This stub takes the bounds centre of the first live collider, or the
        /// transform position when there is none.
        /// </summary>
        public Vector3 worldCenterOfMass => Colliders.Any() ? Colliders.First().bounds.center : transform.position;
        [NonSerialized] internal Vector3 force, velChange, torque, angChange;

        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        public void AddForce(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velChange += f / mass; break;
                case ForceMode.VelocityChange: velChange += f; break;
            }
        }
        public void AddTorque(Vector3 t) => AddTorque(t, ForceMode.Force);
        public void AddTorque(Vector3 t, ForceMode mode)
        {
            // Unity scales torque per axis by the body's inertia tensor. This stub divides by one
            // scalar: mass times the squared extents length of the first collider's bounds, over
            // 3. For example, mass 2 with extents (0.5, 0.5, 0.5) gives 2 × 0.75 / 3 = 0.5.
            float inertia = mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange ? 1f : Inertia;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) torque += t / inertia; else angChange += t / inertia;
        }
        internal float Inertia { get { var e = Colliders.Any() ? Colliders.First().bounds.extents : Vector3.one * 0.5f; return Mathf.Max(1E-4f, mass * e.sqrMagnitude / 3f); } }
        /// <summary>
        /// Unity's MovePosition moves the body during the next physics step. This stub sets the
        /// transform at once, so the new position is visible straight after the call.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }
        /// <summary>
        /// Empty here: no body ever sleeps in this stub, so Unity's wake-from-sleep does nothing.
        /// </summary>
        public void WakeUp() { }
        internal IEnumerable<Collider> Colliders => gameObject.GetComponentsInChildren<Collider>().Where(c => c.Live && c.attachedRigidbody == this);

        /// <summary>Casts the body's colliders along a direction.</summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = default; bool found = false; float best = float.MaxValue;
            foreach (var own in Colliders)
                foreach (var h in Physics.Sweep(own.Shape, direction.normalized, maxDistance, ~0, q, c => c.attachedRigidbody == this))
                    if (h.distance < best) { best = h.distance; hit = h; found = true; }
            return found;
        }
    }

    [Serializable] public struct JointLimits { public float min, max, bounciness; }
    [Serializable] public struct JointSpring { public float spring, damper, targetPosition; }

    public class HingeJoint : Component
    {
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 anchor { get; set; }
        public bool useLimits { get; set; }
        public JointLimits limits { get; set; }
        public bool useSpring { get; set; }
        public JointSpring spring { get; set; }
        public float angle => state;
        [NonSerialized] internal bool started;
        [NonSerialized] internal float state, speed;
        [NonSerialized] internal Vector3 pivot, worldAxis, offset;
        [NonSerialized] internal Quaternion rot0;

        /// <summary>One step of the hinged body: forces become a turn about the axis, then limits and spring.</summary>
        internal void Step(Rigidbody rb, float dt)
        {
            if (!started)
            {
                // The pivot, world axis and starting pose are fixed on the first step. Later
                // changes to anchor or axis have no effect in this stub.
                started = true; pivot = transform.TransformPoint(anchor); worldAxis = transform.TransformDirection(axis).normalized;
                rot0 = transform.rotation; offset = transform.position - pivot;
            }
            Vector3 com = rb.worldCenterOfMass, arm = com - pivot;
            // Gravity is left out of the velocity change, so a hinged body with useGravity does
            // not swing on its own here. In Unity it would swing under gravity.
            Vector3 dv = rb.velChange + rb.force / rb.mass * dt;
            float armLen = Mathf.Max(0.1f, Vector3.ProjectOnPlane(arm, worldAxis).magnitude);
            // A velocity change at the centre becomes an angular one about the hinge.
            speed += Vector3.Dot(Vector3.Cross(arm, dv), worldAxis) / (armLen * armLen) * Mathf.Rad2Deg;
            speed += Vector3.Dot(rb.angChange + rb.torque * dt, worldAxis) * Mathf.Rad2Deg;
            if (useSpring) speed += (-spring.spring * (state - spring.targetPosition) - spring.damper * speed) * dt / rb.Inertia;
            speed *= 1f / (1f + rb.angularDamping * dt);
            state += speed * dt;
            if (useLimits)
            {
                if (state < limits.min) { state = limits.min; if (speed < 0) speed = -speed * limits.bounciness; }
                if (state > limits.max) { state = limits.max; if (speed > 0) speed = -speed * limits.bounciness; }
            }
            var turn = Quaternion.AngleAxis(state, worldAxis);
            transform.rotation = turn * rot0;
            transform.position = pivot + turn * offset;
            rb.angularVelocity = worldAxis * speed * Mathf.Deg2Rad;
            rb.linearVelocity = Vector3.Cross(rb.angularVelocity, transform.position - pivot);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), Vector3> contacts = new Dictionary<(Collider, Collider), Vector3>();

        internal static void Reset() { ignored.Clear(); triggerPairs.Clear(); contacts.Clear(); }
        internal static void Forget(Component c)
        {
            if (!(c is Collider col)) return;
            ignored.RemoveWhere(p => p.Item1 == col || p.Item2 == col);
        }

        internal static IEnumerable<Collider> All() =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live);

        static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add((a, b)); else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        /// <summary>Solid colliders that a moving collider can touch.</summary>
        internal static IEnumerable<Collider> Solids(Collider self)
        {
            var own = self.attachedRigidbody; var b = self.bounds; b.extents += Vector3.one * 0.05f;
            foreach (var c in All())
                if (c != self && !c.isTrigger && (own == null || c.attachedRigidbody != own) && !Ignored(self, c) && c.bounds.Intersects(b)) yield return c;
        }

        static bool Accept(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 &&
            (!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

        // ---------------- rays ----------------

        static List<RaycastHit> RayAll(Vector3 o, Vector3 d, float max, int mask, QueryTriggerInteraction q)
        {
            var list = new List<RaycastHit>();
            d = d.normalized;
            if (d == Vector3.zero) return list;
            foreach (var c in All())
                if (Accept(c, mask, q) && c.Shape.Ray(o, d, max, out float t, out Vector3 n))
                    list.Add(new RaycastHit { collider = c, distance = t, point = o + d * t, normal = n });
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        public static bool Raycast(Vector3 o, Vector3 d, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RayAll(o, d, max, mask, q).Count > 0;
        public static bool Raycast(Vector3 o, Vector3 d, out RaycastHit hit, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        { var l = RayAll(o, d, max, mask, q); hit = l.FirstOrDefault(); return l.Count > 0; }
        public static bool Raycast(Ray ray, out RaycastHit hit, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hit, max, mask, q);
        /// <summary>
        /// Unity does not guarantee the order of RaycastAll results. This stub returns them sorted
        /// nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 o, Vector3 d, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RayAll(o, d, max, mask, q).ToArray();
        public static bool Linecast(Vector3 a, Vector3 b, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Linecast(a, b, out _, mask, q);
        public static bool Linecast(Vector3 a, Vector3 b, out RaycastHit hit, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(a, b - a, out hit, (b - a).magnitude, mask, q);

        // ---------------- sweeps ----------------

        /// <summary>Sweeps a shape along a direction by conservative advancement; a collider it overlaps at the start is not reported.</summary>
        internal static List<RaycastHit> Sweep(Shape s, Vector3 d, float max, int mask, QueryTriggerInteraction q, Func<Collider, bool> skip = null)
        {
            var list = new List<RaycastHit>();
            d = d.normalized;
            if (d == Vector3.zero) return list;
            // Infinite cast distances are capped at 10000 units when gathering candidates, so
            // colliders farther along the direction are never reported. Unity has no such cap.
            var swept = s.Bounds; swept.Encapsulate(new Bounds(s.Bounds.center + d * Mathf.Min(max, 1E4f), s.Bounds.size));
            foreach (var c in All())
            {
                if (!Accept(c, mask, q) || (skip != null && skip(c)) || !c.bounds.Intersects(swept)) continue;
                var target = c.Shape;
                if (Gap(s, target, Vector3.zero, out _, out _) <= 0f) continue;
                float t = 0f; bool hit = false; Vector3 n = Vector3.zero, p = Vector3.zero;
                for (int i = 0; i < 200 && t <= max; i++)
                {
                    float gap = Gap(s, target, d * t, out n, out p);
                    if (gap < 1E-4f) { hit = true; break; }
                    t += gap;
                }
                if (hit && t <= max) list.Add(new RaycastHit { collider = c, distance = t, normal = n, point = p });
            }
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        /// <summary>Distance between a moving shape (offset by o) and a target; n points from the target toward the shape, p lies on the target.</summary>
        static float Gap(Shape s, Shape target, Vector3 o, out Vector3 n, out Vector3 p)
        {
            if (!s.box)
            {
                float d = target.SegmentDistance(s.a + o, s.b + o, out var q, out n) - s.r;
                p = target.Closest(q);
                return d;
            }
            if (!target.box)
            {
                float d = Move(s, o).SegmentDistance(target.a, target.b, out var q, out var m) - target.r;
                n = -m; p = q + n * target.r;
                return d;
            }
            var ms = Move(s, o);
            bool pen = BoxBox(ms, target, out n, out float depth);
            p = target.Closest(ms.c);
            if (pen) return -depth;
            // Separated boxes: the distance between corner sets and faces, taken both ways.
            float best = float.MaxValue;
            foreach (var corner in Corners(ms)) { float dd = target.Sdf(corner, out var nn); if (dd < best) { best = dd; n = nn; p = corner - nn * dd; } }
            foreach (var corner in Corners(target)) { float dd = ms.Sdf(corner, out var nn); if (dd < best) { best = dd; n = -nn; p = corner; } }
            return best;
        }

        static Shape Move(Shape s, Vector3 o) { s.c += o; s.a += o; s.b += o; return s; }
        static IEnumerable<Vector3> Corners(Shape s)
        {
            for (int i = 0; i < 8; i++)
                yield return s.c + s.q * new Vector3((i & 1) == 0 ? -s.he.x : s.he.x, (i & 2) == 0 ? -s.he.y : s.he.y, (i & 4) == 0 ? -s.he.z : s.he.z);
        }

        static bool BoxBox(Shape a, Shape b, out Vector3 n, out float depth)
        {
            var axes = new List<Vector3>();
            Vector3[] ua = { a.q * Vector3.right, a.q * Vector3.up, a.q * Vector3.forward }, ub = { b.q * Vector3.right, b.q * Vector3.up, b.q * Vector3.forward };
            axes.AddRange(ua); axes.AddRange(ub);
            foreach (var x in ua) foreach (var y in ub) { var c = Vector3.Cross(x, y); if (c.sqrMagnitude > 1E-6f) axes.Add(c.normalized); }
            Vector3 d = a.c - b.c; depth = float.MaxValue; n = Vector3.up;
            foreach (var ax in axes)
            {
                float ra = a.he.x * Mathf.Abs(Vector3.Dot(ua[0], ax)) + a.he.y * Mathf.Abs(Vector3.Dot(ua[1], ax)) + a.he.z * Mathf.Abs(Vector3.Dot(ua[2], ax));
                float rb = b.he.x * Mathf.Abs(Vector3.Dot(ub[0], ax)) + b.he.y * Mathf.Abs(Vector3.Dot(ub[1], ax)) + b.he.z * Mathf.Abs(Vector3.Dot(ub[2], ax));
                float dist = Vector3.Dot(d, ax), overlap = ra + rb - Mathf.Abs(dist);
                if (overlap <= 0) return false;
                if (overlap < depth - 1E-5f) { depth = overlap; n = dist >= 0 ? ax : -ax; }
            }
            return true;
        }

        /// <summary>How far and along which direction shape a must move to leave shape b.</summary>
        internal static bool Penetration(Shape a, Shape b, out Vector3 n, out float depth)
        {
            float gap = Gap(a, b, Vector3.zero, out n, out _);
            depth = -gap;
            return gap < 0f;
        }

        static RaycastHit[] Cast(Shape s, Vector3 d, float max, int mask, QueryTriggerInteraction q) => Sweep(s, d, max, mask, q).ToArray();

        public static bool SphereCast(Vector3 o, float r, Vector3 d, out RaycastHit hit, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        { var l = Cast(Shape.Core(o, o, r), d, max, mask, q); hit = l.FirstOrDefault(); return l.Length > 0; }
        public static RaycastHit[] SphereCastAll(Vector3 o, float r, Vector3 d, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(Shape.Core(o, o, r), d, max, mask, q);
        public static bool CapsuleCast(Vector3 p1, Vector3 p2, float r, Vector3 d, out RaycastHit hit, float max = Mathf.Infinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        { var l = Cast(Shape.Core(p1, p2, r), d, max, mask, q); hit = l.FirstOrDefault(); return l.Length > 0; }

        // ---------------- overlaps ----------------

        static Collider[] Overlap(Shape s, int mask, QueryTriggerInteraction q)
        {
            var b = s.Bounds;
            return All().Where(c => Accept(c, mask, q) && c.bounds.Intersects(b) && Gap(s, c.Shape, Vector3.zero, out _, out _) <= 0f).ToArray();
        }
        static int Fill(Collider[] found, Collider[] results) { int n = Mathf.Min(found.Length, results.Length); Array.Copy(found, results, n); return n; }

        public static Collider[] OverlapSphere(Vector3 p, float r, int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlap(Shape.Core(p, p, r), mask, q);
        public static int OverlapSphereNonAlloc(Vector3 p, float r, Collider[] results, int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(OverlapSphere(p, r, mask, q), results);
        public static Collider[] OverlapBox(Vector3 c, Vector3 he, Quaternion rot = default, int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Overlap(Shape.Box(c, rot.w == 0 && rot.x == 0 && rot.y == 0 && rot.z == 0 ? Quaternion.identity : rot, he), mask, q);
        public static int OverlapBoxNonAlloc(Vector3 c, Vector3 he, Collider[] results, Quaternion rot = default, int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(OverlapBox(c, he, rot, mask, q), results);

        public static bool ComputePenetration(Collider a, Vector3 pa, Quaternion ra, Collider b, Vector3 pb, Quaternion rb, out Vector3 direction, out float distance)
        {
            var sa = Posed(a, pa, ra); var sb = Posed(b, pb, rb);
            if (Penetration(sa, sb, out direction, out distance)) return true;
            direction = Vector3.zero; distance = 0f;
            return false;
        }

        /// <summary>A collider's shape as it would be with its transform at the given pose.</summary>
        static Shape Posed(Collider c, Vector3 p, Quaternion r)
        {
            var s = c.Shape; var t = c.transform;
            Quaternion delta = r * Quaternion.Inverse(t.rotation);
            Vector3 Map(Vector3 v) => p + delta * (v - t.position);
            s.c = Map(s.c); s.a = Map(s.a); s.b = Map(s.b); s.q = delta * s.q;
            return s;
        }

        // ---------------- the step ----------------

        internal static void Simulate(float dt)
        {
            var newContacts = new Dictionary<(Collider, Collider), Vector3>();
            var bodies = Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).Where(r => !r.destroyed).ToList();
            foreach (var rb in bodies) StepBody(rb, dt, newContacts);
            Report(newContacts);
            Triggers();
        }

        static void StepBody(Rigidbody rb, float dt, Dictionary<(Collider, Collider), Vector3> touching)
        {
            var hinge = rb.GetComponent<HingeJoint>();
            if (rb.isKinematic) { rb.force = rb.velChange = rb.torque = rb.angChange = Vector3.zero; return; }
            if (hinge != null) { hinge.Step(rb, dt); rb.force = rb.velChange = rb.torque = rb.angChange = Vector3.zero; return; }
            Vector3 v = rb.linearVelocity + rb.velChange + (rb.force / rb.mass + (rb.useGravity ? gravity : Vector3.zero)) * dt;
            Vector3 w = rb.angularVelocity + rb.angChange + rb.torque * dt;
            rb.force = rb.velChange = rb.torque = rb.angChange = Vector3.zero;
            v *= 1f / (1f + dt * rb.linearDamping);
            w *= 1f / (1f + dt * rb.angularDamping);
            if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
            var k = rb.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;

            var cols = rb.Colliders.Where(c => !c.isTrigger).ToList();
            float size = cols.Count == 0 ? 1f : cols.Min(c => Mathf.Min(c.bounds.extents.x, Mathf.Min(c.bounds.extents.y, c.bounds.extents.z)));
            Vector3 move = v * dt;
            int steps = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / Mathf.Max(0.01f, size * 0.5f)), 1, 64);
            if (w.sqrMagnitude > 0) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
            bool grounded = false;
            for (int i = 0; i < steps; i++)
            {
                rb.transform.position += move / steps;
                foreach (var own in cols)
                    foreach (var other in Solids(own).ToList())
                    {
                        if (!Penetration(own.Shape, other.Shape, out var n, out float depth)) continue;
                        var orb = other.attachedRigidbody;
                        Vector3 ov = orb != null ? orb.linearVelocity : other is CharacterController cc ? cc.velocity : Vector3.zero;
                        var key = (own, other);
                        if (!touching.ContainsKey(key)) touching[key] = v - ov;
                        rb.transform.position += n * depth;
                        float vn = Vector3.Dot(v - ov, n);
                        if (vn < 0)
                        {
                            // The whole approach speed along the contact normal is removed, with
                            // no rebound. PhysicsMaterial.bounciness is never read, unlike Unity,
                            // where a bouncy material makes the body bounce back.
                            v -= n * vn;
                            move -= n * Vector3.Dot(move, n) * ((steps - i - 1f) / steps);
                        }
                        if (n.y > 0.5f)
                        {
                            grounded = true;
                            Vector3 tangent = Vector3.ProjectOnPlane(v - ov, n);
                            // Only this body's own material is used, at 0.6 when it has none, and
                            // the other collider's material is ignored. Unity combines both
                            // materials' friction. For example, with friction 0.6, gravity 9.81
                            // and dt 0.02, up to 0.118 of sliding speed is removed per contact.
                            float friction = (own.sharedMaterial?.dynamicFriction ?? 0.6f) * -gravity.y * dt;
                            v -= tangent.magnitude <= friction ? tangent : tangent.normalized * friction;
                        }
                    }
            }
            if (grounded) w *= Mathf.Max(0f, 1f - 5f * dt);
            rb.linearVelocity = v;
            rb.angularVelocity = w;
        }

        static void Report(Dictionary<(Collider, Collider), Vector3> now)
        {
            foreach (var kv in now)
            {
                bool stay = contacts.ContainsKey(kv.Key);
                Send(kv.Key.Item1, kv.Key.Item2, stay ? "OnCollisionStay" : "OnCollisionEnter", kv.Value);
            }
            foreach (var kv in contacts)
                if (!now.ContainsKey(kv.Key) && kv.Key.Item1 && kv.Key.Item2) Send(kv.Key.Item1, kv.Key.Item2, "OnCollisionExit", kv.Value);
            contacts = now;
        }

        static void Send(Collider own, Collider other, string msg, Vector3 rel)
        {
            Engine.SendToObject(own.attachedRigidbody?.gameObject ?? own.gameObject, msg,
                new Collision { collider = other, relativeVelocity = rel });
            var target = other.attachedRigidbody?.gameObject ?? other.gameObject;
            Engine.SendToObject(target, msg,
                new Collision { collider = own, relativeVelocity = -rel });
        }

        static void Triggers()
        {
            var all = All().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all.Where(c => c.isTrigger))
                foreach (var o in all)
                {
                    if (o == t || (o.isTrigger && o.id < t.id && now.Contains((o, t)))) continue;
                    bool moving = t.attachedRigidbody != null || o.attachedRigidbody != null || o is CharacterController || t is CharacterController;
                    if (!moving || (t.attachedRigidbody != null && t.attachedRigidbody == o.attachedRigidbody)) continue;
                    if (!t.bounds.Intersects(o.bounds) || Gap(o.Shape, t.Shape, Vector3.zero, out _, out _) > 0f) continue;
                    now.Add((t, o));
                }
            foreach (var p in now) TriggerMessage(p, triggerPairs.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in triggerPairs) if (!now.Contains(p) && p.Item1 && p.Item2) TriggerMessage(p, "OnTriggerExit");
            triggerPairs = now;
        }

        static void TriggerMessage((Collider trigger, Collider other) p, string msg)
        {
            foreach (var (self, other) in new[] { (p.trigger, p.other), (p.other, p.trigger) })
            {
                if (!self || !other) continue;
                Engine.SendToObject(self.gameObject, msg, other);
                var rbGo = self.attachedRigidbody?.gameObject;
                if (rbGo != null && rbGo != self.gameObject) Engine.SendToObject(rbGo, msg, other);
            }
        }
    }
}

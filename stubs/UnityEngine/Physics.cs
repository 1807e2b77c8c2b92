// Stand-in for Unity's physics, kept plain: bodies and joints hold their values, no gravity or
// forces move anything; triggers report the colliders overlapping them and rays hit box colliders.
// Not Unity's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode
    {
        FixedUpdate,
        Update,
        Script
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        /// <summary>Nothing sleeps here, so there is nothing to wake.</summary>
        public void WakeUp() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        /// <summary>The world-space box around the collider's corners.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + Vector3.Scale(size / 2f, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1));
                    Vector3 p = transform.rotation * corner + transform.position;
                    lo = new Vector3(MathF.Min(lo.x, p.x), MathF.Min(lo.y, p.y), MathF.Min(lo.z, p.z));
                    hi = new Vector3(MathF.Max(hi.x, p.x), MathF.Max(hi.y, p.y), MathF.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) / 2f, hi - lo);
            }
        }
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public class ConfigurableJoint : Component
    {
        public SoftJointLimit linearLimit { get; set; }
        public SoftJointLimit lowAngularXLimit { get; set; }
        public SoftJointLimit highAngularXLimit { get; set; }
        public SoftJointLimit angularYLimit { get; set; }
        public SoftJointLimit angularZLimit { get; set; }
    }

    public class HingeJoint : Component
    {
        public JointSpring spring { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static SimulationMode simulationMode { get; set; }

        /// <summary>Runs one physics step by hand: with no forces, that is the trigger pass.</summary>
        public static void Simulate(float step) => TriggerPass();

        /// <summary>Calls OnTriggerStay on both sides of every enabled pair that overlaps where one is a trigger.</summary>
        internal static void TriggerPass()
        {
            var colliders = Engine.Running<Collider>().ToArray();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Overlap is tested on axis-aligned bounds, and neither side needs a
                    // Rigidbody. Unity tests the real shapes, needs a Rigidbody on one side, and
                    // also sends OnTriggerEnter and OnTriggerExit.
                    if (!a || !b || !a.enabled || !b.enabled || !(a.isTrigger || b.isTrigger) || !a.bounds.Intersects(b.bounds)) continue;
                    foreach (var m in a.GetComponents<MonoBehaviour>()) Engine.Send(m, "OnTriggerStay", b);
                    foreach (var m in b.GetComponents<MonoBehaviour>()) Engine.Send(m, "OnTriggerStay", a);
                }
            }
        }

        /// <summary>Hits the nearest enabled, solid box collider that the ray enters.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            // Triggers are skipped here, unlike Unity, where raycasts hit triggers by default. A
            // rotated box is hit as its axis-aligned bounds, not as the turned box Unity tests.
            foreach (var box in Engine.Running<BoxCollider>().Where(c => c.enabled && !c.isTrigger))
            {
                Bounds b = box.bounds;
                Vector3 min = b.min, max = b.max;
                float near = 0f, far = float.MaxValue;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = ray.origin[axis], d = ray.direction[axis], lo = min[axis], hi = max[axis];
                    if (MathF.Abs(d) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                    miss = near > far;
                }
                if (!miss && near > 0f && near < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = box };
                }
            }
            return hitInfo.collider != null;
        }
    }
}

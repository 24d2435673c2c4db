// Stand-in for Unity's physics (UnityEngine is not rebuilt): every collider is an axis-aligned box, rays hit
// the nearest box, and a body with velocity flies under gravity until it meets a collider. Joints are data.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        /// <summary>
        /// Every collider here is an axis-aligned box centred on its transform's position, ignoring
        /// rotation and scale, unlike Unity. A MeshCollider always counts as a 1×1×1 box, and a
        /// BoxCollider's size is used as it stands, where Unity would use the mesh and the
        /// transform.
        /// </summary>
        internal virtual Vector3 extent => new Vector3(1, 1, 1);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
        internal override Vector3 extent => size;
    }

    public class MeshCollider : Collider
    {
        public bool convex;
    }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool freezeRotation;
        public Vector3 velocity;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force / mass;
    }

    /// <summary>
    /// In this stub a joint only holds data. Nothing ties the connected body to this one, and the
    /// break limits are never checked, whereas Unity keeps the bodies together until a limit is
    /// exceeded.
    /// </summary>
    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.GetComponent<Rigidbody>();
    }

    public static class Physics
    {
        public static int defaultSolverIterations = 6;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity) => Raycast(ray, out _, maxDistance);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = default;
            foreach (var box in Engine.Active<Collider>())
            {
                Vector3 centre = box.transform.position, half = box.extent / 2;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                for (int a = 0; a < 3 && enter <= exit; a++)
                {
                    float o = ray.origin[a], d = ray.direction[a], low = centre[a] - half[a], high = centre[a] + half[a];
                    if (d == 0)
                    {
                        if (o < low || o > high) exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (low - o) / d, t2 = (high - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; axis = a; }
                    if (t2 < exit) exit = t2;
                }
                // a box that holds the origin is not hit
                if (axis < 0 || enter < 0 || enter > exit || enter > maxDistance || (hit.collider != null && enter >= hit.distance)) continue;
                var normal = new Vector3();
                normal[axis] = ray.direction[axis] > 0 ? -1 : 1;
                hit = new RaycastHit { point = ray.origin + ray.direction * enter, normal = normal, distance = enter, collider = box };
            }
            return hit.collider != null;
        }

        internal static void Step(float dt)
        {
            // Only bodies that are already moving get gravity here, so a body at rest never starts
            // to fall, unlike Unity. A hit stops the body dead rather than bouncing or sliding it.
            foreach (var body in Engine.Objects.SelectMany(o => o.components).OfType<Rigidbody>().Where(b => b.velocity.magnitude > 0).ToList())
            {
                body.velocity += gravity * dt;
                var step = body.velocity * dt;
                if (Raycast(new Ray(body.transform.position, step), out var hit, step.magnitude))
                {
                    body.transform.position = hit.point;
                    body.velocity = Vector3.zero;
                    Collide(body.gameObject, hit.collider.gameObject);
                    Collide(hit.collider.gameObject, body.gameObject);
                }
                else body.transform.position += step;
            }
        }

        static void Collide(GameObject target, GameObject other)
        {
            foreach (var b in target.components.OfType<MonoBehaviour>().ToList())
                Engine.Call(b, "OnCollisionEnter", new Collision { gameObject = other });
        }
    }
}

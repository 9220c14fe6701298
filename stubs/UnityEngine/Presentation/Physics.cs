// Stand-in for Unity physics parts the game touches: colliders keep their shape and answer ray tests against their box; bodies, joints and cloth keep their values; nothing is simulated.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point;
        public Vector3 normal;
        public float distance;

        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>Local box of the collider (centre and size) before the transform.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }

        /// <summary>World bounds: the local box moved by position and scaled by the transform's scale.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                // Only this transform's localScale sizes the box, and rotation is ignored. Unity's
                // bounds take parent scale into account and enclose the rotated shape.
                Vector3 s = transform.localScale;
                Vector3 center = transform.TransformPoint(local.center);
                Vector3 size = new Vector3(Mathf.Abs(local.size.x * s.x), Mathf.Abs(local.size.y * s.y), Mathf.Abs(local.size.z * s.z));
                return new Bounds(center, size);
            }
        }

        /// <summary>Slab test of the ray against the world bounds.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!m_Enabled || !gameObject.activeInHierarchy)
                return false;
            Bounds b = bounds;
            float tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis];
                float d = ray.direction[axis];
                float min = b.min[axis];
                float max = b.max[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max)
                        return false;
                    continue;
                }
                float t1 = (min - o) / d;
                float t2 = (max - o) / d;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            // A ray that starts inside the box hits at distance 0 here, while Unity does not
            // report colliders that a ray starts inside.
            hitInfo.m_Collider = this;
            hitInfo.distance = tMin;
            hitInfo.point = ray.GetPoint(tMin);
            // Unity gives the surface normal at the hit point; here the normal always points back
            // along the ray.
            hitInfo.normal = -ray.direction;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;

        internal override Bounds LocalBox
        {
            get
            {
                Vector3 size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation;
    }

    public class Joint : Component
    {
    }

    public sealed class Cloth : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// This does nothing here; in Unity it clears the cloth's response to the transform's
        /// motion.
        /// </summary>
        public void ClearTransformMotion()
        {
        }
    }
}

// Stands in for Unity's perspective Camera and its physics raycasts against BoxColliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        [Obsolete("Use Camera.fieldOfView instead.")] public float fov => fieldOfView;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public static Camera main
        {
            get
            {
                // Unity gives the first enabled camera tagged MainCamera, but this loop takes the
                // first camera it finds with the tag and does not test whether it is enabled.
                foreach (GameObject r in Runtime.roots)
                    foreach (Camera c in r.GetComponentsInChildren<Camera>())
                        if (c.go.tag == "MainCamera") return c;
                return null;
            }
        }

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        // Camera space: the camera looks along its local +Z, +Y up; depth is the distance along forward.
        Vector3 ViewportToCamera(Vector3 v, float depth)
        {
            float t = TanHalf;
            return new Vector3((v.x * 2 - 1) * t * aspect * depth, (v.y * 2 - 1) * t * depth, depth);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Transform t = transform;
            Vector3 c = Quaternion.Inverse(t.rotation) * (p - t.position);
            float th = TanHalf;
            return new Vector3((c.x / (c.z * th * aspect) + 1) / 2, (c.y / (c.z * th) + 1) / 2, c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 d = transform.rotation * ViewportToCamera(v, 1);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public abstract Bounds bounds { get; }
        internal abstract bool Hit(Ray ray, out float distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + Vector3.Scale(size / 2, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 w = t.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }

        // The ray goes into the box's own space, where the box is axis-aligned (slab test).
        internal override bool Hit(Ray ray, out float distance)
        {
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformVector(ray.direction);
            Vector3 lo = center - size / 2, hi = center + size / 2;
            float near = 0, far = float.MaxValue;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
                if (near > far) return false;
            }
            // A ray that starts inside the box counts as a hit at distance 0, while Unity's
            // raycasts do not detect colliders the ray starts inside.
            distance = near;
            return true;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            List<Collider> all = new List<Collider>();
            foreach (GameObject r in Runtime.roots) all.AddRange(r.GetComponentsInChildren<Collider>());
            bool any = false;
            foreach (Collider c in all)
            {
                if (!c.enabled || (layerMask & (1 << c.go.layer)) == 0) continue;
                if (c.Hit(ray, out float d) && d <= maxDistance && (!any || d < hitInfo.distance))
                {
                    any = true;
                    hitInfo = new RaycastHit { collider = c, distance = d };
                }
            }
            return any;
        }
    }
}

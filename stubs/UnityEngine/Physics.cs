// A plain stand-in for the Unity engine's physics: rays against the boxes of the scene's colliders.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        // The box that the collider stands for, in its object's own space.
        internal virtual Bounds box => new Bounds {min = Vector3.one * -0.5f, max = Vector3.one * 0.5f};
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// This stub hits the mesh's axis-aligned bounds, where Unity's MeshCollider tests the
        /// mesh's own triangles.
        /// </summary>
        internal override Bounds box => sharedMesh.bounds;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            var ray = new Ray(origin, direction);
            return Object.FindObjectsOfType<Collider>().Select(collider => Cast(collider, ray)).Where(hit => hit.collider != null).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = RaycastAll(ray.origin, ray.direction)
                .Where(hit => hit.distance <= maxDistance && (layerMask & (1 << hit.collider.gameObject.layer)) != 0)
                .OrderBy(hit => hit.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        // The slabs of the collider's box, crossed in its object's own space, where the ray's parameter stays the distance.
        static RaycastHit Cast(Collider collider, Ray ray)
        {
            var origin = collider.transform.InverseTransformPoint(ray.origin);
            var direction = collider.transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            var box = collider.box;
            float near = 0, far = float.MaxValue;
            for (var axis = 0; axis < 3; axis++)
            {
                var toMin = (box.min[axis] - origin[axis]) / direction[axis];
                var toMax = (box.max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(toMin, toMax));
                far = Math.Min(far, Math.Max(toMin, toMax));
            }
            // A ray that starts inside the box hits it at distance 0 here, where Unity ignores
            // colliders the ray starts inside.
            return near <= far ? new RaycastHit {distance = near, point = ray.origin + ray.direction * near, collider = collider} : new RaycastHit();
        }
    }
}

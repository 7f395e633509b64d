// Stand-in for UnityEngine's physics: colliders are plain components; OverlapSphere finds the
// colliders whose centre lies in the sphere and Raycast hits box colliders straight below a point.
// No simulation runs.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Vector3 WorldCenter => transform.position;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Vector3 WorldCenter => transform.TransformPoint(center);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.enabled && Vector3.Distance(c.WorldCenter, position) <= radius).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) =>
            Raycast(origin, direction, out hit, maxDistance, ~0);

        // Only downward rays are traced: the nearest top face of a box collider under the origin.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default(RaycastHit);
            if (direction.y >= 0f) return false;
            float best = maxDistance;
            foreach (BoxCollider b in GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<BoxCollider>()))
            {
                if (!b.enabled || (layerMask & (1 << b.gameObject.layer)) == 0) continue;
                Vector3 c = b.WorldCenter; Vector3 half = b.size / 2f;
                // The box is tested with its raw size, axis-aligned, so the object's scale and
                // rotation are ignored; in Unity the collider follows both.
                if (Mathf.Abs(origin.x - c.x) > half.x || Mathf.Abs(origin.z - c.z) > half.z) continue;
                float d = origin.y - (c.y + half.y);
                if (d < 0f || d > best) continue;
                best = d;
                hit = new RaycastHit { point = new Vector3(origin.x, c.y + half.y, origin.z), distance = d, collider = b };
            }
            return hit.collider != null;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "character", "piece", "terrain" };
        public static int NameToLayer(string name) => System.Array.IndexOf(Names, name);
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }
}

// Stand-in for the Unity engine: box colliders and a sphere sweep against them, in the z = 0 plane
// where the game lies.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    /// <summary>A box of the given size about its object's position, turned with its transform.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// Sweeps a sphere along the direction and reports the nearest box of an active object on
        /// a layer of the mask. A box that the sphere already overlaps at the origin is not hit.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = distance;
            Vector3 dir = direction.normalized;
            foreach (Object o in Object.FindObjectsOfType(typeof(BoxCollider)))
            {
                BoxCollider box = (BoxCollider)o;
                if (box.gameObject.active == false || (layerMask & (1 << box.gameObject.layer)) == 0)
                    continue;
                Transform t = box.transform;
                Vector3 offset = origin - t.position;
                // Origin, direction and half size in the box's own right/up axes.
                Vector2 p = new Vector2(Vector3.Dot(offset, t.right), Vector3.Dot(offset, t.up));
                Vector2 v = new Vector2(Vector3.Dot(dir, t.right), Vector3.Dot(dir, t.up));
                Vector2 h = new Vector2(box.size.x / 2, box.size.y / 2);

                Vector2 nearest = new Vector2(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y));
                if ((p - nearest).magnitude < radius)
                    continue;

                float hitTime = best;
                Vector2 normal = new Vector2();
                // The four sides, moved out by the radius.
                for (int side = 0; side < 4; side++)
                {
                    float sign = side < 2 ? 1 : -1;
                    bool onX = side % 2 == 0;
                    float pa = onX ? p.x : p.y, va = onX ? v.x : v.y;
                    float pb = onX ? p.y : p.x, vb = onX ? v.y : v.x;
                    float ha = onX ? h.x : h.y, hb = onX ? h.y : h.x;
                    if (va * sign >= 0)
                        continue;
                    float time = (sign * (ha + radius) - pa) / va;
                    if (time >= 0 && time < hitTime && Mathf.Abs(pb + vb * time) <= hb)
                    {
                        hitTime = time;
                        normal = onX ? new Vector2(sign, 0) : new Vector2(0, sign);
                    }
                }
                // The four rounded corners.
                for (int corner = 0; corner < 4; corner++)
                {
                    Vector2 c = new Vector2(corner < 2 ? h.x : -h.x, corner % 2 == 0 ? h.y : -h.y);
                    Vector2 rel = p - c;
                    float b = Vector2.Dot(rel, v), cc = Vector2.Dot(rel, rel) - radius * radius;
                    float disc = b * b - Vector2.Dot(v, v) * cc;
                    if (disc < 0)
                        continue;
                    float time = (-b - Mathf.Sqrt(disc)) / Vector2.Dot(v, v);
                    if (time >= 0 && time < hitTime)
                    {
                        hitTime = time;
                        normal = (rel + v * time) * (1 / radius);
                    }
                }
                if (hitTime < best)
                {
                    best = hitTime;
                    Vector2 local = p + v * hitTime - normal * radius;
                    hitInfo.point = t.position + t.right * local.x + t.up * local.y;
                    hitInfo.normal = t.right * normal.x + t.up * normal.y;
                    hitInfo.collider = box;
                }
            }
            return hitInfo.collider != null;
        }
    }
}

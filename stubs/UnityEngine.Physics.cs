// Stand-in for Unity's physics queries (UnityEngine.Physics and its colliders). Queries are answered
// from the live colliders' real geometry: boxes (centre, size, rotation), meshes (their triangles) and
// capsules (radius, height, along local Y). Capsules are swept as spheres in small steps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component { public bool isTrigger; }
    public sealed class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public sealed class MeshCollider : Collider { public Mesh sharedMesh; }
    /// <summary>
    /// No centre offset or direction is kept: the capsule sits on the transform's position along
    /// its local Y, while Unity's can be offset by a centre and lie along X or Z.
    /// </summary>
    public sealed class CapsuleCollider : Collider { public float radius = .5f, height = 2; }

    /// <summary>
    /// Unity's third value, Collide, is missing; UseGlobal here always lets triggers through, which
    /// Unity does only while its global queriesHitTriggers setting is on, as it is by default.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    /// <summary>
    /// Only point and normal are filled in, while Unity's hit also reports the distance, the
    /// collider and more.
    /// </summary>
    public struct RaycastHit { public Vector3 point, normal; }

    public static class Physics
    {
        /// <summary>
        /// Starts at -30 on Y, not at Unity's default of -9.81.
        /// </summary>
        public static Vector3 gravity = new Vector3(0, -30, 0);
        internal static bool dirty = true;
        static List<Shape> shapes = new List<Shape>();

        // Collider poses are read again at the next query.
        public static void SyncTransforms() => dirty = true;

        // Active, enabled colliders on a layer in the mask; triggers left out when told to ignore them.
        static IEnumerable<Shape> Live(int mask, QueryTriggerInteraction triggers)
        {
            if (dirty)
            {
                shapes = Object.live.OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).Select(Shape.Of).Where(s => s != null).ToList();
                dirty = false;
            }
            return shapes.Where(s => (mask & 1 << s.layer) != 0 && !(s.trigger && triggers == QueryTriggerInteraction.Ignore));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, triggers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hit = default;
            Vector3 d = direction.normalized;
            Bounds reach = Shape.Around(origin, origin + d * maxDistance, 0);
            float best = maxDistance;
            bool found = false;
            foreach (Shape s in Live(layerMask, triggers))
                if (s.box.Intersects(reach) && s.Ray(origin, d, best, out float t, out Vector3 normal))
                {
                    best = t;
                    hit.point = origin + d * t;
                    hit.normal = normal;
                    found = true;
                }
            return found;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction triggers) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, triggers);

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask, QueryTriggerInteraction triggers) =>
            Live(layerMask, triggers).Any(s => s.Touches(start, end, radius));

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers) =>
            CapsuleCast(point1, point2, radius, direction, out _, maxDistance, layerMask, triggers);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hit = default;
            Vector3 d = direction.normalized, end = d * maxDistance;
            Bounds swept = Shape.Around(point1, point2, radius);
            swept.Encapsulate(swept.min + end);
            swept.Encapsulate(swept.max + end);
            // As in Unity, colliders that the capsule overlaps where it starts are not reported.
            List<Shape> near = Live(layerMask, triggers).Where(s => s.box.Intersects(swept) && !s.Touches(point1, point2, radius)).ToList();
            if (near.Count == 0) return false;
            bool Touching(float t) => near.Any(s => s.Touches(point1 + d * t, point2 + d * t, radius));
            float step = radius * .5f, free = 0;
            // The hit is found by stepping half a radius at a time and then halving the gap twelve
            // times, so its distance and point are close approximations rather than Unity's exact
            // sweep result.
            for (float t = Math.Min(step, maxDistance); ; t = Math.Min(t + step, maxDistance))
            {
                if (Touching(t))
                {
                    float touch = t;
                    for (int i = 0; i < 12; i++)
                    {
                        float mid = (free + touch) * .5f;
                        if (Touching(mid)) touch = mid; else free = mid;
                    }
                    Vector3 a = point1 + d * touch, b = point2 + d * touch;
                    float closest = float.MaxValue;
                    foreach (Shape s in near)
                        foreach (Vector3 centre in Shape.Spheres(a, b, radius))
                        {
                            Vector3 p = s.Closest(centre);
                            if ((centre - p).sqrMagnitude >= closest) continue;
                            closest = (centre - p).sqrMagnitude;
                            hit.point = p;
                            hit.normal = closest > 1e-10f ? (centre - p).normalized : -d;
                        }
                    return true;
                }
                if (t >= maxDistance) return false;
                free = t;
            }
        }
    }

    abstract class Shape
    {
        internal Bounds box;
        internal int layer;
        internal bool trigger;

        internal static Shape Of(Collider c)
        {
            Shape s = c is BoxCollider b ? new BoxShape(b) : c is CapsuleCollider k ? new CapsuleShape(k) : c is MeshCollider m && m.sharedMesh ? new MeshShape(m) : (Shape)null;
            if (s != null) { s.layer = c.gameObject.layer; s.trigger = c.isTrigger; }
            return s;
        }

        // The point of the solid nearest to p: p itself when inside.
        internal abstract Vector3 Closest(Vector3 p);
        // The first entry of the ray into the solid; a ray starting inside does not hit it.
        internal abstract bool Ray(Vector3 origin, Vector3 d, float max, out float t, out Vector3 normal);

        internal static Bounds Around(Vector3 a, Vector3 b, float radius)
        {
            var box = new Bounds(a, Vector3.zero);
            box.Encapsulate(b);
            box.min -= Vector3.one * radius;
            box.max += Vector3.one * radius;
            return box;
        }

        // Spheres along the capsule's segment, no more than half a radius apart.
        internal static IEnumerable<Vector3> Spheres(Vector3 a, Vector3 b, float radius)
        {
            int n = Mathf.CeilToInt((b - a).magnitude / (radius * .5f));
            for (int i = 0; i <= n; i++) yield return n == 0 ? a : Vector3.Lerp(a, b, i / (float)n);
        }

        internal bool Touches(Vector3 a, Vector3 b, float radius) =>
            box.Intersects(Around(a, b, radius)) && Spheres(a, b, radius).Any(c => (Closest(c) - c).sqrMagnitude <= radius * radius);

        internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float length = ab.sqrMagnitude;
            return length < 1e-10f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / length);
        }
    }

    sealed class BoxShape : Shape
    {
        readonly Vector3 centre, half;
        readonly Quaternion rotation, inverse;

        internal BoxShape(BoxCollider c)
        {
            Transform t = c.transform;
            rotation = t.rotation;
            inverse = Quaternion.Inverse(rotation);
            centre = t.TransformPoint(c.center);
            Vector3 scale = t.lossyScale;
            half = new Vector3(Math.Abs(c.size.x * scale.x), Math.Abs(c.size.y * scale.y), Math.Abs(c.size.z * scale.z)) * .5f;
            box = new Bounds(centre, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(centre + rotation * new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 l = inverse * (p - centre);
            return centre + rotation * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
        }

        internal override bool Ray(Vector3 origin, Vector3 d, float max, out float t, out Vector3 normal)
        {
            Vector3 o = inverse * (origin - centre), dir = inverse * d;
            float near = 0, far = max;
            int entry = -1;
            t = 0; normal = default;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / dir[i], t2 = (half[i] - o[i]) / dir[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; entry = i; }
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (entry < 0) return false;
            var n = new Vector3();
            n[entry] = -Math.Sign(dir[entry]);
            t = near;
            normal = rotation * n;
            return true;
        }
    }

    sealed class CapsuleShape : Shape
    {
        readonly Vector3 a, b;
        readonly float radius;

        // Scale is not applied: the stage's capsules are unscaled.
        internal CapsuleShape(CapsuleCollider c)
        {
            Vector3 centre = c.transform.position, axis = c.transform.rotation * Vector3.up * Math.Max(0, c.height * .5f - c.radius);
            a = centre - axis;
            b = centre + axis;
            radius = c.radius;
            box = Around(a, b, radius);
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 q = OnSegment(a, b, p), offset = p - q;
            float m = offset.magnitude;
            return m <= radius ? p : q + offset * (radius / m);
        }

        // Sphere tracing: steps along the ray by the distance to the surface until it vanishes.
        internal override bool Ray(Vector3 origin, Vector3 d, float max, out float t, out Vector3 normal)
        {
            t = 0; normal = default;
            if ((Closest(origin) - origin).sqrMagnitude == 0) return false;
            for (int i = 0; i < 64 && t <= max; i++)
            {
                Vector3 p = origin + d * t, q = OnSegment(a, b, p);
                float gap = (p - q).magnitude - radius;
                if (gap < 1e-4f) { normal = (p - q).normalized; return true; }
                t += gap;
            }
            return false;
        }
    }

    sealed class MeshShape : Shape
    {
        readonly Vector3[] corners;

        internal MeshShape(MeshCollider c)
        {
            Vector3[] vertices = c.sharedMesh.vertices;
            corners = c.sharedMesh.triangles.Select(i => c.transform.TransformPoint(vertices[i])).ToArray();
            box = new Bounds(corners.Length > 0 ? corners[0] : c.transform.position, Vector3.zero);
            foreach (Vector3 p in corners) box.Encapsulate(p);
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 best = p;
            float bestDistance = float.MaxValue;
            for (int i = 0; i + 2 < corners.Length; i += 3)
            {
                Vector3 q = OnTriangle(p, corners[i], corners[i + 1], corners[i + 2]);
                if ((q - p).sqrMagnitude < bestDistance) { bestDistance = (q - p).sqrMagnitude; best = q; }
            }
            return best;
        }

        // Triangles are one-sided, as Unity's mesh colliders are to rays: only their front faces
        // (clockwise seen from the front) are hit.
        internal override bool Ray(Vector3 origin, Vector3 d, float max, out float t, out Vector3 normal)
        {
            t = max; normal = default;
            bool found = false;
            for (int i = 0; i + 2 < corners.Length; i += 3)
            {
                Vector3 a = corners[i], e1 = corners[i + 1] - a, e2 = corners[i + 2] - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-9f) continue;
                Vector3 s = origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(d, q) / det, hit = Vector3.Dot(e2, q) / det;
                if (u < 0 || v < 0 || u + v > 1 || hit < 0 || hit > t) continue;
                t = hit;
                normal = Vector3.Cross(e1, e2).normalized;
                found = true;
            }
            return found;
        }

        static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float denominator = 1 / (va + vb + vc);
            return a + ab * (vb * denominator) + ac * (vc * denominator);
        }
    }
}

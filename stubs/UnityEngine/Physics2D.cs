// Engine stand-in: 2D colliders (box, circle, polygon) in world space and Physics2D point queries over them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;

        /// <summary>Does the world point lie inside this collider's shape?</summary>
        public bool OverlapPoint(Vector2 point)
        {
            return isActiveAndEnabled && Contains(transform.InverseTransformPoint(point));
        }
        internal abstract bool Contains(Vector2 local);
        internal abstract Bounds LocalBounds { get; }
        public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalBounds); } }

        /// <summary>A collider added to a sprite takes the sprite's size, as the engine does.</summary>
        internal void FitSprite()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null) Fit(sr.sprite.bounds);
        }
        internal abstract void Fit(Bounds spriteBounds);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool Contains(Vector2 l)
        {
            Vector2 d = l - offset;
            return Math.Abs(d.x) <= size.x / 2 && Math.Abs(d.y) <= size.y / 2;
        }
        internal override Bounds LocalBounds { get { return new Bounds(offset, size); } }
        internal override void Fit(Bounds b) { offset = b.center; size = b.size; }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool Contains(Vector2 l) { return (l - offset).magnitude <= radius; }
        internal override Bounds LocalBounds { get { return new Bounds(offset, Vector2.one * radius * 2); } }
        internal override void Fit(Bounds b) { offset = b.center; radius = Math.Max(b.extents.x, b.extents.y); }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override bool Contains(Vector2 l)
        {
            Vector2 p = l - offset;
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
        internal override Bounds LocalBounds
        {
            get
            {
                Bounds b = new Bounds(points[0] + offset, Vector3.zero);
                foreach (Vector2 p in points) b.Encapsulate(p + offset);
                return b;
            }
        }
        internal override void Fit(Bounds b)
        {
            Vector3 mn = b.min, mx = b.max;
            points = new[] { new Vector2(mn.x, mn.y), new Vector2(mx.x, mn.y), new Vector2(mx.x, mx.y), new Vector2(mn.x, mx.y) };
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Runtime.LiveObjects()
                .Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.GetComponents<Collider2D>())
                .Where(c => c.enabled);
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).Where(c => c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();
        }

        /// <summary>With a zero direction or distance this is a point query; otherwise the segment is sampled every 0.01 units.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // The segment is cut off at 1000 units and hit distances are multiples of the 0.01
            // step. Unity instead casts the ray exactly, and each hit also reports its point and
            // normal.
            float length = direction == Vector2.zero ? 0 : Math.Min(distance, 1000);
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                for (float d = 0; d <= length; d += 0.01f)
                {
                    Vector2 p = origin + dir * d;
                    if (!c.OverlapPoint(p)) continue;
                    hits.Add(new RaycastHit2D { collider = c, distance = d });
                    break;
                }
            }
            return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }
    }
}

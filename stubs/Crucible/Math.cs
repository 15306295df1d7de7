// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Math, a value range and a 2D convex hull that keeps points inside.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Crucible.Math
{
    [Serializable]
    public struct Range
    {
        public float Min;
        public float Max;

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Size
        {
            get { return Max - Min; }
        }
    }

    /// <summary>A convex polygon (vertices in order, either winding).</summary>
    [Serializable]
    public class ConvexHull2d
    {
        public List<Vector2> Vertices = new List<Vector2>();

        public ConvexHull2d()
        {
        }

        /// <summary>True if p is inside the hull or on its edge.</summary>
        public bool Contains(Vector2 p)
        {
            int n = Vertices == null ? 0 : Vertices.Count;
            if (n < 3)
            {
                return false;
            }

            bool anyPositive = false;
            bool anyNegative = false;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = Vertices[i];
                Vector2 b = Vertices[(i + 1) % n];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cross > 1e-6f) anyPositive = true;
                if (cross < -1e-6f) anyNegative = true;
                if (anyPositive && anyNegative)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>p itself if it is inside; else the nearest point on the hull's edges.</summary>
        public Vector2 Constrain(Vector2 p)
        {
            int n = Vertices == null ? 0 : Vertices.Count;
            if (n == 0 || Contains(p))
            {
                return p;
            }
            if (n == 1)
            {
                return Vertices[0];
            }

            Vector2 best = Vertices[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = Vertices[i];
                Vector2 b = Vertices[(i + 1) % n];
                Vector2 q = NearestOnSegment(a, b, p);
                float dx = q.x - p.x;
                float dy = q.y - p.y;
                float d = dx * dx + dy * dy;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = q;
                }
            }
            return best;
        }

        private static Vector2 NearestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            float ex = b.x - a.x;
            float ey = b.y - a.y;
            float lengthSquared = ex * ex + ey * ey;
            if (lengthSquared <= 0)
            {
                return a;
            }
            float t = ((p.x - a.x) * ex + (p.y - a.y) * ey) / lengthSquared;
            t = t < 0 ? 0 : (t > 1 ? 1 : t);
            return new Vector2(a.x + ex * t, a.y + ey * t);
        }
    }
}

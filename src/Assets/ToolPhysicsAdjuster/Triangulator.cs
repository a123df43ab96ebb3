using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.ToolPhysicsAdjuster
{
    // Ear clipping of a simple polygon given in either winding.
    public class Triangulator
    {
        readonly Vector2[] points;

        public Triangulator(Vector2[] points)
        {
            this.points = points;
        }

        // Indices into the points, three a triangle, each clockwise in x and y: a front face to the camera looking along z.
        public int[] Triangulate()
        {
            var indices = new List<int>();
            var left = Enumerable.Range(0, points.Length).ToList();
            var doubleArea = left.Sum(i => Cross(Vector2.zero, points[i], points[(i + 1) % points.Length]));
            if (doubleArea < 0) left.Reverse();
            while (left.Count > 2)
            {
                var count = left.Count;
                var ear = Enumerable.Range(0, count).FirstOrDefault(i => IsEar(left, i));
                indices.AddRange(new[] {left[(ear + 1) % count], left[ear], left[(ear + count - 1) % count]});
                left.RemoveAt(ear);
            }
            return indices.ToArray();
        }

        // A convex corner of the counter-clockwise outline whose triangle holds no other corner.
        bool IsEar(List<int> left, int i)
        {
            var count = left.Count;
            Vector2 a = points[left[(i + count - 1) % count]], b = points[left[i]], c = points[left[(i + 1) % count]];
            if (Cross(a, b, c) <= 0) return false;
            return left.Select(k => points[k]).All(p => p.Equals(a) || p.Equals(b) || p.Equals(c) || Cross(a, b, p) < 0 || Cross(b, c, p) < 0 || Cross(c, a, p) < 0);
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }
    }
}

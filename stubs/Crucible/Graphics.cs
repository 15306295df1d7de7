// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Graphics.Drawing, simple immediate drawing through the engine's GL (which draws nothing here).
using System.Collections.Generic;
using Crucible.Collections;
using UnityEngine;

namespace Crucible.Graphics
{
    public static class Drawing
    {
        private static Material simpleMaterial;
        private static Vector2 pen;

        /// <summary>Sets up a plain coloured, alpha-blended material for the next draws.</summary>
        public static void UseSimpleMaterial()
        {
            if (simpleMaterial == null)
            {
                simpleMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
                    "SubShader { Pass { Blend SrcAlpha OneMinusSrcAlpha ZWrite Off Cull Off Fog { Mode Off } " +
                    "BindChannels { Bind \"vertex\", vertex Bind \"color\", color }} } }");
            }
            simpleMaterial.SetPass(0);
        }

        public static void SetColor(Color color)
        {
            GL.Color(color);
        }

        public static void FillRect(Rect r)
        {
            GL.Begin(GL.QUADS);
            GL.Vertex3(r.xMin, r.yMin, 0);
            GL.Vertex3(r.xMax, r.yMin, 0);
            GL.Vertex3(r.xMax, r.yMax, 0);
            GL.Vertex3(r.xMin, r.yMax, 0);
            GL.End();
        }

        /// <summary>Lines through the points in order.</summary>
        public static void DrawLineStrip(IEnumerable<Vector2> points)
        {
            GL.Begin(GL.LINES);
            bool first = true;
            Vector2 last = Vector2.zero;
            foreach (var p in points)
            {
                if (!first)
                {
                    GL.Vertex3(last.x, last.y, 0);
                    GL.Vertex3(p.x, p.y, 0);
                }
                last = p;
                first = false;
            }
            GL.End();
        }

        public static void DrawTriangleStrip(IEnumerable<Vector2> points)
        {
            GL.Begin(GL.TRIANGLE_STRIP);
            foreach (var p in points)
            {
                GL.Vertex3(p.x, p.y, 0);
            }
            GL.End();
        }

        public static void MoveTo(float x, float y)
        {
            pen = new Vector2(x, y);
        }

        /// <summary>A line from the pen to (x, y); the pen moves there.</summary>
        public static void LineTo(float x, float y)
        {
            GL.Begin(GL.LINES);
            GL.Vertex3(pen.x, pen.y, 0);
            GL.Vertex3(x, y, 0);
            GL.End();
            pen = new Vector2(x, y);
        }

        public static void DrawLines(IEnumerable<Pair<Vector3>> lines)
        {
            GL.Begin(GL.LINES);
            foreach (var line in lines)
            {
                GL.Vertex3(line.First.x, line.First.y, line.First.z);
                GL.Vertex3(line.Second.x, line.Second.y, line.Second.z);
            }
            GL.End();
        }
    }
}

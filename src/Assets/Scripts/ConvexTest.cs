/*
 * Visual test for ConvexHull2d. Each frame it clamps the mouse position into Bounds. OnGUI draws
 * the hull's edges in red with GL lines. While the left button is held it also draws a 2-unit
 * square at the clamped point, green when Bounds reports it inside.
 */
using System;
using Crucible.Math;
using Crucible.UI;
using UnityEngine;

public class ConvexTest : MonoBehaviour
{
    public ConvexHull2d Bounds;

    private Vector2 cursor;
    private bool drawCursor;
    private static Material lineMaterial;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        var p = UserInterface.GetMousePosition();

        this.cursor = p;
        // The drawn point is always the constrained one, so with the mouse outside the square
        // shows where Constrain moves it.
        cursor = Bounds.Constrain(cursor);

        if (Input.GetMouseButton(0))
        {
            this.drawCursor = true;
            Screen.showCursor = false;
        }
        else
        {
            this.drawCursor = false;
            Screen.showCursor = true;
        }
    }

    private void OnGUI()
    {
        CreateLineMaterial();
        lineMaterial.SetPass(0);

        GL.Begin(GL.LINES);
        GL.Color(Color.red);

        for (int i = 0; i < Bounds.Vertices.Count; i++)
        {
            Vector2 a = Bounds.Vertices[i];
            // Modulo wraps the last vertex back to the first and closes the outline; with 4
            // vertices, i = 3 pairs vertex 3 with vertex 0.
            Vector2 b = Bounds.Vertices[(i + 1) % Bounds.Vertices.Count];

            GL.Vertex3(a.x, a.y, 0);
            GL.Vertex3(b.x, b.y, 0);
        }

        GL.End();

        if (drawCursor)
        {
            GL.Begin(GL.QUADS);
            GL.Color(Bounds.Contains(this.cursor) ? Color.green : Color.white);

            float r = 1;

            GL.Vertex3(cursor.x - r, cursor.y + r, 0);
            GL.Vertex3(cursor.x + r, cursor.y + r, 0);
            GL.Vertex3(cursor.x + r, cursor.y - r, 0);
            GL.Vertex3(cursor.x - r, cursor.y - r, 0);

            GL.End();
        }
    }

	private static void CreateLineMaterial()
	{
		// The material is built only once and kept in a static field; HideAndDontSave keeps it and
		// its shader out of the hierarchy and out of saved scenes.
		if( !lineMaterial )
		{
			// Unity has a built-in shader that is useful for drawing
			// simple colored things.
            lineMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
                "SubShader { Pass { " +
                "    Blend SrcAlpha OneMinusSrcAlpha " +
                "    ZWrite Off Cull Off Fog { Mode Off } " +
                "    BindChannels {" +
                "      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}
}

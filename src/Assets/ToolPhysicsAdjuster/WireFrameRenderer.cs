/*
 * Each render, mat's first pass draws every edge of the mesh in world space as pairs of GL line
 * vertices.
 */
using UnityEngine;

namespace Assets.ToolPhysicsAdjuster
{
    // Draws the edges of its object's mesh triangles as lines while enabled.
    public class WireFrameRenderer : MonoBehaviour
    {
        public Material mat;

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        void OnRenderObject()
        {
            var mesh = GetComponent<MeshFilter>().mesh;
            var vertices = mesh.vertices;
            var triangles = mesh.triangles;
            mat.SetPass(0);
            GL.Begin(GL.LINES);
            for (var i = 0; i < triangles.Length; i++)
            {
                GL.Vertex(transform.TransformPoint(vertices[triangles[i]]));
                // i - i % 3 is where i's triangle starts and (i + 1) % 3 is its next corner, so
                // index 5 pairs with index 3, closing the triangle 3, 4, 5.
                GL.Vertex(transform.TransformPoint(vertices[triangles[i - i % 3 + (i + 1) % 3]]));
            }
            GL.End();
        }
    }
}

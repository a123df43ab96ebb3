// A plain stand-in for the Unity engine's rendering types: it keeps meshes, materials, textures and the camera,
// and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; }
        public Texture mainTexture { get; set; }

        public void SetTexture(string name, Texture texture)
        {
            // Other texture names are ignored here, while Unity sets the named property.
            if (name == "_MainTex") mainTexture = texture;
        }

        public bool SetPass(int pass) => true;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                // Only the image's size is kept, not its pixels, and any format System.Drawing
                // reads is accepted, where Unity's LoadImage fills the texture from PNG or JPG
                // data.
                using (var image = Image.FromStream(new MemoryStream(data)))
                {
                    width = image.Width;
                    height = image.Height;
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    public class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0];

        public Vector3[] vertices
        {
            get => meshVertices;
            set
            {
                meshVertices = value;
                RecalculateBounds();
            }
        }

        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; private set; }

        // The stand-in lights nothing, so it keeps no normals.
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            bounds = vertices.Length == 0 ? new Bounds() : new Bounds
            {
                min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z)),
                max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z))
            };
        }

        // A prism standing on y, as the primitives' meshes: a cube has 4 sides, a cylinder more.
        internal static Mesh Prism(int sides, float radius, float halfHeight, float startDegrees)
        {
            var corners = new List<Vector3>();
            var indices = new List<int>();
            for (var i = 0; i < sides; i++)
            {
                var angle = (startDegrees + 360.0 * i / sides) * Math.PI / 180;
                var x = radius * (float)Math.Cos(angle);
                var z = radius * (float)Math.Sin(angle);
                corners.Add(new Vector3(x, -halfHeight, z));
                corners.Add(new Vector3(x, halfHeight, z));
                int bottom = 2 * i, next = 2 * ((i + 1) % sides);
                indices.AddRange(new[] {bottom, bottom + 1, next, next, bottom + 1, next + 1});
                if (i >= 2) indices.AddRange(new[] {0, bottom - 2, bottom, 1, bottom + 1, bottom - 1});
            }
            return new Mesh {vertices = corners.ToArray(), triangles = indices.ToArray()};
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The getter returns the stored material itself, where Unity's Renderer.material gives the
        /// renderer its own copy.
        /// </summary>
        public Material material { get; set; } = new Material {name = "Default-Material"};
    }

    public class MeshRenderer : Renderer
    {
    }

    // Immediate drawing: the stand-in draws nothing.
    public static class GL
    {
        public const int LINES = 1;

        public static void Begin(int mode)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void End()
        {
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(camera => camera.tag == "MainCamera" && camera.enabled);

        // A perspective camera with a vertical field of view of 60 degrees over the whole screen.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var tan = (float)Math.Tan(Math.PI / 6);
            var direction = new Vector3((position.x / Screen.width * 2 - 1) * tan * Screen.width / Screen.height, (position.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }
}

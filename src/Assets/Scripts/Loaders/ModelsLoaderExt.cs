using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Loaders
{
    public static class ModelsLoaderExt
    {
        // A Wavefront OBJ file as an object with its mesh, or null when the file can't be read or holds no face.
        // Each corner of a face is a vertex of its own; a face of more than three corners is a fan.
        public static GameObject Load(string path)
        {
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int>();
            try
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    if (parts[0] == "v") positions.Add(new Vector3(ParseFloat(parts[1]), ParseFloat(parts[2]), ParseFloat(parts[3])));
                    if (parts[0] == "vt") uvs.Add(new Vector2(ParseFloat(parts[1]), ParseFloat(parts[2])));
                    if (parts[0] != "f") continue;
                    var first = vertices.Count;
                    foreach (var corner in parts.Skip(1).Select(c => c.Split('/')))
                    {
                        vertices.Add(positions[Index(corner[0], positions.Count)]);
                        uv.Add(corner.Length > 1 && corner[1] != "" ? uvs[Index(corner[1], uvs.Count)] : Vector2.zero);
                    }
                    for (var i = first + 2; i < vertices.Count; i++) triangles.AddRange(new[] {first, i - 1, i});
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return null;
            }
            if (triangles.Count == 0) return null;

            var mesh = new Mesh {vertices = vertices.ToArray(), triangles = triangles.ToArray(), uv = uv.ToArray()};
            mesh.RecalculateNormals();
            var go = new GameObject(Path.GetFileNameWithoutExtension(path));
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // OBJ counts from 1, and a negative index counts back from the last one read.
        static int Index(string text, int count)
        {
            var index = int.Parse(text, CultureInfo.InvariantCulture);
            return index < 0 ? count + index : index - 1;
        }

        static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}

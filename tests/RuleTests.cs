/*
 * Checks the example below its GUI: Start runs the built PhysicsAdjusterExample.exe under mono
 * with a model path and a single show command, and the other tests call the XML shape parser, the
 * triangulator and the OBJ loader directly. Cube and Write are shared with JobTests, which opens
 * its models through them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Assets.Scripts;
using Assets.Scripts.Loaders;
using Assets.ToolPhysicsAdjuster;
using BelnoFen.SpaceRPG.Common.Xml.Parsers;
using BelnoFen.SpaceRPG.Common.Xml.XmlDataObjects.XmlPrimitives;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    /// <summary>
    /// A cube with corners at ±0.5 and six quad faces given by 1-based vertex indices; its
    /// corner-to-corner length, √3 ≈ 1.732051, is the model radius the tests expect.
    /// </summary>
    internal const string Cube = "v -0.5 -0.5 -0.5\nv 0.5 -0.5 -0.5\nv 0.5 0.5 -0.5\nv -0.5 0.5 -0.5\nv -0.5 -0.5 0.5\nv 0.5 -0.5 0.5\nv 0.5 0.5 0.5\nv -0.5 0.5 0.5\n"
                                 + "f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n";

    internal static string Write(string name, string text)
    {
        // A later Write with the same name overwrites the earlier file in the temp folder.
        var path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(path, text);
        return path;
    }

    static string Start(string path)
    {
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhysicsAdjusterExample.exe");
        var start = new ProcessStartInfo("mono", $"\"{exe}\" \"{path}\"") {RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false};
        using (var process = Process.Start(start))
        {
            process.StandardInput.WriteLine("show");
            // Closing input after the single show command gives the program end of input, so its
            // loop can end and ReadToEnd can return.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void StartOpensTheModelNamedOnTheCommandLine()
    {
        var output = Start(Write("cube.obj", Cube));
        Assert.Contains("Warning: Model radius: 1.732051", output);
        Assert.Contains("Button (200, 40, 100, 20) Texture", output);
        Assert.Contains("CurrentLoadedModel at (0.00, 0.00, 0.00) rotation (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) material Opaque", output);

        // A vertex with no face does not load: an error is printed and no model object appears.
        output = Start(Write("empty.obj", "# no face\nv 0 0 0\n"));
        Assert.Contains("Error: Can't load model", output);
        Assert.DoesNotContain("CurrentLoadedModel", output);
    }

    [Fact]
    public void ParserReadsEachShapeType()
    {
        var box = (XmlPhysicsShapeBox)XmlPhysicsParser.ParseShape(XElement.Parse("<shape><type>box</type><offset>1.5;-2</offset><angle>30</angle><size>0.4;0.3</size></shape>"));
        Assert.Equal(new float?[] {1.5f, -2, 0.4f, 0.3f, 30}, new[] {box.Offset.X, box.Offset.Y, box.Size.X, box.Size.Y, box.Angle});
        var circle = (XmlPhysicsShapeCircle)XmlPhysicsParser.ParseShape(XElement.Parse("<shape><type>circle</type><offset>0;0</offset><angle>0</angle><radius>0.25</radius></shape>"));
        Assert.Equal(0.25f, circle.Radius);
        var polygon = (XmlPhysicsShapePolygon)XmlPhysicsParser.ParseShape(XElement.Parse("<shape><type>polygon</type><offset>0;0</offset><angle>0</angle><points>-1;0\n 1;0 0;2</points></shape>"));
        Assert.Equal(new float?[] {-1, 0, 1, 0, 0, 2}, polygon.Points.SelectMany(p => new[] {p.X, p.Y}));

        // An unknown type throws a FormatException whose message names the type.
        var error = Assert.Throws<FormatException>(() => XmlPhysicsParser.ParseShape(XElement.Parse("<shape><type>edge</type></shape>")));
        Assert.Contains("edge", error.Message);
    }

    [Fact]
    public void TriangulatorCutsAConcavePolygonInEitherWinding()
    {
        // A 2×2 square whose top edge is notched down to (1, 1): its area is 4 minus the notch's
        // 1, so 3, and it needs three triangles.
        var notched = new[] {new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(1, 1), new Vector2(0, 2)};
        foreach (var points in new[] {notched, notched.Reverse().ToArray()})
        {
            var indices = new Triangulator(points).Triangulate();
            var areas = Enumerable.Range(0, indices.Length / 3).Select(t =>
            {
                Vector2 a = points[indices[3 * t]], b = points[indices[3 * t + 1]], c = points[indices[3 * t + 2]];
                // Half the cross product of ab and ac, the signed area, which is negative for a
                // clockwise triangle.
                return ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2;
            }).ToArray();
            Assert.Equal(3, areas.Length);
            // Both the given order and its reverse give clockwise triangles, so the output's
            // winding does not follow the input's.
            Assert.All(areas, area => Assert.True(area < 0));
            Assert.Equal(-3, areas.Sum(), 4);
        }
    }

    [Fact]
    public void ObjReaderFansFacesAndReadsEachCornerForm()
    {
        // Example: the quad 1 2 3 4 fans into triangles 0 1 2 and 0 2 3, and -4//1 -3//1 -2//1
        // counts back from the four vertices to vertices 1, 2 and 3.
        var path = Write("forms.obj", "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nvt 1 1\nvn 0 0 1\ng part\nf 1/1/1 2/1/1 3/2/1 4/2/1\nf -4//1 -3//1 -2//1\n");
        var mesh = ModelsLoaderExt.Load(path).GetComponent<MeshFilter>().mesh;
        Assert.Equal(new[] {0, 1, 2, 0, 2, 3, 4, 5, 6}, mesh.triangles);
        // Each face corner becomes its own vertex, 4 + 3 = 7; the quad's corners take texture y 0,
        // 0, 1, 1, and corners without a texture index get 0.
        Assert.Equal(new[] {0f, 0, 1, 1, 0, 0, 0}, mesh.uv.Select(uv => uv.y));
        Assert.Equal(new[] {0f, 1, 1, 0, 0, 1, 1}, mesh.vertices.Select(v => v.x));
    }
}

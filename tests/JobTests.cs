/*
 * Drives the example's GUI code the way a user would: Program.Run reads one command per line
 * (clicks, keys, typed text, show), and Capture collects what it prints, which the tests search
 * for warnings, errors and widget lines. File-dialog results are fed in by calling GUILoader's
 * private handlers through reflection, and its private descrPhys and pivot fields are read the
 * same way. The constructor builds a new scene and opens the cube before each test, so every test
 * starts from the same state. Shapes are placed and clicked in plane units, which At turns into
 * screen pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.ToolPhysicsAdjuster;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Each job driven through the example's input loop, in a new scene with a unit cube open.
public class JobTests
{
    /// <summary>
    /// The box sits at (1, 0) and the circle at (-1, 0), so clicks at At(1, 0) and At(-1, 0) land
    /// on one each; ApplyBuildsTheShapesOfTheDescription turns the box's angle to 30 by replacing
    /// its text.
    /// </summary>
    const string Box = "<shape><type>box</type><offset>1;0</offset><angle>0</angle><size>0.4;0.3</size></shape>";
    const string Circle = "<shape><type>circle</type><offset>-1;0</offset><angle>0</angle><radius>0.25</radius></shape>";
    readonly string opened;

    /// <summary>
    /// xUnit makes a new instance for every test, so each one gets a scene from BuildScene and a
    /// freshly opened cube.
    /// </summary>
    public JobTests()
    {
        Program.BuildScene();
        opened = Call("onModelChosen", RuleTests.Write("cube.obj", RuleTests.Cube));
    }

    /// <summary>
    /// Takes the first GUILoader found, so the scene must hold at least one; indexing an empty
    /// array throws.
    /// </summary>
    static GUILoader Loader => Object.FindObjectsOfType<GUILoader>()[0];
    /// <summary>
    /// The names must match GUILoader's private fields; if none matches, GetField gives null and
    /// the GetValue call throws.
    /// </summary>
    static string Description => (string)typeof(GUILoader).GetField("descrPhys", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Loader);
    static Transform Pivot => (Transform)typeof(GUILoader).GetField("pivot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Loader);

    // What a file dialog's OK calls.
    static string Call(string method, string path)
    {
        return Capture(() => typeof(GUILoader).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Loader, new object[] {path}));
    }

    static string Run(params string[] lines)
    {
        return Capture(() => Program.Run(new StringReader(string.Join("\n", lines))));
    }

    static string Capture(Action action)
    {
        var output = new StringWriter();
        // Console.Out is left pointing at this writer after the action, and the next Capture
        // replaces it; the returned text holds only what was written during this call.
        Console.SetOut(output);
        action();
        return output.ToString();
    }

    // Where a point of the plane z = 0 shows on the screen: the camera stands 3 back and 0.75 left of the cube.
    static string At(double x, double y)
    {
        // Example: At(1, 0) is 640 + 1.75 × 230.94 ≈ 1044 across and 400 down, giving "1044 400";
        // At(0, 0) gives "813 400".
        return $"{640 + (x + 0.75) * 230.94:F0} {400 - y * 230.94:F0}";
    }

    static string Png()
    {
        // A 4×2 PNG in the temp folder; the stub's LoadImage keeps its size, which the show output
        // reports as texture 4x2.
        var path = Path.Combine(Path.GetTempPath(), "texture.png");
        using (var bitmap = new Bitmap(4, 2)) bitmap.Save(path, ImageFormat.Png);
        return path;
    }

    static double[] Numbers(string text)
    {
        // Only numbers with a decimal point match, so plain integers in the text are skipped; a
        // leading minus is kept.
        return Regex.Matches(text, @"-?\d+\.\d+").Cast<Match>().Select(m => double.Parse(m.Value)).ToArray();
    }

    static string Of(string name)
    {
        var o = GameObject.Find(name);
        // Position, Euler angles, scale and material name joined in one string, so a shape's
        // placement and selection state are checked by one comparison.
        return $"{o.transform.position} {o.transform.eulerAngles} {o.transform.localScale} {o.GetComponent<Renderer>().material.name}";
    }

    [Fact]
    public void OpenModelStandsTheCameraBackByItsSize()
    {
        Assert.Contains("Warning: Model radius: 1.732051", opened);
        // Replacing 0.5 with 1 also turns each -0.5 into -1, which doubles the cube and its
        // reported radius from 1.732051 to 3.464102.
        Assert.Contains("Warning: Model radius: 3.464102", Call("onModelChosen", RuleTests.Write("big.obj", RuleTests.Cube.Replace("0.5", "1"))));
        // The camera then stands at z = -(3.464102)², which is -12, the same square of the scale
        // that CameraZoomsTurnsAndCenters checks.
        Assert.Equal(-12, Camera.main.transform.position.z, 3);
    }

    [Fact]
    public void TextureGoesOnTheOpaqueMaterial()
    {
        Run("click 100 80");
        Call("onTextureChosen", Png());
        Assert.Contains("CurrentLoadedModel at (0.00, 0.00, 0.00) rotation (0.00, 0.00, 0.00) scale (1.00, 1.00, 1.00) material Opaque texture 4x2", Run("show"));
    }

    [Fact]
    public void DisplayModeSwitchesTheMaterialKeepingItsColour()
    {
        Run("show");
        var model = GameObject.Find("CurrentLoadedModel");
        // A red colour is set on the current material so the switch can be checked to carry it
        // over; this works because the stub's Renderer.material returns the stored object itself.
        model.GetComponent<Renderer>().material.color = new UnityEngine.Color {r = 1, a = 1};
        Run("click 170 80");
        Assert.Equal("Wireframe", model.GetComponent<Renderer>().material.name);
        Assert.Equal(1, model.GetComponent<Renderer>().material.color.r);
        Assert.True(model.GetComponent<WireFrameRenderer>().enabled);
        Run("click 100 80");
        Assert.Equal("Transparent", model.GetComponent<Renderer>().material.name);
        Assert.False(model.GetComponent<WireFrameRenderer>().enabled);
    }

    [Fact]
    public void ApplyBuildsTheShapesOfTheDescription()
    {
        Run("click 100 300", "type " + Box.Replace("<angle>0", "<angle>30") + Circle, "click 250 80");
        // The box's size 0.4;0.3 becomes its x and y scale with a depth of 0.1, and its 30-degree
        // angle becomes a turn about z.
        Assert.Equal("(1.00, 0.00, 0.00) (0.00, 0.00, 30.00) (0.40, 0.30, 0.10) GreenLit", Of("box"));
        // The circle of radius 0.25 is built as a cylinder 0.5 across in x and z, thin in y, and
        // turned 90 degrees about x so its flat ends face along z.
        Assert.Equal("(-1.00, 0.00, 0.00) (90.00, 0.00, 0.00) (0.50, 0.10, 0.50) GreenLit", Of("cylinder"));
        Assert.All(new[] {"box", "cylinder"}, name => Assert.Equal("tempobj", GameObject.Find(name).tag));
        // The description is written back as indented XML with the platform's line breaks, not as
        // the single line that was typed.
        Assert.StartsWith("<shape>" + Environment.NewLine + "    <type>box</type>", Description);
    }

    [Fact]
    public void ShapeButtonsAddTheirDefaultShapes()
    {
        Run("click 340 30", "click 390 30", "click 430 30");
        // The three buttons add one shape each, in click order; the circle's object is named
        // cylinder while its description type stays circle.
        Assert.Equal(new[] {"box", "cylinder", "polygon"}, GameObject.FindGameObjectsWithTag("tempobj").Select(o => o.name));
        Assert.Equal(new[] {"box", "circle", "polygon"}, Regex.Matches(Description, "<type>(.*)</type>").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Equal(6, GameObject.Find("polygon").GetComponent<MeshFilter>().mesh.triangles.Length);
    }

    [Fact]
    public void ClickSelectsAShape()
    {
        Run("click 100 300", "type " + Box + Circle, "click 250 80", "click " + At(1, 0));
        Assert.EndsWith("Selected", Of("box"));
        // Selecting the cylinder gives the box back its GreenLit material, and the panel then
        // labels the circle's fields Angle and Radius.
        var output = Run("click " + At(-1, 0), "show");
        Assert.EndsWith("GreenLit", Of("box"));
        Assert.EndsWith("Selected", Of("cylinder"));
        Assert.Contains("Label (325, 55, 80, 20) Angle", output);
        Assert.Contains("Label (325, 80, 80, 20) Radius", output);
    }

    [Fact]
    public void SliderAdjustsTheSelectedShape()
    {
        // Control is held through the press and release at 430 95; only the box's x size changes,
        // to 1.15, and the description follows.
        Run("click 340 30", "click " + At(0, 0), "keydown LeftControl", "mousedown 0 430 95", "mouseup 0 430 95", "keyup LeftControl");
        Assert.Equal("(0.00, 0.00, 0.00) (0.00, 0.00, 0.00) (1.15, 0.30, 0.10) Selected", Of("box"));
        Assert.Contains("<size>1.150;0.300</size>", Description);
    }

    [Fact]
    public void MiddleDragMovesTheSelectedShape()
    {
        // A middle-button drag from the box's place, "813 400", to 913 300 moves the box by 0.15
        // in x and y, in both the scene and the description.
        Run("click 340 30", "click " + At(0, 0), "keydown LeftControl", "mousedown 2 " + At(0, 0), "mousemove 913 300", "mouseup 2 913 300", "keyup LeftControl");
        Assert.StartsWith("(0.15, 0.15, 0.00)", Of("box"));
        Assert.Contains("<offset>0.150;0.150</offset>", Description);
    }

    [Fact]
    public void XDeletesTheSelectedShape()
    {
        // The delete at 480 30 comes before anything is selected, so both shapes remain.
        Run("click 100 300", "type " + Box + Circle, "click 250 80", "click 480 30");
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("tempobj").Length);
        Run("click " + At(1, 0), "click 480 30");
        Assert.Null(GameObject.Find("box"));
        Assert.DoesNotContain("box", Description);
        // Applying the description again after a deletion must print no exception and rebuild only
        // the cylinder.
        Assert.DoesNotContain("Exception", Run("click 250 80"));
        Assert.Equal("cylinder", GameObject.FindGameObjectsWithTag("tempobj").Single().name);
    }

    [Fact]
    public void CameraZoomsTurnsAndCenters()
    {
        Run("wheel -2");
        // Example: one wheel step of -2 raises the scale from the radius 1.732051 to 1.832051, and
        // the camera's z is minus its square, about -3.3564; the button at 615 35 then adds 0.075,
        // putting z near -3.6368.
        var scale = 1.732051 + 0.1;
        Assert.Equal(-scale * scale, Camera.main.transform.position.z, 3);
        Run("mousedown 0 615 35", "mouseup 0 615 35");
        scale += 0.075;
        Assert.Equal(-scale * scale, Camera.main.transform.position.z, 3);
        Run("mousemove 640 400", "mousedown 1 640 400", "mousemove 650 400", "mouseup 1 650 400", "show");
        // After a right drag of 10 pixels the yaw equals half the squared scale, about 1.8184
        // degrees; the button at 690 35 then turns it back to 0.
        Assert.Equal(scale * scale / 2, Camera.main.transform.eulerAngles.y, 3);
        Run("click 690 35");
        Assert.Equal(0, Camera.main.transform.eulerAngles.y);
    }

    [Fact]
    public void PivotMovesByItsFieldAndHandles()
    {
        // Dragging the shown pivot's handle 100 pixels to the right moves it 0.025 in x, which the
        // pivot field then shows.
        Run("click 690 15", "mousemove 1159 400", "mousedown 0 1159 400", "mousemove 1259 400", "mouseup 0 1259 400");
        Assert.Contains("TextField (720, 5, 190, 20) 0.025;0.000;0.000", Run("show"));
        // Values typed as x;y;z into the field at 800 15 are applied by the button at 870 35; a
        // second click at 690 15 hides the pivot.
        Run("click 800 15", "type 1;0.5;-2", "click 870 35");
        Assert.Equal("(1.00, 0.50, -2.00)", Pivot.position.ToString());
        Run("click 690 15");
        Assert.False(Pivot.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TurretStandsAtThePivotAndTurns()
    {
        Run("click 690 15", "click 800 15", "type 1;0.5;0", "click 870 35");
        Call("onTurretChosen", RuleTests.Write("cube.obj", RuleTests.Cube));
        Call("onTurretTextureChosen", Png());
        // With Control and Shift held, the press at 1040 15 turns the turret 9 degrees about z,
        // while the field beside it shows -9.
        var output = Run("keydown LeftControl", "keydown LeftShift", "mousedown 0 1040 15", "mouseup 0 1040 15", "keyup LeftControl", "keyup LeftShift", "show");
        Assert.Contains("TurretModel at (1.00, 0.50, 0.00) rotation (0.00, 0.00, 9.00) scale (1.00, 1.00, 1.00) material Turret texture 4x2", output);
        Assert.Contains("TextField (980, 25, 75, 20) -9", output);
    }

    [Fact]
    public void PolygonDrawingCopiesThePoints()
    {
        // Key P starts drawing, each click adds the point under the mouse, and the second P puts
        // the points on the clipboard.
        var output = Run("key P", "mousemove " + At(1, 0.5), "click " + At(1, 0.5), "mousemove " + At(-1, 0), "click " + At(-1, 0), "show");
        Assert.Contains("TextField (850, 735, 420, 25)", output);
        Run("key P");
        // Rounded to two places because At rounds to whole pixels, so the points read back are
        // close to, not equal to, the ones aimed at.
        Assert.Equal(new[] {1, 0.5, -1, 0}, Numbers(GUIUtility.systemCopyBuffer).Select(n => Math.Round(n, 2)));
    }

    [Fact]
    public void KeyOTogglesTheCollisionPlane()
    {
        Run("key O");
        Assert.True(GameObject.Find("TestCollisionPlane").GetComponent<Renderer>().enabled);
        Run("key O");
        Assert.False(GameObject.Find("TestCollisionPlane").GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void MouseCoordinatesFollowTheMouse()
    {
        var field = Run("mousemove " + At(1, -0.5), "show").Split('\n').Single(line => line.StartsWith("TextField (1150, 765, 120, 25)"));
        Assert.Equal(new[] {1, -0.5}, Numbers(field).Select(n => Math.Round(n, 2)));
    }

    [Fact]
    public void MistakesAreReportedAndChangeNothing()
    {
        Run("click 340 30");
        var output = Run("click 100 300", "type <shape>", "click 250 80");
        Assert.Contains("Error: Wrong format", output);
        Assert.Single(GameObject.FindGameObjectsWithTag("tempobj"));

        // Two values instead of three, and three non-numbers, each give their own error and leave
        // the pivot at the origin.
        output = Run("click 690 15", "click 800 15", "type 1;2", "click 870 35", "click 800 15", "type a;b;c", "click 870 35");
        Assert.Contains("Error: Cannot split!2", output);
        Assert.Contains("Error: Cannot parse!", output);
        Assert.Equal(Vector3.zero, Pivot.position);

        Assert.Contains("Error: Can't load turret", Call("onTurretChosen", RuleTests.Write("turret.obj", "not a model")));
        Assert.Null(GameObject.Find("TurretModel"));
    }
}

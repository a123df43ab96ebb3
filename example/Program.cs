// The start of the tool: the shortest program that does the engine's part. It builds the scene that the editor holds,
// then runs one frame for each line of standard input, as README.md tells.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.ToolPhysicsAdjuster;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Behaviours whose Start has been sent; HashSet.Add is true only the first time, and that
    /// keeps Start to once per behaviour.
    /// </summary>
    static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    [STAThread]
    public static void Main()
    {
        BuildScene();
        Run(Console.In);
    }

    // An empty scene with what the editor holds, GUILoader's fields filled as its inspector does; then Start.
    public static void BuildScene()
    {
        // Passing true also removes inactive objects, so a second BuildScene starts from nothing.
        foreach (var go in Object.FindObjectsOfType<GameObject>(true)) Object.DestroyImmediate(go);
        started.Clear();
        GUIUtility.systemCopyBuffer = null;

        new GameObject("Main Camera") {tag = "MainCamera"}.AddComponent<Camera>();
        new GameObject("Directional light");

        var plane = GameObject.CreatePrimitive(PrimitiveType.Cube);
        plane.name = "TestCollisionPlane";
        plane.layer = 8;
        // A slab 100000 by 100000 but 0.0001 thick in z; with its renderer off, Show lists it as
        // hidden.
        plane.transform.localScale = new Vector3(100000, 100000, 0.0001f);
        plane.GetComponent<Renderer>().enabled = false;

        var pivot = new GameObject("Pivot");
        pivot.AddComponent<PivotBehavior>();
        foreach (var axis in new[] {"XAxis", "YAxis", "ZAxis"})
        {
            var handle = GameObject.CreatePrimitive(PrimitiveType.Cube);
            handle.name = axis;
            handle.transform.parent = pivot.transform;
        }
        // Inactive, so FindObjectsOfType and Show skip the template and its children, and its
        // PivotBehavior gets no Start or Update.
        pivot.SetActive(false);

        var loader = new GameObject("GUI").AddComponent<GUILoader>();
        // Layer 8 gives the mask 1 << 8 = 256, which selects the plane's layer alone.
        loader.layerMask = 1 << plane.layer;
        loader.PivotPrefab = pivot.transform;
        loader.GreenLitMaterial = new Material {name = "GreenLit"};
        loader.ModelMaterialOpaque = new Material {name = "Opaque"};
        loader.ModelMaterialTransparent = new Material {name = "Transparent"};
        loader.ModelMaterialWireframe = new Material {name = "Wireframe"};
        loader.SelectedMaterial = new Material {name = "Selected"};
        loader.TurretMaterial = new Material {name = "Turret"};
        Behaviours();
    }

    public static void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            try
            {
                Step(line);
            }
            catch (Exception e)
            {
                // An unparsable number, a missing word or an unknown key name prints only its
                // message; the next line still runs.
                Console.WriteLine(e.Message);
            }
        }
    }

    static void Step(string line)
    {
        var words = line.Split(' ');
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        // Commands give y from the top of the screen, while Input.mousePosition counts from the
        // bottom: mousemove 100 50 sets (100, 750) on the 800-pixel screen.
        Action<int> moveMouse = i => Input.mousePosition = new Vector3(number(i), Screen.height - number(i + 1));
        switch (words[0])
        {
            case "mousemove":
                moveMouse(1);
                break;
            case "mousedown":
                moveMouse(2);
                Input.Press((int)number(1));
                break;
            case "mouseup":
                moveMouse(2);
                Input.Release((int)number(1));
                break;
            case "click":
                // Each nested Step runs its own frame, press and then release; the return keeps a
                // third frame from running.
                Step($"mousedown 0 {words[1]} {words[2]}");
                Step($"mouseup 0 {words[1]} {words[2]}");
                return;
            case "wheel":
                // wheel 1 gives 0.1 to GetAxis for this frame only, because EndFrame sets it back
                // to 0.
                Input.scrollWheel = number(1) / 10;
                break;
            case "keydown":
                Input.Press(Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "keyup":
                Input.Release(Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "key":
                Step("keydown " + words[1]);
                Step("keyup " + words[1]);
                return;
            case "type":
                // Everything after the five characters of "type ", spaces included, becomes the
                // focused field's new content.
                GUI.typed = line.Substring(5);
                break;
            case "show":
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                return;
        }

        Send("Update");
        Send("OnRenderObject");
        // Cleared just before OnGUI, so after the frame drawn holds only this frame's controls,
        // which is what show prints.
        GUI.drawn.Clear();
        Send("OnGUI");
        // Runs after every message, so a press or release made above is seen as down or up by
        // exactly one frame's Update and OnGUI.
        Input.EndFrame();
        GUI.typed = null;
        if (words[0] == "show") Show();
    }

    // The enabled behaviours of the active objects, each started before its first frame.
    static MonoBehaviour[] Behaviours()
    {
        var behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(behaviour => behaviour.enabled).ToArray();
        foreach (var behaviour in behaviours.Where(started.Add)) Send(behaviour, "Start");
        return behaviours;
    }

    static void Send(string message)
    {
        // Behaviours() runs again for each Send, so a behaviour created during one message is
        // started at the next Send.
        foreach (var behaviour in Behaviours()) Send(behaviour, message);
    }

    // An exception is printed and the frames go on, as the engine's console shows it.
    static void Send(MonoBehaviour behaviour, string message)
    {
        try
        {
            // The message is a parameterless instance method found by name, public or not; a
            // behaviour without it is skipped.
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
        catch (TargetInvocationException e)
        {
            // InnerException is the behaviour's own exception, printed with its stack; the other
            // behaviours still get the message.
            Console.WriteLine(e.InnerException);
        }
    }

    static void Show()
    {
        GUI.drawn.ForEach(Console.WriteLine);
        if (GUIUtility.systemCopyBuffer != null) Console.WriteLine("Copy buffer: " + GUIUtility.systemCopyBuffer);
        foreach (var go in Object.FindObjectsOfType<GameObject>())
        {
            var renderer = go.GetComponent<Renderer>();
            var texture = renderer?.material.mainTexture;
            // Material, hidden, texture size and wireframe are added only where they apply;
            // vectors print with two decimals.
            Console.WriteLine($"{go.name} at {go.transform.position} rotation {go.transform.eulerAngles} scale {go.transform.localScale}"
                              + (renderer == null ? "" : " material " + renderer.material.name + (renderer.enabled ? "" : " hidden"))
                              + (texture == null ? "" : $" texture {texture.width}x{texture.height}")
                              + (go.GetComponent<WireFrameRenderer>()?.enabled == true ? " wireframe" : ""));
        }
    }
}

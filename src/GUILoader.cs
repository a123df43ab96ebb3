/*
 * Loads an OBJ model in Unity and lets the user author 2D physics shapes (boxes, circles and
 * polygons) over it as an XML fragment held in descrPhys. Data moves in two directions:
 * ApplyString parses the text and CreatePhysicsFromCurrentShapes rebuilds the scene objects tagged
 * "tempobj", while OnChangedObject serialises those objects back into descrPhys after picks,
 * drags, slider edits and deletions. OnGUI draws the panel, buttons and sliders on each GUI pass,
 * and Update handles mouse and keyboard input: it moves the selected shape or the pivot, orbits
 * and zooms the camera, and applies slider changes. modelScale starts from the loaded model's
 * bounding extent and sets the camera distance, the pivot size and the orbit speed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using BelnoFen.SpaceRPG.Common.Xml.Parsers;
using BelnoFen.SpaceRPG.Common.Xml.XmlDataObjects.XmlPrimitives;
using UnityEngine;
using System.Windows.Forms;
using Assets.Scripts.Loaders;
using Assets.ToolPhysicsAdjuster;
using XmlPhysicsShapePolygon = Assets.Scripts.XmlPhysicsShapePolygon;
using Screen = UnityEngine.Screen;

/// <summary>
/// The public materials, mask and prefab are not assigned anywhere in this class, so they must be
/// set from the editor. Start needs PivotPrefab, and OnGUI and Update use pivot on every call after
/// Start has created it.
/// </summary>
public class GUILoader : MonoBehaviour
{
    public Material GreenLitMaterial;
    /// <summary>
    /// Limits the per-frame mouse raycast in Update that fills mouseWorldCoordinates.
    /// </summary>
    public LayerMask layerMask;
    public Material ModelMaterialOpaque;
    public Material ModelMaterialTransparent;
    public Material ModelMaterialWireframe;
    public Transform PivotPrefab;
    public Material SelectedMaterial;
    public Material TurretMaterial;
    /// <summary>
    /// Holds "X", "Y", "Z" or null. Pick sets it when a pivot axis handle is clicked and Release
    /// clears it on left-button up; while it is non-null, left-dragging moves the pivot along that
    /// axis.
    /// </summary>
    string AxisLocked;
    /// <summary>
    /// Shape XML with no root element, as shown in the text area; ParseShapes adds a temporary
    /// &lt;shapes&gt; wrapper before parsing.
    /// </summary>
    string descrPhys = string.Empty;
    bool isLoaded;
    bool bPlaneMode = false;
    bool bPolygonMode = false;
    /// <summary>
    /// Base camera Euler angles in degrees. They are written back from the camera when a right-drag
    /// ends and zeroed by the Center button.
    /// </summary>
    double camera_ang_x = 0d;
    double camera_ang_y = 0d;
    double camera_ang_z = 0d;
    /// <summary>
    /// Extra rotation built up during a right-drag and applied on top of the base angles; it is
    /// reset to zero when the drag starts and again when it ends.
    /// </summary>
    double camera_offset_x = 0d;
    double camera_offset_y = 0d;
    bool CameraMovementMode;
    bool CameraRotationMode;
    float fTurretAngle;
    /// <summary>
    /// Each h*Value is bound to a GUI slider, and its hOld* twin holds the last applied value.
    /// Update calls OnUpdateSliders whenever a pair differs, so code that writes both fields
    /// together loads a value without pushing it back into the scene.
    /// </summary>
    float hAngleValue;
    float hOldAngleValue;
    float hOldRadiusSliderValue;
    float hOldScaleXSliderValue;
    float hOldScaleYSliderValue;
    float hRadiusSliderValue;
    float hScaleXSliderValue;
    float hScaleYSliderValue;
    /// <summary>
    /// Bounding extent of the model, kept at 0.1 or more by UpdateCamera; the camera distance is
    /// its square.
    /// </summary>
    float modelScale;
    Texture2D modelTexture;
    Texture2D turretTexture;
    Vector3 mouseOffset = Vector3.zero;
    /// <summary>
    /// Mouse movement in pixels for this frame, rotated by the camera with x negated; it drives
    /// dragging of shapes and of the pivot.
    /// </summary>
    Vector3 mouseOffsetWorld;
    /// <summary>
    /// XY of the last raycast hit under the cursor. It keeps its previous value on frames where the
    /// ray hits nothing.
    /// </summary>
    Vector2 mouseWorldCoordinates = Vector2.zero;
    Vector3 oldMousePosition = Vector3.zero;
    GameObject objectselected;
    Transform pivot;
    /// <summary>
    /// Pivot position as "x;y;z" text; the user edits it in the pivot field, and a pivot drag
    /// rewrites it.
    /// </summary>
    string pivotCoordinates = string.Empty;
    /// <summary>
    /// Space-separated "x;y" points added by left clicks while polygon mode is on.
    /// </summary>
    string polygonString = string.Empty;
    /// <summary>
    /// 0 is opaque, 1 transparent and 2 wireframe, in the same order as the Tex/Trans/Wire toolbar.
    /// </summary>
    int selectedIndex = 0;
    bool updateCamera = false;

    /// <summary>
    /// OnGUI assigns this on every GUI pass, so while a model is loaded the setter swaps its
    /// material on each call, even when the choice has not changed.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            selectedIndex = value;

            var go = GameObject.Find("CurrentLoadedModel");
            if (go != null)
            {
                // The color is read before the material is destroyed so that the model keeps its
                // tint after the swap. Destroying it removes the per-object instance before the
                // next material is set.
                var oldColor = go.GetComponent<Renderer>().material.color;
                DestroyImmediate(go.GetComponent<Renderer>().material);
                go.GetComponent<Renderer>().material = GetModelMaterial();
                go.GetComponent<Renderer>().material.color = oldColor;

                // The wireframe overlay is on only for index 2. It relies on the WireFrameRenderer
                // that onModelChosen adds to every loaded model.
                if (selectedIndex == 2)
                {
                    go.GetComponent<WireFrameRenderer>().SetEnabled(true);
                }
                else
                {
                    go.GetComponent<WireFrameRenderer>().SetEnabled(false);
                }
            }
        }
    }


    /// <summary>
    /// Any index other than 0, 1 or 2 falls back to the opaque material.
    /// </summary>
    public  Material GetModelMaterial()
    {
        switch (selectedIndex)
        {
            case 0:
                return ModelMaterialOpaque;
            case 1:
                return ModelMaterialTransparent;
            case 2:
                return ModelMaterialWireframe;
        }

        return ModelMaterialOpaque;
    }


    /// <summary>
    /// Returns the diagonal length of the axis-aligned box around the vertices. For example,
    /// vertices (-1,-1,0) and (1,1,0) give a size of (2,2,0) and a result of about 2.83. An empty
    /// array leaves min at MaxValue and max at MinValue, so the result is infinite.
    /// </summary>
    static float GetBoundingSphere(Vector3[] newVerts)
    {
        var minC = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var maxC = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (var a in newVerts)
        {
            if (a.x < minC.x)
                minC.x = a.x;

            if (a.y < minC.y)
                minC.y = a.y;

            if (a.z < minC.z)
                minC.z = a.z;

            if (a.x > maxC.x)
                maxC.x = a.x;

            if (a.y > maxC.y)
                maxC.y = a.y;

            if (a.z > maxC.z)
                maxC.z = a.z;
        }
        return (maxC - minC).magnitude;


    }


    /// <summary>
    /// The &lt;shapes&gt; wrapper lets several sibling &lt;shape&gt; elements parse as one
    /// document. Malformed XML returns null instead of throwing, and every caller then logs "Wrong
    /// format".
    /// </summary>
    static XDocument ParseShapes(string descr)
    {
        try
        {
            return XDocument.Parse("<shapes>" + descr + "</shapes>");
        }
        catch (XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// Turns the text into scene objects. Each child element goes through
    /// XmlPhysicsParser.ParseShape, the scene is rebuilt from the results, and descrPhys is
    /// replaced by the re-serialised XML, which also normalises its formatting.
    /// </summary>
    void ApplyString()
    {
        var root = ParseShapes(descrPhys);
        if (root != null)
        {
            var res = root.Root.Elements().Select(xShape => XmlPhysicsParser.ParseShape(xShape)).ToArray();

            CreatePhysicsFromCurrentShapes(res);

            descrPhys = root.ToString().Replace("<shapes>", string.Empty).Replace("</shapes>", string.Empty).Trim();

        }
        else
        {
            Debug.LogError("Wrong format");
        }

    }

    /// <summary>
    /// Builds a flat mesh in the XY plane at z=0. Triangulator returns triangle indices over the 2D
    /// points, and the same points in the same order become the 3D vertices, so those indices
    /// match. The MeshCollider lets Pick hit the polygon.
    /// </summary>
    GameObject CreateMeshFromPoly(XmlPhysicsShapePolygon pol)
    {
        var meshHolder = new GameObject();
        var polyMesh = pol.Points.Select(el => new Vector2(el.X.Value, el.Y.Value)).ToArray();

        var tr = new Triangulator(polyMesh);
        var indices = tr.Triangulate();

        var vertices = pol.Points.Select(el => new Vector3(el.X.Value, el.Y.Value, 0)).ToArray();

        var mesh = new Mesh();
        mesh.vertices = vertices;

        mesh.triangles = indices;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        meshHolder.AddComponent<MeshRenderer>();
        var mf = meshHolder.AddComponent<MeshFilter>();
        mf.mesh = mesh;

        var mc = meshHolder.AddComponent<MeshCollider>();
        mc.sharedMesh = mesh;

        var userData = meshHolder.AddComponent<PolyUserData>();

        // Stores the outline as space-separated "x;y" pairs with three decimals, because
        // OnChangedObject writes these points back unchanged. For example, the point (0.4,-0.4)
        // becomes "0.400;-0.400".
        userData.Points = String.Join(" ", pol.Points.Select(el => el.X.Value.ToString("F3") + ";" + el.Y.Value.ToString("F3")).ToArray());

        return meshHolder;
    }

    /// <summary>
    /// Clears the selection and destroys every "tempobj" object, then creates one object per box,
    /// circle or polygon; shapes of any other type get no object. The slider fields are overwritten
    /// for each shape, so afterwards they hold the last box's size, the last circle's radius and
    /// the last shape's angle.
    /// </summary>
    void CreatePhysicsFromCurrentShapes(XmlPhysicsBaseShape[] shapes)
    {
        objectselected = null;
        var allobj = GameObject.FindGameObjectsWithTag("tempobj");
        foreach (var o in allobj)
        {
            DestroyImmediate(o);
        }

        foreach (var item in shapes)
        {
            if (item is XmlPhysicsShapeBox)
            {
                var e = item as XmlPhysicsShapeBox;

                // The unit cube is scaled to the box size with a depth of 0.1 and placed at z=0.
                var gobj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                gobj.name = "box";
                gobj.tag = "tempobj";
                gobj.GetComponent<Renderer>().material = GreenLitMaterial;
                gobj.transform.localScale = new Vector3(e.Size.X.Value, e.Size.Y.Value, 0.1f);
                hScaleXSliderValue = e.Size.X.Value;
                hScaleYSliderValue = e.Size.Y.Value;
                hOldScaleXSliderValue = e.Size.X.Value;
                hOldScaleYSliderValue = e.Size.Y.Value;
                gobj.transform.position = new Vector3(e.Offset.X.Value, e.Offset.Y.Value);
                gobj.transform.localRotation = Quaternion.Euler(0, 0, e.Angle);
            }
            else if (item is XmlPhysicsShapeCircle)
            {
                var e = item as XmlPhysicsShapeCircle;

                // Unity's cylinder is 1 unit across and 2 units tall along its local Y. Scaling X
                // and Z by twice the radius gives the diameter, Y is flattened to 0.1, and the 90°
                // turn about X points the flat face along Z. For example, a radius of 0.4 gives a
                // scale of (0.8, 0.1, 0.8).
                var gobj = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                gobj.name = "cylinder";
                gobj.tag = "tempobj";
                gobj.GetComponent<Renderer>().material = GreenLitMaterial;
                gobj.transform.localScale = new Vector3(e.Radius * 2, 0.1f, e.Radius * 2);
                hRadiusSliderValue = e.Radius;
                hOldRadiusSliderValue = e.Radius;
                gobj.transform.position = new Vector3(e.Offset.X.Value, e.Offset.Y.Value);
                gobj.transform.eulerAngles = new Vector3(90, 0, 0);

            }
            else if (item is XmlPhysicsShapePolygon)
            {
                var e = item as XmlPhysicsShapePolygon;
                var go = CreateMeshFromPoly(e);
                go.name = "polygon";
                go.tag = "tempobj";
                go.GetComponent<Renderer>().material = GreenLitMaterial;
                // A z of -0.01 moves the polygon slightly toward an unrotated camera, which sits
                // on negative z.
                go.transform.position = new Vector3(e.Offset.X.Value, e.Offset.Y.Value, -0.01f);
                go.transform.localRotation = Quaternion.Euler(0, 0, e.Angle);
            }
            hAngleValue = item.Angle;
            hOldAngleValue = item.Angle;
        }
    }

    void Drag()
    {
        if (AxisLocked == null) return;
    }

    /// <summary>
    /// Scales slider ranges, drag speeds, zoom steps and orbit speed: Ctrl+Shift gives 10, Ctrl 1,
    /// Shift 0.01 and no key 0.1. Only the left-hand Ctrl and Shift keys are checked.
    /// </summary>
    float GetDeltaModifierCoeff()
    {
        var keypressed_ctrl = Input.GetKey(KeyCode.LeftControl);
        var keypressed_shift = Input.GetKey(KeyCode.LeftShift);

        if (keypressed_ctrl && keypressed_shift) return 10f;
        if (keypressed_ctrl) return 1f;
        if (keypressed_shift) return 0.01f;
        return 0.1f;
    }

    /// <summary>
    /// Turns the scene back into text by rebuilding descrPhys from every "tempobj" object, in the
    /// order FindGameObjectsWithTag returns them. Each object is handled by its name; any other
    /// name is left out. Every shape is written with a mass of 8.
    /// </summary>
    void OnChangedObject()
    {
        var newDoc = new XElement("shapes");
        var objs = GameObject.FindGameObjectsWithTag("tempobj");
        foreach (var o in objs)
        {
            if (o.name == "cylinder")
            {
                var format =
@"<shape>
						<type>circle</type>
						<offset>{0};{1}</offset>
						<angle>0</angle>
						<radius>{2}</radius>
						<mass>8</mass>
					</shape>";
                // The radius is half the X scale, which reverses the doubling done when the
                // cylinder was created; a scale of 0.8 is written as "0.400". A circle's angle is
                // always written as 0.
                var output = format
                    .Replace("{0}", o.transform.position.x.ToString("F3"))
                    .Replace("{1}", o.transform.position.y.ToString("F3"))
                    .Replace("{2}", (o.transform.localScale.x / 2d).ToString("F3"));
                var element = XElement.Parse(output);
                newDoc.Add(element);
                continue;
            }

            if (o.name == "box")
            {
                var format =
@"<shape>
						<type>box</type>
						<offset>{0};{1}</offset>
						<angle>{2}</angle>
						<size>{3};{4}</size>
						<mass>8</mass>
					</shape>";
                // eulerAngles.z comes back in the 0–360 range, so a box created at -30 is written
                // as 330. The angle uses default float formatting rather than F3.
                var output = string.Format(format, o.transform.position.x.ToString("F3"), o.transform.position.y.ToString("F3"), o.transform.localRotation.eulerAngles.z, o.transform.localScale.x.ToString("F3"), o.transform.localScale.y.ToString("F3"));
                var element = XElement.Parse(output);
                newDoc.Add(element);
                continue;
            }

            if (o.name == "polygon")
            {
                var userData = o.GetComponent<PolyUserData>();
                var format =
@"<shape>
						<type>polygon</type>
						<offset>{0};{1}</offset>
						<angle>{2}</angle>
						<points>{3}</points>
						<mass>8</mass>
					</shape>";
                // The points are copied from PolyUserData as they are, so only the offset and
                // angle follow the object's transform.
                var output = string.Format(format, o.transform.position.x.ToString("F3"), o.transform.position.y.ToString("F3"), o.transform.localRotation.eulerAngles.z, userData.Points);
                var element = XElement.Parse(output);
                newDoc.Add(element);
                continue;
            }

        }

        // Joins the shapes with newlines and no wrapper, which is the same layout ApplyString
        // produces.
        descrPhys = string.Join(Environment.NewLine, newDoc.Elements());
    }
    /// <summary>
    /// IMGUI can call this several times per frame, and each button returns true only on its click
    /// event. The text area is bound both ways to descrPhys, but typed edits only reach the scene
    /// through "apply -&gt;".
    /// </summary>
    void OnGUI()
    {
        GUI.Box(new Rect(10, 10, 310, Screen.height), "VoidExpanse Physics Adjuster Tools");
        descrPhys = GUI.TextArea(new Rect(20, 100, 290, Screen.height - 110), descrPhys);

        if (GUI.Button(new Rect(20, 40, 180, 20), "Open model"))
        {
            // The Windows Forms dialog blocks until it is closed. It opens in the last directory
            // recorded by OpenFileDialogLastDirectoryHelper.
            var dlg = new OpenFileDialog
                      {
                          CheckFileExists = true,
                          Filter = "OBJ model files (*.obj)|*.obj",
                          RestoreDirectory = false,
                          InitialDirectory = OpenFileDialogLastDirectoryHelper.GetLastDirectory()
                      };
            var result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                string path = dlg.FileName;
                if (!string.IsNullOrEmpty(path))
                {
                    // Only one model is kept. The old "CurrentLoadedModel" is destroyed first so
                    // that later Find calls return the new one.
                    var go = GameObject.Find("CurrentLoadedModel");
                    if (go != null)
                    {
                        DestroyImmediate(go);
                    }
                    Debug.Log("Opened " + path);
                    OpenFileDialogLastDirectoryHelper.UpdateLastDirectory(path);
                    onModelChosen(path);
                }
            }
        }

        // The texture button appears only after a model has loaded successfully.
        if (isLoaded)
        {
            if (GUI.Button(new Rect(200, 40, 100, 20), "Texture"))
            {
                var dlg = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              RestoreDirectory = false,
                              InitialDirectory = OpenFileDialogLastDirectoryHelper.GetLastDirectory()
                          };
                var result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string path = dlg.FileName;
                    if (!string.IsNullOrEmpty(path))
                    {
                        Debug.Log("Opened " + path);
                        OpenFileDialogLastDirectoryHelper.UpdateLastDirectory(path);
                        onTextureChosen(path);
                    }
                }
            }
        }

        SelectedIndex = GUI.Toolbar(new Rect(20, 70, 180, 20), SelectedIndex, new[] {"Tex", "Trans", "Wire"});

        //APPLY
        if (GUI.Button(new Rect(210, 70, 80, 20), " apply -> "))
        {
            ApplyString();
        }


        //BOX
        if (GUI.Button(new Rect(325, 10, 40, 40), "Box"))
        {
            // Each add button parses the current text, appends a template shape at the origin,
            // re-serialises the XML and rebuilds the scene through ApplyString. If the current
            // text does not parse, nothing is added.
            var root = ParseShapes(descrPhys);
            if (root != null)
            {
                var xnew =
                    XElement.Parse(
                                   @"<shape>
						<type>box</type>
						<offset>0;0</offset>
						<angle>0</angle>
						<size>0.4;0.3</size>				
						<mass>8</mass>
					</shape>");

                root.Root.Add(xnew);
                descrPhys = root.ToString().Replace("<shapes>", string.Empty).Replace("</shapes>", string.Empty).Trim();
                ApplyString();

            }
            else
            {
                Debug.LogError("Wrong format");
            }
        }


        if (GUI.Button(new Rect(370, 10, 40, 40), "Cir"))
        {
            var root = ParseShapes(descrPhys);
            if (root != null)
            {
                var xnew = XElement.Parse(
                                          @"<shape>
						<type>circle</type>
						<offset>0;0</offset>
						<angle>0</angle>
						<radius>0.4</radius>			
						<mass>8</mass>
				</shape>");

                root.Root.Add(xnew);
                descrPhys = root.ToString().Replace("<shapes>", string.Empty).Replace("</shapes>", string.Empty).Trim();
                ApplyString();

            }
            else
            {
                Debug.LogError("Wrong format");
            }
        }

        if (GUI.Button(new Rect(415, 10, 40, 40), "Pol"))
        {
            var root = ParseShapes(descrPhys);
            if (root != null)
            {
                var xnew =
                    XElement.Parse(
                                   @"<shape>
						<type>polygon</type>
						<offset>0;0</offset>
						<angle>0</angle>
						<points>-0.4;-0.4 -0.4;0.4 0.4;0.4 0.4;-0.4</points>
						<mass>8</mass>
					</shape>");

                root.Root.Add(xnew);
                descrPhys = root.ToString().Replace("<shapes>", string.Empty).Replace("</shapes>", string.Empty).Trim();
                ApplyString();
            }
            else
            {
                Debug.LogError("Wrong format");
            }
        }


        if (GUI.Button(new Rect(460, 10, 40, 40), "X"))
        {
            // Deletes the selected shape, then regenerates descrPhys from the objects that remain.
            DestroyImmediate(objectselected);
            objectselected = null;

            OnChangedObject();
        }

        // Sliders are shown only while a shape is selected: Angle for every type, Radius for
        // circles, and ScaleX and ScaleY for boxes. Their changes are applied later, in Update,
        // through OnUpdateSliders.
        if (objectselected != null)
        {
            //ROTATION
            RenderGuiSlider(new Rect(325, 55, 80, 20), "Angle", new Rect(370, 60, 80, 20), ref hAngleValue);

            if (objectselected.name == "cylinder")
            {
                RenderGuiSlider(new Rect(325, 80, 80, 20), "Radius", new Rect(370, 85, 80, 20), ref hRadiusSliderValue);

            }
            else if (objectselected.name == "box")
            {
                RenderGuiSlider(new Rect(325, 80, 80, 20), "ScaleX", new Rect(370, 85, 80, 20), ref hScaleXSliderValue);
                RenderGuiSlider(new Rect(325, 105, 80, 20), "ScaleY", new Rect(370, 110, 80, 20), ref hScaleYSliderValue);
            }
        }

        //SLIDER FOR ZOOM
        var oldModelScale = modelScale;
        // The label shows the scale value from before this slider pass.
        RenderGuiSlider(new Rect(510, 5, 140, 20), "Scale camera: 1/" + oldModelScale.ToString("F2"), new Rect(510, 25, 140, 20), ref modelScale);

        if (Mathf.Abs(oldModelScale - modelScale) > float.MinValue)
        {
            updateCamera = true;
        }

        //PIVOT MOVING
        if (GUI.Button(new Rect(665, 5, 50, 20), "Pivot"))
        {
            // Shows or hides the pivot gizmo; the pivot field and the turret controls below are
            // drawn only while it is visible.
            if (!pivot.gameObject.activeInHierarchy)
                pivot.gameObject.SetActive(true);
            else pivot.gameObject.SetActive(false);
        }

        if (pivot.gameObject.activeInHierarchy)
        {
            pivotCoordinates = GUI.TextField(new Rect(720, 5, 190, 20), pivotCoordinates);
            if (GUI.Button(new Rect(830, 25, 80, 20), "Apply"))
            {
                // Expects exactly three ";"-separated floats, such as "0.5;0;-1". A wrong count
                // and a parse failure log different errors, and the pivot does not move in either
                // case.
                var splits = pivotCoordinates.Split(';');
                if (splits.Length == 3)
                {
                    float x;
                    float y;
                    float z;
                    if (float.TryParse(splits[0], out x) && float.TryParse(splits[1], out y) && float.TryParse(splits[2], out z))
                    {
                        pivot.transform.position = new Vector3(x, y, z);
                    }
                    else
                    {
                        Debug.LogError("Cannot parse!");
                    }
                }
                else
                {
                    Debug.LogError("Cannot split!" + splits.Length);
                }
            }

            //TURRET
            if (GUI.Button(new Rect(920, 5, 50, 20), "Turret"))
            {
                var dlg = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              Filter = "OBJ model files (*.obj)|*.obj",
                              RestoreDirectory = false,
                              InitialDirectory = OpenFileDialogLastDirectoryHelper.GetLastDirectory()
                          };
                var result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string path = dlg.FileName;
                    if (!string.IsNullOrEmpty(path))
                    {
                        var go = GameObject.Find("TurretModel");
                        if (go != null)
                        {
                            DestroyImmediate(go);
                        }
                        Debug.Log("Opened " + path);
                        OpenFileDialogLastDirectoryHelper.UpdateLastDirectory(path);
                        onTurretChosen(path);
                    }
                }
            }

            var turretModel = GameObject.Find("TurretModel");
            if (turretModel != null)
            {
                if (GUI.Button(new Rect(920, 25, 50, 20), "Tex"))
                {
                    var dlg = new OpenFileDialog
                              {
                                  CheckFileExists = true,
                                  RestoreDirectory = false,
                                  InitialDirectory = OpenFileDialogLastDirectoryHelper.GetLastDirectory()
                              };
                    var result = dlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        string path = dlg.FileName;
                        if (!string.IsNullOrEmpty(path))
                        {
                            Debug.Log("Opened " + path);
                            OpenFileDialogLastDirectoryHelper.UpdateLastDirectory(path);
                            onTurretTextureChosen(path);
                        }
                    }
                }

                // The slider range is re-centred on the current angle every pass, so one pass can
                // move it by at most 1.5 × coeff degrees. The field shows the negated angle as an
                // integer; for example, -45.7 is shown as 45.
                fTurretAngle = GUI.HorizontalSlider(new Rect(980, 5, 75, 20), fTurretAngle, fTurretAngle - 1.5f * GetDeltaModifierCoeff(), fTurretAngle + 1.5f * GetDeltaModifierCoeff());
                GUI.TextField(new Rect(980, 25, 75, 20), ((int)(-1 * fTurretAngle)).ToString());
                // Only the Z Euler angle is replaced; X and Y keep their current values.
                turretModel.transform.eulerAngles = new Vector3(turretModel.transform.eulerAngles.x, turretModel.transform.eulerAngles.y, fTurretAngle);
            }

        }




        // Resets the base angles and rebuilds the camera with no orbit offset; modelScale is left
        // as it is.
        if (GUI.Button(new Rect(665, 25, 50, 20), "Center"))
        {
            camera_ang_x = 0d;
            camera_ang_y = 0d;
            camera_ang_z = 0d;
            UpdateCamera(0d, 0d);


        }

        if (bPolygonMode)
        {
            GUI.TextField(new Rect(Screen.width - 430, Screen.height - 65, 420, 25), polygonString);
        }

        //MOUSE COORDINATES
        GUI.TextField(new Rect(Screen.width - 130, Screen.height - 35, 120, 25), mouseWorldCoordinates.x.ToString("F3") + "," + mouseWorldCoordinates.y.ToString("F3"));
    }

    /// <summary>
    /// ModelsLoaderExt.Load returns null on failure, and isLoaded is then cleared so the texture
    /// button hides. The method expects the loaded object to have a MeshFilter. It sets modelScale
    /// to the model's bounding extent and rebuilds the camera at the origin view.
    /// </summary>
    void onModelChosen(string path)
    {
        var go = ModelsLoaderExt.Load(path);
        if (go == null)
        {
            isLoaded = false;
            Debug.LogError("Can't load model");
            return;
        }
        var wf = go.AddComponent<WireFrameRenderer>();
        wf.mat = SelectedMaterial;

        var s = GetBoundingSphere(go.GetComponent<MeshFilter>().mesh.vertices);

        go.transform.position = Vector3.zero;
        go.transform.eulerAngles = Vector3.zero;
        go.name = "CurrentLoadedModel";

        isLoaded = true;

        modelScale = s;
        Debug.LogWarning("Model radius: " + modelScale);

        UpdateCamera(0d, 0d);
    }

    /// <summary>
    /// LoadImage resizes the 0×0 texture to the size of the image. The previous texture is
    /// destroyed first. The texture goes only to the opaque material, so SelectedIndex is set to 0
    /// to show it.
    /// </summary>
    void onTextureChosen(string path)
    {
        var data = File.ReadAllBytes(path);
        if (modelTexture != null)
            DestroyImmediate(modelTexture);
        modelTexture = new Texture2D(0, 0, TextureFormat.ARGB32, true);
        modelTexture.LoadImage(data);

        ModelMaterialOpaque.SetTexture("_MainTex", modelTexture);
        SelectedIndex = 0;
    }

    /// <summary>
    /// Update moves "TurretModel" onto the pivot every frame, so the turret follows the pivot after
    /// loading whatever its start position. The turret angle restarts at 0.
    /// </summary>
    void onTurretChosen(string path)
    {
        var go = ModelsLoaderExt.Load(path);
        if (go == null)
        {
            Debug.LogError("Can't load turret");
            return;
        }
        go.name = "TurretModel";
        go.transform.position = pivot.position;
        go.GetComponent<Renderer>().material = TurretMaterial;
        go.transform.localPosition = Vector3.zero;
        go.transform.rotation = Quaternion.identity;
        fTurretAngle = 0;
    }

    /// <summary>
    /// Same steps as onTextureChosen, but the texture goes to TurretMaterial.
    /// </summary>
    void onTurretTextureChosen(string path)
    {
        var data = File.ReadAllBytes(path);
        if (turretTexture != null)
            DestroyImmediate(turretTexture);
        turretTexture = new Texture2D(0, 0, TextureFormat.ARGB32, true);
        turretTexture.LoadImage(data);

        TurretMaterial.SetTexture("_MainTex", turretTexture);

    }

    /// <summary>
    /// Writes the slider values into the selected object: the radius goes straight into the
    /// cylinder's X and Z scale, and the angle is applied to boxes and polygons. OnChangedObject
    /// then regenerates the text even when nothing is selected.
    /// </summary>
    void OnUpdateSliders()
    {
        if (objectselected != null)
        {
            if (objectselected.name == "cylinder")
            {
                objectselected.transform.localScale = new Vector3(hRadiusSliderValue, 0.1f, hRadiusSliderValue);
            }
            else if (objectselected.name == "box")
            {
                objectselected.transform.localScale = new Vector3(hScaleXSliderValue, hScaleYSliderValue, 0.1f);
                var old = objectselected.transform.localRotation.eulerAngles;
                objectselected.transform.localRotation = Quaternion.Euler(old.x, old.y, hAngleValue);
            }
            else if (objectselected.name == "polygon")
            {
                var old = objectselected.transform.localRotation.eulerAngles;
                objectselected.transform.localRotation = Quaternion.Euler(old.x, old.y, hAngleValue);
            }
        }

        OnChangedObject();

    }

    /// <summary>
    /// Casts a ray through every collider under the cursor, sorted nearest first. A pivot axis
    /// handle takes priority even when a shape is in front of it.
    /// </summary>
    void Pick()
    {
        var mousePos2D = Input.mousePosition;
        var ray = Camera.main.ScreenPointToRay(mousePos2D);

        var hits = Physics.RaycastAll(ray.origin, ray.direction)
            .OrderBy(el => el.distance)
            .ToArray();

        if (hits.Length == 0)
        {
            return;
        }

        var axisNames = new[] {"XAxis", "YAxis", "ZAxis"};
        var hit = hits.FirstOrDefault(el => axisNames.Contains(el.collider.name));
        if (hit.collider == null)
        {
            // Only the nearest hit is considered. If it is a shape, the previous selection gets
            // the green material back and the slider fields are loaded with matching old values,
            // so the selection alone does not count as an edit.
            var hit2 = hits.FirstOrDefault();
            if (hit2.collider.tag == "tempobj")
            {
                if (objectselected != null)
                {
                    objectselected.GetComponent<Renderer>().material = GreenLitMaterial;
                }
                objectselected = hit2.collider.gameObject;
                objectselected.GetComponent<Renderer>().material = SelectedMaterial;
                hAngleValue = objectselected.transform.localRotation.eulerAngles.z;
                hOldAngleValue = hAngleValue;
                if (objectselected.name == "cylinder")
                {
                    hRadiusSliderValue = objectselected.transform.localScale.x;
                    hOldRadiusSliderValue = objectselected.transform.localScale.x;
                }
                else if (objectselected.name == "box")
                {
                    hScaleXSliderValue = objectselected.transform.localScale.x;
                    hScaleYSliderValue = objectselected.transform.localScale.y;
                    hOldScaleXSliderValue = objectselected.transform.localScale.x;
                    hOldScaleYSliderValue = objectselected.transform.localScale.y;
                }
            }
            return;
        }

        if (hit.collider.name == "XAxis")
            AxisLocked = "X";
        else if (hit.collider.name == "YAxis")
            AxisLocked = "Y";
        else if (hit.collider.name == "ZAxis")
            AxisLocked = "Z";
    }

    void Release()
    {
        AxisLocked = null;
    }

    /// <summary>
    /// The slider range is the current value ±1.5 × coeff and is rebuilt every pass, so the thumb
    /// stays centred. With no modifier key (coeff 0.1) the range is ±0.15, and a larger change
    /// needs several passes.
    /// </summary>
    void RenderGuiSlider(Rect lblPosition, String lblText, Rect sliderPosition, ref float value)
    {
        GUI.Label(lblPosition, lblText);
        var delta = GetDeltaModifierCoeff();

        var old = value;

        value = GUI.HorizontalSlider(sliderPosition, old, old - 1.5f * delta, old + 1.5f * delta);
    }

    // Use this for initialization
    void Start()
    {
        // The pivot starts hidden. If there is a command-line argument after the executable, it is
        // loaded as the model right away.
        pivot = (Transform)Instantiate(PivotPrefab, Vector3.zero, Quaternion.identity);
        pivot.gameObject.SetActive(false);

        string[] args = System.Environment.GetCommandLineArgs();
        if (args.Length >= 2)
        {
            var path = Path.GetFullPath(args[1]);
            Debug.Log("Opening file from args: " + path);
            onModelChosen(path);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // P toggles polygon capture. Leaving the mode copies the collected points to the system
        // clipboard through a TextEditor.
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (!bPolygonMode)
            {
                bPolygonMode = true;
                polygonString = string.Empty;
            }
            else
            {
                bPolygonMode = false;
                var g = new TextEditor
                        {
                            content = new GUIContent(polygonString)
                        };
                g.SelectAll();
                g.Copy();
            }
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            // O toggles the renderer of "TestCollisionPlane"; an object with that name must exist
            // in the scene.
            var p = GameObject.Find("TestCollisionPlane").GetComponent<Renderer>();
            if (!bPlaneMode)
            {
                p.enabled = true;
                bPlaneMode = true;
            }
            else
            {
                p.enabled = false;
                bPlaneMode = false;
            }
        }



        if (Input.GetMouseButtonDown(1))
        {
            // Starts an orbit with a zero offset measured from the current base angles.
            CameraRotationMode = true;

            camera_offset_x = 0;
            camera_offset_y = 0;
        }

        if (Input.GetMouseButtonUp(1))
        {
            // Folds the orbit offset into the base angles by reading the camera's final
            // orientation, so the offset can go back to zero without moving the view.
            var eu = Camera.main.transform.rotation.eulerAngles;

            CameraRotationMode = false;
            //write back
            camera_ang_x = eu.x;
            camera_ang_y = eu.y;
            camera_ang_z = eu.z;

            camera_offset_x = 0;
            camera_offset_y = 0;
        }

        // The offset is in screen pixels since the last frame, because oldMousePosition is updated
        // right after it.
        mouseOffset = Input.mousePosition - oldMousePosition;
        mouseOffsetWorld = Camera.main.transform.rotation * mouseOffset;
        mouseOffsetWorld.x *= -1; //inverse x coordinate


        oldMousePosition = Input.mousePosition;

        // Detects slider changes from OnGUI. The old values are synced before OnUpdateSliders
        // runs, so each change is applied once.
        if (hRadiusSliderValue != hOldRadiusSliderValue || hScaleXSliderValue != hOldScaleXSliderValue || hScaleYSliderValue != hOldScaleYSliderValue || hAngleValue != hOldAngleValue)
        {
            hOldRadiusSliderValue = hRadiusSliderValue;
            hOldScaleXSliderValue = hScaleXSliderValue;
            hOldScaleYSliderValue = hScaleYSliderValue;
            hOldAngleValue = hAngleValue;
            OnUpdateSliders();
        }


        if (Input.GetMouseButton(2) && objectselected != null)
        {
            // Middle-drag moves the selected shape in XY. With no modifier key the step is 0.0015
            // × 0.1 = 0.00015 units per pixel, so 100 pixels moves it 0.015.
            var delt = 0.0015f * GetDeltaModifierCoeff();
            objectselected.transform.position = new Vector3(
                                                            objectselected.transform.position.x - mouseOffsetWorld.x * delt,
                                                            objectselected.transform.position.y + mouseOffsetWorld.y * delt,
                                                            objectselected.transform.position.z);
            OnChangedObject();
        }

        if (Input.GetMouseButton(0))
        {
            // Left-drag moves the pivot along the locked axis only, then refreshes the "x;y;z"
            // text.
            if (AxisLocked != null)
            {
                var md = mouseOffsetWorld;
                var delt = 0.0025f * GetDeltaModifierCoeff();
                if (AxisLocked == "X")
                {
                    pivot.transform.position = new Vector3(pivot.transform.position.x - md.x * delt, pivot.transform.position.y, pivot.transform.position.z);
                }
                if (AxisLocked == "Y")
                {
                    pivot.transform.position = new Vector3(pivot.transform.position.x, pivot.transform.position.y + md.y * delt, pivot.transform.position.z);
                }
                if (AxisLocked == "Z")
                {
                    pivot.transform.position = new Vector3(pivot.transform.position.x, pivot.transform.position.y, pivot.transform.position.z + md.z * delt);
                }

                var adj = pivot.transform.position;
                pivotCoordinates = adj.x.ToString("F3") + ";" + adj.y.ToString("F3") + ";" + adj.z.ToString("F3");
            }
        }
        // A left click either picks an object or, in polygon mode, adds the point under the
        // cursor; x gets three decimals and y four.
        if (Input.GetMouseButtonDown(0))
        {
            if (!bPolygonMode)
            {
                Pick();
            }
            else
            {
                List<string> points;
                if (polygonString.Length > 0)
                {
                    points = polygonString.Split(' ').ToList();
                }
                else
                {
                    points = new List<string>();
                }
                points.Add(mouseWorldCoordinates.x.ToString("F3") + ";" + mouseWorldCoordinates.y.ToString("F4"));
                polygonString = String.Join(" ", points.ToArray());
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            Release();
        }

        // The scroll value is multiplied by 10 and truncated. Each step changes modelScale by -0.5
        // × coeff, so scrolling up one step with no modifier lowers it by 0.05.
        var mouseWheelOffset = (int)(10.0f * Input.GetAxis("Mouse ScrollWheel"));
        if (mouseWheelOffset != 0)
        {
            modelScale += -mouseWheelOffset * 0.5f * GetDeltaModifierCoeff();

            updateCamera = true;
        }


        // The pivot gizmo is sized from modelScale so that it stays usable at any zoom level.
        pivot.GetComponent<PivotBehavior>().Size = 2f * modelScale;
        pivot.transform.localScale = modelScale * 0.5f * Vector3.one;

        {
            var go = GameObject.Find("TurretModel");
            if (go != null)
            {
                go.transform.position = pivot.position;
            }
        }
        if (CameraRotationMode)
        {
            // Orbit speed grows with modelScale squared. With modelScale 2, no modifier key and 10
            // pixels of movement, the offset changes by 10 × 4 / 2 × 0.1 = 2 degrees.
            camera_offset_y += mouseOffset.x * (modelScale * modelScale) / 2d * GetDeltaModifierCoeff();
            camera_offset_x -= mouseOffset.y * (modelScale * modelScale) / 2d * GetDeltaModifierCoeff();
            updateCamera = true;
        }

        if (updateCamera)
        {
            UpdateCamera(camera_offset_x, camera_offset_y);
            updateCamera = false;
        }

        // Only colliders in layerMask, within 10000 units, update the cursor's world coordinates.
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
          if (Physics.Raycast(ray, out hit, 10000, layerMask))
            {
                mouseWorldCoordinates = new Vector2(hit.point.x, hit.point.y);
            }
        
    }

    /// <summary>
    /// Combines the base angles with the orbit offset, and treats a NaN or too-small modelScale as
    /// 0.1. The camera is placed at rotation × (-0.25d, 0, -d) with d = modelScale², so modelScale
    /// 2 puts an unrotated camera at (-1, 0, -4) looking along +z. The directional light is moved
    /// to the camera and aimed at the origin.
    /// </summary>
    void UpdateCamera(double offset_x, double offset_y)
    {
        Quaternion rotation = Quaternion.Euler((float)camera_ang_x, (float)camera_ang_y, (float)camera_ang_z);
        rotation *= Quaternion.Euler((float)offset_x, (float)offset_y, 0f);

        if (float.IsNaN(modelScale))
        {
            modelScale = 0.1f;
        }

        if (modelScale < 0.1f)
        {
            modelScale = 0.1f;
        }

        var dist = modelScale * modelScale;

        Vector3 position = rotation * new Vector3(-0.25f * dist, 0f, -dist);

        Camera.main.transform.position = position;
        Camera.main.transform.rotation = rotation;

        Transform dirLight = GameObject.Find("Directional light").transform;
        dirLight.position = Camera.main.transform.position;
        dirLight.LookAt(Vector3.zero);
    }
}

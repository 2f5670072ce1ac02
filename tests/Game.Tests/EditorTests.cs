/*
 * Drives the in-game level editors in scenes the tests build by hand. BuildPed wires up EditorPed,
 * its two cameras, its canvas lists and the prop inspector the way a scene would, setting private
 * fields by reflection. Ped loads that scene and opens a level. The tests then act only through
 * simulated input and UI callbacks: Mouse turns a world point into a screen position, Press and
 * Drag hold keys across frames, and Place, Pick, Field, Int, Tick, Push and Choose work on the
 * editor and the inspector's generated items. Editor2000Scene sets up the older Editor2000 beside
 * Play_Internals for the last two tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlriVex;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The in-game level editors, in an editor scene built the way the start builds its scenes.
    public class EditorTests
    {
        /// <summary>
        /// Set by BuildPed inside the scene callback, so these are valid only after Ped has loaded
        /// the editor scene.
        /// </summary>
        EditorPed ped;
        EditorPedUI ui;
        ScrollList levels, props, signGroups;
        PropInspector inspector;
        /// <summary>
        /// The orthographic editor view; Mouse projects world points through it.
        /// </summary>
        Camera view;

        static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            // Reuses a component the new object already has, so asking for a type it comes with
            // does not add a second one.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static void Set(object target, string field, object value)
        {
            // Only private instance fields are found. A wrong field name makes GetField return
            // null, and SetValue then throws a NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // An inactive template under `parent`, with a label when `label` is set.
        static T Template<T>(string name, Transform parent, bool label = true) where T : Component
        {
            T item = Add<T>(name, parent);
            if (label) Add<Text>("Label", item.transform);
            // Left inactive so GetComponentsInChildren, which skips inactive objects by default,
            // does not count it in Labels or Click.
            item.gameObject.SetActive(false);
            return item;
        }

        static ScrollList List(string name, Transform parent)
        {
            ScrollList list = Add<ScrollList>(name, parent);
            // The list's private buttonTemplate field is set by reflection.
            list.group = list.gameObject.AddComponent<CanvasGroup>();
            Set(list, "buttonTemplate", Template<Button>("Item", list.transform).gameObject);
            return list;
        }

        // The orthographic editor camera, with the selection camera (its pick layer only) riding on it.
        EditorCameraMovement EditorCamera(out ObjectSelectionPostProcess pick)
        {
            EditorCameraMovement cam = Add<EditorCameraMovement>("EditorCamera");
            cam.transform.position = new Vector3(0, 0, -10);
            view = cam.gameObject.AddComponent<Camera>();
            view.orthographic = true;
            view.orthographicSize = 10;
            // The selection camera is a child of the editor camera, so it moves with it. Its
            // culling mask is 1 shifted by the TransparentFX layer index, so it renders that layer
            // only.
            pick = Add<ObjectSelectionPostProcess>("SelectionCamera", cam.transform);
            pick.layer = "TransparentFX";
            pick.screenDownRes = 2;
            Camera pc = pick.gameObject.AddComponent<Camera>();
            pc.orthographic = true;
            pc.cullingMask = 1 << LayerMask.NameToLayer(pick.layer);
            return cam;
        }

        void BuildPed()
        {
            Add<AlriVex.Console>("Console");
            ped = Add<EditorPed>("EditorPed");
            ped.level = Add<LevelImproved>("Level");
            ped.editorCamera = EditorCamera(out ped.selectionPostProcess);
            // The Sprites/Default shader is looked up at run time for snapsMaterial.
            ped.snapsMaterial = new Material(Shader.Find("Sprites/Default"));

            Canvas canvas = Add<Canvas>("EditorCanvas");
            ui = ped.pedUI = canvas.gameObject.AddComponent<EditorPedUI>();
            ui.editor = ped;
            ui.canvas = canvas;
            ui.editorGroup = Add<CanvasGroup>("Editor", canvas.transform);
            ui.playGroup = Add<CanvasGroup>("Play", canvas.transform);
            ui.levelLoadedGroup = Add<CanvasGroup>("LevelLoaded", canvas.transform);
            // These lists and the text are private fields of EditorPedUI, set by reflection.
            // Levels go under the editor group; props and sign groups go under the group shown
            // once a level is loaded.
            Set(ui, "levelScrollList", levels = List("Levels", ui.editorGroup.transform));
            Set(ui, "propScrollList", props = List("Props", ui.levelLoadedGroup.transform));
            Set(ui, "signGroupList", signGroups = List("SignGroups", ui.levelLoadedGroup.transform));
            Set(ui, "activePropText", Add<Text>("ActiveProp", canvas.transform));

            inspector = Add<PropInspector>("Inspector", canvas.transform);
            inspector.group = inspector.gameObject.AddComponent<CanvasGroup>();
            // Each inspector template is inactive. The Int and String templates also get an
            // InputField and a Text label, and Field finds inspector items by their label text.
            inspector.buttonTemplate = Template<Button>("Button", inspector.transform).gameObject;
            inspector.textTemplate = Template<Text>("Text", inspector.transform, false).gameObject;
            inspector.dropdownTempate = Template<Dropdown>("Dropdown", inspector.transform, false).gameObject;
            inspector.toggleTemplate = Template<Toggle>("Toggle", inspector.transform).gameObject;
            InputInt ii = Template<InputInt>("Int", inspector.transform, false);
            ii.inputField = Add<InputField>("Input", ii.transform);
            ii.label = Add<Text>("Label", ii.transform);
            inspector.intInputTemplate = ii.gameObject;
            InputString si = Template<InputString>("String", inspector.transform, false);
            si.inputField = Add<InputField>("Input", si.transform);
            si.label = Add<Text>("Label", si.transform);
            inspector.stringInputTemplate = si.gameObject;
            Set(ui, "propInspector", inspector);
        }

        // The editor scene on its own: EditorPed loads the game's internals (GameManager.InitialGameManager).
        void Ped(string level = null, string data = null)
        {
            // Starts with a fresh engine and registers the scenes against the given data folder,
            // Boot.Data by default, with BuildPed building the editor scene. Three frames let
            // EditorPed load the game's internals and fill its lists.
            Boot.Fresh();
            Scenes.Register(data ?? Boot.Data, Boot.User);
            Host.RegisterScene("Editor", BuildPed);
            SceneManager.LoadScene("Editor");
            Host.Frames(3);
            // A level is opened by clicking its file entry, named with the .dat extension, in the
            // level list.
            if (level != null) Click(levels, level + ".dat");
        }

        static string[] Labels(ScrollList list)
        {
            // Gives each active button's first child Text, in hierarchy order.
            return list.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
        }

        static void Click(ScrollList list, string label)
        {
            // First throws InvalidOperationException when no active button has this label.
            list.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label).onClick.Invoke();
        }

        // The mouse over a world point of the editor's view.
        void Mouse(float x, float y)
        {
            // The view is orthographic with props at z 0, so the projected point is the pixel over
            // that world point.
            Host.SetMouse(view.WorldToScreenPoint(new Vector3(x, y, 0)));
        }

        /// <summary>
        /// Modifier keys go down first and up last. One frame runs while the key is held and
        /// another after it is released, so the editor sees both the press and the release.
        /// </summary>
        internal static void Press(KeyCode key, params KeyCode[] held)
        {
            foreach (KeyCode k in held) Host.SetKey(k, true);
            Host.SetKey(key, true);
            Host.Frame();
            Host.SetKey(key, false);
            foreach (KeyCode k in held) Host.SetKey(k, false);
            Host.Frame();
        }

        /// <summary>
        /// Sign groups in the level's order; new props are expected to go to group 0 until another
        /// group is picked.
        /// </summary>
        SignGroup Group(int i) { return ped.level.GetSignGroups()[i]; }

        T Place<T>(EntityType type, float x = 16.3f, float y = 13.3f) where T : Prop
        {
            // Chooses the active prop by its enum name, then Shift-clicks to place it. The cast
            // throws if the newly selected prop is not a T.
            ui.SetActiveProp(type.ToString());
            Mouse(x, y);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            return (T)ped.selectedProps[0];
        }

        T Pick<T>(float x, float y) where T : Prop
        {
            Mouse(x, y);
            Press(KeyCode.Mouse1);
            // Null when nothing is selected or when the first selected prop is not a T.
            return ped.selectedProps.Length > 0 ? ped.selectedProps[0] as T : null;
        }

        // Holds `key` at one world point and lets it go at another.
        void Drag(KeyCode key, Vector2 from, Vector2 to)
        {
            // Three frames: the key goes down at the first point, the mouse moves to the second,
            // and the key comes up there.
            Mouse(from.x, from.y);
            Host.SetKey(key, true);
            Host.Frame();
            Mouse(to.x, to.y);
            Host.Frame();
            Host.SetKey(key, false);
            Host.Frame();
        }

        // The inspector's items for the selected prop, found by label.
        GameObject Field(string label)
        {
            // Destroyed items fail Unity's null test and are skipped. Last takes the latest item
            // carrying the label.
            return inspector.UIElements.Last(e => e && e.GetComponentsInChildren<Text>().Any(t => t.text == label));
        }

        /// <summary>
        /// Sends the value as end-of-edit text, the path a typed entry takes, so the field's own
        /// clamping applies.
        /// </summary>
        void Int(string label, int value) { Field(label).GetComponent<InputInt>().inputField.onEndEdit.Invoke(value.ToString()); }
        void Tick(string label) { Toggle t = Field(label).GetComponent<Toggle>(); t.isOn = !t.isOn; }
        void Push(string label) { Field(label).GetComponent<Button>().onClick.Invoke(); }
        /// <summary>
        /// Counts dropdowns among the inspector items in their order, so 0 is the first dropdown
        /// shown for the selected prop.
        /// </summary>
        void Choose(int dropdown, int value) { inspector.UIElements.Where(e => e && e.GetComponent<Dropdown>()).ElementAt(dropdown).GetComponent<Dropdown>().value = value; }

        [Fact]
        public void EditorPedLoadsPlacesSavesAndPlaysALevel()
        {
            Ped();
            Assert.Empty(Host.Exceptions);
            Assert.Contains("Editor_Play.dat", Labels(levels));
            Assert.Contains("Wall", Labels(props));
            // From the first listing, the parent entry and then Levels2000 lead through the folder
            // list to the same level file.
            Click(levels, EditorPedUI.PARENT_DIRECTORY);
            Host.Frame();
            Assert.Contains("Levels2000", Labels(levels));
            Click(levels, "Levels2000");
            Host.Frame();
            Click(levels, "Editor_Play.dat");
            Assert.Equal(LevelImproved.Status.loaded, ped.level.status);
            Assert.Equal(new[] { "SignGroup: 0", "SignGroup: 1" }, Labels(signGroups));
            Assert.True(ui.levelLoadedGroup.interactable);

            ui.SetPropList("Dynamic");
            // Choosing Laser from the Dynamic list and Shift-clicking at (16.3, 12.6) is expected
            // to place it, selected, at local (2, 0, 0) in sign group 0.
            Click(props, "Laser");
            Mouse(16.3f, 12.6f);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            Laser laser = Group(0).Props.OfType<Laser>().Single();
            Assert.Equal(new Vector3(2, 0, 0), laser.transform.localPosition);
            Assert.Same(laser, ped.selectedProps[0]);

            // Save writes the level into Boot.Data, the folder Ped registered. SaveAndPlay then
            // makes this level the current one and shows the play UI.
            ui.Save();
            Assert.Contains("|T:Laser:", File.ReadAllText(Path.Combine(Boot.Data, "Levels2000", "Editor_Play.dat")));
            ui.SaveAndPlay();
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Same(ped.level, LevelImproved.current);
            Assert.Equal(1, ui.playGroup.alpha);
            Host.Frames(30);
            // After 30 frames the player is expected at the spawn's x and at most 0.2 below its y.
            Vector3 spawn = ped.level.spawn.ToSpawn_Position;
            Assert.Equal(spawn.x, PlayerMotorBest.GetPosition3().x, 3);
            Assert.InRange(spawn.y - PlayerMotorBest.GetPosition3().y, 0f, 0.2f);

            // Stopping is expected to return to the editor UI with no current level, while the
            // edited level keeps its laser.
            ui.StopAndReload();
            Host.Frame();
            Assert.Equal(1, ui.editorGroup.alpha);
            Assert.Null(LevelImproved.current);
            Assert.Single(ped.level.Props.OfType<Laser>());
            Assert.Empty(Host.Exceptions);
        }

        // Without a level folder yet (a first run) the level list is empty; a destroyed editor GUI leaves the list of GUIs.
        [Fact]
        public void EditorPedStartsWithoutALevelFolderAndForgetsADestroyedGUI()
        {
            // An empty data folder in the temp path, so no level folder exists; the prop list is
            // expected to fill regardless.
            string data = Path.Combine(Path.GetTempPath(), "alrivex-nolevels-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Ped(null, data);
            Assert.Empty(Host.Exceptions);
            Assert.Empty(Labels(levels));
            Assert.Contains("Wall", Labels(props));
            // Destroying the Console is expected to empty MyEditorGUI's private static guis array,
            // which the test reads by reflection.
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<AlriVex.Console>());
            Host.Frame();
            Assert.Empty((MyEditorGUI[])typeof(MyEditorGUI).GetField("guis", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void PlacingSnapsToTheCellOfTheSelectedSignGroup()
        {
            // In Editor_Base, sign group 0 has its origin at world (14, 13). The local points
            // listed below are the mouse points minus that origin, so (16.6, 13.7) gives (2.6,
            // 0.7).
            Ped("Editor_Base");
            // nothing without a chosen prop, nor without Shift
            Mouse(16.6f, 13.7f);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            ui.SetActiveProp("Crate");
            // Without Shift the click places nothing, and neither did the earlier Shift-click with
            // no prop chosen. The single Crate is the one the level already had.
            Press(KeyCode.Mouse0);
            Assert.Single(ped.level.Props.OfType<Crate>());

            // the point in the sign group goes to the nearest whole cell: (2.6, 0.7), (-1.6, -1.6), (1.4, -0.3)
            Assert.Equal(new Vector3(3, 1, 0), Place<Crate>(EntityType.Crate, 16.6f, 13.7f).transform.localPosition);
            Assert.Equal(new Vector3(-2, -2, 0), Place<Crate>(EntityType.Crate, 12.4f, 11.4f).transform.localPosition);
            Assert.Equal(new Vector3(1, 0, 0), Place<Crate>(EntityType.Crate, 15.4f, 12.7f).transform.localPosition);
            // New props go under the selected sign group, which is group 0 here.
            Assert.Same(Group(0), ped.selectedProps[0].transform.parent.GetComponent<SignGroup>());
            // held props sit half a cell lower (their editors' OnPropPlace)
            Assert.Equal(new Vector3(3, 0.5f, 0), Place<Key>(EntityType.Key, 16.6f, 13.7f).transform.localPosition);
            Assert.Equal(new Vector3(3, 0.5f, 0), Place<WireSign>(EntityType.WireSign, 16.6f, 13.7f).transform.localPosition);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void RightClickPicksTheSpriteUnderTheMouse()
        {
            Ped("Editor_Base");
            Crate crate = ped.level.Props.OfType<Crate>().Single();
            // The level's crate covers world (15, 11) to (16, 12), so (15.5, 11.5) is its middle.
            // Picking it puts its type name first in the inspector.
            Assert.Same(crate, Pick<Crate>(15.5f, 11.5f));
            Assert.Equal("Crate", inspector.UIElements.First(e => e).GetComponent<Text>().text);
            // (13.5, 13) lies over the level's spawn.
            Assert.IsType<Spawn>(Pick<Prop>(13.5f, 13f));
            // a click on no sprite keeps the selection
            Assert.IsType<Spawn>(Pick<Prop>(16.5f, 14.5f));
            // sign pieces and bounds only when selecting sign stuff
            ped.ToggleSelectSignStuff();
            // With sign stuff selectable, the same point (15.5, 11.5) now gives a sign filler, and
            // (31, 11) gives sign group 1's bounds.
            Assert.IsType<SignFiller>(Pick<Prop>(15.5f, 11.5f));
            Assert.IsType<SignGroupBounds>(Pick<Prop>(31f, 11f));
            // the picked prop's sign group is the one new props go into
            Assert.Same(Group(1).transform, Place<Crate>(EntityType.Crate).transform.parent);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void DraggingSnapsPropsAndSignGroupsAndRotateAndDeleteFollowTheRules()
        {
            Ped("Editor_Base");
            Laser laser = Place<Laser>(EntityType.Laser);
            // Each press turns the laser 90 degrees, E one way and Q the other. E gives 270, then
            // two Qs give 270 + 180 = 450, read back as 90.
            Press(KeyCode.E);
            Assert.Equal(270f, laser.transform.eulerAngles.z, 3);
            Press(KeyCode.Q);
            Press(KeyCode.Q);
            Assert.Equal(90f, laser.transform.eulerAngles.z, 3);

            Crate crate = Pick<Crate>(15.5f, 11.5f);
            // E is not expected to turn the crate; its rotation stays identity.
            Press(KeyCode.E);
            Assert.Equal(Quaternion.identity, crate.transform.rotation);
            // Dragging moves the prop by the mouse offset and then snaps it. The crate at (15,
            // 11), moved by (2.3, 0.9), is at (17.3, 11.9), which rounds to (17, 12).
            Drag(KeyCode.W, new Vector2(15.5f, 11.5f), new Vector2(17.8f, 12.4f));
            Assert.Equal(new Vector3(17, 12, 0), crate.transform.position);
            // dropped inside another sign group's bounds, the prop joins it
            Drag(KeyCode.W, new Vector2(17.5f, 12.5f), new Vector2(31.3f, 11.2f));
            Assert.Equal(Group(1).info.guid, crate.info.parent.Value);
            Assert.Same(Group(1).transform, crate.transform.parent);

            // S drags the sign group of the selected prop, which is group 1 now that the crate has
            // joined it. A move of (1.6, -0.3) is expected to leave the group at (34, 12).
            Drag(KeyCode.S, new Vector2(30f, 10f), new Vector2(31.6f, 9.7f));
            Assert.Equal(new Vector3(34, 12, 0), Group(1).transform.position);

            // X deletes the selected prop, but not the last one of its sign group
            Press(KeyCode.X);
            Assert.False(ped.level.Props.Contains(crate));
            Assert.Empty(ped.selectedProps);
            // Once the crate is gone the bounds are the group's last prop, and X is expected to
            // leave them in place.
            SignGroupBounds bounds = Group(1).GetBounds()[0];
            ped.SetSelectedProp(bounds);
            Press(KeyCode.X);
            Assert.Equal(new Prop[] { bounds }, Group(1).Props);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void RemovingTheSelectedSignGroupRemovesItsProps()
        {
            Ped("Editor_Base");
            SignGroup second = Group(1);
            SignGroupBounds bounds = second.GetBounds()[0];
            // Selecting a group's bounds makes that group the selected one, and
            // RemoveSelectedSignGroup removes it with its props. After a frame the removed objects
            // test false, as destroyed Unity objects do.
            ped.SetSelectedProp(bounds);
            ui.RemoveSelectedSignGroup();
            Host.Frame();
            Assert.Equal(1, ped.level.SignGroupCount);
            Assert.False(second);
            Assert.False(bounds);
            Assert.Empty(ped.selectedProps);
            // With group 1 gone, new props go to group 0.
            Assert.Same(Group(0).transform, Place<Crate>(EntityType.Crate).transform.parent);

            // the last one too: then none is selected, and S, Shift-click and painting do nothing
            ped.SetSelectedProp(Group(0).GetBounds()[0]);
            ui.RemoveSelectedSignGroup();
            Host.Frame();
            Assert.Equal(0, ped.level.SignGroupCount);
            Mouse(16.3f, 13.3f);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            // With no sign group left, Shift-click, S and painting in sign editing are each
            // expected to create and select nothing.
            Press(KeyCode.S);
            ped.ToggleSignEditing();
            Press(KeyCode.Mouse0);
            Assert.Empty(ped.selectedProps);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheMiddleMousePansAndUIScrollZooms()
        {
            Ped("Editor_Base");
            Assert.Equal(new Vector3(14, 13, -10), view.transform.position);
            // Panning moves the camera against the drag. Dragging from (14, 13) to (16, 12) moves
            // it by (-2, 1), to (12, 14).
            Drag(KeyCode.Mouse2, new Vector2(14f, 13f), new Vector2(16f, 12f));
            Assert.Equal(12f, view.transform.position.x, 3);
            Assert.Equal(14f, view.transform.position.y, 3);
            Host.SetAction("UIScroll", 1f);
            Host.Frame();
            // Scrolling grows the size by 100 times the frame time each frame, starting from 10.
            // Held for 60 more frames it is expected to stop at 30, and scrolling the other way to
            // stop at 0.5.
            Assert.Equal(10f + 100f * Host.FrameTime, ped.editorCamera.OrthoSize, 3);
            Host.Frames(60);
            Assert.Equal(30f, ped.editorCamera.OrthoSize);
            Host.SetAction("UIScroll", -1f);
            Host.Frames(60);
            Assert.Equal(0.5f, ped.editorCamera.OrthoSize);
        }

        // Cell (x, y) of the selected sign group, clicked at its centre.
        void Paint(int x, int y, KeyCode button = KeyCode.Mouse0, bool shift = false)
        {
            // The centre of cell (x, y) in group 0's local space, taken to world space for the
            // mouse. Paint(2, 2) clicks local (2.5, 2.5).
            Vector3 p = Group(0).transform.TransformPoint(new Vector3(x + 0.5f, y + 0.5f, 0));
            Mouse(p.x, p.y);
            if (shift) Press(button, KeyCode.LeftShift);
            else Press(button);
        }

        string Pieces()
        {
            Sign[] pieces = Group(0).SignPieces;
            return string.Join(" ", pieces.OfType<SignFiller>().Select(f => "F" + f.transform.localPosition.x + "," + f.transform.localPosition.y + ":" + f.width + "x" + f.height)
                .Concat(new[] { "C" + pieces.OfType<SignCorner>().Count(), "I" + pieces.OfType<SignInnerCorner>().Count() })
                .Concat(pieces.OfType<SignEdge>().Select(e => "E" + e.length).OrderBy(e => e)));
        }

        [Fact]
        public void PaintingCellsRebuildsTheSignShape()
        {
            Ped("Editor_Base");
            ped.ToggleSignEditing();
            Paint(2, 2);
            // One painted cell gives a 1x1 filler, four corners and four edges of length 1. Three
            // cells in a row merge into a 3x1 filler with edges of 3 along its long sides.
            Assert.Equal("F2,2:1x1 C4 I0 E1 E1 E1 E1", Pieces());
            Paint(3, 2);
            Paint(4, 2);
            Assert.Equal("F2,2:3x1 C4 I0 E1 E1 E3 E3", Pieces());
            Paint(2, 3);
            Paint(2, 4);
            // The column at (2, 3) and (2, 4) becomes a 1x2 filler of its own, and the L shape has
            // five outer corners and one inner one.
            Assert.Equal("F2,2:3x1 F2,3:1x2 C5 I1 E1 E1 E1 E1 E3 E3", Pieces());
            // Shift paints a cell of the sign that no filler covers; the right button clears it
            Paint(3, 3, KeyCode.Mouse0, true);
            // Shift-filling (3, 3) adds no filler but changes the outline: the test expects six
            // outer and two inner corners, with two of the length 1 edges gone.
            Assert.Equal("F2,2:3x1 F2,3:1x2 C6 I2 E1 E1 E3 E3", Pieces());
            Paint(3, 3, KeyCode.Mouse1);
            // Clearing (3, 3) brings back the outline from before it was filled.
            Assert.Equal("F2,2:3x1 F2,3:1x2 C5 I1 E1 E1 E1 E1 E3 E3", Pieces());
            // a hole gives an outline of its own; cells off the grid are ignored
            Paint(4, 3);
            Paint(4, 4);
            Paint(3, 4);
            // (4, 3), (4, 4) and (3, 4) add two fillers and leave (3, 3) as a hole among painted
            // cells. (-1, 0) is outside the grid and changes nothing.
            Paint(-1, 0);
            Assert.Equal("F2,2:3x1 F2,3:1x2 F4,3:1x2 F3,4:1x1 C4 I4 E3 E3 E3 E3", Pieces());
            // Every sign piece is also counted among the group's props.
            Assert.Equal(Group(0).SignPieces.Length, Group(0).Props.Count(p => p is Sign));
            Assert.Empty(Host.Exceptions);
        }

        // the older filler pass over the shape cells: a run stops at its row's end and at the grid's last cell, an area climbs to the grid's top
        [Fact]
        public void GenShapeFillsEachAreaOfTheShape()
        {
            Ped("Editor_Base");
            SignGroup group = Group(0);
            Sign[] before = group.SignPieces;
            // The indices read as y * 16 + x on a 16-wide grid: 95 is (15, 5), 96 wraps to (0, 6),
            // and 218 to 220, 234 to 236 and 250 to 255 are x 10 onward in rows 13 to 15, as the
            // expected fillers show.
            foreach (int cell in new[] { 95, 96, 218, 219, 220, 234, 235, 236, 250, 251, 252, 253, 254, 255 }) group.SetCell(cell, 1);
            group.GenShape();
            // Only fillers that GenShape added are compared; the pieces that were there before are
            // subtracted.
            Assert.Equal(new[] { "15,5:1x1", "0,6:1x1", "10,13:3x3", "13,15:3x1" }, group.SignPieces.Except(before).OfType<SignFiller>()
                .Select(f => f.transform.localPosition.x + "," + f.transform.localPosition.y + ":" + f.width + "x" + f.height));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void EachPropTypeShowsTheInspectorOfItsDrawer()
        {
            Ped("Editor_Base");
            // A prefab's index is the number of its EntityType, so casting the index places that
            // prefab's type.
            GameObject[] prefabs = Resource.GetResourceRef().prefabs;
            int shown = 0;
            for (int i = 0; i < prefabs.Length; i++)
            {
                Prop prefab = prefabs[i] ? prefabs[i].GetComponent<Prop>() : null;
                // Empty slots and prefab types with no registered drawer are skipped. The final
                // count must equal the number of registered drawers.
                if (!prefab || !ui.customEditors.TryGetValue(prefab.GetType(), out Type drawer)) continue;
                Prop p = Place<Prop>((EntityType)i);
                Assert.IsType(drawer, ui.selectedPropEditor);
                Assert.Equal(((EntityType)i).ToString(), inspector.UIElements.First(e => e).GetComponent<Text>().text);
                shown++;
            }
            Assert.Equal(ui.customEditors.Count, shown);
            Crate crate = Place<Crate>(EntityType.Crate);
            // A crate gets the general CustomPedEditor, whose GUID field writes the prop's guid.
            Assert.Equal(typeof(CustomPedEditor), ui.selectedPropEditor.GetType());
            Field("GUID").GetComponent<InputString>().inputField.onEndEdit.Invoke("crate01");
            Assert.Equal("crate01", crate.info.guid);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void InspectorFieldsChangeSizesSpritesModesAndDirections()
        {
            Ped("Editor_Base");
            SignEdge edge = Place<SignEdge>(EntityType.SignEdge);
            // Length is clamped at 50: 80 becomes 50 and the field shows 50. IncreaseValue at 50
            // stays at 50, and DecreaseValue gives 49.
            Int("Length", 5);
            Assert.Equal(5, edge.length);
            Int("Length", 80);
            Assert.Equal(50, edge.length);
            Assert.Equal("50", Field("Length").GetComponent<InputInt>().inputField.text);
            Field("Length").GetComponent<InputInt>().IncreaseValue();
            Assert.Equal(50, edge.length);
            Field("Length").GetComponent<InputInt>().DecreaseValue();
            Assert.Equal(49, edge.length);
            // a cleared field counts as 0, clamped
            Field("Length").GetComponent<InputInt>().inputField.onEndEdit.Invoke("");
            Assert.Equal(1, edge.length);
            SignFiller filler = Place<SignFiller>(EntityType.SignFiller);
            Int("Width", 3);
            Int("Height", 2);
            Assert.Equal(new[] { 3, 2 }, new[] { filler.width, filler.height });
            Exit exit = Place<Exit>(EntityType.Exit);
            Int("Height", 4);
            // Choose(0, 1) sets the first dropdown to option 1, which for the exit is its prop tag
            // index.
            Choose(0, 1);
            Assert.Equal(new[] { 4, 1 }, new[] { (int)exit.height, exit.propTagIndex });
            Wall wall = Place<Wall>(EntityType.Wall);
            Int("Length", 3);
            Choose(0, 1);
            Assert.Equal(new[] { 3, 1 }, new[] { wall.length, wall.index });
            Platform platform = Place<Platform>(EntityType.Platform);
            Int("Length", 4);
            Choose(0, 2);
            Assert.Equal(new[] { 4, 2 }, new[] { platform.length, platform.endCapState });
            PlatformBridge bridge = Place<PlatformBridge>(EntityType.PlatformBridge);
            bool onRight = bridge.onRight;
            Push("Switch Base");
            Assert.NotEqual(onRight, bridge.onRight);
            Saw saw = Place<Saw>(EntityType.Saw);
            Int("Size", 3);
            Assert.Equal(3, saw.sawDiam);
            JumpPad pad = Place<JumpPad>(EntityType.JumpPad);
            // A force above the pad's maximum is expected to be stored as maxForce.
            Int("Force", 1000);
            Assert.Equal(pad.maxForce, pad.Force);
            Decorator decorator = Place<Decorator>(EntityType.Decorator);
            Choose(0, 2);
            Assert.Equal(2, decorator.index);
            SignCorner corner = Place<SignCorner>(EntityType.SignCorner);
            bool square = corner.squareCorner;
            Tick("Squared");
            Assert.NotEqual(square, corner.squareCorner);
            SafePortal safe = Place<SafePortal>(EntityType.SafePortal);
            Tick("IsPump");
            Assert.True(safe.isPump);
            DoorPortal door = Place<DoorPortal>(EntityType.DoorPortal);
            // The push sets the door to preConnnected, and the inspector then shows that mode's
            // name as a text item. Each Direction push flips the open direction.
            Push("PortalMode");
            Assert.Equal(Portal.PortalMode.preConnnected, door.GetPortalMode());
            Assert.Equal("preConnnected", Field("preConnnected").GetComponent<Text>().text);
            Vector3 open = door.GetOpenDirection;
            Push("Direction");
            Assert.Equal(-open, door.GetOpenDirection);
            Push("Direction");
            Assert.Equal(open, door.GetOpenDirection);
            VerticalPortal hatch = Place<VerticalPortal>(EntityType.VerticalPortal);
            VerticalPortal.DoorFunction function = hatch.doorFunction;
            Push("Direction");
            Assert.NotEqual(function, hatch.doorFunction);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void PistonAndCrusherTimingsAreSetFromTheInspector()
        {
            Ped("Editor_Base");
            foreach (EntityType type in new[] { EntityType.Piston, EntityType.Crusher })
            {
                // dynamic reads canMove, skipFirstDelay and the other fields by name on whichever
                // type was placed.
                dynamic p = Place<Actionable>(type);
                bool loop = p.canMove.Value, skip = p.skipFirstDelay.Value;
                Tick("Loop on Play");
                Choose(0, 1);
                Int("Length", 6);
                // Delay 3 is stored as currentDelay 300, 100 for each unit, and option 1 of the
                // second dropdown sets delay to 1. Option 1 of the first dropdown is expected to
                // give currentState 2.
                Int("Delay", 3);
                Choose(1, 1);
                Tick("Skip First Delay");
                Assert.Equal(!loop, p.canMove.Value);
                Assert.Equal(2, p.currentState.Value);
                Assert.Equal(6f, (float)p.length);
                Assert.Equal(300, p.currentDelay.Value);
                Assert.Equal(1, (int)p.delay);
                Assert.Equal(!skip, p.skipFirstDelay.Value);
            }
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ElevatorSpotsAreAddedSetAndRemoved()
        {
            Ped("Editor_Base");
            Elevator elevator = Place<Elevator>(EntityType.Elevator);
            int count = elevator.landingSpots.Count;
            // Add appends a spot one above the last, and after a frame the inspector has a field
            // for it. The second int field edits spot 1.
            Push("Add");
            Host.Frame();
            Assert.Equal(count + 1, elevator.landingSpots.Count);
            Assert.Equal(elevator.landingSpots[count - 1] + 1, elevator.landingSpots[count]);
            inspector.UIElements.Where(e => e && e.GetComponent<InputInt>()).ElementAt(1).GetComponent<InputInt>().inputField.onEndEdit.Invoke("7");
            Assert.Equal(7, elevator.landingSpots[1]);
            // The spot 1 button sends the elevator there, setting both its state and its target to
            // 1.
            Push("Spot 1");
            Assert.Equal(1, elevator.currentState.Value);
            Assert.Equal(1, elevator.targetIndex.Value);
            // The second X button removes spot 1, the one set to 7.
            inspector.UIElements.Where(e => e && e.GetComponentInChildren<Text>().text == "X").ElementAt(1).GetComponent<Button>().onClick.Invoke();
            Host.Frame();
            Assert.Equal(count, elevator.landingSpots.Count);
            Assert.DoesNotContain(7, elevator.landingSpots);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void LeverAndButtonLinksAreAddedAndRemovedFromTheInspector()
        {
            Ped("Editor_Base");
            for (int k = 0; k < 2; k++)
            {
                // Each pass places a door two units higher than the last, with a lever on the
                // first pass and a button on the second.
                Actionable target = Place<Actionable>(EntityType.Door, 11.3f, 12.3f + 2 * k);
                Actionable s = Place<Actionable>(k == 0 ? EntityType.Lever : EntityType.Button);
                // Add arms linking: the next right-click links the picked prop both ways and
                // leaves the switch selected.
                Push("Add");
                // the next prop picked is linked instead of selected
                Assert.Same(s, Pick<Prop>(11.5f, 13f + 2 * k));
                Assert.Contains(target, s.linkProp);
                Assert.Contains(s, target.linkProp);
                Host.Frame();
                // The inspector lists the link under the target's name, and pushing it selects the
                // target. With the switch selected again, its x removes the link from both sides.
                Push(target.name);
                Assert.Same(target, ped.selectedProps[0]);
                ped.SetSelectedProp(s);
                Host.Frame();
                Push("x");
                Assert.Empty(s.linkProp);
                Assert.Empty(target.linkProp);
            }
            Assert.Empty(Host.Exceptions);
        }

        // The older editor beside the game's internals, with a level set (loaded and named).
        Editor2000 old;

        void Editor2000Scene(string level)
        {
            // Play_Internals is loaded alone and the Editor2000 scene added to it. After 2 frames
            // the level is named and loaded by hand and sign group 0 is selected.
            Boot.Fresh();
            Scenes.Register(Boot.Data, Boot.User);
            Host.RegisterScene("Editor2000", () =>
            {
                Add<AlriVex.Console>("Console");
                old = Add<Editor2000>("Editor2000");
                // The older editor takes the Camera component rather than the movement script, and
                // a selection node with a renderer of its own.
                old.editorCamera = EditorCamera(out old.selectionPostProcess).GetComponent<Camera>();
                old.snapsMaterial = new Material(Shader.Find("Sprites/Default"));
                old.selectionNode = Add<SelectionNode>("SelectionNode").gameObject;
                old.selectionNode.AddComponent<MeshRenderer>();
                old.level = Add<LevelImproved>("Level");
            });
            SceneManager.LoadScene("Play_Internals");
            SceneManager.LoadScene("Editor2000", LoadSceneMode.Additive);
            Host.Frames(2);
            old.level.filename = old.currentFileName = level;
            old.level.Load();
            Editor2000.SetSelectedSignGroup(old.level.GetSignGroups()[0], true);
        }

        [Fact]
        public void Editor2000PlacesPicksMovesRotatesAndDeletes()
        {
            Editor2000Scene("Editor_Base");
            Crate crate = old.level.Props.OfType<Crate>().Single();
            // Shift-click places the first dynamic prop on the rounded world point
            Mouse(16.4f, 13.6f);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            Saw saw = Assert.IsType<Saw>(Assert.Single(Editor2000.GetSelectedProps()));
            Assert.Equal(new Vector3(16, 14, 0), saw.transform.position);

            // right-click picks the collider under the mouse; with Shift it adds to the selection and takes away
            Mouse(15.5f, 11.8f);
            // A plain right-click replaces the selection with the crate. A Shift right-click adds
            // the saw, and the selection node moves midway between them, ((15 + 16) / 2, (11 + 14)
            // / 2) = (15.5, 12.5).
            Press(KeyCode.Mouse1);
            Assert.Equal(new Prop[] { crate }, old.selectedProps);
            Mouse(16.1f, 14.1f);
            Press(KeyCode.Mouse1, KeyCode.LeftShift);
            Assert.Equal(new Prop[] { crate, saw }, old.selectedProps);
            Assert.Equal(new Vector3(15.5f, 12.5f, 0), old.selectionNode.transform.position);

            // W drags the selection; letting go snaps every prop by the first one's offset
            Host.SetKey(KeyCode.W, true);
            Host.Frame();
            Mouse(13.8f, 14.3f);
            Host.Frame();
            Host.SetKey(KeyCode.W, false);
            Host.Frame();
            Assert.Equal(new Vector3(13, 11, 0), crate.transform.position);
            Assert.Equal(new Vector3(14, 14, 0), saw.transform.position);
            Mouse(14.1f, 13.9f);
            // A Shift right-click on a selected prop takes it out of the selection.
            Press(KeyCode.Mouse1, KeyCode.LeftShift);
            Assert.Equal(new Prop[] { crate }, old.selectedProps);

            // E and Q turn a prop that rotates by the angle snaps, once per press
            Mouse(10.5f, 13f);
            Press(KeyCode.Mouse1);
            SignEdge edge = Assert.IsType<SignEdge>(old.selectedProps[0]);
            float z = edge.transform.eulerAngles.z;
            // Holding E for three frames turns the edge by a single snap of -90 degrees, not
            // three; Q turns it back.
            Host.SetKey(KeyCode.E, true);
            Host.Frames(3);
            Host.SetKey(KeyCode.E, false);
            Host.Frame();
            Assert.Equal(-90f, Mathf.DeltaAngle(z, edge.transform.eulerAngles.z), 3);
            Press(KeyCode.Q);
            Assert.Equal(0f, Mathf.DeltaAngle(z, edge.transform.eulerAngles.z), 3);

            // X deletes the selected edge from the level and clears the selection.
            Press(KeyCode.X);
            Assert.False(old.level.Props.Contains(edge));
            Assert.Empty(old.selectedProps);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void Editor2000HandsTheNextPickedPropToATriggerAndKeepsTheSelection()
        {
            Editor2000Scene("Editor_Base");
            Crate crate = old.level.Props.OfType<Crate>().Single();
            Mouse(16.4f, 13.6f);
            Press(KeyCode.Mouse0, KeyCode.LeftShift);
            Saw saw = (Saw)old.selectedProps[0];
            Trigger trigger = new GameObject("Trigger").AddComponent<Trigger>();
            // With gettingLinkProp set and GetPropToLink running, the next right-clicked prop goes
            // into the trigger's links instead of the selection, and the flag is cleared.
            trigger.gettingLinkProp = true;
            trigger.StartCoroutine(trigger.GetPropToLink());
            Host.Frame();
            Mouse(15.5f, 11.8f);
            Press(KeyCode.Mouse1);
            Assert.Equal(new Actionable[] { crate }, trigger.linkProp);
            Assert.False(trigger.gettingLinkProp);
            Assert.Equal(new Prop[] { saw }, Editor2000.GetSelectedProps());

            Editor2000.SetSelectedProps(new Prop[] { crate });
            // With the crate as the only selection, GetNextProp is expected to return null.
            Assert.Null(Editor2000.GetNextProp());
            Editor2000.SetSelectedSignGroup(old.level.GetSignGroups()[1], true);
            // Selecting sign group 1 makes its centre the editor centre, expected at (32, 12).
            // With no props selected, the selection node goes to the origin.
            Assert.Equal(new Vector2(32, 12), Editor2000.GetEditorCenter());
            Editor2000.SetSelectedProps(new Prop[0]);
            Editor2000.UpdateSelectionNodeTarget();
            Assert.Equal(Vector3.zero, old.selectionNode.transform.position);
        }
    }
}

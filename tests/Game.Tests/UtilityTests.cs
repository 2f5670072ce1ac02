/*
 * Tests a range of game utilities against an engine that Host steps frame by frame: level
 * profiling, scene and object lists, camera and lighting components, file formats, texture work,
 * geometry helpers, ID bookkeeping, text formatting, mesh building and uploads. StartWith boots
 * the Master scene and adds a test's objects after the scene's own. Plain gives an empty engine
 * with the same data and user paths. Tests that change shared static state, such as the PropID
 * table, FileUploader.uploadServer, Host.Log, ContentManager.reloadArea or the current culture,
 * set it back before they end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using AlriVex;
using Example;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Only fields declared on the object's own runtime type are searched; an unknown name
        /// leaves GetField null, so SetValue throws a NullReferenceException.
        /// </summary>
        static void SetPrivate(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        }

        // The start's scenes with more in "Master" and "lobby", as the game's scenes would hold it; no user save.
        static void StartWith(Action master, Action lobby)
        {
            Boot.Fresh();
            // Removed before Scenes.Register, so the start sees an empty user folder whatever
            // earlier tests wrote.
            if (Directory.Exists(Boot.User)) Directory.Delete(Boot.User, true);
            Scenes.Register(Boot.Data, Boot.User);
            // The test's setup runs after Scenes.Master has built the scene, so its
            // FindObjectOfType calls find the scene's own managers.
            Host.RegisterScene("Master", () => { Scenes.Master(); master(); });
            // Without a lobby callback this helper registers no lobby builder.
            if (lobby != null) Host.RegisterScene("lobby", () => { Scenes.Lobby(); lobby(); });
            SceneManager.LoadScene("Master");
            // LoadScene takes effect on the next frame, so one frame is run before the test goes
            // on.
            Host.Frame();
        }

        // A plain scene: a fresh engine with the start's paths.
        static void Plain()
        {
            Boot.Fresh();
            Scenes.Register(Boot.Data, Boot.User);
        }

        static void StartProfiling(ProfileDude.ProfileMode mode)
        {
            ContentData levels = ScriptableObject.CreateInstance<ContentData>();
            levels.contentName = "U_Profile";
            // The fourth ObjectData flag marks an entry as a level (the ContentData test shows an
            // entry with it false is not counted), so the profiler has two levels to visit.
            levels.objects.Add(new ContentData.ObjectData("U_Flat", Vector3.zero, true, true));
            levels.objects.Add(new ContentData.ObjectData("LobbySpawn", Vector3.zero, true, true));
            StartWith(() =>
            {
                ProfileDude dude = new GameObject("ProfileDude").AddComponent<ProfileDude>();
                dude.profileMode = mode;
                dude.levelData = levels;
                dude.pauseDuration = 1;
                // area is private and is set by reflection.
                SetPrivate(dude, "area", 129);
                Object.FindObjectOfType<InitializeGameManager>().profileDude = dude;
            }, () =>
            {
                // Every LevelImproved in the lobby gets the profiling content as its only
                // dependent-level list.
                foreach (LevelImproved level in Object.FindObjectsOfType<LevelImproved>()) level.dependentLevels = new[] { levels };
            });
        }

        [Fact]
        public void ProfileDudeVisitsEachLevelInPuzzleModeAndSavesItsScreenshot()
        {
            string folder = SaveSystem.PathToScreenshots + "U_Profile/";
            // Cleared first so the PNG checks below can pass only on files written by this run.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            StartProfiling(ProfileDude.ProfileMode.Screenshots);
            Host.Frames(400);
            Assert.Empty(Host.Exceptions);
            foreach (string level in new[] { "U_Flat", "LobbySpawn" })
            {
                byte[] png = File.ReadAllBytes(folder + level + ".png");
                // A PNG starts with byte 0x89, and its IHDR chunk holds the width at bytes 16 to
                // 19 and the height at 20 to 23, big-endian, so each screenshot is expected to be
                // 720 by 405.
                Assert.Equal(0x89, png[0]);
                Assert.Equal(720, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                Assert.Equal(405, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            }
            Directory.Delete(folder, true);
            // After profiling, the last visited level stays current and the game is no longer in
            // puzzle mode.
            Assert.Equal("LobbySpawn", LevelImproved.current.filename);
            Assert.NotEqual(GameState.puzzleMode, GameManager.GetGameState());
        }

        [Fact]
        public void ProfileDudeLogsTheReportOfEachLevelInPuzzleMode()
        {
            List<string> reports = new List<string>();
            StartProfiling(ProfileDude.ProfileMode.Report);
            // The hook is set after the start, so start-up logs are skipped. Messages holding a
            // CRLF are taken as reports; their first line and the game state at the moment of
            // logging are kept.
            Host.Log = (type, message) =>
            {
                if (message.Contains("\r\n")) reports.Add(message.Substring(0, message.IndexOf('\r')) + " " + GameManager.GetGameState());
            };
            Host.Frames(400);
            // Reset so later logging does not go into this list.
            Host.Log = null;
            Assert.Equal(new[] { "U_Flat puzzleMode", "LobbySpawn puzzleMode" }, reports);
        }

        // ContentManager lists the tagged objects through its OptimizingUtil once the area is loaded; a list button toggles its object.
        [Fact]
        public void OptimizingUtilListsItsTaggedObjectsAndTogglesThem()
        {
            ScrollList list = null;
            GameObject props = null;
            StartWith(() =>
            {
                ContentManager content = Object.FindObjectOfType<ContentManager>();
                OptimizingUtil util = new GameObject("OptimizingUtil").AddComponent<OptimizingUtil>();
                list = new GameObject("SceneList").AddComponent<ScrollList>();
                list.group = list.gameObject.AddComponent<CanvasGroup>();
                GameObject template = new GameObject("Item", typeof(Button));
                new GameObject("Label", typeof(Text)).transform.SetParent(template.transform, false);
                template.transform.SetParent(list.transform, false);
                // The template is inactive and is set through reflection because buttonTemplate is
                // private; GetComponentsInChildren below skips inactive objects, so it finds only
                // the buttons made from the template.
                template.SetActive(false);
                SetPrivate(list, "buttonTemplate", template);
                util.uiList = list;
                content.sceneList = util;
                content.showSceneList = true;
                // Both objects carry the OptimizeUtil tag; only Props is kept because its active
                // state is checked later.
                props = new GameObject("Props") { tag = "OptimizeUtil" };
                new GameObject("Lights") { tag = "OptimizeUtil" };
            }, null);
            // 60 frames let the area load, after which the list is expected to be shown at alpha
            // 1.
            Host.Frames(60);
            Assert.Equal(1f, list.group.alpha);
            List<string> names = new List<string>();
            Button propsButton = null;
            foreach (Button button in list.GetComponentsInChildren<Button>())
            {
                string name = button.GetComponentInChildren<Text>().text;
                names.Add(name);
                if (name == "Props") propsButton = button;
            }
            // Sorted because the order of the buttons is not part of the check.
            names.Sort();
            Assert.Equal(new[] { "Lights", "Props" }, names);
            // Each click flips the active state of the button's object.
            propsButton.onClick.Invoke();
            Assert.False(props.activeSelf);
            propsButton.onClick.Invoke();
            Assert.True(props.activeSelf);
        }

        [Fact]
        public void ProbeSceneLoaderButtonsLoadActivateAndUnloadItsScenes()
        {
            Plain();
            // Only scene A has a builder, and its object shows whether A is loaded; B is checked
            // only for being loaded.
            Host.RegisterScene("U_ProbeA", () => new GameObject("InProbeA"));
            ProbeSceneLoader loader = new GameObject("ProbeSceneLoader").AddComponent<ProbeSceneLoader>();
            loader.sceneA = "U_ProbeA";
            loader.sceneB = "U_ProbeB";
            // Host.Click presses a loader button by its label; two frames follow each click before
            // anything is checked.
            Host.Click("Load Scene A");
            Host.Frames(2);
            Host.Click("Load Scene B");
            Host.Frames(2);
            Assert.True(GameObject.Find("InProbeA"));
            Assert.True(SceneManager.GetSceneByName("U_ProbeB").isLoaded);
            Host.Click("Scene A active");
            Host.Frames(2);
            Assert.Equal("U_ProbeA", SceneManager.GetActiveScene().name);
            Host.Click("Unload Scene A");
            Host.Frames(2);
            Assert.False(GameObject.Find("InProbeA"));
            // The loader lives in the plain scene, so unloading A leaves it in place.
            Assert.True(loader);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CameraMovementTestMovesLeftWithJAndRightWithL()
        {
            Plain();
            CameraMovementTest cam = new GameObject("Camera").AddComponent<CameraMovementTest>();
            cam.useThisCam = true;
            cam.moveSpeed = 12f;
            Host.Frame();
            // Each frame with J held moves x by moveSpeed * 0.05 / 60 = 0.01, so 10 frames end at
            // -0.1.
            Host.SetKey(KeyCode.J, true);
            Host.Frames(10);
            Host.SetKey(KeyCode.J, false);
            Assert.Equal(-10 * 12f * 0.05f / 60f, cam.transform.position.x, 0.0001);
            // 30 frames with L held add 0.3, for a net 0.2 = 20 * 0.01.
            Host.SetKey(KeyCode.L, true);
            Host.Frames(30);
            Assert.Equal(20 * 12f * 0.05f / 60f, cam.transform.position.x, 0.0001);
            Assert.Equal(60, Application.targetFrameRate);
        }

        [Fact]
        public void LightMapManagerSetsItsLightmaps()
        {
            Plain();
            LightMapManager manager = new GameObject("LightMapManager").AddComponent<LightMapManager>();
            manager.near1 = new Texture2D(2, 2);
            manager.far1 = new Texture2D(2, 2);
            Host.Frame();
            // A single lightmap entry, with near1 as its directional map and far1 as its colour
            // map.
            Assert.Single(LightmapSettings.lightmaps);
            Assert.Same(manager.near1, LightmapSettings.lightmaps[0].lightmapDir);
            Assert.Same(manager.far1, LightmapSettings.lightmaps[0].lightmapColor);
        }

        // The crate's position in the .save (in hundreds) places the test object.
        [Fact]
        public void WorldObjectTestPlacesItselfFromTheCrateInItsSave()
        {
            Plain();
            // An info block with version 1 and a Crate block whose TP value is 1,2.5,0.
            File.WriteAllText(SaveSystem.Path + "U_World.save", "|T:SavefileInfo:G:-1:PA:-1:|\r\nversion\r\n1\r\n|T:Crate:G:u0crate0:PA:-1:|\r\nTP\r\n1,2.5,0\r\n");
            Host.RegisterScene("U_World", () => new GameObject("WorldObjectTest").AddComponent<WorldObjectTest>().level = "U_World");
            SceneManager.LoadScene("U_World");
            Host.Frame();
            // Deleted right after the frame that read it, before any assert can fail.
            File.Delete(SaveSystem.Path + "U_World.save");
            // 1, 2.5 and 0 times 100 give (100, 250, 0).
            Assert.Equal(new Vector3(100, 250, 0), GameObject.Find("WorldObjectTest").transform.position);
        }

        static Mesh Triangle()
        {
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(1, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 3) };
            // Every coordinate is distinct per axis, so each written number can be traced to one
            // component.
            mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.right };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1) };
            mesh.triangles = new[] { 0, 1, 2 };
            return mesh;
        }

        [Fact]
        public void OBJWritesTheMeshAndItsMirroredAndFlippedVariantsAndTheUVFilesRoundTrip()
        {
            Plain();
            // A g line with the name, one v, vn and vt line per vertex, blank lines after the v
            // and vn blocks, and faces with 1-based v/vt/vn indices.
            Assert.Equal("g tri\nv 1 0 0\nv 0 2 0\nv 0 0 3\n\nvn 0 1 0\nvn 0 1 0\nvn 1 0 0\n\nvt 0 0\nvt 1 0\nvt 0.5 1\nf 1/1/1 2/2/2 3/3/3\n", OBJ.MeshToString(Triangle(), "tri"));
            // A scale of (-1,1,1) negates x on each vertex and normal. With true passed, the face
            // comes out as 1,3,2, reversing the winding that the mirror would turn inside out.
            string mirrored = OBJ.MeshToString(Triangle(), "tri", new Vector3(-1, 1, 1), true);
            Assert.Contains("v -1 0 0\n", mirrored);
            Assert.Contains("vn -1 0 0\n", mirrored);
            Assert.EndsWith("f 1/1/1 3/3/3 2/2/2\n", mirrored);
            // the same file where the culture writes a decimal comma
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats 0.5 as 0,5, so the check shows numbers are written independent of
            // culture; finally restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Contains("vt 0.5 1\n", OBJ.MeshToString(Triangle(), "tri")); }
            finally { CultureInfo.CurrentCulture = culture; }

            // UV files are named from the folder above the data folder.
            string folder = Path.GetFileName(Application.dataPath) + "/";
            // MeshToFile takes the full data path, while ReadUVCoords and WriteUVCoords take paths
            // that begin with the data folder's name.
            OBJ.MeshToFile(Triangle(), Application.dataPath + "/", "U_Tri");
            Assert.Equal(Triangle().uv, OBJ.ReadUVCoords(folder + "U_Tri.obj"));
            Vector2[] uvs = { new Vector2(0.25f, 0.5f), new Vector2(0.125f, 0), new Vector2(1, 0.75f) };
            // The source file is copied with its UVs replaced; the StartsWith check shows the
            // group and vertex lines are kept.
            OBJ.WriteUVCoords(folder + "U_Tri.obj", folder + "U_Tri2.obj", uvs);
            Assert.Equal(uvs, OBJ.ReadUVCoords(folder + "U_Tri2.obj"));
            Assert.StartsWith("g U_Tri\nv 1 0 0\n", File.ReadAllText(Application.dataPath + "/U_Tri2.obj"));
            File.Delete(Application.dataPath + "/U_Tri2.obj");
            // Two UVs for a three-vertex mesh: no file is written.
            OBJ.WriteUVCoords(folder + "U_Tri.obj", folder + "U_Tri2.obj", new Vector2[2]);
            Assert.False(File.Exists(Application.dataPath + "/U_Tri2.obj"));
            File.Delete(Application.dataPath + "/U_Tri.obj");
            // A missing file gives null rather than an exception.
            Assert.Null(OBJ.ReadUVCoords(folder + "U_Tri.obj"));
        }

        [Fact]
        public void TexturePainterMultipliesItsBrushIntoItsTextureAtTheHit()
        {
            Plain();
            TexturePainter painter = new GameObject("Painter", typeof(MeshRenderer)).AddComponent<TexturePainter>();
            painter.myRenderer = painter.GetComponent<MeshRenderer>();
            painter.textureName = "_MainTex";
            // refTex is an all-white 8x8 source; white multiplied by any colour gives that colour,
            // so painted pixels should equal the brush's.
            painter.refTex = new Texture2D(8, 8);
            Color[] white = new Color[64];
            for (int i = 0; i < white.Length; i++) white[i] = Color.white;
            painter.refTex.SetPixels(white);
            painter.brushTex = new Texture2D(2, 2);
            // SetPixels fills rows from the bottom: red at (0,0), green at (1,0), blue at (0,1),
            // black at (1,1).
            painter.brushTex.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.black });
            Host.Frame();
            // UV (0.5, 0.25) on 8x8 is pixel (4, 2), where the brush's first pixel lands, so the
            // brush covers x 4 to 5 and y 2 to 3.
            painter.PaintSpot(new RaycastHit { textureCoord = new Vector2(0.5f, 0.25f) });
            Texture2D tex = (Texture2D)painter.myRenderer.material.mainTexture;
            Assert.Equal(Color.red, tex.GetPixel(4, 2));
            Assert.Equal(Color.green, tex.GetPixel(5, 2));
            Assert.Equal(Color.blue, tex.GetPixel(4, 3));
            Assert.Equal(Color.black, tex.GetPixel(5, 3));
            Assert.Equal(Color.white, tex.GetPixel(3, 2));
            // The painted texture set on the material is a separate texture; refTex itself stays
            // white.
            Assert.Equal(Color.white, painter.refTex.GetPixel(4, 2));
            // At the edge the brush is cut to what fits.
            painter.PaintSpot(new RaycastHit { textureCoord = new Vector2(0.9f, 0.9f) });
            Assert.Equal(Color.red, tex.GetPixel(7, 7));
            Assert.Equal(Color.white, tex.GetPixel(0, 0));
            // a cut brush keeps its rows
            painter.PaintSpot(new RaycastHit { textureCoord = new Vector2(0.9f, 0.5f) });
            Assert.Equal(Color.blue, tex.GetPixel(7, 5));
        }

        // Source pixel (x, y) holds r = x, g = y.
        static Texture2D Ramp(int size)
        {
            Texture2D tex = new Texture2D(size, size);
            Color[] pixels = new Color[size * size];
            // Index i maps to x = i % size and y = i / size, matching the row order of SetPixels;
            // channels go above 1 so results read as source coordinates.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(i % size, i / size, 0, 1);
            tex.SetPixels(pixels);
            return tex;
        }

        [Fact]
        public void ResizeTextureSamplesNearestBilinearOrAverage()
        {
            // Scale 0.5 turns 4x4 into 2x2; nearest target (1,1) takes source (2,2).
            Texture2D nearest = Utilities.ResizeTexture(Ramp(4), Utilities.ImageFilterMode.Nearest, 0.5f);
            Assert.Equal(2, nearest.width);
            Assert.Equal(new Color(2, 2, 0, 1), nearest.GetPixel(1, 1));
            Texture2D average = Utilities.ResizeTexture(Ramp(4), Utilities.ImageFilterMode.Average, 0.5f);
            Assert.Equal(new Color(0, 0, 0, 1), average.GetPixel(0, 0));
            Assert.Equal(new Color(1.5f, 1.5f, 0, 1), average.GetPixel(1, 1));
            // Scale 2 turns 2x2 into 4x4; target x samples source x/2, giving 0, 0.5, 1, and then
            // 1.5 held at the last pixel's 1.
            Texture2D bilinear = Utilities.ResizeTexture(Ramp(2), Utilities.ImageFilterMode.Biliner, 2f);
            Assert.Equal(4, bilinear.height);
            Assert.Equal(new[] { 0f, 0.5f, 1f, 1f }, new[] { bilinear.GetPixel(0, 0).r, bilinear.GetPixel(1, 0).r, bilinear.GetPixel(2, 0).r, bilinear.GetPixel(3, 0).r });
            // The same half step on y gives g 0.5 on row 1.
            Assert.Equal(0.5f, bilinear.GetPixel(0, 1).g);
        }

        [Fact]
        public void GeometryHelpersCollideContainBounceClampAndBound()
        {
            Rect a = new Rect(0, 0, 2, 2);
            // Rects that only share an edge collide with no margin; with a 0.1 margin they no
            // longer count.
            Assert.True(Utilities.BoxCollide(a, new Rect(2, 0, 2, 2), 0));
            Assert.False(Utilities.BoxCollide(a, new Rect(2, 0, 2, 2), 0.1f));
            Assert.False(Utilities.BoxCollide(a, new Rect(0, 2.5f, 2, 2), 0));

            Rect big = new Rect(0, 0, 4, 4);
            // Containment includes the edge: (1,1,3,3) ends exactly at 4. (3,3,1.5,1.5) reaches
            // 4.5 and passes only with a tolerance of 0.5.
            Assert.True(big.BoxBWithinBoxA(new Rect(1, 1, 3, 3)));
            Assert.False(big.BoxBWithinBoxA(new Rect(3, 3, 1.5f, 1.5f)));
            Assert.True(Utilities.BoxBWithinBoxA(big, new Rect(3, 3, 1.5f, 1.5f), 0.5f));
            Assert.True(Utilities.BoxBWithinBoxA(Vector2.zero, new Vector2(4, 4), Vector2.one, new Vector2(2, 2)));
            Assert.False(Utilities.BoxBWithinBoxA(Vector2.zero, new Vector2(4, 4), new Vector2(1.5f, 0), new Vector2(2, 2)));

            // The shortest way out, on one axis only; nothing when apart.
            Assert.Equal(new Vector2(-0.5f, 0), Utilities.BounceBackAABB(a, new Rect(1.5f, 0.5f, 2, 2)));
            // The second rect spans y -1.75 to 0.25, so the overlap is 0.25 on y against 2 on x,
            // and a is pushed up by 0.25.
            Assert.Equal(new Vector2(0, 0.25f), Utilities.BounceBackAABB(a, new Rect(-0.5f, -1.75f, 3, 2)));
            Assert.Equal(Vector2.zero, Utilities.BounceBackAABB(a, new Rect(3, 0, 2, 2)));

            // Results lie in 0 to 360: -10 is within range and comes back as 350, 30 clamps to 20,
            // and 200, read as -160, clamps to -20, returned as 340.
            Assert.Equal(10f, Utilities.ClampAngle(10, -20, 20));
            Assert.Equal(350f, Utilities.ClampAngle(-10, -20, 20));
            Assert.Equal(20f, Utilities.ClampAngle(30, -20, 20));
            Assert.Equal(340f, Utilities.ClampAngle(200, -20, 20));

            // The union of a with (-2,3,1,1) spans x from -2 to 2 and y from 0 to 4.
            Assert.Equal(Rect.MinMaxRect(-2, 0, 2, 4), Utilities.GetBoundingBox(new List<Rect> { a, new Rect(-2, 3, 1, 1) }));
            // 3 + 4 = 7 on the plane; the z difference of 2 makes 9.
            Assert.Equal(7f, Utilities.ManhattanDistance(new Vector2(1, 2), new Vector2(4, -2)));
            Assert.Equal(9f, Utilities.ManhattanDistance_Vec3(new Vector3(1, 2, 0), new Vector3(4, -2, -2)));
            // Each component rounds to the nearest whole number: 1.6 to 2, -1.4 to -1, 0.2 to 0.
            Assert.Equal(new Vector3(2, -1, 0), Utilities.RoundVector(new Vector3(1.6f, -1.4f, 0.2f)));
            Assert.Equal(11f, Utilities.DotProduct(new Vector3(1, 2, 3), new Vector3(3, 1, 2)));
            // Removing a value that is not present returns the elements unchanged.
            Assert.Equal(new[] { 1, 2 }, Utilities.RemoveElement(new[] { 1, 2 }, 3));
        }

        static Polygon Square(float x)
        {
            Polygon polygon = new GameObject("Polygon").AddComponent<Polygon>();
            polygon.points = new List<Vector2> { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1), new Vector2(-1, 1) };
            polygon.transform.position = new Vector3(x, 0, 0);
            // A 2x2 square around (x, 0); Center is set by hand to the same point as the
            // transform.
            polygon.Center = new Vector2(x, 0);
            return polygon;
        }

        [Fact]
        public void PolygonCollisionFindsOverlapAndSweptHitsWithTheirTranslationVector()
        {
            Plain();
            Polygon a = Square(0), overlapping = Square(1.5f), apart = Square(3);
            Host.Frame();
            // Squares at 0 and 1.5 overlap by 0.5 on x; the translation (-0.5, 0) moves a out.
            PolygonCollision.PolygonCollisionResult r = PolygonCollision.Collision(a, overlapping, Vector2.zero);
            Assert.True(r.Intersect && r.WillIntersect);
            Assert.Equal(new Vector2(-0.5f, 0), r.MinimumTranslationVector);
            r = PolygonCollision.Collision(a, apart, Vector2.zero);
            Assert.False(r.Intersect || r.WillIntersect);
            Assert.Equal(Vector2.zero, r.MinimumTranslationVector);
            // There is a gap of 1 now, but after a move of (2,0) they would overlap by 1, hence
            // (-1, 0).
            r = PolygonCollision.Collision(a, apart, new Vector2(2, 0));
            Assert.False(r.Intersect);
            Assert.True(r.WillIntersect);
            Assert.Equal(new Vector2(-1, 0), r.MinimumTranslationVector);
            // Moving up by 2 leaves the x gap as it is, so no hit is predicted.
            r = PolygonCollision.Collision(a, apart, new Vector2(0, 2));
            Assert.False(r.WillIntersect);
        }

        [Fact]
        public void PropIDsAreHandedOutLowestFreeFirstAndTakenIDsGrowTheTable()
        {
            PropID.FreeAllPropIDs();
            // IDs are handed out from 0 upward, and a freed ID is the next one given.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { PropID.GetAvailablePropID(), PropID.GetAvailablePropID(), PropID.GetAvailablePropID() });
            PropID.FreePropID(1);
            Assert.Equal(1, PropID.GetAvailablePropID());
            PropID.TakePropID(6);
            // Taking 6 makes the highest 7, one past the largest taken ID, while the gap from 3 to
            // 5 still fills lowest first.
            Assert.Equal(7, PropID.GetHighestPropID());
            Assert.Equal(3, PropID.GetAvailablePropID());
            List<string> warnings = new List<string>();
            Host.Log = (type, message) => warnings.Add(message);
            // Taking an ID twice logs a warning that names it; Host.Log receives every message
            // while it is set.
            PropID.TakePropID(6);
            Host.Log = null;
            Assert.Equal(new[] { "Duplicate PropIDs! 6" }, warnings);
            PropID.FreeAllPropIDs();
            // After FreeAll, taking 0 gives a highest of 1 and a next free ID of 1.
            PropID.TakePropID(0);
            Assert.Equal(1, PropID.GetHighestPropID());
            Assert.Equal(1, PropID.GetAvailablePropID());
            // Cleared again so other tests start with an empty table.
            PropID.FreeAllPropIDs();
        }

        [Fact]
        public void ConcatAppendsPaddedIntegersInABaseAndRoundedFloats()
        {
            StringBuilder sb = new StringBuilder("x");
            // -7 padded to three digits keeps its sign in front (-007), 255 in base 16 padded with
            // '0' to four gives 00FF, and int.MinValue prints in full.
            sb.Concat(42).Append(' ').Concat(-7, 3).Append(' ').Concat(255u, 4, '0', 16).Append(' ').Concat(int.MinValue);
            // Floats round half away from zero (-2.25 to -2.3, 2.5 to 3), default to five decimals
            // (1.50000) and carry into the whole part (1.999999 to 2.00000); 7 padded with spaces
            // gives two spaces and 7.
            sb.Append(' ').Concat(3.14159f, 2).Append(' ').Concat(-2.25f, 1).Append(' ').Concat(2.5f, 0).Append(' ').Concat(1.5f).Append(' ').Concat(7u, 3, ' ');
            sb.Append(' ').Concat(-0.25f, 2).Append(' ').Concat(1.999999f, 5);
            Assert.Equal("x42 -007 00FF -2147483648 3.14 -2.3 3 1.50000   7 -0.25 2.00000", sb.ToString());
        }

        [Fact]
        public void RopeBuildsACylinderAroundItsPointsOrAStrip()
        {
            Plain();
            Rope rope = new GameObject("Rope", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<Rope>();
            rope.points = new List<Vector3> { Vector3.zero, new Vector3(0, 2, 0), new Vector3(2, 2, 0) };
            // Four segments give segments + 1 = 5 vertices per ring, so 3 points make 15; 2 spans
            // of 4 quads at 6 indices each make 48.
            rope.segments = 4;
            rope.radius = 2f;
            rope.UpdateMesh();
            Mesh mesh = rope.Mesh;
            Vector3[] verts = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Assert.Equal(3 * 5, verts.Length);
            Assert.Equal(2 * 4 * 6, mesh.triangles.Length);
            Assert.All(mesh.triangles, t => Assert.InRange(t, 0, verts.Length - 1));
            for (int i = 0; i < verts.Length; i++)
            {
                Vector3 fromAxis = verts[i] - rope.points[i / 5];
                // Vertex i belongs to the ring of point i / 5; each lies 0.1 from its point, and
                // its normal points away from the axis.
                Assert.Equal(0.1f, fromAxis.magnitude, 0.0001);
                Assert.True(Vector3.Dot(normals[i], fromAxis) > 0);
            }
            // The first ring lies in the plane at right angles to the first segment, which runs
            // along y.
            Assert.Equal(0f, Vector3.Dot(verts[1] - rope.points[0], Vector3.up), 0.0001);

            rope.type = Rope.RopeType.stripe;
            rope.UpdateMesh();
            // A stripe has two vertices per point, 0.5 to each side on x for a segment along y,
            // and 2 quads of 6 indices.
            Assert.Equal(new[] { new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 0, 0) }, new[] { rope.Mesh.vertices[0], rope.Mesh.vertices[1] });
            Assert.Equal(6, rope.Mesh.vertices.Length);
            Assert.Equal(12, rope.Mesh.triangles.Length);
        }

        // Load names a level in any case; ContentData answers the proper name, else the area's first level.
        [Fact]
        public void ContentDataAnswersTheLevelQueriesOfItsArea()
        {
            Boot.Start("U_Flat", Player_SkinType.PlayerSkin_Male);
            // The level is named in lower case and comes back in its proper case.
            ContentManager.LoadArea("lobby", "lobbyspawn");
            string proper = ContentManager.reloadLevel;
            // An unknown name falls back to the area's first level.
            ContentManager.LoadArea("lobby", "NoSuchLevel");
            string first = ContentManager.reloadLevel;
            // Reset so the area to reload does not carry into other tests.
            ContentManager.reloadArea = -1;
            Assert.Equal("LobbySpawn", proper);
            Assert.Equal(Scenes.LevelNames()[0], first);

            ContentData data = ScriptableObject.CreateInstance<ContentData>();
            // The fourth flag marks levels: Tree is not one, while U_Two counts although its third
            // flag is false.
            data.objects.Add(new ContentData.ObjectData("Tree", Vector3.zero, true, false));
            Assert.False(data.ContainsLevels());
            Assert.Equal("", data.GetFirstLevelName());
            data.objects.Add(new ContentData.ObjectData("U_One", Vector3.zero, true, true));
            data.objects.Add(new ContentData.ObjectData("U_Two", Vector3.zero, false, true));
            Assert.Equal(2, data.LevelCount());
            Assert.Equal("U_One", data.GetFirstLevelName());
            Assert.True(data.ContainsLevelName("U_Two"));
            // ContainsLevelName matches case-sensitively, unlike LoadArea, and a name that is not
            // a level has no proper name.
            Assert.False(data.ContainsLevelName("u_two"));
            Assert.False(data.ContainsLevelName("Tree"));
            Assert.Equal("", data.GetProperLevelName("tree"));
        }

        [Fact]
        public void FileUploaderPutsTheFileToItsServerAndShowsAMessageWhenThatFails()
        {
            Plain();
            MessageMenu menu = new GameObject("MessageMenu", typeof(CanvasGroup)).AddComponent<MessageMenu>();
            menu.text = new GameObject("Text").AddComponent<Text>();
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string server = FileUploader.uploadServer;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                try
                {
                    FileUploader.uploadServer = "http://127.0.0.1:" + port + "/levels/";
                    // Serve answers the next request on a worker task; Result waits for it and
                    // returns what was received.
                    Task<string> received = Serve(listener, 200);
                    FileUploader.UploadFile("U_Level.dat", Encoding.UTF8.GetBytes("level data"));
                    // The upload is a PUT to the server path plus the file name, with the bytes as
                    // the body.
                    Assert.Equal("PUT /levels/U_Level.dat level data", received.Result);
                    Assert.Equal(FileUploader.UploadStatus.succeeded, FileUploader.uploadStatus);
                    Assert.False(menu.IsOpen);

                    // A 500 answer marks the upload failed and opens the message menu with the
                    // error text.
                    received = Serve(listener, 500);
                    FileUploader.UploadFile("U_Level.dat", new byte[1]);
                    received.Wait();
                    Assert.Equal(FileUploader.UploadStatus.failed, FileUploader.uploadStatus);
                    Assert.True(menu.IsOpen);
                    Assert.StartsWith("UPLOAD FAILED with message:: ", menu.text.text);
                    Assert.EndsWith("(500) Internal Server Error. :: Will try again later", menu.text.text);
                    // 125 frames later the message has closed by itself.
                    Host.Frames(125);
                    Assert.False(menu.IsOpen);
                }
                finally
                {
                    // uploadServer is static, so it is put back even if an assert fails.
                    FileUploader.uploadServer = server;
                }
            }
        }

        static Task<string> Serve(HttpListener listener, int status)
        {
            // Runs on a worker task so the test thread stays free to make the upload; GetContext
            // blocks until a request arrives.
            return Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                // Method, path and body joined by spaces, the form the upload test compares
                // against.
                string request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = status;
                // Closing the response sends the chosen status with an empty body.
                context.Response.Close();
                return request;
            });
        }
    }
}

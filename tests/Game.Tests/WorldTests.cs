/*
 * Runs the world's event components and area set pieces through whole-scene tests. Each test boots
 * the engine into a level and uses Add to build the objects a scene would hold. It then moves
 * triggers onto or away from the camera or the first-person rig, powers and unpowers keypad loads,
 * calls Interact and passes command strings such as "press E" to Boot.Run. Finally it steps frames
 * with Host and asserts on the resulting state. Shared helpers build trigger boxes, two-key
 * sequences, world events, displays, the rig, extra content areas, keypad loads and clipboards, so
 * each test sets only the fields its component reads. Most tests end by asserting that the host
 * recorded no exception during their frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlriVex;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    // World events and the areas' set pieces, in scenes built the way the start builds them.
    public class WorldTests
    {
        // A scene object as Unity makes it: inspector fields set before Awake.
        internal static T Add<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
        {
            // The object is created inactive so the component's Awake and OnEnable do not run on
            // AddComponent. They wait until the object is activated below, after `set` has filled
            // in the inspector fields. Adding the component to an active object would run Awake on
            // default values.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            // Parented with worldPositionStays false, so the new object keeps a zero local offset
            // under `parent`. When no parent is given, it stays at the scene root.
            if (parent) go.transform.SetParent(parent, false);
            // Reuses a T that is already on the object and adds one otherwise. A new GameObject
            // carries only its Transform, so reuse happens only when T is Transform.
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            if (set != null) set(c);
            // Activation is where Unity calls the component's Awake and OnEnable. Its Start runs
            // later, before its first Update.
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// Adds a trigger box with edge `size` to the component's object. The half-extent is size /
        /// 2, so a size-20 box reaches 10 units from its centre. That is why tests park such
        /// triggers 100 units away to keep them clear of the camera.
        /// </summary>
        static BoxCollider Trigger(Component c, float size = 1f)
        {
            BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * size;
            return box;
        }

        // Two keys `move` apart, labelled as the inspector labels them.
        internal static SequenceObject Seq(string start, string end, Vector3 move = default, float duration = 1f, SequenceObject.PlayMode mode = SequenceObject.PlayMode.@default)
        {
            // The object is named "start-end", so Seq("Closed", "Opened") is named
            // "Closed-Opened". Each call builds a new object, so two calls with the same labels
            // give two independent sequences.
            return Add<SequenceObject>(start + "-" + end, s =>
            {
                s.startLabel = start;
                s.endLabel = end;
                s.duration = duration;
                s.mode = mode;
                // Exactly two keys: the first at the local origin and the second `move` away. With
                // the default move, both keys sit at the origin and the sequence changes no
                // position, only labels and timing.
                s.points.AddRange(new[] { Vector3.zero, move });
                // One rotation per point, both identity, matching the two points one to one.
                s.rots.AddRange(new[] { Quaternion.identity, Quaternion.identity });
            });
        }

        static WorldEvent Event(DetectionMode mode, WorldEvent.eventType type, Action<WorldEvent> set = null)
        {
            // WorldEvent is created with `new` rather than through Add, so it has no GameObject of
            // its own. Mode and type are set first, and `set` then fills only the fields that
            // event type uses, such as _color, _trans or _float.
            WorldEvent e = new WorldEvent { detectionMode = mode, evnt = type };
            if (set != null) set(e);
            return e;
        }

        static WorldDisplay Display(WorldDisplay.VideoMode mode)
        {
            // A display with options, black and video screens, its own Camera and a size-1 trigger
            // box.
            return Add<WorldDisplay>("Display", d =>
            {
                d.videoMode = mode;
                // The screens are separate root objects, not children of the display, so their
                // localPosition equals their world position. The tests read each screen's z to see
                // which is shown (0.1) and which are hidden (1).
                d.optionsScreen = new GameObject("Options").transform;
                d.blackScreen = new GameObject("Black").transform;
                // The video screen carries the VideoPlayer that the tests query for clip and
                // isPlaying.
                d.videoScreen = new GameObject("Video", typeof(VideoPlayer)).transform;
                d.cam = d.gameObject.AddComponent<Camera>();
                Trigger(d);
            });
        }

        // The first-person rig: controller (tagged FPC) with its head, brain with its HUD camera.
        static FirstPersonController_Brain Fpc()
        {
            // Added before the rig, so a ScreenUtility already exists when the controller and
            // brain wake.
            Add<ScreenUtility>("ScreenUtility");
            FirstPersonControllerUpdated controller = Add<FirstPersonControllerUpdated>("FPC", c =>
            {
                // The tag is set inside `set`, before activation, so it is in place when the
                // controller wakes.
                c.tag = "FPC";
                // Placed at y −100, far below the camera. The TriggerWorld and Stairwell tests
                // place their triggers relative to this point, at first 10 units to its side.
                c.transform.position = new Vector3(0, -100, 0);
                // The sphere collider plus Rigidbody let trigger boxes report this controller's
                // enter and exit. Unity sends trigger messages only when at least one of the two
                // colliders has a Rigidbody.
                c.gameObject.AddComponent<SphereCollider>();
                c.gameObject.AddComponent<Rigidbody>();
                // The head is a child at the controller's origin, since worldPositionStays is
                // false.
                c.head = new GameObject("Head").transform;
                c.head.SetParent(c.transform, false);
            });
            // The brain is built second because its `set` references the controller created just
            // above.
            return Add<FirstPersonController_Brain>("FPC_Brain", b =>
            {
                b.controller = controller;
                b.animator = b.gameObject.AddComponent<Animator>();
                // The HUD camera lives on its own root object, apart from the brain.
                b.hudCamera = new GameObject("HUD", typeof(Camera)).GetComponent<Camera>();
                // The post-process layer is added to the brain's own object.
                b.postProcessLayer = b.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
            });
        }

        /// <summary>
        /// Position of the CameraFollow singleton, read afresh on each access. Tests put a trigger
        /// here when it should contain the camera, and 100 units to the right when it should not.
        /// </summary>
        static Vector3 Camera3 { get { return CameraFollow.instance.transform.position; } }

        // A fresh engine with the start's scene builders and a user save in `level` with area data `data`; nothing loaded yet.
        internal static void Fresh(string level, int data = 0)
        {
            // The engine is reset before the user folder and save are rewritten below.
            Boot.Fresh();
            // Deletes the user folder recursively, then recreates it empty, so a save left by an
            // earlier test cannot carry into this one.
            if (Directory.Exists(Boot.User)) Directory.Delete(Boot.User, true);
            Directory.CreateDirectory(Boot.User);
            // Every "D\r\n0\r\n" in the generated save becomes "D\r\n<data>\r\n". With data 3 that
            // is "D\r\n3\r\n"; with the default 0 the text is unchanged.
            string save = Boot.UserSave(level, Player_SkinType.PlayerSkin_Male).Replace("D\r\n0\r\n", "D\r\n" + data + "\r\n");
            // Written as ThePedestrian.save directly inside the user folder.
            File.WriteAllText(Path.Combine(Boot.User, "ThePedestrian.save"), save);
            // Registration takes both the data folder and the user folder, and runs only after the
            // save file is on disk.
            Scenes.Register(Boot.Data, Boot.User);
        }

        /// <summary>
        /// Boots straight into `level` with the male skin; World_Sign is the default for most
        /// tests.
        /// </summary>
        static void Start(string level = "World_Sign")
        {
            Boot.Start(level, Player_SkinType.PlayerSkin_Male);
        }

        // A Detector's events on start, on the camera's enter and exit, and by its listener's key.
        [Fact]
        public void DetectorRunsItsEventsOnStartEnterExitAndItsListenersKey()
        {
            Start();
            // The lamp starts inactive so that the enter event's enableGameobject has a visible
            // effect.
            GameObject lamp = new GameObject("Lamp");
            lamp.SetActive(false);
            WorldDisplay tv = Display(WorldDisplay.VideoMode.videoPlayer);
            // A bare VideoClip, compared by reference only.
            VideoClip clip = new VideoClip();
            Detector detector = Add<Detector>("Detector", d =>
            {
                // A 20-unit trigger box reaching 10 units to each side of its centre.
                Trigger(d, 20f);
                // 100 units right of the camera, far outside the box's 10-unit reach, so the start
                // event runs without any enter.
                d.transform.position = Camera3 + Vector3.right * 100;
                // Only colliders tagged MainCamera count for enter and exit.
                d.tagToDetect = "MainCamera";
                // Five events over four modes. Start sets the ambient colour. Enter shows the lamp
                // and turns puzzle mode off. The listener's key sets the TV's clip. Exit turns
                // puzzle mode back on.
                d.worldEvents = new[]
                {
                    Event(DetectionMode.start, WorldEvent.eventType.setAmbientColor, e => e._color = Color.red),
                    Event(DetectionMode.enter, WorldEvent.eventType.enableGameobject, e => e._trans = lamp.transform),
                    Event(DetectionMode.enter, WorldEvent.eventType.disablePM),
                    Event(DetectionMode.evnt, WorldEvent.eventType.setVideoClip, e => { e._worldDisplay = tv; e._videoClip = clip; }),
                    Event(DetectionMode.exit, WorldEvent.eventType.enablePM),
                };
                // The listener sits on the detector's own object and is keyed to E, which the test
                // sends with Boot.Run("press E").
                EventListener listener = d.gameObject.AddComponent<EventListener>();
                listener.useKey = true;
                listener.key = KeyCode.E;
            });
            // One frame is enough for the start event to set the ambient light.
            Host.Frame();
            Assert.Equal(Color.red, RenderSettings.ambientLight);
            // E is pressed while the camera is still outside, and the test expects the clip to
            // stay unset.
            Boot.Run("press E");
            Assert.Null(tv.videoScreen.GetComponent<VideoPlayer>().clip);

            // The detector is moved onto the camera rather than the reverse. Two frames let
            // physics report the enter.
            detector.transform.position = Camera3;
            Host.Frames(2);
            Assert.True(lamp.activeSelf);
            Assert.False(PuzzleMode.Enabled);
            // The same key once inside: the clip is now set and playing.
            Boot.Run("press E");
            Assert.Same(clip, tv.videoScreen.GetComponent<VideoPlayer>().clip);
            Assert.True(tv.videoScreen.GetComponent<VideoPlayer>().isPlaying);

            // Back out of reach for the exit event, which re-enables puzzle mode.
            detector.transform.position = Camera3 + Vector3.right * 100;
            Host.Frames(2);
            Assert.True(PuzzleMode.Enabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ADetectorThatRunsOnceIgnoresLaterEntriesAndAListenerFiresOnItsGameState()
        {
            Start();
            GameObject lamp = new GameObject("Lamp");
            Detector detector = Add<Detector>("Detector", d =>
            {
                Trigger(d, 20f);
                // Placed on the camera from the start, so the enter fires within the first frames.
                d.transform.position = Camera3;
                d.tagToDetect = "MainCamera";
                // With runOnce set, the detector's enter events are expected to run a single time.
                d.runOnce = true;
                // The enter event lowers ambient intensity to 0.25. The evnt event, driven by the
                // listener, hides the lamp.
                d.worldEvents = new[]
                {
                    Event(DetectionMode.enter, WorldEvent.eventType.setAmbientIntensity, e => e._float = 0.25f),
                    Event(DetectionMode.evnt, WorldEvent.eventType.disableGameobject, e => e._trans = lamp.transform),
                };
                EventListener listener = d.gameObject.AddComponent<EventListener>();
                // This listener fires on a game state instead of a key.
                listener.useState = true;
                listener.state = GameState.puzzleMode;
            });
            Host.Frames(2);
            Assert.Equal(0.25f, RenderSettings.ambientIntensity);
            // The lamp is still shown because the listener's event has not fired yet.
            Assert.True(lamp.activeSelf);

            // Reset to 1 so a second run of the enter event would show up as 0.25 again.
            RenderSettings.ambientIntensity = 1f;
            // Out of reach and then back onto the camera, a second entry.
            detector.transform.position += Vector3.right * 100;
            Host.Frames(2);
            detector.transform.position = Camera3;
            Host.Frames(2);
            // Still 1, so the runOnce detector ignored the second entry.
            Assert.Equal(1f, RenderSettings.ambientIntensity);

            // Switching to puzzle mode fires the listener, and one frame later the lamp is hidden.
            GameManager.SetGameState(GameState.puzzleMode);
            Host.Frame();
            Assert.False(lamp.activeSelf);
        }

        [Fact]
        public void TriggerWorldPlaysItsSequencesAndTogglesObjectsWhenTheFpcEnters()
        {
            Start();
            FirstPersonController_Brain fpc = Fpc();
            // Door sequence moving 1 unit up over duration 10, long enough that it is still
            // playing two frames after it starts.
            SequenceObject door = Seq("Closed", "Opened", Vector3.up, 10f);
            GameObject shown = new GameObject("Shown");
            // "Shown" starts hidden and "Hidden" starts shown, so both toggles are visible in the
            // asserts.
            shown.SetActive(false);
            GameObject hidden = new GameObject("Hidden");
            TriggerWorld trigger = Add<TriggerWorld>("Trigger", t =>
            {
                Trigger(t);
                // 10 units right of the controller. The size-1 box (half-extent 0.5) and the
                // controller's default sphere (radius 0.5) do not touch.
                t.transform.position = fpc.controller.transform.position + Vector3.right * 10;
                t.runOnce = true;
                t.sequenceObjects.Add(door);
                t.enableObjects.Add(shown);
                t.disableObjects.Add(hidden);
            });
            Host.Frames(2);
            // No entry yet, so the trigger has not run.
            Assert.False(trigger.hasRan);

            // Onto the controller: the enter plays the door and toggles both objects.
            trigger.transform.position = fpc.controller.transform.position;
            Host.Frames(2);
            Assert.True(door.isPlaying);
            Assert.True(shown.activeSelf);
            Assert.False(hidden.activeSelf);

            // once only: entering again does not toggle the sequence off
            trigger.transform.position += Vector3.right * 10;
            // Two frames outside before re-entering.
            Host.Frames(2);
            trigger.transform.position = fpc.controller.transform.position;
            Host.Frames(2);
            // After re-entry the door is still playing, so runOnce kept the second entry from
            // acting on the sequence.
            Assert.True(door.isPlaying);

            // on exit instead of enter
            trigger.runOnce = false;
            // With runOnce cleared and onEnter false, the trigger now acts on exit instead of
            // enter.
            trigger.onEnter = false;
            trigger.transform.position += Vector3.right * 10;
            // Leaving is expected to stop the door.
            Host.Frames(2);
            Assert.False(door.isPlaying);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void WorldDisplayShowsVideoWhileTheCameraIsInsideOptionsOnRequestAndBlackOtherwise()
        {
            Start();
            WorldDisplay tv = Display(WorldDisplay.VideoMode.videoPlayer);
            // Starts out of the camera's reach, so the display settles on black.
            tv.transform.position = Camera3 + Vector3.right * 100;
            VideoPlayer player = tv.videoScreen.GetComponent<VideoPlayer>();
            Host.Frames(2);
            // The shown screen sits at z 0.1, the hidden ones at z 1.
            Assert.Equal(0.1f, tv.blackScreen.localPosition.z);
            Assert.Equal(1f, tv.videoScreen.localPosition.z);

            // With the camera inside, the video plays and swaps places with the black screen.
            tv.transform.position = Camera3;
            Host.Frames(2);
            Assert.True(player.isPlaying);
            Assert.Equal(0.1f, tv.videoScreen.localPosition.z);
            Assert.Equal(1f, tv.blackScreen.localPosition.z);
            // GetClosestDisplay3D from the camera's position is expected to pick this display.
            Assert.Same(tv, WorldDisplay.GetClosestDisplay3D(Camera3));

            // Leaving stops the player and brings black back in front.
            tv.transform.position += Vector3.right * 100;
            Host.Frames(2);
            Assert.False(player.isPlaying);
            Assert.Equal(0.1f, tv.blackScreen.localPosition.z);

            // DisplayOptionsScreen acts at once, with no frame stepped: true puts the options
            // screen in front, false returns to black.
            tv.DisplayOptionsScreen(true);
            Assert.Equal(0.1f, tv.optionsScreen.localPosition.z);
            Assert.Equal(1f, tv.blackScreen.localPosition.z);
            tv.DisplayOptionsScreen(false);
            Assert.Equal(0.1f, tv.blackScreen.localPosition.z);

            // a camera screen turns its camera on and off; a video screen ignores that
            WorldDisplay cctv = Display(WorldDisplay.VideoMode.camera);
            // One frame so the camera-mode display runs its start before its screen is switched.
            Host.Frame();
            // In camera mode, showing the camera screen enables the display's camera and brings
            // the video screen forward. Hiding it disables the camera and restores black.
            cctv.DisplayCameraScreen(true);
            Assert.True(cctv.cam.enabled);
            Assert.Equal(0.1f, cctv.videoScreen.localPosition.z);
            cctv.DisplayCameraScreen(false);
            Assert.False(cctv.cam.enabled);
            Assert.Equal(0.1f, cctv.blackScreen.localPosition.z);
            Assert.Equal(1f, cctv.videoScreen.localPosition.z);
            // The video display's camera is switched off by hand. DisplayCameraScreen(true) is
            // expected to leave it off because that display is in video mode.
            tv.cam.enabled = false;
            tv.DisplayCameraScreen(true);
            Assert.False(tv.cam.enabled);

            // a display without an options screen starts black
            WorldDisplay plain = Add<WorldDisplay>("Plain", d => d.blackScreen = new GameObject("Black").transform);
            // The plain display sets only a black screen, leaving options, video and camera unset.
            // After its first frame, black is expected in front with no exception.
            Host.Frame();
            Assert.Equal(0.1f, plain.blackScreen.localPosition.z);
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>
        /// Records the level name passed to ControllerFunctionInternal, so the test can see whether
        /// a call reached this controller. `level` stays null until then.
        /// </summary>
        class Controller : WorldController
        {
            public string level;
            protected override void ControllerFunctionInternal(string levelName) { level = levelName; }
        }

        [Fact]
        public void JoystickChairsActionReachesTheCurrentWorldController()
        {
            Start();
            Controller controller = Add<Controller>("Controller");
            Host.Frames(2);
            // Nothing has called the controller during the first two frames.
            Assert.Null(controller.level);
            // The Action press is expected to reach this controller with the current level's name,
            // World_Sign as booted by Start.
            Boot.Run("press Action");
            Assert.Equal("World_Sign", controller.level);
            Assert.Empty(Host.Exceptions);
        }

        // Another area of the content manager with a scene of its own; the lobby group lists its code too (its scenes stay).
        static void Area(int code, string scene)
        {
            // The group is built under ContentManager.instance. Its one ContentScene is a child of
            // the group and carries the scene's name.
            ContentSceneGroup group = Add<ContentSceneGroup>(scene, g =>
            {
                g.myCode = code;
                g.areaNames.Add(scene);
                Add<ContentScene>(scene, null, g.transform).sceneName = scene;
            }, ContentManager.instance.transform);
            // Appended to the manager's areas next to the groups the boot created.
            ContentManager.instance.areas.Add(group);
            // Whenever the scene is loaded, the host builds it as a single empty GameObject named
            // after it.
            Host.RegisterScene(scene, () => new GameObject(scene));
            // The group's `codes` list is private, so it is reached by reflection. If no field of
            // that name existed, GetField would return null and the cast on the next line would
            // throw. The field must also hold a List<int>.
            FieldInfo codes = typeof(ContentSceneGroup).GetField("codes", BindingFlags.NonPublic | BindingFlags.Instance);
            ((List<int>)codes.GetValue(ContentManager.GetAreaGroup(129))).Add(code);
        }

        // A keypad button: an electric load that tells its sequence its value when powered.
        static Load Key(WorldSequence sequence, int value)
        {
            // Named by value, so Key(elevator, 1) gives "Key1". Two keys with the same value would
            // share a name but remain separate objects.
            return Add<Load>("Key" + value, l =>
            {
                // `sequence` is the WorldSequence that the load reports to. In these tests that is
                // an elevator, the train, a subway hub, the construction stairs or the crane box.
                l.sequenceLoad = sequence;
                l.value = value;
            });
        }

        static void Press(Load key, int times = 1)
        {
            // Each press is a power-on followed at once by a power-off, with no frame between.
            // times 3 gives three such pairs; times 0 gives none.
            for (int i = 0; i < times; i++)
            {
                key.PowerLoad();
                key.PowerOffLoad();
            }
        }

        /// <summary>
        /// Material.GetVector returns a Vector4, so expected colours are converted r, g, b, a into
        /// x, y, z, w for Assert.Equal to compare like with like.
        /// </summary>
        static Vector4 V(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }

        /// <summary>
        /// A TextMesh on a new root object, used for floor and code readouts.
        /// </summary>
        static TextMesh Text(string name) { return new GameObject(name, typeof(TextMesh)).GetComponent<TextMesh>(); }

        static Clipboard Board()
        {
            return Add<Clipboard>("Clipboard", c =>
            {
                // Two codes, 129 and 444, with one completed and one not-completed 1×1 texture for
                // each, so the three lists line up by position.
                c.codes.AddRange(new[] { 129, 444 });
                c.paper_Completed_Tex.AddRange(new[] { new Texture2D(1, 1), new Texture2D(1, 1) });
                c.paper_NotCompleted_Tex.AddRange(new[] { new Texture2D(1, 1), new Texture2D(1, 1) });
                // Both materials use the built-in Standard shader, found by name.
                c.paper_Mat = new Material(Shader.Find("Standard"));
                c.paperTransition_Mat = new Material(Shader.Find("Standard"));
                // The page and clipboard sequences keep both of their keys at the origin.
                c.transitionPage = Seq("Page", "Turned");
                c.clipboardSequence = Seq("Down", "Up");
                c.clipboardTrans = new GameObject("Board").transform;
                c.paperMainTrans = new GameObject("Paper").transform;
            });
        }

        // The lobby intro's character choice by the held direction.
        [Theory]
        [InlineData(-1f, Player_SkinType.PlayerSkin_MaleMarker)]
        [InlineData(1f, Player_SkinType.PlayerSkin_FemaleMarker)]
        public void LobbyIntroChoosesTheMarkerSkinByTheHeldDirection(float direction, Player_SkinType skin)
        {
            // Each case holds a horizontal direction: −1 is expected to choose the male marker
            // skin and 1 the female marker skin.
            Start();
            // The current level's sign group position is the reference for the two spawn points.
            Vector3 sign = LevelImproved.currentSignGroup.transform.position;
            LobbyIntroSequence intro = Add<LobbyIntroSequence>("LobbyIntro", l =>
            {
                Trigger(l, 20f);
                l.transform.position = Camera3;
                // The character point and door point share one transform, 1000 units to the left.
                // The barrier point is 1000 units to the right.
                l.characterPoint = l.doorPoint = new GameObject("Passed").transform;
                l.characterPoint.position = Vector3.left * 1000;
                l.barrierPoint = new GameObject("Barrier Point").transform;
                l.barrierPoint.position = Vector3.right * 1000;
                l.barrier = new GameObject("Barrier");
                l.barrier.SetActive(false);
                l.animator = l.gameObject.AddComponent<Animator>();
                l.doorAnimator = new GameObject("Door", typeof(Animator)).GetComponent<Animator>();
                l.helpArrow = new GameObject("Arrow", typeof(Animator)).GetComponent<Animator>();
                l.helpArrowTime = 1f;
                l.sprite = l.gameObject.AddComponent<SpriteRenderer>();
                // A linear selection curve from (0, 0) to (1, 1).
                l.selectionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                l.spawnLocations = new[] { new GameObject("Male").transform, new GameObject("Female").transform };
                // Spawn points one unit to either side of the sign: index 0 ("Male") at x −1 and
                // index 1 ("Female") at x +1.
                l.spawnLocations[0].position = sign + new Vector3(-1, 0, 0);
                l.spawnLocations[1].position = sign + new Vector3(1, 0, 0);
            });
            // The direction is held, not pressed, while the frames below run.
            Boot.Run("hold Move Horizontal " + direction);
            // After 90 frames the choice is not final. The skin still differs from the expected
            // one, while the help arrow is shown and the barrier is up.
            Host.Frames(90);
            Assert.NotEqual(skin, PlayerMotorBest.SkinType());
            Assert.True(intro.helpArrow.GetBool("displayArrow"));
            Assert.True(intro.barrier.activeSelf);
            // After 150 more frames the skin matches, the sprite is hidden and the door animator
            // draws.
            Host.Frames(150);
            Assert.Equal(skin, PlayerMotorBest.SkinType());
            Assert.False(intro.sprite.enabled);
            Assert.True(intro.doorAnimator.GetBool("Draw"));
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>
        /// Four fresh Opened→Closed sequences. Callers assign them to back top, back bottom, front
        /// top and front bottom, in that order.
        /// </summary>
        static SequenceObject[] Doors() { return new[] { Seq("Opened", "Closed"), Seq("Opened", "Closed"), Seq("Opened", "Closed"), Seq("Opened", "Closed") }; }

        [Fact]
        public void LobbyElevatorTakesItsKeypadsSignalAndLoadsItsArea()
        {
            Start();
            // Adds area 111 with scene Floor111 and lists 111 under the lobby group.
            Area(111, "Floor111");
            SequenceObject[] doors = Doors();
            LobbyElevator_Sequence elevator = Add<LobbyElevator_Sequence>("LobbyElevator", e =>
            {
                // The elevator's single destination code.
                e.code = 111;
                e.transitionLight = e.gameObject.AddComponent<Light>();
                // The light starts off so that the transition turning it on can be seen.
                e.transitionLight.enabled = false;
                e.transitionLightSequence = Seq("start", "end");
                e.floorDisplay = Text("Floor");
                e.backdoor_T = doors[0];
                e.backdoor_B = doors[1];
                e.frontdoor_T = doors[2];
                e.frontdoor_B = doors[3];
                // The floor arrow is the only sequence here set to loop.
                e.floorDisplayArrow = Seq("a", "b", default, 1f, SequenceObject.PlayMode.loop);
                e.cameraShakeUp = Seq("a", "b");
                e.cameraShakeDown = Seq("a", "b");
            });
            // A value-1 key, whose press is the elevator's go signal.
            Load key = Key(elevator, 1);
            Host.Frame();
            // After one frame every door reads Closed, the end label of each Opened→Closed
            // sequence.
            Assert.All(doors, d => Assert.Equal("Closed", d.currentLabel));

            // One press. 150 frames later the elevator is loading with its light on. After 600
            // more frames, area 111 is current, Floor111 is loaded, the light is off, the back
            // doors are open and the front doors closed.
            Press(key);
            Host.Frames(150);
            Assert.True(elevator.loading);
            Assert.True(elevator.transitionLight.enabled);
            Host.Frames(600);
            Assert.Equal(111, ContentManager.CurrentCode);
            Assert.True(SceneManager.GetSceneByName("Floor111").isLoaded);
            Assert.False(elevator.loading);
            Assert.False(elevator.transitionLight.enabled);
            Assert.Equal("Opened", elevator.backdoor_T.currentLabel);
            Assert.Equal("Closed", elevator.frontdoor_T.currentLabel);

            // already there: the keypad does nothing
            Press(key);
            // A second press right after arrival starts no load, checked without stepping a frame.
            Assert.False(elevator.loading);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void MainElevatorLoadsTheAreaOfTheCodeEnteredOnItsKeypad()
        {
            Start();
            // Area 444 with scene Floor444 supplies the valid code.
            Area(444, "Floor444");
            SequenceObject[] doors = Doors();
            MainElevator_Sequence elevator = Add<MainElevator_Sequence>("MainElevator", e =>
            {
                // A 20-unit trigger centred on the camera, so the camera is inside from the start.
                Trigger(e, 20f);
                e.transform.position = Camera3;
                e.transitionLight = e.gameObject.AddComponent<Light>();
                e.transitionLightSequence = Seq("start", "end");
                e.floorDisplay = Text("Floor");
                e.codeMesh = Text("Code");
                e.clipboard = Board();
                e.backdoor_T = doors[0];
                e.backdoor_B = doors[1];
                e.frontdoor_T = doors[2];
                e.frontdoor_B = doors[3];
                e.floorDisplayArrow = Seq("a", "b");
                e.cameraShakeUp = Seq("a", "b");
                e.cameraShakeDown = Seq("a", "b");
            });
            // Key values: 0 enters the code; 1, 2 and 3 step the ones, tens and hundreds digits.
            Load enter = Key(elevator, 0), ones = Key(elevator, 1), tens = Key(elevator, 2), hundreds = Key(elevator, 3);
            Host.Frames(2);
            // At the start the front doors are open and the back doors closed. The clipboard shows
            // the not-completed page of its first code.
            Assert.Equal("Opened", elevator.frontdoor_T.currentLabel);
            Assert.Equal("Closed", elevator.backdoor_T.currentLabel);
            Assert.Same(elevator.clipboard.paper_NotCompleted_Tex[0], elevator.clipboard.paper_Mat.mainTexture);

            // digits wrap past 9; a code of no elevator floor is refused
            Press(ones, 11);
            // Ones pressed 11 times go 0 to 9, wrap to 0 and end on 1. With tens at 2 and hundreds
            // at 1, the readout is 121.
            Press(tens, 2);
            Press(hundreds, 1);
            Assert.Equal("121", elevator.codeMesh.text);
            // 121 is refused, so enter starts no load.
            Press(enter);
            Assert.False(elevator.loading);

            // Digits continue from 121: ones 1 + 3 = 4, tens 2 + 2 = 4, hundreds 1 + 3 = 4, giving
            // 444.
            Press(ones, 3);
            Press(tens, 2);
            Press(hundreds, 3);
            Assert.Equal("444", elevator.codeMesh.text);
            // 444 is accepted. Loading starts and the readout returns to 000 at once.
            Press(enter);
            Assert.True(elevator.loading);
            Assert.Equal("000", elevator.codeMesh.text);
            // After 750 frames, area 444 is current and stored as the elevator's code, loading has
            // ended, the front top door is closed and the back bottom door open.
            Host.Frames(750);
            Assert.Equal(444, ContentManager.CurrentCode);
            Assert.Equal(444, elevator.currentCode);
            Assert.False(elevator.loading);
            Assert.Equal("Closed", elevator.frontdoor_T.currentLabel);
            Assert.Equal("Opened", elevator.backdoor_B.currentLabel);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TrainMovesOnlyToALaterCodeOfItsMapAndPowersUpWhileTheCameraIsAboard()
        {
            Start();
            // Area 444 with scene Station444 is the later stop on the map.
            Area(444, "Station444");
            Train_MapSequence train = Add<Train_MapSequence>("Train", t =>
            {
                Trigger(t, 20f);
                // The train starts 100 units from the camera, so the camera is not aboard.
                t.transform.position = Camera3 + Vector3.right * 100;
                // Half-unit transition and transit durations keep the trip short.
                t.transitionDuration = 0.5f;
                t.inTransitDuration = 0.5f;
                // Map codes in travel order, with one window tint each: 129 red, 444 blue.
                t.codes.AddRange(new[] { 129, 444 });
                t.windowTint.AddRange(new[] { Color.red, Color.blue });
                t.clipboard = Board();
                t.dashInstruments.Add(Seq("Off", "On"));
                t.dashMesh = t.gameObject.AddComponent<MeshRenderer>();
                t.dashLightsTurnOn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                t.dashLightsTurnOnDuration = 1f;
                // The CCTV screen is a video display of its own, built by Display.
                t.cctvDisplay = Display(WorldDisplay.VideoMode.videoPlayer);
                t.codeMesh = Text("Code");
                t.door_L = Seq("Closed", "Opened");
                t.door_R = Seq("Closed", "Opened");
                t.cameraShakeLeft = Seq("a", "b");
                t.cameraShakeRight = Seq("a", "b");
                t.accelerationLever = Seq("Back", "Forward");
                t.hulaGirl = Seq("a", "b");
                // The window buffer's material receives the tint under _TintColor.
                t.windowBuffer = Add<CommandBufferBlurRefraction>("Window", w => w.windowMaterial = new Material(Shader.Find("Standard")));
            });
            Load enter = Key(train, 0), ones = Key(train, 1), tens = Key(train, 2), hundreds = Key(train, 3);
            Host.Frames(2);
            // Two frames in, the left door is open and the window carries the first tint, red.
            Assert.Equal("Opened", train.door_L.currentLabel);
            Assert.Equal(V(Color.red), train.windowBuffer.windowMaterial.GetVector("_TintColor"));

            // With the camera aboard for 200 frames, the dash instruments are playing or already
            // on, and the dash emission is white.
            train.transform.position = Camera3;
            Host.Frames(200);
            Assert.True(train.dashInstruments[0].isPlaying || train.dashInstruments[0].currentLabel == "On");
            Assert.Equal(V(Color.white), train.dashMesh.material.GetVector("_EmissionColor"));

            // Hundreds, tens and ones each pressed four times from zero give 444.
            Press(hundreds, 4);
            Press(tens, 4);
            Press(ones, 4);
            Press(enter);
            Assert.True(train.loading);
            // After 750 frames, area 444 is current, loading has ended, the tint is blue, the
            // right door is open and the lever is back.
            Host.Frames(750);
            Assert.Equal(444, ContentManager.CurrentCode);
            Assert.False(train.loading);
            Assert.Equal(V(Color.blue), train.windowBuffer.windowMaterial.GetVector("_TintColor"));
            Assert.Equal("Opened", train.door_R.currentLabel);
            Assert.Equal("Back", train.accelerationLever.currentLabel);

            // back to an earlier stop is refused
            Press(hundreds, 1);
            // Hundreds 1, tens 2, ones 9 spell 129, which comes before 444 in the map's codes, so
            // enter is refused.
            Press(tens, 2);
            Press(ones, 9);
            Press(enter);
            Assert.False(train.loading);

            // Once the camera is no longer aboard, the dash emission goes black.
            train.transform.position += Vector3.right * 100;
            Host.Frames(2);
            Assert.Equal(V(Color.black), train.dashMesh.material.GetVector("_EmissionColor"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void RooftopCraneMovesWhilePoweredAndRoutesFloorPowerWhereItStops()
        {
            Start();
            // Local builder that gives each wire a Rigidbody, added in `set` before activation.
            WireWorld Wire(string name) { return Add<WireWorld>(name, w => w.gameObject.AddComponent<Rigidbody>()); }
            RooftopControlBox box = Add<RooftopControlBox>("ControlBox", b =>
            {
                // The crane travels 10 units right over duration 2, from Position1 to Position2.
                b.craneSequence = Seq("Position1", "Position2", Vector3.right * 10, 2f);
                b.craneRotateForward = Seq("a", "b");
                b.craneRotateBack = Seq("a", "b");
                // Built inside the box's `set`, after craneSequence has been assigned, so the
                // savable can hold that sequence.
                b.craneSavable = Add<SequenceObjectSavable>("CraneSavable", s => s.sequenceObjects = new[] { b.craneSequence });
                b.arrowToPosition1 = Seq("a", "b", default, 1f, SequenceObject.PlayMode.loop);
                b.arrowToPosition2 = Seq("a", "b", default, 1f, SequenceObject.PlayMode.loop);
                b.dashLEDs = Seq("a", "b", default, 1f, SequenceObject.PlayMode.loop);
                b.floor1 = Wire("Floor1");
                b.floor2 = Wire("Floor2");
                b.gameboyBarrier = Wire("Gameboy");
                b.exitBarrier = Wire("Exit");
                b.floor1LEDs = new GameObject("Floor1LEDs");
                b.floor2LEDs = new GameObject("Floor2LEDs");
                b.gameboyLED = new GameObject("GameboyLED");
            });
            // A value-0 key that works as the crane's lever.
            Load lever = Key(box, 0);
            Host.Frames(2);
            // At rest in position 1: floor 1 is open and floor 2 is cut off.
            Assert.Equal(RooftopControlBox.CraneState.position1, box.cranePosition);
            Assert.False(box.floor1.isDisabled);
            Assert.True(box.floor2.isDisabled);

            // Power on sets the crane moving. Floor 1, floor 2 and the exit are cut, the gameboy
            // LED goes off and the savable reads completed.
            lever.PowerLoad();
            Host.Frames(2);
            Assert.Equal(RooftopControlBox.CraneState.moving, box.cranePosition);
            Assert.True(box.floor1.isDisabled && box.floor2.isDisabled && box.exitBarrier.isDisabled);
            Assert.False(box.gameboyLED.activeSelf);
            Assert.True(box.craneSavable.Completed);
            // Power off, then 150 frames to reach Position2. Floor 2 and the exit open, floor 1
            // stays cut and floor 2's LEDs come on.
            lever.PowerOffLoad();
            Host.Frames(150);
            Assert.Equal(RooftopControlBox.CraneState.position2, box.cranePosition);
            Assert.Equal("Position2", box.craneSequence.currentLabel);
            Assert.True(box.floor1.isDisabled);
            Assert.False(box.floor2.isDisabled || box.exitBarrier.isDisabled);
            Assert.True(box.floor2LEDs.activeSelf);

            // arriving in the rooftop area takes the crane's place from its savable
            Area(399, "Rooftop");
            // The savable is set back to not completed before area 399 is loaded.
            box.craneSavable.SetCompleted(false, false);
            // LoadWithCode is a coroutine, so it is started on the manager. After 60 frames the
            // crane is back in position 1 with floor 1 open.
            ContentManager.instance.StartCoroutine(ContentManager.instance.LoadWithCode(399, false));
            Host.Frames(60);
            Assert.Equal(RooftopControlBox.CraneState.position1, box.cranePosition);
            Assert.False(box.floor1.isDisabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void StairwellDoorLoadsItsAreaAndLevelWhenTheFpcEnters()
        {
            Start();
            // Area 184 with scene Stairwell.
            Area(184, "Stairwell");
            FirstPersonController_Brain fpc = Fpc();
            Stairwell_Sequence stairs = Add<Stairwell_Sequence>("Stairwell", s =>
            {
                Trigger(s);
                // 10 units right of the controller, clear of its sphere.
                s.transform.position = fpc.controller.transform.position + Vector3.right * 10;
                s.code = 184;
                // Besides its area code, the stairwell names World_Linked as a level to load.
                s.levelToLoad = "World_Linked";
                s.failsafeDoor = Seq("Closed", "Opened");
                s.failsafeDoor_Collider = new GameObject("DoorCollider");
            });
            Host.Frames(2);
            // Before entry, the failsafe door is closed and its collider is present.
            Assert.Equal("Closed", stairs.failsafeDoor.currentLabel);
            Assert.True(stairs.failsafeDoor_Collider.activeSelf);

            // Entering sets the status to loading within two frames. 400 frames later, area 184 is
            // current, World_Linked is loaded, the door is open and its collider hidden.
            stairs.transform.position = fpc.controller.transform.position;
            Host.Frames(2);
            Assert.Equal(ContentScene.Status.loading, stairs.status);
            Host.Frames(400);
            Assert.Equal(184, ContentManager.CurrentCode);
            Assert.Equal(LevelImproved.Status.loaded, LevelImproved.GetLevel("World_Linked").status);
            Assert.Equal("Opened", stairs.failsafeDoor.currentLabel);
            Assert.False(stairs.failsafeDoor_Collider.activeSelf);
            Assert.Equal(ContentScene.Status.loaded, stairs.status);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SubwayHubsAndConstructionStairsAnswerTheirSignals()
        {
            Start();
            // hub one: each distinct button lights one light; the last one lit plays its animation
            SubwayHubOneSequence hub = Add<SubwayHubOneSequence>("HubOne", h =>
            {
                // Two lights, so two distinct button values are enough to light them all.
                h.anim = h.gameObject.AddComponent<Animation>();
                h.lights = new[] { new GameObject("L1", typeof(MeshRenderer)).GetComponent<MeshRenderer>(), new GameObject("L2", typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
            });
            // Local builder for a button with its own collider, reporting `value` to hub one.
            ButtonWorld Button(int value) { return Add<ButtonWorld>("Button", b => { b.gameObject.AddComponent<BoxCollider>(); b.worldSequence = hub; b.worldSequenceValue = value; }); }
            ButtonWorld first = Button(1), second = Button(2);
            // The cast gives the null argument the Transform type. Pressing the same button twice
            // still counts once.
            first.Interact((Transform)null);
            first.Interact((Transform)null);
            Assert.Equal(1, hub.count);
            Assert.Equal(Color.red, hub.lights[0].material.color);
            Assert.NotEqual(Color.red, hub.lights[1].material.color);
            // A second, different value brings the count to 2 and lights the second light.
            second.Interact((Transform)null);
            Assert.Equal(2, hub.count);
            Assert.Equal(Color.red, hub.lights[1].material.color);

            // hub two: its signal pulls the train up and holds the loop
            SubwayHubTwoSequence hubTwo = Add<SubwayHubTwoSequence>("HubTwo", h =>
            {
                // The loop director starts in Loop mode, so the switch to Hold can be seen.
                h.trainLoop = new GameObject("Loop", typeof(UnityEngine.Playables.PlayableDirector)).GetComponent<UnityEngine.Playables.PlayableDirector>();
                h.trainLoop.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.Loop;
                h.trainPullup = new GameObject("Pullup", typeof(UnityEngine.Playables.PlayableDirector)).GetComponent<UnityEngine.Playables.PlayableDirector>();
            });
            // One press of a value-0 key is the hub's signal.
            Press(Key(hubTwo, 0));
            Assert.Equal(UnityEngine.Playables.PlayState.Playing, hubTwo.trainPullup.state);
            Assert.Equal(UnityEngine.Playables.DirectorWrapMode.Hold, hubTwo.trainLoop.extrapolationMode);

            // construction stairs open once, on power only
            Construction2_StairSequence stairs = Add<Construction2_StairSequence>("Stairs", c => c.animator = c.gameObject.AddComponent<Animator>());
            // Power off alone is expected to leave the stairs closed.
            Load power = Key(stairs, 0);
            power.PowerOffLoad();
            Assert.False(stairs.hasRan);
            // Power on runs the stairs and sets the animator's stairOpen flag.
            power.PowerLoad();
            Assert.True(stairs.hasRan);
            Assert.True(stairs.animator.GetBool("stairOpen"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void GameboySequenceTakesTheIntroPlayerFromThePortalToTheChairAndStartsTheTutorial()
        {
            Start();
            FirstPersonController_Brain fpc = Fpc();
            // The gameboy and its sequence share the current level and its sign group data.
            LevelImproved level = LevelImproved.current;
            SignGroupData sign = LevelImproved.currentSignGroup.signGroupData;
            Gameboy gameboy = Add<Gameboy>("Gameboy", g =>
            {
                g.level = level;
                g.progressDisplay = new GameObject("Progress").transform;
                // The portal name is used as given.
                g.mainPortalName = "10two5i8";
                g.signGroupData = sign;
            });
            VideoClip clip = new VideoClip();
            GameboySequence sequence = Add<GameboySequence>("GameboySequence", s =>
            {
                s.gameboy = gameboy;
                s.gameboyLevel = level;
                // The intro level name matches the booted level, so the sequence is expected to
                // treat this run as the intro.
                s.introLevelName = "World_Sign";
                s.chairPoint = new GameObject("Chair").transform;
                s.tutorialTV = Display(WorldDisplay.VideoMode.videoPlayer);
                s.tutorialClip = clip;
                s.layer = "Default";
                s.signgroupData = sign;
                s.gameboyHandTransform = new GameObject("Hand").transform;
                s.gameboyFollowTrans = new GameObject("Follow").transform;
            });
            Host.Frames(2);
            // After two frames the intro flag is on, the area number is −1 and the follow
            // transform is parented under the hand.
            Assert.True(sequence.isIntro);
            Assert.Equal(-1, gameboy.areaNumber);
            Assert.Same(sequence.gameboyHandTransform, sequence.gameboyFollowTrans.parent);

            // the player steps into the gameboy's open main portal
            gameboy.mainPortal.SetPortalEnabled(true);
            // The player is placed half a unit across from and one unit above the portal.
            PlayerMotorBest.SetPosition(gameboy.mainPortal.transform.position + new Vector3(0.5f, 1f, 0f));
            Host.Frames(3);
            // Interact is pressed after the player has settled for three frames.
            Boot.Run("press Interact");
            Host.Frame();
            // On the next frame the sequence has run, the state is FPC and the controller is held
            // inactive.
            Assert.True(sequence.hasRan);
            Assert.Equal(GameState.FPC, GameManager.GetGameState());
            Assert.False(fpc.controller.IsActive);
            // 600 frames later, the sign camera's orthographic size is 2, the sequence no longer
            // wants to run, control is back and the tutorial clip is on the TV.
            Host.Frames(600);
            Assert.Equal(2f, sign.cam.orthographicSize);
            Assert.False(sequence.shouldRun);
            Assert.True(fpc.controller.IsActive);
            Assert.Same(clip, sequence.tutorialTV.videoScreen.GetComponent<VideoPlayer>().clip);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void LobbyTutorialApartmentDockAndDoorFollowTheLevelsPortalLinks()
        {
            // Boots into World_Linked, whose level has exactly one portal connection.
            Start("World_Linked");
            LevelImproved level = LevelImproved.current;
            Assert.Equal(1, level.GetPortalConnectionCount());
            VideoClip linkClip = new VideoClip(), fClip = new VideoClip();
            // Local builder: each tutorial sits on the camera inside a 20-unit trigger and has its
            // own display.
            LobbyTutorial Tutorial(LevelImproved l, bool fPlaying)
            {
                return Add<LobbyTutorial>("Tutorial", t =>
                {
                    Trigger(t, 20f);
                    t.transform.position = Camera3;
                    t.display = Display(WorldDisplay.VideoMode.videoPlayer);
                    t.linkClip = linkClip;
                    t.fClip = fClip;
                    t.state = GameState.playing;
                    t.level = l;
                    // fPlaying sets the tutorial's fClipPlaying flag before it wakes.
                    t.fClipPlaying = fPlaying;
                });
            }
            // The linked tutorial uses the current level with the flag off. The unlinked one uses
            // World_Sign with the flag on.
            LobbyTutorial linked = Tutorial(level, false), unlinked = Tutorial(LevelImproved.GetLevel("World_Sign"), true);
            Host.Frames(2);
            // The linked tutorial shows fClip, while the unlinked one shows linkClip and clears
            // its flag.
            Assert.Same(fClip, linked.display.videoScreen.GetComponent<VideoPlayer>().clip);
            Assert.Same(linkClip, unlinked.display.videoScreen.GetComponent<VideoPlayer>().clip);
            Assert.False(unlinked.fClipPlaying);

            ApartmentDock dock = Add<ApartmentDock>("Dock", d =>
            {
                d.level2D = level;
                // The door GUID is used as given.
                d.doorGUID = "v3f0m7mr";
                d.hallwayWall_Closed = new GameObject("WallClosed");
                d.hallwayWall_Opened = new GameObject("WallOpened");
                d.dockGate_Closed = new GameObject("GateClosed");
                d.dockGate_Opened = new GameObject("GateOpened");
            });
            // With the dock's level, Function(0) is expected to close the gate and open the
            // hallway.
            dock.Function(0);
            Assert.True(dock.dockGate_Closed.activeSelf && !dock.dockGate_Opened.activeSelf);
            Assert.True(dock.hallwayWall_Opened.activeSelf && !dock.hallwayWall_Closed.activeSelf);

            ApartmentDoor door = Add<ApartmentDoor>("Door", d =>
            {
                d.level2D = level;
                d.door = new GameObject("Door").transform;
                d.closed = new GameObject("Closed").transform;
                d.opened = new GameObject("Opened").transform;
                // The opened point is 3 units up, so reaching it is measurable.
                d.opened.position = Vector3.up * 3;
                d.doorCollider = new GameObject("Collider");
                d.statusLight = new GameObject("Light");
            });
            // UpdateDoor moves the door to the opened point, hides its collider and shows the
            // status light.
            door.UpdateDoor();
            Assert.Equal(door.opened.position, door.door.position);
            Assert.False(door.doorCollider.activeSelf);
            Assert.True(door.statusLight.activeSelf);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SplashScreenLoadsItsStartingSceneAndHandsOverToIt()
        {
            // A fresh engine with a save in World_Sign; the splash scene is registered below and
            // loaded by name.
            Fresh("World_Sign");
            SplashScreen splash = null;
            // The builder also stores the new SplashScreen in `splash`, which stays null until the
            // scene is loaded and built.
            Host.RegisterScene("Splash", () => splash = Add<SplashScreen>("Splash", s =>
            {
                s.sceneToLoad = "Master";
                s.animator = new GameObject("Logo", typeof(Animator)).GetComponent<Animator>();
                s.backdrop = new GameObject("Backdrop").transform;
            }));
            SceneManager.LoadScene("Splash");
            // One frame for the load to build the splash scene.
            Host.Frame();
            splash.Function(-1);
            // Master is not yet loaded after 150 frames but is after 350. By then the animator's
            // finished flag is set, the game is playing and World_Sign is the current level.
            Host.Frames(150);
            Assert.False(SceneManager.GetSceneByName("Master").isLoaded);
            Host.Frames(200);
            Assert.True(SceneManager.GetSceneByName("Master").isLoaded);
            Assert.True(splash.animator.GetBool("finished"));
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Equal("World_Sign", LevelImproved.current.filename);

            // the animator leaving its final state hides the logo and moves the backdrop back
            splash.animationBehaviour.OnStateExit(splash.animator, new AnimatorStateInfo(), 0);
            // OnStateExit is called directly with a default AnimatorStateInfo and layer 0. The
            // logo object is deactivated and the backdrop is moved to z 1.
            Assert.False(splash.animator.gameObject.activeSelf);
            Assert.Equal(1f, splash.backdrop.position.z);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void IntroVideoPlaysWithControlsLockedThenFadesAndGivesThemBack()
        {
            // Boots with no level and passes the integer 1 as the second argument.
            Boot.Start(null, 1);
            IntroVideo intro = ContentManager.instance.introVideo;
            // The fade times are set after boot but before any frame runs.
            intro.fadeTime = 2f;
            intro.loadingScreenFade = 1f;
            Host.Frames(60);
            // At 60 frames the video plays with input and options disabled and the loading
            // foreground off.
            Assert.True(intro.player.isPlaying);
            Assert.True(InputManager.InputDisabled);
            Assert.True(Options.isDisabled);
            Assert.False(intro.loadingScreen_Foreground.enabled);
            // After 240 more frames, playback has stopped, the camera alpha is 0, the camera and
            // loading background are off, and controls are back.
            Host.Frames(240);
            Assert.False(intro.player.isPlaying);
            Assert.Equal(0f, intro.player.targetCameraAlpha);
            Assert.False(intro.cam.enabled);
            Assert.False(intro.loadingScreen_Background.enabled);
            Assert.False(InputManager.InputDisabled);
            Assert.False(Options.isDisabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CameraMimicFollowsTheCameraInsideItsElevatorAndTravelsToAFloorByCode()
        {
            Start();
            ElevatorLocation Location(int code, Vector3 at, params string[] scenes)
            {
                // Local builder: each floor's code is also its number, faces forward and focuses
                // on itself.
                return Add<ElevatorLocation>("Floor" + code, l =>
                {
                    l.code = l.floorNumber = code;
                    l.directionForward = true;
                    l.transform.position = at;
                    l.focusPoint = l.transform;
                    l.scenes = scenes;
                });
            }
            GameObject original = new GameObject("Original");
            // The original has a mesh child whose layer the mimic is expected to change.
            new GameObject("Mesh", typeof(MeshRenderer)).transform.SetParent(original.transform);
            CameraMimic mimic = Add<CameraMimic>("Mimic", m =>
            {
                m.original = original;
                m.layer = "IgnoreCollider";
                // Floor 1 sits at (0, 0, −5); floor 5 at (0, 40, −5), with scenes "a" and "b".
                m.locations = new[] { Location(1, new Vector3(0, 0, -5)), Location(5, new Vector3(0, 40, -5), "a", "b") };
                m.floorDisplay = Text("Floor");
                m.codeMesh = Text("Code");
                m.doorAnim = m.gameObject.AddComponent<Animator>();
                // Bounds centred at (0, 100, 0), one unit wide.
                m.bounds = new Bounds(new Vector3(0, 100, 0), Vector3.one);
            });
            Detector detector = Add<Detector>("Detector", d =>
            {
                Trigger(d, 20f);
                d.transform.position = Camera3 + Vector3.right * 100;
                d.tagToDetect = "MainCamera";
                // This detector hands its camera's enter and exit to the mimic instead of running
                // world events.
                d.worldSequence = mimic;
            });
            Host.Frames(2);
            // The mimic starts at floor 1.
            Assert.Equal("1", mimic.floorDisplay.text);

            // Onto the camera: the mimic's own camera turns on.
            detector.transform.position = Camera3;
            Host.Frames(2);
            Camera mine = mimic.GetComponent<Camera>();
            Assert.True(mine.enabled);
            // Expected within 0.1 of the camera position plus (0, 100, 5). That offset is the
            // bounds centre (0, 100, 0) minus floor 1's position (0, 0, −5). The mimic should also
            // face the camera's way within 0.02.
            Assert.InRange(Vector3.Distance(new Vector3(0, 100, 5) + Camera3, mine.transform.position), 0f, 0.1f);
            Assert.InRange(Vector3.Distance(CameraFollow.instance.transform.forward, mine.transform.forward), 0f, 0.02f);
            // The original's mesh child now sits on the IgnoreCollider layer.
            Assert.Equal(LayerMask.NameToLayer("IgnoreCollider"), original.GetComponentInChildren<MeshRenderer>().gameObject.layer);

            // Function(0, 1) five times steps the code readout to 005, and Function(0, 4) then
            // sends the elevator.
            for (int i = 0; i < 5; i++) mimic.Function(0, 1);
            Assert.Equal("005", mimic.codeMesh.text);
            mimic.Function(0, 4);
            // Doors close two frames after sending. 150 frames later the floor readout is 5 and
            // the doors open.
            Host.Frames(2);
            Assert.True(mimic.doorAnim.GetBool("closeDoors"));
            Host.Frames(150);
            Assert.Equal("5", mimic.floorDisplay.text);
            Assert.True(mimic.doorAnim.GetBool("openDoors"));

            // leaving forwards out of the elevator stops the mimic
            detector.transform.position += Vector3.right * 100;
            // Leaving the detector facing forward disables the mimic's camera.
            Host.Frames(2);
            Assert.False(mine.enabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FallEndingQuitsOnEscapeOnlyOnceItRuns()
        {
            Start();
            FallEndingSequence ending = Add<FallEndingSequence>("FallEnding", f =>
            {
                f.white = new Texture2D(1, 1);
                f.texture = new Texture2D(1, 1);
                f.fadeTime = 1f;
                f.fadeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            });
            // Escape before Function(0) does not request a quit.
            Boot.Run("press Escape");
            Assert.False(Host.QuitRequested);
            // After Function(0) and 60 frames, no quit is requested on its own; the next Escape
            // press requests one.
            ending.Function(0);
            Host.Frames(60);
            Assert.False(Host.QuitRequested);
            Boot.Run("press Escape");
            Assert.True(Host.QuitRequested);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ApartmentMachineOpensAfterLeverFloppyAndButtonInThatOrder()
        {
            Start();
            FirstPersonController_Brain fpc = Fpc();
            Floppydisk floppy = Add<Floppydisk>("Floppy");
            ApartmentComputer computer = Add<ApartmentComputer>("Computer", c =>
            {
                c.screenMat = new Material(Shader.Find("Standard"));
                c.powerTex = new Texture2D(1, 1);
                c.floppyTex = new Texture2D(1, 1);
                c.longJumpTex = new Texture2D(1, 1);
                c.chairPoint = new GameObject("Chair").transform;
                c.floppyDisk = floppy;
                c.fakeFloppyDisk = Seq("Out", "Inserted");
                c.machineValue = 2;
            });
            // The transferer's collider is expected to stay disabled until the machine completes.
            LevelTransferer door = Add<LevelTransferer>("Transferer", t => t.gameObject.AddComponent<BoxCollider>());
            ApartmentMachine machine = Add<ApartmentMachine>("Machine", m =>
            {
                m.button = new GameObject("Button");
                m.powerLight = Seq("Off", "On");
                m.machineDoor_Anim = Seq("Shut", "Open");
                m.buttonAnim = Seq("Off", "On");
                m.computer = computer;
                m.level = door;
            });
            // Set after the machine exists, because the machine's `set` already needs the
            // computer.
            computer.machine = machine;
            ButtonWorld Button(int value) { return Add<ButtonWorld>("Button", b => { b.gameObject.AddComponent<BoxCollider>(); b.worldSequence = machine; b.worldSequenceValue = value; }); }
            // The lever reports value 1 and the button value 0.
            ButtonWorld lever = Button(1), button = Button(0);
            // The brain's viewed object is the floppy before the computer is used.
            fpc.viewedObject_Move = floppy;
            Host.Frame();
            // After one frame the button is hidden, the transferer's collider is off and the
            // screen shows the power texture.
            Assert.False(machine.button.activeSelf);
            Assert.False(door.GetComponent<BoxCollider>().enabled);
            Assert.Same(computer.powerTex, computer.screenMat.mainTexture);

            // unpowered: neither the button nor the floppy does anything
            button.Interact((Transform)null);
            // Using the computer without power gives no completion and no computer signal.
            computer.Interact((Transform)null);
            Assert.False(machine.machineCompleted || machine.hasComputerSignal);

            // The lever powers the machine, plays the power light and switches the screen to the
            // floppy texture.
            lever.Interact((Transform)null);
            Assert.True(machine.isPowered && machine.powerLight.isPlaying);
            Assert.Same(computer.floppyTex, computer.screenMat.mainTexture);

            // With power on, the computer sends its signal, the machine button appears and the
            // floppy object is hidden. 150 frames later the screen shows the long-jump texture.
            computer.Interact((Transform)null);
            Assert.True(machine.hasComputerSignal && machine.button.activeSelf);
            Assert.False(floppy.gameObject.activeSelf);
            Host.Frames(150);
            Assert.Same(computer.longJumpTex, computer.screenMat.mainTexture);

            // The button last completes the machine, opens its door and enables the transferer's
            // collider.
            button.Interact((Transform)null);
            Assert.True(machine.machineCompleted && machine.machineDoor_Anim.isPlaying);
            Assert.True(door.GetComponent<BoxCollider>().enabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ApartmentBoatSendsThePlayerOffRollsTheCreditsAndThenLetsThemQuit()
        {
            Start();
            // The rig is built only for its presence in the scene; the returned brain is not kept.
            Fpc();
            // The credits texture is 4 × 8.
            Credits credits = Add<Credits>("Credits", c => c.texture = new Texture2D(4, 8));
            ApartmentBoat boat = Add<ApartmentBoat>("Boat", b =>
            {
                b.credits = credits;
                // The reach point is the boat's own transform.
                b.reachPoint = b.transform;
                b.cable = b.gameObject.AddComponent<LineRenderer>();
                b.cableTetherPointA = new GameObject("A").transform;
                b.cableTetherPointB = new GameObject("B").transform;
                b.enterFollow = Add<FollowObject>("EnterFollow");
                b.followHeadRot = Add<FollowObject>("HeadRot");
                b.followHeadPos = Add<FollowObject>("HeadPos");
                b.enterSequence = Seq("Out", "In");
                b.headSequence = Seq("start", "end");
                b.winchSequence = Seq("off", "on");
                b.winchSpoolSequence = Seq("a", "b");
                b.boatLerch = Seq("a", "b");
                // The boat sails 50 units forward over duration 20.
                b.boatSequence = Seq("Dock", "Sea", Vector3.forward * 50, 20f);
                b.chairPoint = new GameObject("Chair").transform;
            });
            // Interact starts the sequence. After one frame the state is credits, options are
            // disabled, the enter sequence is playing and its follow is global.
            boat.Interact((Transform)null);
            Host.Frame();
            Assert.Equal(GameState.credits, GameManager.GetGameState());
            Assert.True(Options.isDisabled);
            Assert.True(boat.enterSequence.isPlaying && boat.enterFollow.isGlobal);
            // 60 × 5 frames on, the head is at end, the winch is on and the boat is sailing. 60 ×
            // 14 frames later the loading background is up.
            Host.Frames(60 * 5);
            Assert.Equal("end", boat.headSequence.currentLabel);
            Assert.Equal("on", boat.winchSequence.currentLabel);
            Assert.True(boat.boatSequence.isPlaying);
            Host.Frames(60 * 14);
            Assert.True(ContentManager.instance.introVideo.loadingScreen_Background.enabled);

            // the credits roll; only afterwards may the player quit
            Boot.Run("press Escape");
            // Escape during the credits is ignored. After 60 × 8 more frames, the next press
            // requests a quit.
            Assert.False(Host.QuitRequested);
            Host.Frames(60 * 8);
            Boot.Run("press Escape");
            Assert.True(Host.QuitRequested);
            Assert.Empty(Host.Exceptions);
        }
    }
}

// The scenes the game loads by name, built as the game's scenes hold them: the real components with their
// inspector fields set. This is Unity's part (scene and asset data), not game logic.
using System.Collections.Generic;
using System.IO;
using AlriVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// Register must run before LevelNames or any scene builder, since they read DataPath from
    /// here.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Copied into ContentManager.BUILD_VERSION when Master is built.
        /// </summary>
        public const int BuildVersion = 1;
        /// <summary>
        /// Set by Register to full paths. DataPath feeds LevelNames and the default user save that
        /// Master reads.
        /// </summary>
        public static string DataPath, UserPath;

        // Paths, project settings, Resources assets and scene builders; then loads "Master" and runs a frame.
        public static void Start(string data, string user)
        {
            // Registering first matters because LoadScene("Master") asks for a scene name that
            // Register adds.
            Register(data, user);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Master");
            Host.Frame();
        }

        public static void Register(string data, string user)
        {
            // GetFullPath resolves a relative argument against the current directory, so "data"
            // becomes an absolute path once, here.
            DataPath = Path.GetFullPath(data);
            UserPath = Path.GetFullPath(user);
            // CreateDirectory does nothing when the folder exists, so the first run makes the user
            // folder and later runs keep it.
            Directory.CreateDirectory(UserPath);
            Host.SetPaths(DataPath, DataPath, UserPath);
            Host.SetScreen(1920, 1080);
            // Scene-wide 2D query settings: rays and overlaps skip trigger colliders, and a ray
            // that starts inside a collider does not report that collider.
            Physics2D.queriesHitTriggers = false;
            Physics2D.queriesStartInColliders = false;

            // Inactive and kept through scene loads, this holder keeps its children (the sign
            // quad) inactive in the hierarchy while their components stay reachable.
            GameObject assets = new GameObject("Resources");
            assets.SetActive(false);
            Object.DontDestroyOnLoad(assets);
            GameObject quad = new GameObject("SignQuad", typeof(MeshFilter), typeof(MeshRenderer));
            quad.transform.SetParent(assets.transform, false);
            // The quad's renderer is stored under the key "SignQuad".
            Host.ResourceAssets["SignQuad"] = quad.GetComponent<MeshRenderer>();

            // Pairs each scene name with the method that builds it; "InitialScene" is only an
            // empty object of that name.
            Host.RegisterScene("Master", Master);
            Host.RegisterScene("Play_Internals", PlayInternals);
            Host.RegisterScene("InitialScene", () => new GameObject("InitialScene"));
            Host.RegisterScene("lobby", Lobby);
            Host.RegisterScene("Intermediary_SceneChange", Intermediary);
        }

        /// <summary>
        /// Makes a new object, parents it without changing its local position (worldPositionStays
        /// false), and returns its T. GetComponent comes first because some components exist on
        /// every GameObject. For example, Add&lt;Transform&gt; returns the object's own Transform
        /// rather than adding another.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// Lists every .dat file under Levels2000, subfolders included, by file name without
        /// extension. The default string comparer sorts the list, so Master and Lobby see the same
        /// order. A name found in two subfolders appears twice, and a missing folder throws
        /// DirectoryNotFoundException.
        /// </summary>
        public static List<string> LevelNames()
        {
            List<string> names = new List<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(DataPath, "Levels2000"), "*.dat", SearchOption.AllDirectories))
                names.Add(Path.GetFileNameWithoutExtension(file));
            names.Sort();
            return names;
        }

        /// <summary>
        /// The group is named after its area and gets the code and one area name. It gets one
        /// ContentScene child per scene, and each child is named after its scene and has sceneName
        /// set to it.
        /// </summary>
        static ContentSceneGroup Group(string name, int code, Transform parent, params string[] scenes)
        {
            ContentSceneGroup group = Add<ContentSceneGroup>(name, parent);
            group.myCode = code;
            group.areaNames.Add(name);
            foreach (string scene in scenes) Add<ContentScene>(scene, group.transform).sceneName = scene;
            return group;
        }

        public static void Master()
        {
            // Objects added with a null parent are roots in the scene.
            InitializeGameManager init = Add<InitializeGameManager>("InitializeGameManager", null);
            ContentManager content = Add<ContentManager>("ContentManager", null);
            init.contentManager = content;
            content.Info = new EntityInfo { type = EntityType.ContentManager };
            content.BUILD_VERSION = BuildVersion;
            // The default user save is read as text from DataPath; a missing UserSaveDefault.txt
            // throws.
            content.userSaveDefault = new TextAsset(File.ReadAllText(Path.Combine(DataPath, "UserSaveDefault.txt")));

            ContentSceneGroup lobby = Group("lobby", 129, content.transform, "lobby");
            ContentData levels = ScriptableObject.CreateInstance<ContentData>();
            levels.contentName = "lobby";
            // One entry per level name, in LevelNames order, so the lobby's content data names the
            // same levels that Lobby builds.
            foreach (string level in LevelNames())
                levels.objects.Add(new ContentData.ObjectData(level, Vector3.zero, true, true));
            lobby.contentData.Add(levels);
            content.areas.Add(lobby);
            // The initial group hangs under the ContentManager but is not added to areas; it holds
            // the single "InitialScene".
            content.initialScene = Group("initial", -1, content.transform, "InitialScene");

            IntroVideo intro = Add<IntroVideo>("IntroVideo", null);
            intro.cam = intro.gameObject.AddComponent<Camera>();
            intro.player = intro.gameObject.AddComponent<VideoPlayer>();
            intro.loadingScreen_Foreground = Add<Image>("Foreground", intro.transform);
            intro.loadingScreen_Background = Add<Image>("Background", intro.transform);
            // A straight line from (0,0) to (1,1), so an input of 0.5 gives 0.5.
            intro.loadingScreen_Curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            content.introVideo = intro;
            // Both managers are turned off right after they are added, so they get no frame
            // updates while inactive.
            content.galaxyManager = Add<GalaxyManager>("GalaxyManager", null);
            content.galaxyManager.gameObject.SetActive(false);
            content.steamManager = Add<SteamManager>("SteamManager", null);
            content.steamManager.gameObject.SetActive(false);
        }

        public static void PlayInternals()
        {
            // The time, input and physics-object managers share the GameManager's object.
            GameManager game = Add<GameManager>("GameManager", null);
            game.gameObject.AddComponent<TimeManager>();
            game.gameObject.AddComponent<InputManager>();
            game.gameObject.AddComponent<PhysicsObjectManager>();
            // prefab assets the scene refers to, kept inert under an inactive holder
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            // The splatter sits under the inactive Prefabs holder and is referenced only as a
            // template object.
            game.deathSplatter = Add<Splatter>("Splatter", prefabs).gameObject;
            game.deathSplatter.AddComponent<Animator>();
            game.spriteTintMat = new Material(Shader.Find("Sprites/Default"));
            game.linkMat = new Material(Shader.Find("Sprites/Default"));
            game.linkBreakMat = new Material(Shader.Find("Sprites/Default"));

            // One EventSystem is shared: the console and the options menu both get it, and options
            // also get its input module.
            EventSystem events = Add<EventSystem>("EventSystem", null);
            var module = events.gameObject.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();

            // The camera object carries the follow script, the camera, a post-processing layer, a
            // sphere collider and a rigidbody. Its camera is the one handed to PuzzleMode,
            // Cursor3D and the console.
            CameraFollow follow = Add<CameraFollow>("CameraFollow", null);
            Camera cam = follow.gameObject.AddComponent<Camera>();
            follow.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
            follow.myCollider = follow.gameObject.AddComponent<SphereCollider>();
            // The "MainCamera" tag makes this the camera that Camera.main returns while it is
            // enabled.
            follow.tag = "MainCamera";
            follow.gameObject.AddComponent<Rigidbody>();
            // The camera starts by targeting itself; newTarget is a separate root object.
            follow.target = follow.transform;
            follow.newTarget = new GameObject("CameraTarget").transform;
            follow.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

            PuzzleMode puzzle = Add<PuzzleMode>("PuzzleMode", null);
            puzzle.puzzleCam = cam;
            puzzle.actionPropLinkMaterial = new Material(Shader.Find("Sprites/Default"));
            puzzle.solidLinkMaterial = new Material(Shader.Find("Sprites/Default"));

            Cursor3D cursor = Add<Cursor3D>("Cursor3D", null);
            cursor.cam = cam;
            cursor.worldCursor = new GameObject("WorldCursor").transform;
            cursor.uiCursor = new GameObject("UICursor").transform;
            cursor.cursorMesh = Add<MeshRenderer>("CursorMesh", cursor.transform);
            cursor.cursorPointVisual = Add<MeshRenderer>("CursorPoint", cursor.transform);
            cursor.reticleTrans = new GameObject("Reticle").transform;
            cursor.reticleMesh_InnerRing = Add<MeshRenderer>("InnerRing", cursor.reticleTrans);
            cursor.reticleMesh_OuterRing = Add<MeshRenderer>("OuterRing", cursor.reticleTrans);

            PlayerMotorBest player = Add<PlayerMotorBest>("Player", null);
            // one body (off while in a portal): props' triggers and a laser's beam meet it; the motor's and props' rays skip its layer
            player.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.52f, 1.64f);
            player.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            player.tag = "Player";
            // The layer is looked up by name; the same name is masked out of raycastMask below.
            player.gameObject.layer = LayerMask.NameToLayer("Player/Trigger");
            // Movement starts disabled when the scene is built.
            player.disableMovement = true;
            // the size the motor's Crush restores a squeezed player to (MAX_WIDTH, MAX_HEIGHT)
            player.widthRadius = 0.26f;
            // Twice these radii gives the body's box above: 2 × 0.26 = 0.52 wide and 2 × 0.82 =
            // 1.64 tall.
            player.heightRadius = 0.82f;
            player.skinThreshold = 0.02f;
            player.jumpForce = 15f;
            player.jumpBuffer = 0.1f;
            player.jumpGhostTime = 0.1f;
            // Shifts set one bit for each of the two layers, | joins them, and ~ inverts, so rays
            // hit every other layer. For example, layers 8 and 9 would give ~0x300.
            player.raycastMask = ~(1 << LayerMask.NameToLayer("Player/Trigger") | 1 << LayerMask.NameToLayer("IgnoreCollider"));
            player.moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            // Hands hangs under the player, so it moves with it.
            Add<Hands>("Hands", player.transform);

            InGameConsole console = Add<InGameConsole>("InGameConsole", null);
            console.eventSystem = events;
            console.canvas = console.gameObject.AddComponent<CanvasGroup>();
            console.inputText = Add<InputField>("Input", console.transform);
            // SubmitCommand is the listener that Scenes.Type reaches by invoking onEndEdit.
            console.inputText.onEndEdit.AddListener(console.SubmitCommand);
            // The "Messages" holder comes from Add<Transform>, which is the object's own
            // Transform. The inactive "Message" Text under it is the template for console lines.
            Text template = Add<Text>("Message", Add<Transform>("Messages", console.transform));
            template.gameObject.SetActive(false);
            console.consoleMessageTemplate = template.gameObject;
            console.cam = cam;
            console.cacheOnStart = true;

            Add<ContentManager_Audio>("ContentManager_Audio", null);

            Options options = Add<Options>("Options", null);
            options.renderCamera = options.gameObject.AddComponent<Camera>();
            // The options camera is present but starts disabled.
            options.renderCamera.enabled = false;
            options.eventSystem = events;
            options.inputModule = module;
            options.volume_MenuItem = Slider("Volume", options.transform);
            options.sensitivity_MenuItem = Slider("Sensitivity", options.transform);
            options.quality_MenuItem = Slider("Quality", options.transform);
            options.resolution_MenuItem = Add<Button_ValueList>("Resolution", options.transform);
            options.resolution_MenuItem.valueText = Add<Text>("Value", options.resolution_MenuItem.transform);
            options.fullscreen_MenuItem = Switch("Fullscreen", options.transform);
            options.vsync_MenuItem = Switch("VSync", options.transform);
            options.firstSelected = options.volume_MenuItem.gameObject;
            // Volume, sensitivity and vsync get their starting values before their listeners are
            // added, so these settings do not reach SetMasterVolume, SetCursorSensitivity or
            // SetVSync.
            options.volume_MenuItem.ValueInt = 10;
            options.volume_MenuItem.changed.AddListener(options.SetMasterVolume);
            options.sensitivity_MenuItem.ValueInt = 5;
            options.sensitivity_MenuItem.changed.AddListener(options.SetCursorSensitivity);
            // Quality is limited to 1 to 3 and gets no starting value here.
            options.quality_MenuItem.min = 1;
            options.quality_MenuItem.max = 3;
            options.quality_MenuItem.changed.AddListener(options.SetGraphicsLevel);
            options.resolution_MenuItem.changed.AddListener(options.SetScreenResolution);
            options.fullscreen_MenuItem.changed.AddListener(options.SetFullscreen);
            options.vsync_MenuItem.ValueBool = true;
            options.vsync_MenuItem.changed.AddListener(options.SetVSync);
            // Both canvases are root objects; the FPS menu sits under the HUD with its Text on the
            // same object.
            options.hudCanvas = Add<Canvas>("HUD", null);
            options.userReportCanvas = Add<Canvas>("UserReport", null);
            options.fpsMenu = Add<FPSMenu>("FPSMenu", options.hudCanvas.transform);
            options.fpsMenu.FPSText = options.fpsMenu.gameObject.AddComponent<Text>();

            // The screen in the world the options menu shows on; the camera looks at it from in front.
            WorldDisplay display = Add<WorldDisplay>("WorldDisplay", null);
            display.transform.position = new Vector3(0, 0, 20);
            display.videoMode = WorldDisplay.VideoMode.stopped;
            display.cameraPosition = Add<Transform>("CameraPosition", display.transform);
            // At local z -5 under a display placed at z 20, the camera spot sits at world z 15, 5
            // units in front of the screen.
            display.cameraPosition.localPosition = new Vector3(0, 0, -5);
            display.optionsScreen = Add<Transform>("OptionsScreen", display.transform);
            display.blackScreen = Add<Transform>("BlackScreen", display.transform);
        }

        /// <summary>
        /// Adds a slider with a child "Value" Text for its number.
        /// </summary>
        static Button_Slider Slider(string name, Transform parent)
        {
            Button_Slider slider = Add<Button_Slider>(name, parent);
            slider.valueText = Add<Text>("Value", slider.transform);
            return slider;
        }

        /// <summary>
        /// Adds a switch with a child "Graphic" Image and two new sprites for its on and off
        /// states.
        /// </summary>
        static Button_Switch Switch(string name, Transform parent)
        {
            Button_Switch button = Add<Button_Switch>(name, parent);
            button.graphic = Add<Image>("Graphic", button.transform);
            button.onSprite = new Sprite();
            button.offSprite = new Sprite();
            return button;
        }

        // The area scene: a LevelImproved for each level file, with its savable.
        public static void Lobby()
        {
            // All levels share the root "Levels", which also carries the ContentBounds.
            Transform root = new GameObject("Levels").transform;
            // hands the levels' savables to the ContentManager, which keeps their completion bits (areaData)
            ContentBounds bounds = root.gameObject.AddComponent<ContentBounds>();
            // Levels are spaced 100 units apart along x, so the first is at 0, the second at 100
            // and the third at 200.
            float x = 0f;
            foreach (string name in LevelNames())
            {
                LevelImproved level = Add<LevelImproved>(name, root);
                level.filename = name;
                level.transform.position = new Vector3(x, 0, 0);
                // The level and its savable point at each other, and the savable's object (the
                // level's own) is listed in bounds.entities.
                LevelSavable savable = level.gameObject.AddComponent<LevelSavable>();
                savable.level = level;
                level.savable = savable;
                bounds.entities.Add(savable.gameObject);
                x += 100f;
            }
        }

        static void Intermediary()
        {
            // The demo-mode object is an inactive root; the video player sits on the scene-change
            // object itself.
            Intermediary_SceneChange change = Add<Intermediary_SceneChange>("Intermediary_SceneChange", null);
            change.demomodeObjects = new GameObject("DemoMode");
            change.demomodeObjects.SetActive(false);
            change.videoPlayer = change.gameObject.AddComponent<VideoPlayer>();
        }

        // Types a line into the game's console as a player does: opens it, submits, closes it; its answers.
        public static string[] Type(string line)
        {
            // With no console loaded, for example before Play_Internals is built, the answer is
            // "no console".
            InGameConsole console = Object.FindObjectOfType<InGameConsole>();
            if (!console) return new[] { "no console" };
            // The open state is remembered so that a console the player already had open stays
            // open afterwards.
            bool open = console.consoleEnabled;
            if (!open) Toggle();
            // Answers are read from one past this count, so the first message added after it is
            // skipped. With 4 messages before and 7 after, entries 5 and 6 are returned.
            int before = console.consoleMessages.Count;
            console.inputText.text = line;
            // the submitted line runs as game code in a frame does: an exception is logged and play goes on
            try { console.inputText.onEndEdit.Invoke(line); }
            catch (System.Exception e) { Debug.LogException(e); }
            List<string> answers = new List<string>();
            for (int i = before + 1; i < console.consoleMessages.Count; i++) answers.Add(console.consoleMessages[i].text);
            // The console is closed only if it was closed before and is still open; a command that
            // closed it itself is left as it is.
            if (!open && console.consoleEnabled) Toggle();
            return answers.ToArray();
        }

        // The demo opens and closes the console with C held.
        static void Toggle()
        {
            // C is held across the whole press: "Console Menu" has a space, so Input treats it as
            // an action that is down for one frame and released on the next.
            Host.SetKey(KeyCode.C, true);
            Program.Command("press Console Menu");
            Host.SetKey(KeyCode.C, false);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlriVex;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace Game.Tests
{
    // First-person walk and look, first-person interaction, the 2D<->3D transfer, in an apartment
    // built the way the start builds its scenes, with the game booted into Fpc_Gameboy (the level the player
    // sits in while in first person). Fpc_Room: the sign mirrored in 3D (crate, key, door, and two facing portals
    // with the guids of the links LevelTransferer adds on its first mirroring).
    public class FirstPersonTests
    {
        const int Solid = 1 << 20;   // the apartment's own layer (the camera's sphere is on Default)

        static Transform root;
        static FirstPersonControllerUpdated fpc;
        static FirstPersonController_Brain brain;

        /// <summary>
        /// Positions are taken relative to root, so the root's y of -100 drops out of every
        /// assertion.
        /// </summary>
        static Vector3 Body { get { return root.InverseTransformPoint(fpc.transform.position); } }

        // A scene object as Unity makes it: inspector fields set before Awake.
        static T Add<T>(string name, Vector3 pos, Action<T> set = null, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            // The object is inactive while the component is added, so Awake waits until the setup
            // below has filled its fields. Reactivating it afterwards then runs Awake and OnEnable
            // with those fields in place.
            go.SetActive(false);
            go.transform.SetParent(parent ?? root, false);
            go.transform.localPosition = pos;
            // Layer 20 is the one Solid masks, so every piece built here is hit by the ground and
            // view rays unless it is moved off that layer.
            go.layer = 20;
            // Every object already has a Transform, so GetComponent returns it; other types are
            // added here.
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            if (set != null) set(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// An existing collider is reused, so calling Box twice on one object resizes that collider
        /// instead of adding a second.
        /// </summary>
        static BoxCollider Box(Component c, Vector3 size, bool trigger = false, string tag = null)
        {
            BoxCollider box = c.gameObject.GetComponent<BoxCollider>() ?? c.gameObject.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            if (trigger) c.gameObject.layer = 2;     // volumes on Ignore Raycast, out of the ground and view rays
            if (tag != null) c.tag = tag;
            return box;
        }

        // The game in Fpc_Gameboy; the apartment: floor, a wall on the left, a step ahead, the first-person body.
        static void Build()
        {
            Boot.Start("Fpc_Gameboy", Player_SkinType.PlayerSkin_Male);
            root = new GameObject("Apartment").transform;
            root.position = new Vector3(0, -100, 0);
            Box(Add<Transform>("Floor", new Vector3(0, -0.5f, 0)), new Vector3(60, 1, 60));
            Box(Add<Transform>("Wall", new Vector3(-15, 1, 0)), new Vector3(1, 2, 60));
            Box(Add<Transform>("Step", new Vector3(0, 0.25f, 5)), new Vector3(4, 0.5f, 4));
            // A ScreenUtility is only added when no instance exists, so one is never added twice.
            if (!ScreenUtility.instance) Add<ScreenUtility>("ScreenUtility", Vector3.zero);
            fpc = Add<FirstPersonControllerUpdated>("FPC", Vector3.zero, c =>
            {
                c.tag = "FPC";
                // The body is kept off the Solid layer, so its own sphere never falls inside its
                // Solid-only masks.
                c.gameObject.layer = LayerMask.NameToLayer("Player/Trigger");
                c.gameObject.AddComponent<SphereCollider>();
                c.gameObject.AddComponent<Rigidbody>();
                c.layerMask = c.groundLayerMask = Solid;
                c.head = new GameObject("Head").transform;
                c.head.SetParent(c.transform, false);
                c.head.localPosition = new Vector3(0, 0.5f, 0);
                FirstPersonController_Brain b = c.gameObject.AddComponent<FirstPersonController_Brain>();
                b.controller = c;
                b.animator = c.gameObject.AddComponent<Animator>();
                b.hands = new GameObject("Hands").transform;
                b.hands.SetParent(c.head, false);
                b.hands.localPosition = new Vector3(0, -0.3f, 1);
                b.hudCamera = new GameObject("HUDCamera").AddComponent<Camera>();
                b.hudCamera.transform.SetParent(c.head, false);
                b.pickupMask = b.dropMask = Solid;
            });
            brain = fpc.GetComponent<FirstPersonController_Brain>();
        }

        // Into first person with the head at pos, as the game's sequences do; the camera settles on the head.
        static void Enter(Vector3 pos, float yaw = 0, float pitch = 0)
        {
            Transform point = Add<Transform>("Point", pos);
            point.localEulerAngles = new Vector3(pitch, yaw, 0);
            FirstPersonController_Brain.TransitionToFPC(point, false);
            Cursor3D.instance.SetMode(Cursor3D.CursorMode.reticle);
            Host.Frames(40);
        }

        // Two keys a step apart, labelled as the inspector labels them.
        static SequenceObject Seq(string name, string start = "start", string end = "end")
        {
            return Add<SequenceObject>(name, Vector3.zero, s =>
            {
                s.startLabel = start;
                s.endLabel = end;
                s.duration = 0.5f;
                s.points.AddRange(new[] { Vector3.zero, Vector3.up });
                s.rots.AddRange(new[] { Quaternion.identity, Quaternion.identity });
            });
        }

        // A box the hands carry: its pivot on a cell's corner, its collider over the cell, carried a unit under the hands.
        static MovableObjectWorld Carry(GameObject go, float size, Vector3 center)
        {
            go.AddComponent<Rigidbody>();
            MovableObjectWorld m = go.AddComponent<MovableObjectWorld>();
            // A 1.6 box centred at (1, 0.5, 1) spans 0.2 to 1.8 across, which keeps it inside the
            // 2-unit cell whose corner is the pivot.
            m.pickupCollider = Box(m, Vector3.one * size, false, "FPC_Movable");
            m.pickupCollider.center = center;
            // For center (1, 0.5, 1) the offset is (-1, 0.5, -1).
            m.offset = new Vector3(-center.x, 1 - center.y, -center.z);
            return m;
        }

        static MovableObjectWorld Movable(string name, Vector3 pos, float size, Vector3 center, Transform parent = null)
        {
            return Add<Transform>(name, pos, t => Carry(t.gameObject, size, center), parent).GetComponent<MovableObjectWorld>();
        }

        static MovableObjectGrid grid;

        // The sign's mirror in 3D: its origin, and under it a grid of 2-unit cells named by the sign group's guid.
        static Transform Sign()
        {
            Transform sign = Add<Transform>("Sign3D", new Vector3(0, 0, 20));
            // Ten by six cells of 2 starting at (-10, 0, -6) cover x -10 to 10 and z -6 to 6 of
            // the sign. Corner i lies at -10 + 2i across and -6 + 2i along.
            grid = Add<MovableObjectGrid>("Grid", new Vector3(-10, 0, -6), g =>
            {
                g.gridCountX = 10;
                g.gridCountY = 6;
                g.cellDimensions = 2;
                g.groundmask = Solid;
                g.GUID = "quw8slz5";
            }, sign);
            return sign;
        }

        static Level3D level3D;
        static LevelTransferer transferer;
        static WorldBridge bridge;
        static GameObject deck;

        static T Prop<T>(EntityType type, Vector3 pos, Transform level, Action<T> set = null) where T : Prop3D
        {
            return Add<T>(type + "3D", pos, p =>
            {
                p.prefabID = (int)type;
                if (set != null) set(p);
            }, level);
        }

        // The apartment's 2D<->3D corner: Fpc_Room's sign mirrored by a Level3D (crate, key, door, two portals with
        // a bridge between them, a link), the transferer with its chair before it, and a trigger at the room's door
        // that builds the mirror. The level the player sits in goes by "gameboy", as the apartment's scene names it,
        // and is loaded by hand (it stays loaded beside the sign level).
        static Transform Mirror()
        {
            LevelImproved.current.filename = "gameboy";
            LevelImproved.current.manuelLoadingOnly = true;
            Transform sign = Sign();
            // The bridge's connected object; its being active is what the tests check after a
            // crossing.
            deck = new GameObject("Deck");
            bridge = Add<WorldBridge>("Bridge", new Vector3(7, 0.5f, -3), b =>
            {
                Box(b, new Vector3(4, 1, 2), true, "WorldBridge");
                // The private field is set by name. If the field is renamed, GetField returns null
                // and this line throws.
                typeof(WorldBridge).GetField("bridgeConnected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(b, new List<GameObject> { deck });
            }, sign);
            level3D = Add<Level3D>("Level3D", Vector3.zero, l =>
            {
                Prop<Crate3D>(EntityType.Crate, Vector3.zero, l.transform, c => c.movableObject = Carry(c.gameObject, 1.6f, new Vector3(1, 0.5f, 1)));
                Prop<Key3D>(EntityType.Key, Vector3.zero, l.transform);
                Prop<Door3D>(EntityType.Door, Vector3.zero, l.transform, d =>
                {
                    // A 2-unit collider centred at (1, 1, 1) fills one cell up from the door's
                    // pivot corner.
                    d.boxCollider = Box(d, Vector3.one * 2);
                    d.boxCollider.center = Vector3.one;
                    d.opened = new[] { new GameObject("Open") };
                    d.closed = new[] { new GameObject("Closed") };
                });
                foreach (float x in new[] { 4f, 8f })
                    Prop<Portal3D>(EntityType.DoorPortal, new Vector3(x, 0, -4), l.transform, p =>
                    {
                        p.gameObject.AddComponent<Rigidbody>();
                        Box(p, Vector3.one * 2).center = Vector3.one;
                        p.bridgeBase = new GameObject("Base");
                    });
                Prop<Link3D>(EntityType.Link, Vector3.zero, l.transform);
                Prop<Spawn3D>(EntityType.Spawn, Vector3.zero, l.transform);
            }, sign);
            transferer = Add<LevelTransferer>("Transferer", new Vector3(0, 1.7f, 4), t =>
            {
                Box(t, Vector3.one, false, "FPC_Interact");
                SphereCollider volume = t.gameObject.AddComponent<SphereCollider>();
                volume.isTrigger = true;
                volume.radius = 3;
                t.level2D = LevelImproved.GetLevel("Fpc_Room");
                t.level3D = level3D;
                t.chairPoint = Add<Transform>("Chair", new Vector3(0, 1.7f, 6), null, sign);
                t.chairPoint.localEulerAngles = new Vector3(0, 180, 0);
            }, sign);
            // The volume spans sign x 5 to 9 and z 8 to 10, across the walk from the entry point
            // to the bridge.
            Box(Add<TriggerWorld>("Door", new Vector3(7, 1, 9), w => { w.level3D = transferer; w.runOnce = true; }, sign), new Vector3(4, 4, 2), true);
            return sign;
        }

        /// <summary>
        /// First throws when the level holds no entity of that type.
        /// </summary>
        static T Find<T>(Level3D level) where T : Prop3D { return level.entities.OfType<T>().First(); }

        static T Find2D<T>(LevelImproved level) where T : Prop { return level.Props.OfType<T>().First(); }

        static Texture2D Tex() { return new Texture2D(1, 1); }

        [Fact]
        public void WalksSprintsClimbsTheStepStopsAtTheWallAndLooks()
        {
            Build();
            Enter(new Vector3(0, 1.7f, 0));
            Assert.Equal(GameState.FPC, GameManager.GetGameState());
            Assert.True(fpc.isGrounded);
            // The floor's top is at 0 and the head sits 0.5 above the body, so a head entered at
            // 1.7 leaves the body at 1.2.
            Assert.Equal(1.2f, Body.y, 3);

            Boot.Run("hold Move Vertical 1");
            Boot.Run("run 20");
            Assert.Equal(2f, Body.z, 1);
            Boot.Run("press Sprint");
            // Twenty frames took z from 0 to 2. The step spans z 3 to 7 with its top at 0.5, so
            // the sprint ends on it at z 4 with the body at 1.7.
            float z = Body.z;
            Boot.Run("run 10");
            Assert.Equal(z + 2f, Body.z, 3);   // twice the speed
            Assert.Equal(1.7f, Body.y, 3);     // on the step

            Boot.Run("release Move Vertical");
            // The wall's face is at x -14.5 and a SphereCollider's default radius is 0.5, so the
            // body stops at -14. The step spans x -2 to 2, so by then the body is off it and back
            // at 1.2.
            Boot.Run("hold Move Horizontal -1");
            Boot.Run("run 300");
            Assert.Equal(-14f, Body.x, 2);     // against the wall: its face less the body's radius
            Assert.Equal(1.2f, Body.y, 3);

            Boot.Run("release Move Horizontal");
            Boot.Run("hold Look Horizontal 1");
            Boot.Run("run 1");
            Assert.True(fpc.angle.y > 0f);
            Assert.Equal(fpc.angle.y, fpc.transform.eulerAngles.y, 3);
            Assert.Empty(Host.Exceptions);
        }

        // FPCAdjuster slows the walk inside, FirstPersonBarrier stops walking back inside, FPCInteractable plays on E.
        [Fact]
        public void TheTriggerVolumesActOnTheBodyInside()
        {
            Build();
            FPCAdjuster adjuster = Add<FPCAdjuster>("Adjuster", new Vector3(6, 1, -10), a => { a.movespeedInside = 2; a.movespeedOutside = 6; });
            Box(adjuster, Vector3.one * 4, true);
            Box(Add<FirstPersonBarrier>("Barrier", new Vector3(-6, 1, -10), b => b.direction = Vector3.forward), Vector3.one * 4, true);
            PlayableDirector director = Add<PlayableDirector>("Director", new Vector3(0, 1, -20));
            Box(Add<FPCInteractable>("Interactable", new Vector3(0, 1, -20), i => i.director = director), Vector3.one * 4, true);

            Enter(new Vector3(6, 1.7f, -10));
            Assert.Equal(2f, fpc.moveSpeed);
            Boot.Run("hold Move Vertical 1");
            float z = Body.z;
            // Here 30 frames at speed 2 give 1 unit, so each frame is 1/60 s. The volume spans z
            // -12 to -8, so the body is still inside at z -9.
            Boot.Run("run 30");
            Assert.Equal(z + 1f, Body.z, 3);
            // Sixty more frames carry the body past z -8 and out of the volume.
            Boot.Run("run 60");
            Assert.Equal(6f, fpc.moveSpeed);     // out again
            Assert.Equal(0, adjuster.count);

            Boot.Run("release Move Vertical");
            Enter(new Vector3(-6, 1.7f, -10));
            Boot.Run("hold Move Vertical -1");
            z = Body.z;
            Boot.Run("run 30");
            Assert.Equal(z, Body.z, 3);          // not back out through the barrier
            Boot.Run("hold Move Vertical 1");
            Boot.Run("run 60");
            Assert.Equal(Vector3.zero, fpc.clamp);   // forward and out, free again

            Boot.Run("release Move Vertical");
            Enter(new Vector3(0, 1.7f, -20));
            Assert.NotEqual(PlayState.Playing, director.state);
            Boot.Run("press E");
            Assert.Equal(PlayState.Playing, director.state);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheOlderControllerFallsToTheGroundAndWalksWithUnityInput()
        {
            Build();
            FirstPersonController old = Add<FirstPersonController>("OldFPC", new Vector3(20, 2, 0), c =>
            {
                c.gameObject.layer = LayerMask.NameToLayer("Player/Trigger");
                c.gameObject.AddComponent<CapsuleCollider>();
                c.gameObject.AddComponent<Rigidbody>();
                c.head = new GameObject("Head").transform;
                c.head.SetParent(c.transform, false);
                c.layerMask = Solid | 1 << c.gameObject.layer;     // its own collider in the mask too
                c.moveSpeed = 6;
                c.gravity = -10;
                c.mouseSensitivity = 1;
                c.verticalAngleClampMin = -60;
                c.verticalAngleClampMax = 60;
                c.isActive = true;
            });
            Boot.Run("run 40");
            Assert.True(old.isGrounded);
            Assert.InRange(old.transform.localPosition.y, 1.4f, 1.5f);   // the feet: half the capsule and a half

            float x = old.transform.localPosition.x;
            Box(Add<Transform>("Post", new Vector3(x + 9, 1, 0)), new Vector3(1, 2, 4));   // listed after the body's own collider
            Boot.Run("hold Horizontal 1");
            // At speed 6, sixty frames of 1/60 s cover 6 units.
            Boot.Run("run 60");
            Assert.InRange(old.transform.localPosition.x - x, 5.9f, 6.1f);
            // The post's face is at x + 8.5 and the capsule's default radius is 0.5, so the body
            // stops at x + 8.
            Boot.Run("run 60");
            Assert.InRange(old.transform.localPosition.x - x, 8f, 8.2f);    // against the post
            Boot.Run("release Horizontal");
            Boot.Run("hold Mouse X 1");
            Boot.Run("run 1");
            Assert.True(old.angle.y > 0f);
            Assert.Equal(old.angle.y, old.transform.eulerAngles.y, 3);
            Assert.Empty(Host.Exceptions);
        }

        // The button powers the machine; Interact on the computer with the floppy the movable last in sight seats
        // the player and the floppy goes in; Interact again stands up.
        [Fact]
        public void TheButtonPowersTheMachineAndTheComputerTakesTheFloppy()
        {
            Build();
            GameObject cover = new GameObject("Cover");
            SequenceObject lever = Seq("Lever");
            Floppydisk floppy = Add<Floppydisk>("Floppy", new Vector3(12.5f, 1.7f, -30), f => Box(f, Vector3.one * 0.4f, false, "FPC_Movable"));
            ApartmentComputer computer = Add<ApartmentComputer>("Computer", new Vector3(7.5f, 1.7f, -30), c =>
            {
                Box(c, Vector3.one * 0.5f, false, "FPC_Interact");
                c.chairPoint = Add<Transform>("Chair", new Vector3(8.5f, 1.7f, -30));
                c.floppyDisk = floppy;
                c.fakeFloppyDisk = Seq("FakeFloppy", "Out", "Inserted");
                c.fakeFloppyDisk.gameObject.SetActive(false);
                c.screenMat = new Material(Shader.Find("Sprites/Default"));
                c.powerTex = Tex();
                c.floppyTex = Tex();
                c.longJumpTex = Tex();
                c.machineValue = 2;
            });
            ApartmentMachine machine = Add<ApartmentMachine>("Machine", new Vector3(0, 0, -25), m =>
            {
                m.button = new GameObject("MachineButton");
                m.powerLight = Seq("PowerLight");
                m.machineDoor_Anim = Seq("MachineDoor");
                m.buttonAnim = Seq("ButtonAnim");
                m.computer = computer;
                m.level = Add<LevelTransferer>("Transferer", new Vector3(0, 1, -24), t => Box(t, Vector3.one));
            });
            computer.machine = machine;
            ButtonWorld button = Add<ButtonWorld>("Button", new Vector3(0, 1.7f, -27), b =>
            {
                Box(b, Vector3.one * 0.5f, false, "FPC_Interact");
                b.worldSequence = machine;
                b.worldSequenceValue = 1;
                b.sequenceObjects.Add(lever);
                b.disableObjects.Add(cover);
            });

            Enter(new Vector3(0, 1.7f, -30));
            Assert.Same(computer.powerTex, computer.screenMat.mainTexture);
            Assert.Same(button, brain.inReachObject_Interact);
            Boot.Run("press Interact");
            Assert.True(machine.isPowered && button.hasRan && lever.isPlaying);
            Assert.False(cover.activeSelf);
            Assert.Same(computer.floppyTex, computer.screenMat.mainTexture);

            // The floppy at x 12.5 and the computer at x 7.5 are each 2.5 from a head at x 10: the
            // floppy at yaw 90, the computer at yaw 270.
            Enter(new Vector3(10, 1.7f, -30), 90);    // the floppy in sight and reach
            Assert.Same(floppy, brain.inReachObject_Move);

            Enter(new Vector3(10, 1.7f, -30), 270);
            Boot.Run("press Interact");
            Assert.True(computer.inChair);
            Assert.False(fpc.IsActive);
            Assert.True(machine.hasComputerSignal && machine.button.activeSelf);
            Assert.False(floppy.gameObject.activeSelf);
            Assert.True(computer.fakeFloppyDisk.gameObject.activeSelf);
            Boot.Run("run 120");
            Assert.Same(computer.longJumpTex, computer.screenMat.mainTexture);

            Boot.Run("press Interact");     // up from the chair
            Assert.False(computer.inChair);
            Assert.True(fpc.IsActive);
            Assert.Equal(GameState.FPC, GameManager.GetGameState());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheBoatStartsTheSendOffAndTheCreditsEndIt()
        {
            Build();
            ApartmentBoat boat = Add<ApartmentBoat>("Boat", new Vector3(0, 1.7f, -27), b =>
            {
                Box(b, Vector3.one * 0.5f, false, "FPC_Interact");
                b.reachPoint = b.transform;
                b.cable = b.gameObject.AddComponent<LineRenderer>();
                b.cableTetherPointA = b.cableTetherPointB = b.chairPoint = b.transform;
                b.credits = Add<Credits>("Credits", Vector3.zero);
                b.enterFollow = Add<FollowObject>("EnterFollow", Vector3.zero);
                b.followHeadRot = Add<FollowObject>("HeadRot", Vector3.zero);
                b.followHeadPos = Add<FollowObject>("HeadPos", Vector3.zero);
                b.enterSequence = Seq("Enter");
                b.headSequence = Seq("Head");
                b.winchSequence = Seq("Winch", "off", "on");
                b.winchSpoolSequence = Seq("Spool");
                b.boatLerch = Seq("Lerch");
                b.boatSequence = Seq("Boat");
            });
            Enter(new Vector3(0, 1.7f, -30));
            Boot.Run("press Interact");
            Assert.Equal(GameState.credits, GameManager.GetGameState());
            Assert.True(Options.isDisabled);
            Assert.False(fpc.IsActive);
            Assert.True(boat.enterSequence.isPlaying && boat.followHeadPos.isGlobal);

            Boot.Run("run 120");
            Assert.Equal("on", boat.winchSequence.currentLabel);
            Assert.True(boat.boatSequence.isPlaying);
            Boot.Run("run 1400");     // the boat goes, the screen fades, the credits roll; Escape quits
            Boot.Run("press Escape");
            Assert.True(Host.QuitRequested);
            Assert.Empty(Host.Exceptions);
        }

        // A carried box is put down on the empty cell looked at, snapped to the cell's corner; the cell is in use.
        [Fact]
        public void AMovableIsCarriedAndPutDownSnappedOnAnEmptyCell()
        {
            Build();
            Transform sign = Sign();
            MovableObjectWorld box = Movable("Box", new Vector3(-2, 0, -2), 1.6f, new Vector3(1, 0.5f, 1), sign);
            // The box's collider is centred at sign (-1, 0.5, -1), 2 ahead of the head and 1.2
            // under it, so a 35 degree pitch puts the view on it.
            Enter(sign.localPosition + new Vector3(-1, 1.7f, -3), 0, 35);
            Assert.Same(box, brain.inReachObject_Move);
            Boot.Run("press Interact");
            Assert.True(box.isLatched);
            Assert.Equal(brain.hands.position - Vector3.up, box.transform.position);

            Enter(sign.localPosition + new Vector3(-1, 1.7f, -3), 90, 35);
            Assert.Equal(new Vector3(0, 0, -4), sign.InverseTransformPoint(brain.groundPos));
            Boot.Run("press Interact");
            Assert.False(box.isLatched);
            Assert.Same(sign, box.transform.parent);
            Assert.Equal(new Vector3(0, 0, -4), box.transform.localPosition);
            Assert.Equal(MovableObjectGrid.CellType.inUse, grid.GetCellType(box.transform.position));
            Assert.Empty(Host.Exceptions);
        }

        // In reach is what the view is on, straight after another; nothing once the view is off it; with a box
        // in the hands the view still finds an interactable over the ground.
        [Fact]
        public void TheViewPutsInReachWhatItIsOnAndNothingElse()
        {
            Build();
            Vector3 head = new Vector3(0, 1.7f, -20);
            Func<string, Vector3, ButtonWorld> button = (name, pos) => Add<ButtonWorld>(name, pos, b => Box(b, Vector3.one * 0.5f, false, "FPC_Interact"));
            // A, B, C and D all stand 2 units from the head. B at (1, -18.27) is 30 degrees right
            // of ahead, C is at 90, and D at (1.73, -21) is at 120. Low is 1.06 behind and 1.06
            // down, so 45 degrees below at yaw 180.
            ButtonWorld a = button("A", new Vector3(0, 1.7f, -18)), b = button("B", new Vector3(1, 1.7f, -18.27f));
            MovableObjectWorld c = Movable("C", new Vector3(2, 1.7f, -20), 0.5f, Vector3.zero);
            MovableObjectWorld d = Movable("D", new Vector3(1.73f, 1.7f, -21), 0.5f, Vector3.zero);
            ButtonWorld low = button("Low", new Vector3(0, 0.64f, -21.06f));
            low.gameObject.layer = 21;     // out of the drop mask: the ground ray goes on to the floor
            // Layer 21 is still in the pickup mask, so the view ray finds the button while the
            // drop ray misses it.
            brain.pickupMask |= 1 << 21;

            Enter(head, 0);
            Assert.Same(a, brain.inReachObject_Interact);
            Enter(head, 30);
            Assert.Same(b, brain.inReachObject_Interact);
            Enter(head, 30, 60);    // the floor
            Assert.Null(brain.inReachObject_Interact);

            Enter(head, 90);
            Assert.Same(c, brain.inReachObject_Move);
            Enter(head, 120);
            Assert.Same(d, brain.inReachObject_Move);
            Enter(head, 120, 60);
            Assert.Null(brain.inReachObject_Move);

            Enter(head, 120);
            Boot.Run("press Interact");
            Assert.True(d.isLatched);
            Enter(head, 180, 45);
            Assert.Same(low, brain.inReachObject_Interact);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheGridFindsCellsKeepsTheirUseAndSaysWhereABoxCanDrop()
        {
            Build();
            Transform sign = Sign();
            // In sign space this sits at (-9, 0.25, -5), covering the cell from corner (-10, -6)
            // to (-8, -4), with its top at 0.5.
            Box(Add<Transform>("Shelf", new Vector3(-9, 0.25f, 15)), new Vector3(2, 0.5f, 2));    // over cell (0, 0)
            Func<float, float, Vector3> at = (x, z) => sign.TransformPoint(new Vector3(x, 0, z));
            Assert.Same(grid, MovableObjectGrid.GetGrid(at(-10.9f, -6.9f)));   // up to half a cell over the edge
            // The assertions fit an index of (x - origin) / 2 rounded to the nearest corner, which
            // must lie in 0..9 across and 0..5 along. For example, -10.9 gives -0.45, index 0,
            // while -11.1 gives -0.55, index -1.
            Assert.Null(MovableObjectGrid.GetGrid(at(-11.1f, 0)));
            Assert.Same(grid, MovableObjectGrid.GetGrid(at(8.9f, 4.9f)));     // the last cell, not one past it
            // 8.9 gives 9.45, index 9, and 9.1 gives 9.55, index 10, one past the end. Along, z
            // 5.1 gives 5.55, index 6, outside the six rows.
            Assert.Null(MovableObjectGrid.GetGrid(at(9.1f, 0)));
            Assert.Null(MovableObjectGrid.GetGrid(at(0, 5.1f)));
            Assert.Same(grid, MovableObjectGrid.GetGrid("quw8slz5"));
            // (4.9 + 10) / 2 = 7.45 rounds to 7, corner x 4; (1.1 + 6) / 2 = 3.55 rounds to 4,
            // corner z 2.
            Assert.Equal(at(4, 2), grid.GetCellPos(at(4.9f, 1.1f)));           // the nearest corner, on the floor
            Assert.Equal(at(-10, -6) + Vector3.up * 0.5f, grid.GetCellPos(at(-10.4f, -5.6f)));   // on the shelf
            Assert.Equal(Vector3.zero, MovableObjectGrid.GetCellPos_ForClosestGrid(at(-20, 0)));

            Assert.Equal(MovableObjectGrid.CellType.empty, grid.GetCellType(at(4, 2)));
            grid.SetCellType(at(4, 2), MovableObjectGrid.CellType.inUse);
            Assert.Equal(MovableObjectGrid.CellType.inUse, MovableObjectGrid.GetCellType_ForClosestGrid(at(4.5f, 2.5f)));
            Assert.Equal(MovableObjectGrid.CellType.blocked, MovableObjectGrid.GetCellType_ForClosestGrid(at(-20, 0)));

            // a box held over a cell can drop where the cell is empty
            MovableObjectWorld box = Movable("Box", Vector3.zero, 1.6f, new Vector3(1, 0.5f, 1));
            box.target = Add<Transform>("Hands", Vector3.zero);
            box.target.position = at(4, 2) + Vector3.up;
            Assert.False(box.CanDrop);
            MovableObjectGrid.SetCellType_ForClosestGrid(at(4, 2), MovableObjectGrid.CellType.empty);
            Assert.Equal(0, grid.CellSize);
            Assert.True(box.CanDrop);
            box.target.position = at(-20, 0) + Vector3.up;
            Assert.False(box.CanDrop);
        }

        // Through the room's door the mirror is built from the sign; the bridge walked marks its link used; at the
        // transferer the sign is rebuilt from the mirror; Interact goes into the sign level and, from puzzle mode, back.
        [Fact]
        public void TheMirrorCarriesTheSignBetweenItsLevelAndFirstPerson()
        {
            Build();
            Transform sign = Mirror();
            LevelImproved room = transferer.level2D, gameboy = LevelImproved.current;
            Enter(sign.localPosition + new Vector3(7, 1.7f, 12), 180);
            Boot.Run("hold Move Vertical 1");
            // With frames of 1/60 s at speed 6, 150 frames cover 15 units. That takes z from 12 to
            // -3, the bridge's z, passing through the door volume that spans z 8 to 10.
            Boot.Run("run 150");         // through the door and over the bridge
            Crate3D crate = Find<Crate3D>(level3D);
            Door3D door = Find<Door3D>(level3D);
            Assert.Equal(new Vector3(-8, 0, -4), crate.transform.localPosition);
            Assert.Equal(new Vector3(-4, 0, -4), Find<Key3D>(level3D).transform.localPosition);
            Assert.Equal(MovableObjectGrid.CellType.inUse, grid.GetCellType(crate.transform.position));
            Assert.True(door.boxCollider.enabled && door.closed[0].activeSelf);
            Assert.True(deck.activeSelf);
            Link3D link = Find<Link3D>(level3D);
            Assert.Same(link, bridge.assignedLink);
            Assert.True(link.used.Value);

            Boot.Run("hold Move Vertical -1");
            // Back 9 units, to z 6.
            Boot.Run("run 90");
            Boot.Run("release Move Vertical");
            Boot.Run("hold Move Horizontal 1");
            // Facing -z, Move Horizontal 1 moves toward -x. Seventy frames at speed 6 take x from
            // 7 to 0 at z 6, two units from the transferer and inside its radius-3 volume.
            Boot.Run("run 70");          // into the transferer's volume, before it
            Boot.Run("release Move Horizontal");
            Boot.Run("run 30");
            Assert.Equal(LevelImproved.Status.loaded, room.status);
            Assert.True(Find2D<LinkPuzzle>(room).used.Value);

            Boot.Run("press Interact");
            Boot.Run("run 60");
            Assert.Equal(GameState.puzzleMode, GameManager.GetGameState());
            Assert.Same(room, LevelImproved.current);
            Assert.Equal(room.spawn.ToSpawn_Position, PlayerMotorBest.GetPosition3());
            Assert.True(transferer.inLevel);
            Assert.False(fpc.IsActive);

            Boot.Run("press Interact");
            Boot.Run("run 5");
            Assert.Equal(GameState.FPC, GameManager.GetGameState());
            Assert.Same(gameboy, LevelImproved.current);
            Assert.Equal(LevelImproved.currentSignGroup.info.guid, gameboy.spawn.ToSpawn_SignGUID);
            Assert.Equal(room.GetSignGroups()[0].info.guid, transferer.signGUID);
            Assert.True(fpc.IsActive && !transferer.inLevel);
            Assert.True((transferer.chairPoint.position - fpc.head.position).magnitude < 1e-3f);
            Assert.Empty(Host.Exceptions);
        }

        // The round trip: a crate moved in 3D moves on the sign; the key opening the door on the sign opens the mirror's
        // door and takes its key; the crate and the link come back as they went.
        [Fact]
        public void WhatChangesOnOneSideIsThereOnTheOther()
        {
            Build();
            Transform sign = Mirror();
            LevelImproved room = transferer.level2D;
            Enter(sign.localPosition + new Vector3(7, 1.7f, 12), 180);     // before the room's door
            transferer.Interact(brain.hands);          // the sign level isn't loaded yet
            Assert.False(transferer.transitioning);
            transferer.Update3DLevel();                // as the room's door does
            Boot.Run("run 2");
            Crate3D crate = Find<Crate3D>(level3D);
            crate.movableObject.Interact(brain.hands);
            Boot.Run("run 2");
            Enter(sign.localPosition + new Vector3(0, 1.7f, 6.5f));     // into the volume, the crate held past the grid
            // Nothing has been put down yet, so the crate on the sign keeps its start (-4, -2).
            // The mirror doubled that to (-8, -4) in 3D, with the sign's y mapped to 3D z.
            Assert.Equal(new Vector3(-4, -2, 0), Find2D<Crate>(room).positionDefault.Value);
            Enter(sign.localPosition + new Vector3(7, 1.7f, 12), 180);    // out again
            crate.movableObject.Interact(sign.TransformPoint(new Vector3(-6, 1, 2)));   // put down on cell (2, 4)

            Enter(sign.localPosition + new Vector3(0, 1.7f, 6), 180);      // into the transferer's volume
            // The put-down at 3D (-6, 2) halves back to (-3, 1) on the sign.
            Assert.Equal(new Vector3(-3, 1, 0), Find2D<Crate>(room).positionDefault.Value);
            Key key = Find2D<Key>(room);
            Door door = Find2D<Door>(room);
            key.Function(door);                        // the key carried into the door, as the door's trigger does
            door.Function(null);

            transferer.Interact(brain.hands);
            Boot.Run("run 60");
            Assert.Equal(GameState.puzzleMode, GameManager.GetGameState());
            Boot.Run("press Interact");
            Boot.Run("run 5");
            Assert.False(Find<Key3D>(level3D).gameObject.activeSelf);
            Door3D door3D = Find<Door3D>(level3D);
            Assert.False(door3D.boxCollider.enabled || door3D.closed[0].activeSelf);
            Assert.True(door3D.opened[0].activeSelf);
            // The crate is rebuilt where it was put down, not at its original spot.
            Assert.Equal(new Vector3(-6, 0, 2), Find<Crate3D>(level3D).transform.localPosition);
            Assert.True(deck.activeSelf);
            Spawn3D spawn = Find<Spawn3D>(level3D);
            Assert.Same(sign, spawn.transform.parent);           // where the player left the sign
            Assert.Equal(grid.GUID, spawn.signGUID.Value);
            Assert.Empty(Host.Exceptions);
        }
    }
}

/*
 * Drives the player through console commands and fixed steps, then checks movement, jumps, the
 * lift, skins, hats, held and latched props, and crate physics. Each test starts with Boot.Start
 * on a named level and skin. It then feeds input with "hold", "press" and "release" and advances
 * time with "run N", Host.Frame or Until, so every assertion reads state after a known number of
 * steps. MoveTo, PlayerAudio and Enter build the scene parts that several tests share. Most tests
 * end by asserting Host.Exceptions is empty, so an exception logged during any step fails the test
 * even when every other check holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AlriVex;
using FMODUnity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Player motor, skins and hats, hands, moving props, on the game's fixed-step physics.
    // Player_Motor: a ledge two cells above the floor to its right; Player_Lift: a crusher lifting the spawn
    // towards the ceiling; Player_Crates: crates on the floor, on a one-way platform and over a jump pad.
    public class PlayerTests
    {
        /// <summary>
        /// The getter reads PlayerMotorBest.instance on every use, so it sees the motor of the
        /// latest Boot.Start rather than one cached from an earlier start.
        /// </summary>
        static PlayerMotorBest Motor { get { return PlayerMotorBest.instance; } }
        static Vector3 Pos { get { return PlayerMotorBest.GetPosition3(); } }

        /// <summary>
        /// Checks done before each frame, so a condition that is already true costs no frames. done
        /// is checked once more after the loop, so a condition first met on the last allowed frame
        /// still passes.
        /// </summary>
        static void Until(Func<bool> done, int max = 300)
        {
            for (int n = 0; !done() && n < max; n++) Host.Frame();
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// The held position and the key must lie within 0.01 units of each other, measured as the
        /// length of their difference.
        /// </summary>
        static void AtHands(Key key) { Assert.True(((Vector3)Hands.HeldPosition() - key.transform.position).magnitude < 0.01f); }

        /// <summary>
        /// Unity's FindObjectOfType returns the first active object of the type, or null when there
        /// is none.
        /// </summary>
        static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        // Walks the player to x through the console's Player_Move.
        static void MoveTo(float x)
        {
            // Player_Move takes an offset, so the target is turned into a distance from the
            // current x. For example, a target of 3.5 from x = 1 sends "Player_Move 2.5 0 0". The
            // invariant culture keeps '.' as the decimal mark in any locale.
            Boot.Run(string.Format(CultureInfo.InvariantCulture, "Player_Move {0} 0 0", x - Pos.x));
            // Five steps let the move settle before the caller reads the position.
            Boot.Run("run 5");
        }

        // An audio group of the area holding the player's events, as ContentManager_Audio's inspector lists them.
        static ContentAudioGroup PlayerAudio()
        {
            // Each child emitter is named after the event it receives, and IsPlaying later asks
            // for the event by that name.
            ContentAudioGroup group = new GameObject("PlayerAudio").AddComponent<ContentAudioGroup>();
            foreach (string name in new[] { "Player_Step", "Player_Jump", "Player_Landing" })
            {
                GameObject go = new GameObject(name, typeof(StudioEventEmitter));
                go.transform.SetParent(group.transform);
                go.AddComponent<ReceiveAudioEvents>().eventName = name;
            }
            // Called only after all three children are parented, so the group sees each of them.
            group.InitializeGroup();
            // A new one-element array replaces whatever groups were registered, so only this group
            // takes the player's events.
            ContentManager_Audio.instance.audioGroups = new[] { group };
            return group;
        }

        // Another level of the area entered as a door portal to it does: loaded, made active, the player put on its spawn.
        static LevelImproved Enter(string filename, Action<LevelImproved> loaded = null)
        {
            // The order matters: load first, then the callback, then activation, then the spawn
            // position. A callback such as Hands.ChangeLevel therefore runs on a loaded level
            // before it becomes the active one.
            LevelImproved level = LevelImproved.GetLevel(filename);
            level.Load(true, false);
            if (loaded != null) loaded(level);
            LevelImproved.SetActiveLevel(level, true);
            PlayerMotorBest.SetPosition(level.spawn.ToSpawn_Position);
            return level;
        }

        [Fact]
        public void WalksJumpsLandsAndFallsOffTheLedge()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            Vector3 start = Pos;
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 30");
            Assert.Contains("state=playing area=129 level=Player_Motor", Boot.Run("state"));
            // Assert.Equal with an int precision rounds both values to that many decimals, so x
            // only has to match the distance MoveSpeed × 30 frames × FrameTime to 0.1 units.
            Assert.Equal(start.x + PlayerMotorBest.MoveSpeed() * 30 * Host.FrameTime, Pos.x, 1);
            Assert.Equal(start.y, Pos.y, 3);
            Assert.True(PlayerMotorBest.IsGrounded());

            Boot.Run("release Move Horizontal");
            Boot.Run("press Jump");
            Boot.Run("run 10");
            Assert.False(PlayerMotorBest.IsGrounded());
            // Ten steps after the press, the player should be more than 1.5 units up and off the
            // ground. Sixty more steps bring it back to the same height to three decimals.
            Assert.True(Pos.y > start.y + 1.5f);
            Boot.Run("run 60");
            Assert.True(PlayerMotorBest.IsGrounded());
            Assert.Equal(start.y, Pos.y, 3);

            Boot.Run("hold Move Horizontal 1");
            // The first wait ends when the player walks off the ledge, and the second ends on
            // landing. The player should end 2 units lower, on the floor beside the ledge.
            Until(() => !PlayerMotorBest.IsGrounded());
            Until(() => PlayerMotorBest.IsGrounded());
            Assert.Equal(start.y - 2f, Pos.y, 2);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AJumpRightAfterLeavingTheLedgeStillJumpsButNotOnceTheGhostTimeIsOver()
        {
            foreach (int late in new[] { 2, 9 })    // frames after leaving it: within jumpGhostTime (0.1 s), and past it
            {
                // Each pass restarts the level, so the late and the early press both start from
                // the spawn.
                Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
                Boot.Run("hold Move Horizontal 1");
                Until(() => !PlayerMotorBest.IsGrounded());
                Boot.Run("run " + late);
                Boot.Run("press Jump");
                Boot.Run("run 1");
                // A jump that fired shows as upward velocity after one step. Only the 2-frame
                // delay should give one.
                Assert.Equal(late == 2, Motor.velocity.y > 0f);
            }
        }

        [Fact]
        public void AJumpPressedJustBeforeLandingFiresOnLandingButNotOneFromTheTop()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            float floor = Pos.y;
            // First case: the second press comes as the player starts to fall from the top of the
            // arc. After landing and ten more steps the player must still be on the floor, so that
            // early press must not fire a jump.
            Boot.Run("press Jump");
            Until(() => Motor.velocity.y < 0f);
            Boot.Run("press Jump");
            Until(() => PlayerMotorBest.IsGrounded());
            Boot.Run("run 10");
            Assert.Equal(floor, Pos.y, 3);

            // Second case: the press comes while falling and less than 0.5 units above the floor.
            // Within 12 steps the player must be more than 1 unit up, so the jump fires on
            // landing.
            Boot.Run("press Jump");
            Until(() => Motor.velocity.y < 0f && Pos.y < floor + 0.5f);
            Boot.Run("press Jump");
            Boot.Run("run 12");
            Assert.True(Pos.y > floor + 1f);
        }

        [Fact]
        public void TheLiftCarriesThePlayerSqueezesItUnderTheCeilingAndATooSmallGapCrushesIt()
        {
            Boot.Start("Player_Lift", Player_SkinType.PlayerSkin_Male, 40);
            // high tracks the highest y reached and squeezed tracks the smallest heightRadius over
            // the run. Both start from the spawn values.
            float low = Pos.y, high = low, squeezed = Motor.heightRadius;
            foreach (float side in new[] { -0.51f, 0.51f })     // walls touching both sides under the ceiling
            {
                BoxCollider2D wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
                // Each wall is 0.4 wide and centred 0.51 from the player, so its inner edge lies
                // 0.31 away and leaves a 0.62-wide gap. The walls span y from low + 1.5 to low +
                // 5.
                wall.size = new Vector2(0.4f, 3.5f);
                wall.transform.position = new Vector3(Pos.x + side, low + 3.25f, Pos.z);
            }
            for (int i = 0; i < 300; i++)
            {
                Host.Frame();
                high = Mathf.Max(high, Pos.y);
                squeezed = Mathf.Min(squeezed, Motor.heightRadius);
                // The game state is checked on every one of the 300 frames, so being carried and
                // squeezed must never fail the level.
                Assert.Equal(GameState.playing, GameManager.GetGameState());
            }
            Assert.True(high > low + 3f);
            Assert.InRange(squeezed, 0.6f, 0.8f);

            // After the crusher's length is set to 5, the test expects the level to fail within
            // 400 frames with heightRadius at 0.6 or less.
            UnityEngine.Object.FindObjectOfType<Crusher>().length = 5f;
            Until(() => GameManager.GetGameState() == GameState.failedLevel, 400);
            Assert.True(Motor.heightRadius <= 0.6f);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SkinsSwapThroughThePoolFollowTheMotionAndTheConsoleMovesAndJumps()
        {
            Resource.usePool = Resource.createPool = true;     // as the game starts (the level editors turn the pool off)
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            ContentAudioGroup audio = PlayerAudio();
            Player_Skin male = PlayerMotorBest.GetPlayerSkin();
            Boot.Run("Player_SetSkin PlayerSkin_Female");
            Player_Skin_Female female = Assert.IsType<Player_Skin_Female>(PlayerMotorBest.GetPlayerSkin());
            // The new skin hangs under the motor. The old skin is deactivated and moved out from
            // under it.
            Assert.Same(Motor.transform, female.transform.parent);
            Assert.False(male.gameObject.activeSelf);
            Assert.NotSame(Motor.transform, male.transform.parent);
            Boot.Run("Player_SetSkin PlayerSkin_Male");
            // Switching back must return the same male instance, not a new one.
            Assert.Same(male, PlayerMotorBest.GetPlayerSkin());
            Assert.False(female.gameObject.activeSelf);

            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 30");
            Assert.True(audio.IsPlaying("Player_Step"));
            // While walking right, the male skin's root should face a yaw of 90 degrees and its
            // animator should report Grounded.
            Assert.Equal(90f, ((Player_Skin_Male)male).skinRoot.transform.eulerAngles.y, 1);
            Assert.True(((Player_Skin_Male)male).animator.GetBool("Grounded"));
            Boot.Run("release Move Horizontal");
            Boot.Run("press Jump");
            Boot.Run("run 3");
            Assert.True(audio.IsPlaying("Player_Jump"));
            // Three steps after a jump, only the jump sound should be playing. The landing sound
            // is expected after the next 60 steps.
            Assert.False(audio.IsPlaying("Player_Landing"));
            Assert.False(((Player_Skin_Male)male).animator.GetBool("Grounded"));
            Boot.Run("run 60");
            Assert.True(audio.IsPlaying("Player_Landing"));

            Vector3 before = Pos;
            // Player_Move shifts the player by exactly 1 unit at once, with no run in between.
            // Player_Jump 15 should give more than 10 upward velocity after a single step.
            Boot.Run("Player_Move 1 0 0");
            Assert.Equal(before.x + 1f, Pos.x, 3);
            Boot.Run("Player_Jump 15");
            Boot.Run("run 1");
            Assert.True(Motor.velocity.y > 10f);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ThePlayerSkinChangeVolumeSwapsTheSkinOnTheSideTheCameraIsOn()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            GameObject go = new GameObject("SkinChange");
            // The object stays inactive while it is set up. Unity delays Awake and OnEnable of
            // components added to an inactive object until it is activated, so they see the side
            // lists already filled.
            go.SetActive(false);
            // The 20-unit trigger is centred one unit right of the camera target. A camera 2 units
            // right of the target is right of the centre and picks the rightSide skin. A camera 2
            // units left is left of the centre and picks the leftSide skin.
            go.transform.position = CameraFollow.GetTargetPosition() + Vector3.right;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * 20f;
            PlayerSkinChange change = go.AddComponent<PlayerSkinChange>();
            change.leftSide = new List<Player_SkinType> { Player_SkinType.PlayerSkin_Male };
            change.rightSide = new List<Player_SkinType> { Player_SkinType.PlayerSkin_Female };
            go.SetActive(true);
            Boot.Run("run 5");
            Assert.True(change.inTrigger);
            // The starting skin is already the left side's Male, so entering the volume alone must
            // not change it.
            Assert.Equal(Player_SkinType.PlayerSkin_Male, PlayerMotorBest.SkinType());

            CameraFollow.SetPosition(CameraFollow.GetTargetPosition() + Vector3.right * 2f, false);
            Boot.Run("run 2");
            Assert.Equal(Player_SkinType.PlayerSkin_Female, PlayerMotorBest.SkinType());
            CameraFollow.SetPosition(CameraFollow.GetTargetPosition() - Vector3.right * 2f, false);
            Boot.Run("run 2");
            Assert.Equal(Player_SkinType.PlayerSkin_Male, PlayerMotorBest.SkinType());
        }

        [Fact]
        public void TheHatRackPutsOnAHatAndCountsTheHatProgress()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            LevelImproved level = Enter("Player_Hat");
            Boot.Run("run 5");
            HatRack rack = Find<HatRack>();
            Player_Skin_Male skin = (Player_Skin_Male)PlayerMotorBest.GetPlayerSkin();
            // Before any use, the rack shows the first side sprite.
            Assert.Same(skin.hatSides[0], rack.hat.sprite);

            Boot.Run("press Interact");
            Boot.Run("run 1");
            // The first use raises hatProgress to 2, puts hat 0 on the skin, completes the level
            // and advances the rack to side sprite 1.
            Assert.Equal(2, ContentManager.instance.hatProgress);
            Assert.Equal(0, ContentManager.HatCurrent);
            Assert.True(level.Completed);
            Assert.Same(skin.hatFronts[0], skin.hatFront.sprite);
            Assert.Same(skin.hatSides[1], rack.hat.sprite);

            Boot.Run("press Interact");
            Boot.Run("run 1");
            // The second use leaves hatProgress at 2 and switches the current hat to 1.
            Assert.Equal(2, ContentManager.instance.hatProgress);
            Assert.Equal(1, ContentManager.HatCurrent);
            Assert.Same(skin.hatFronts[1], skin.hatFront.sprite);
            Assert.Empty(Host.Exceptions);

            // the game may start in the rack's level: it loads before the skin is set, and the rack still works
            Boot.Start("Player_Hat", Player_SkinType.PlayerSkin_Male);
            Assert.Contains("state=playing area=129 level=Player_Hat", Boot.Run("state"));
            Boot.Run("press Interact");
            Boot.Run("run 1");
            Assert.Equal(2, ContentManager.instance.hatProgress);
            Assert.Equal(0, ContentManager.HatCurrent);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void OfTwoInteractionsInOneStepOnlyTheHigherPriorityOneRuns()
        {
            Boot.Start("Player_Hands", Player_SkinType.PlayerSkin_Male);
            Key key = Find<Key>();
            Lever lever = Find<Lever>();
            // No run follows the press, so the interaction resolves inside the press itself and
            // picks up the key before anything reaches the lever.
            Boot.Run("press Interact");
            Assert.Same(key, Hands.GetHeldProp());
            Assert.False(lever.isOn.Value);
            Assert.Contains("held=Key", Boot.Run("state"));

            // With the key already held, the next press goes to the lever and the key stays in the
            // hands.
            Boot.Run("press Interact");
            Assert.True(lever.isOn.Value);
            Assert.Same(key, Hands.GetHeldProp());

            // six requests in one step, the highest last
            Hands.InteractType ran = Hands.InteractType.none;
            for (int i = 0; i < 6; i++)
            {
                // type is declared inside the loop body, so each callback captures its own value.
                // Capturing i would leave every callback seeing 6 after the loop.
                Hands.InteractType type = (Hands.InteractType)i;
                Hands.RequestInteract(type, lever, 1f, s => ran = type);
            }
            Hands.CommitRequests();
            // Only the callback of the highest request may run, and the test expects that to be
            // the one cast from 5, crateUnlatch. If no callback ran, ran would keep none and the
            // assertion would fail.
            Assert.Equal(Hands.InteractType.crateUnlatch, ran);
        }

        [Fact]
        public void HandsPickUpDropLatchAndAttachAndTellOfPropsInReach()
        {
            Boot.Start("Player_Hands", Player_SkinType.PlayerSkin_Male);
            Key key = Find<Key>();
            // The key's upward collision mask is saved so the test can check that it is cleared
            // while the key is held and restored when it is dropped.
            PhysicsCat up = key.myDynamicObject.collisionUp;
            MoveTo(key.transform.position.x + 0.5f);
            Boot.Run("press Interact");
            Assert.Same(key, Hands.GetHeldProp());
            Assert.Equal(PhysicsCat.none, key.myDynamicObject.collisionUp);
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 10");
            Boot.Run("release Move Horizontal");
            Boot.Run("run 2");
            AtHands(key);
            Boot.Run("press Interact");
            // Thirty steps after the drop, the key must have left the hands, be back on the
            // movable layer and lie below the player.
            Boot.Run("run 30");
            Assert.Null(Hands.GetHeldProp());
            Assert.Equal(up, key.myDynamicObject.collisionUp);
            Assert.Equal(PhysicsCat.movable, key.myDynamicObject.layer);
            Assert.True(key.transform.position.y < Pos.y);

            Crate crate = Find<Crate>();
            MoveTo(crate.transform.position.x - 0.4f);
            // While a prop is attached, Interact must not latch the crate. Once DetachProp clears
            // it, the same press latches the crate.
            Hands.AttachProp(key);
            Boot.Run("press Interact");
            Assert.Null(Hands.GetLatchedProp());
            Hands.DetachProp();
            Boot.Run("press Interact");
            Assert.Same(crate, Hands.GetLatchedProp());
            Assert.True(Motor.latched);
            // inputRightTarget reads 0.5 while the crate is latched and returns to 1 once it is
            // unlatched.
            Assert.Equal(0.5f, Motor.inputRightTarget);
            Boot.Run("press Interact");
            Assert.Null(Hands.GetLatchedProp());
            Assert.Equal(1f, Motor.inputRightTarget);

            List<string> reach = new List<string>();
            LevelImproved.OnPropEventHandler enter = p => reach.Add("enter " + p.info.type);
            LevelImproved.OnPropEventHandler exit = p => reach.Add("exit " + p.info.type);
            // The handlers are subscribed on Hands' static events and removed before the
            // assertion, so later tests do not add to reach. Walking to 0.5 past the portal and
            // then 2 units before it must give exactly one enter and one exit.
            Hands.OnPropEnter += enter;
            Hands.OnPropExit += exit;
            float portal = Find<ElectricPortal>().transform.position.x;
            MoveTo(portal + 0.5f);
            MoveTo(portal - 2f);
            Hands.OnPropEnter -= enter;
            Hands.OnPropExit -= exit;
            Assert.Equal(new[] { "enter ElectricPortal", "exit ElectricPortal" }, reach);
        }

        [Fact]
        public void AHeldPropFollowsThePlayerThroughASignAndALevelChange()
        {
            Boot.Start("Player_Hands", Player_SkinType.PlayerSkin_Male);
            Key key = Find<Key>();
            Boot.Run("press Interact");
            SignGroup other = LevelImproved.current.GetSignGroups().Find(g => g != LevelImproved.currentSignGroup);

            // what the motor and a door portal do when the player walks through it to another sign
            Hands.EnteringPortal(Vector3.right);
            // The steps follow the motor and door-portal order: announce the portal, move the held
            // prop's sign group, activate the other sign, then place the player at local (3, 2, 0)
            // in it.
            Hands.ChangeSignGroup(other.info.guid);
            LevelImproved.SetActiveLevel(LevelImproved.current, other.info.guid, true);
            PlayerMotorBest.SetPosition(other.transform.TransformPoint(new Vector3(3f, 2f, 0f)));
            Boot.Run("run 2");
            Hands.ExitingPortal(Vector3.right);
            Boot.Run("run 40");
            // After 40 steps the key must be parented to the other sign, record that sign's guid
            // as its parent, and still sit at the hands.
            Assert.Same(other.transform, key.transform.parent);
            Assert.Equal(other.info.guid, key.info.parent.Value);
            Assert.Same(key, Hands.GetHeldProp());
            AtHands(key);

            // and to a sign of another level
            Hands.EnteringPortal(Vector3.right);
            // Enter's callback moves the held prop to the new level's spawn sign before that level
            // becomes active.
            LevelImproved hat = Enter("Player_Hat", l => Hands.ChangeLevel(l, l.spawn.ToSpawn_SignGUID));
            Boot.Run("run 2");
            Hands.ExitingPortal(Vector3.right);
            Boot.Run("run 40");
            Assert.Same(hat, key.levelImproved);
            Assert.Same(hat.GetSignGroup(hat.spawn.ToSpawn_SignGUID).transform, key.transform.parent);
            Assert.Same(key, Hands.GetHeldProp());
            AtHands(key);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CratesFallLandWhereTheMaskAdmitsThemArePushedBounceAndJam()
        {
            Boot.Start("Player_Crates", Player_SkinType.PlayerSkin_Male);
            List<Crate> crates = new List<Crate>(UnityEngine.Object.FindObjectsOfType<Crate>());
            // Sorting by x maps the indices to the level's crates from left to right. The level
            // must hold at least five crates.
            crates.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            Crate pushed = crates[0], next = crates[1], falling = crates[2], onPlatform = crates[3], bouncing = crates[4];
            DynamicObject platform = Find<Platform>().myDynamicObject;
            // The pushed crate's collider is made 0.8 tall. The falling crate's collider is made
            // 0.8 wide but stays 1 tall, which is why the bouncing crate later rests 1 unit above
            // the floor on it.
            falling.myDynamicObject.myCollider[0].size = new Vector2(0.8f, 1f);     // one crate narrower than a unit, one lower
            pushed.myDynamicObject.myCollider[0].size = new Vector2(1f, 0.8f);

            Vector3 floor = falling.transform.position;
            falling.myDynamicObject.SetPosition(floor + Vector3.up * 4f);
            Boot.Run("run 10");
            float speed = falling.myDynamicObject.velocity.y;
            Boot.Run("run 5");
            // Five steps later the velocity must be more negative than an already negative
            // reading, so the crate speeds up as it falls.
            Assert.True(falling.myDynamicObject.velocity.y < speed && speed < 0f);
            Boot.Run("run 30");
            Assert.Equal(floor.y, falling.transform.position.y, 3);
            Assert.Equal(0f, falling.myDynamicObject.velocity.y);

            float top = onPlatform.transform.position.y;
            Assert.True(top > floor.y + 2f);
            // Clearing the platform's upward mask lets the crate on it drop through to the floor.
            // ResetCollisionMasks restores the mask, so the same crate dropped from 4 units higher
            // lands back on the platform.
            platform.collisionUp = PhysicsCat.none;
            Boot.Run("run 40");
            Assert.Equal(floor.y, onPlatform.transform.position.y, 3);
            platform.ResetCollisionMasks();
            onPlatform.myDynamicObject.SetPosition(onPlatform.transform.position + Vector3.up * 4f);
            Boot.Run("run 60");
            Assert.Equal(top, onPlatform.transform.position.y, 3);

            // Waits until the jump pad sends the bouncing crate upward while it is still below the
            // platform top.
            Until(() => bouncing.myDynamicObject.velocity.y > 0f && bouncing.transform.position.y < top);

            Assert.False(bouncing.myDynamicObject.jammed);
            bouncing.myDynamicObject.SetPosition(falling.transform.position + Vector3.up * 3f);
            Boot.Run("run 60");
            // Dropped 3 units above the falling crate, the bouncing crate rests on top of it at
            // floor + 1 and must then report jammed.
            Assert.Equal(floor.y + 1f, bouncing.transform.position.y, 3);
            Assert.True(bouncing.myDynamicObject.jammed);

            float x = next.transform.position.x;
            Boot.Run("press Interact");
            Assert.Same(pushed, Hands.GetLatchedProp());
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 60");
            Assert.True(next.transform.position.x > x + 2f);
            // After 60 steps of pushing right, next must have moved more than 2 units and still
            // sit exactly 1 unit right of the pushed crate.
            Assert.Equal(pushed.transform.position.x + 1f, next.transform.position.x, 2);
            Assert.Empty(Host.Exceptions);
        }
    }
}

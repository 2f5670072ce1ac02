/*
 * Drives prop levels through text commands sent with Boot.Run ('hold', 'release', 'press', 'run
 * N') and then checks the props' state. Start loads a level with a fixed skin. Until steps frames
 * until a condition holds, and fails the test if it never does. Walk and Press build on Until and
 * on the commands to move the player and use actions. Find and All look up objects in the loaded
 * scene, and All sorts them left to right, so array indices pick props by place. Most tests end by
 * asserting that Host.Exceptions is empty, so an exception raised in any frame fails them.
 */
using System;
using System.IO;
using System.Linq;
using AlriVex;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Props on signs, each level file a sign of one row of props on a floor (Data/Levels2000/Props_*.dat):
    // Key: key, door, lever with its door. Crate: crate, one-way platform. Switch: lever and button with their props.
    // Piston: lever with a piston, button with a crusher. Elevator: the player in its cradle, a button for landing 1.
    // JumpPad: the player and a crate over pads. Laser: laser, crate in its beam, the player, saw. Exit: exit wanting
    // a key, the key. Sign: an L-shaped sign with a wall, an icon, a decorator and a barrier.
    public class PropsTests
    {
        internal static Vector3 Pos { get { return PlayerMotorBest.GetPosition3(); } }

        internal static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        /// <summary>
        /// The sort is by world x, so index 0 is always the leftmost match; doors[0] and doors[1]
        /// in the tests depend on this order.
        /// </summary>
        internal static T[] All<T>() where T : Component { return UnityEngine.Object.FindObjectsOfType<T>().OrderBy(c => c.transform.position.x).ToArray(); }

        static void Start(string level) { Boot.Start(level, Player_SkinType.PlayerSkin_Male); }

        /// <summary>
        /// With the default max of 400, at most 400 frames run. The condition is checked once more
        /// after the loop, so a condition that first holds on the last frame still passes.
        /// </summary>
        internal static void Until(Func<bool> done, int max = 400)
        {
            for (int n = 0; !done() && n < max; n++) Host.Frame();
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// The condition is tested each frame while the direction is held. After the release, one
        /// more frame runs, so the next step starts from a frame without the held input.
        /// </summary>
        internal static void Walk(int direction, Func<bool> until)
        {
            Boot.Run("hold Move Horizontal " + direction);
            Until(until);
            Boot.Run("release Move Horizontal");
            Boot.Run("run 1");
        }

        /// <summary>
        /// An action is pressed and one frame runs, so assertions right after a Press see that
        /// frame's result.
        /// </summary>
        internal static void Press(string action)
        {
            Boot.Run("press " + action);
            Boot.Run("run 1");
        }

        static GameState State { get { return GameManager.GetGameState(); } }

        [Fact]
        public void AHeldKeyOpensTheDoorItIsCarriedIntoAndALeverTogglesItsDoor()
        {
            Start("Props_Key");
            Key key = Find<Key>();
            Door[] doors = All<Door>();
            Lever lever = Find<Lever>();
            // The key must be in reach and picked up with Interact before any door is reached; the
            // held prop is then expected to be exactly this key.
            Walk(1, () => key.inReach);
            Press("Interact");
            Assert.Same(key, Hands.GetHeldProp());

            // Walking on with the key held until the first door opens is expected to use up the
            // key: its collider is off, it is destroyed, its sprite is hidden and the hands are
            // empty.
            Walk(1, () => doors[0].isOpen.Value);
            Assert.False(doors[0].boxCollider.enabled);
            Assert.True(key.isDestroyed.Value);
            Assert.False(key.sprite.enabled);
            Assert.Null(Hands.GetHeldProp());

            // The second door's state is read before the lever is used, because the lever is
            // expected to flip it rather than set a fixed value. With open false, one press gives
            // isOpen true with the collider off, and a second press restores false.
            bool open = doors[1].isOpen.Value;
            Walk(1, () => lever.inTrigger);
            Press("Interact");
            Assert.True(lever.isOn.Value);
            Assert.Equal(!open, doors[1].isOpen.Value);
            Assert.Equal(open, doors[1].boxCollider.enabled);
            Press("Interact");
            Assert.Equal(open, doors[1].isOpen.Value);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ALatchedCrateFollowsTheMoveAxisAndAOneWayPlatformDropsThePlayerThrough()
        {
            Start("Props_Crate");
            Crate crate = Find<Crate>();
            Walk(1, () => crate.inReach);
            Press("Interact");
            Assert.True(crate.grabbed.Value);
            Assert.Same(crate, Hands.GetLatchedProp());
            // The crate's start x is the reference point: after 40 frames to the right it must be
            // over 1 unit further right, and after 80 frames to the left over 1 unit left of the
            // start.
            float x = crate.transform.position.x;
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 40");
            Assert.True(crate.transform.position.x > x + 1f);
            Boot.Run("hold Move Horizontal -1");
            Boot.Run("run 80");
            Boot.Run("release Move Horizontal");
            Assert.True(crate.transform.position.x < x - 1f);
            // Compared to one decimal place, crate x plus 0.5 must equal player x plus 0.7, so the
            // latched crate sits about 0.2 to the right of the player's position.
            Assert.Equal(Pos.x + 0.7f, crate.transform.position.x + 0.5f, 1);

            // A jump is expected to drop the latch. Then, after 60 frames, Interact latches again
            // and a single press of Move Vertical -1 drops it.
            Press("Jump");
            Assert.False(crate.grabbed.Value);
            Boot.Run("run 60");
            Press("Interact");
            Assert.True(crate.grabbed.Value);
            Press("Move Vertical -1");
            Assert.False(crate.grabbed.Value);
            Press("Interact");
            // After latching once more, the player is moved directly with Move(3, 0, 0); within
            // two frames the latch is expected to be released with no prop left latched.
            PlayerMotorBest.Move(3f, 0f, 0f);
            Boot.Run("run 2");
            Assert.False(crate.grabbed.Value);
            Assert.Null(Hands.GetLatchedProp());

            Platform platform = Find<Platform>();
            // top is taken as the platform's y plus 1. Standing on it puts the player's position
            // heightRadius above top, to one decimal place.
            float top = platform.transform.position.y + 1f;
            Walk(1, () => Pos.x > platform.transform.position.x + 1f);
            Press("Jump");
            Until(() => PlayerMotorBest.IsGrounded() && Pos.y > top);
            Assert.Equal(top + PlayerMotorBest.instance.heightRadius, Pos.y, 1);
            Boot.Run("hold Move Vertical -1");
            // Down is held until the platform's upward collision mask loses the player bit. After
            // release, the player is expected to land below top, and the mask is back to
            // everything.
            Until(() => (platform.myDynamicObject.collisionUp & PhysicsCat.player) == 0);
            Boot.Run("release Move Vertical");
            Until(() => PlayerMotorBest.IsGrounded() && Pos.y < top);
            Assert.Equal(PhysicsCat.everything, platform.myDynamicObject.collisionUp);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ALeverFlipsEachLinkedPropAndAButtonPulsesItsDoor()
        {
            Start("Props_Switch");
            Lever lever = Find<Lever>();
            ButtonProp button = Find<ButtonProp>();
            Door[] doors = All<Door>();
            PlatformBridge bridge = Find<PlatformBridge>();
            Piston piston = Find<Piston>();
            Elevator elevator = Find<Elevator>();
            Laser laser = Find<Laser>();
            JumpPad pad = Find<JumpPad>();
            // The lever in this level drives six props. Each line runs from the lever's own
            // transform to the connection point that the linked prop returns for that link's
            // value.
            Assert.Equal(6, lever.lineConnection.lines.Count);
            for (int i = 0; i < lever.linkProp.Count; i++)
            {
                Assert.Same(lever.transform, lever.lineConnection.lines[i].pointA);
                Assert.Same(lever.linkProp[i].ConnectionPoint(lever.values[i]), lever.lineConnection.lines[i].pointB);
            }

            bool open = doors[0].isOpen.Value;
            // Two presses turn the lever on and then off. Each linked prop must follow: the door
            // flips from its start state, the bridge's upward mask changes between everything and
            // none, and the piston, elevator dot, laser end and pad bounce each match the lever.
            foreach (bool on in new[] { true, false })
            {
                Press("Interact");
                Assert.Equal(on, lever.isOn.Value);
                Assert.Equal(on ? !open : open, doors[0].isOpen.Value);
                Assert.Equal(on ? PhysicsCat.everything : PhysicsCat.none, bridge.myDynamicObject.collisionUp);
                Assert.Equal(on, piston.canMove.Value);
                Assert.Equal(on, elevator.statusDot.enabled);
                Assert.Equal(on, laser.laserEnd.gameObject.activeSelf);
                Assert.Equal(on, pad.myDynamicObject.isBouncy);
            }

            open = doors[1].isOpen.Value;
            // The walk stops half a unit past the button's x. One Interact turns the button on and
            // flips the second door.
            Walk(1, () => Pos.x > button.transform.position.x + 0.5f);
            Press("Interact");
            Assert.True(button.isOn.Value);
            Assert.Equal(!open, doors[1].isOpen.Value);
            // The button is a timed pulse: after 50 frames it is still on, within 20 more frames
            // it must turn itself off, and the door goes back to its start state.
            Boot.Run("run 50");
            Assert.True(button.isOn.Value);
            Until(() => !button.isOn.Value, 20);
            Assert.Equal(open, doors[1].isOpen.Value);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ALeverKeepsAPistonCyclingAndAButtonRunsACrusherHalfACycle()
        {
            Start("Props_Piston");
            Piston piston = Find<Piston>();
            Crusher crusher = Find<Crusher>();
            Press("Interact");
            // Once the lever is on, the piston reaches state 2 and, one frame later, sits at
            // length minus 0.5 in local y. Below state 1 it is back at -0.5, and the lever keeps
            // it moving past 1.5 again.
            Until(() => piston.currentState.Value >= 2f);
            Boot.Run("run 1");
            Assert.Equal(piston.length - 0.5f, piston.pistonTransform.localPosition.y, 3);
            Until(() => piston.currentState.Value < 1f);
            Boot.Run("run 1");
            Assert.Equal(-0.5f, piston.pistonTransform.localPosition.y, 3);
            Assert.True(piston.canMove.Value);
            Until(() => piston.currentState.Value > 1.5f);

            Walk(1, () => Pos.x > Find<ButtonProp>().transform.position.x + 0.5f);
            Press("Interact");
            Assert.True(crusher.canMove.Value);
            // One button press runs the crusher until it stops at state 2, which is half a cycle;
            // after 60 frames it sits extended. A second press runs it back to -0.5.
            Until(() => !crusher.canMove.Value);
            Assert.Equal(2f, crusher.currentState.Value);
            Boot.Run("run 60");
            Assert.Equal(crusher.length - 0.5f, crusher.pistonTransform.localPosition.y, 3);
            Press("Interact");
            Until(() => !crusher.canMove.Value);
            Boot.Run("run 60");
            Assert.Equal(-0.5f, crusher.pistonTransform.localPosition.y, 3);

            // turned half round, the shaft still walls its sides
            crusher.transform.rotation = piston.transform.rotation = Quaternion.Euler(0, 0, 180);
            // The rotation is set on the transforms directly, so each shaft's orientation is
            // recomputed by hand before its left collision mask is read.
            crusher.UpdateShaftOrientation();
            piston.UpdateShaftOrientation();
            Assert.Equal(PhysicsCat.everything, crusher.shaftPhysicsObject.collisionLeft);
            Assert.Equal(PhysicsCat.everything, piston.shaftPhysicsObject.collisionLeft);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheElevatorCarriesThePlayerOnUpAndDownAndGoesToItsButtonsLanding()
        {
            Start("Props_Elevator");
            Elevator elevator = Find<Elevator>();
            // The expected player height stands on the cradle: cradle y plus 0.25 plus the
            // player's heightRadius, checked to two decimal places.
            Func<float> onFloor = () => elevator.craddle.position.y + 0.25f + PlayerMotorBest.instance.heightRadius;
            Press("Move Vertical");
            // A plain Move Vertical press targets landing 1. At that landing the cradle's local y
            // is 2, and at landing 0 it is 0, so the landings lie 2 units apart.
            Assert.Equal(1, elevator.targetIndex.Value);
            Until(() => elevator.AtTarget);
            Boot.Run("run 5");
            Assert.Equal(2f, elevator.craddle.localPosition.y, 3);
            Assert.Equal(onFloor(), Pos.y, 2);
            Press("Move Vertical -1");
            Until(() => elevator.AtTarget);
            Boot.Run("run 5");
            Assert.Equal(0f, elevator.craddle.localPosition.y, 3);
            Assert.Equal(onFloor(), Pos.y, 2);

            Walk(1, () => Pos.x > Find<ButtonProp>().transform.position.x + 0.5f);
            Press("Interact");
            // The landing button is expected to send the elevator to state 1, which is the same
            // local y of 2 as landing 1.
            Until(() => elevator.currentState.Value == 1f);
            Boot.Run("run 1");
            Assert.Equal(2f, elevator.craddle.localPosition.y, 3);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AJumpPadThrowsTheGroundedPlayerUpAndBouncesACrate()
        {
            Start("Props_JumpPad");
            JumpPad[] pads = All<JumpPad>();
            Crate crate = Find<Crate>();
            // The pad surface is taken as pad y plus 0.5. The player must first come down to
            // within 0.1 of standing height on it and then rise more than 2.5 above it; the crate
            // must be moving up while still within 0.1 of the surface and then climb past 2.
            float top = pads[0].transform.position.y + 0.5f;
            Until(() => Pos.y < top + PlayerMotorBest.instance.heightRadius + 0.1f);
            Until(() => Pos.y > top + 2.5f);
            Until(() => crate.myDynamicObject.velocity.y > 0f && crate.transform.position.y < top + 0.1f);
            Until(() => crate.transform.position.y > top + 2f);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ASpinningSawAndALaserBeamKillThePlayer()
        {
            Start("Props_Laser");
            Laser laser = Find<Laser>();
            Crate crate = Find<Crate>();
            Saw saw = Find<Saw>();
            // When the level loads, the beam already ends at the crate's x. One frame must change
            // the saw mesh's z angle, which shows the saw is turning.
            Assert.Equal(crate.transform.position.x, laser.laserEnd.position.x, 3);
            float turn = saw.sawMesh.transform.eulerAngles.z;
            Boot.Run("run 1");
            Assert.NotEqual(turn, saw.sawMesh.transform.eulerAngles.z);

            // Walking right must fail the level before the player's x reaches the saw's center.
            // After the respawn, walking left fails it again with the player's left trigger edge
            // short of the crate, so the player is inside the beam.
            Walk(1, () => State == GameState.failedLevel);
            Assert.True(Pos.x < saw.transform.position.x);
            Until(() => State == GameState.playing);
            Walk(-1, () => State == GameState.failedLevel);
            Assert.True(Pos.x - PlayerMotorBest.TriggerRadiusX < crate.transform.position.x);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheExitWithItsKeyInCompletesTheLevelAndAutosavesTheProgress()
        {
            Start("Props_Exit");
            Exit exit = Find<Exit>();
            Key key = Find<Key>();
            // The player walks right until the exit is in reach, then on to the key. The level is
            // not completed until the key is picked up and carried back to the exit.
            Walk(1, () => exit.playerInReach);
            Walk(1, () => key.inReach);
            Assert.False(LevelImproved.current.Completed);
            Press("Interact");
            Walk(-1, () => LevelImproved.current.Completed);
            Assert.True(exit.propInReach);
            string saved = File.ReadAllText(Path.Combine(Boot.User, "ThePedestrian.save"));
            // The save file is expected to hold a bit mask for this level: one shifted left by the
            // level's index in the scene list, so an index of 3 would write 8.
            Assert.Contains("D\r\n" + (1 << Scenes.LevelNames().IndexOf("Props_Exit")) + "\r\n", saved);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ASignTakesItsPiecesFromTheLevelDataAndBuildsItsQuadInTheSignYard()
        {
            Start("Props_Sign");
            SignGroup sg = LevelImproved.currentSignGroup;
            SignGroupData data = sg.signGroupData;
            Transform quad = data.quadTemplate.transform;
            Assert.Same(data.transform, quad.parent);
            Assert.NotNull(data.myrigidbody);
            // The collider size is 12 by 7 scaled by 0.05, less 0.06 on each axis, which gives
            // 0.54 by 0.29.
            Assert.Equal(new Vector2(12, 7) * 0.05f - new Vector2(0.06f, 0.06f), data.GetComponentInChildren<BoxCollider2D>().size);
            // The sign group is placed below the sign yard point by 3.5 plus the yard padding.
            Assert.Equal(LevelImproved.signYardPoint - new Vector3(0, 3.5f + LevelImproved.signYardPadding, 0), sg.transform.position);

            SignEdge[] edges = All<SignEdge>();
            // The L-shaped sign is expected to have six edges. Each edge's collider matches its
            // length, and its mesh is scaled to the length plus its bleed.
            Assert.Equal(6, edges.Length);
            foreach (SignEdge edge in edges)
            {
                Assert.Equal(edge.length, edge.boxCollider.size.x);
                Assert.Equal(edge.length + edge.bleed, edge.mesh.transform.localScale.x);
            }
            // Filler widths are compared from largest to smallest, so the order in which the scene
            // returns them does not matter.
            Assert.Equal(new[] { 10f, 7f }, All<SignFiller>().Select(f => f.mesh.transform.localScale.x).OrderBy(w => -w));
            SignCorner[] corners = All<SignCorner>();
            Assert.Single(corners, c => c.squareCorner);
            // Exactly one corner is square; every corner must show the sprite that matches its
            // flag, and the single inner corner shows its rounded sprite.
            Assert.All(corners, c => Assert.Same(c.squareCorner ? c.squared : c.rounded, c.spriteRenderer.sprite));
            SignInnerCorner inner = Assert.Single(All<SignInnerCorner>());
            Assert.Same(inner.rounded, inner.spriteRenderer.sprite);
            Assert.Equal(new Vector3(12, 7, 1), Find<SignGroupBounds>().spriteMesh.transform.localScale);

            Wall wall = Find<Wall>();
            // The wall's first piece is inactive and its second is 2 wide. The icon shows its
            // third sprite, and the decorator hangs from the quad template, where a clone of
            // decorator 3 is also expected.
            Assert.False(wall.wallsList[0].gameObject.activeSelf);
            Assert.Equal(2f, wall.wallsList[1].size.x);
            Icon icon = Find<Icon>();
            Assert.Same(icon.sprites[2], icon.spriteRenderer.sprite);
            Decorator decorator = Find<Decorator>();
            Assert.Same(quad, decorator.connectionPoint.parent);
            Assert.NotNull(quad.Find("Decorator 3(Clone)"));
            PropBarrier barrier = Find<PropBarrier>();
            Assert.Equal(3f, barrier.spriteRenderer.size.x);
            // The barrier blocks from above but not from below, and the player starts standing 1
            // below the spawn's y plus heightRadius.
            Assert.Equal(PhysicsCat.none, barrier.staticObject.collisionDown);
            Assert.NotEqual(PhysicsCat.none, barrier.staticObject.collisionUp);
            Assert.Equal(LevelImproved.current.spawn.transform.position.y - 1f + PlayerMotorBest.instance.heightRadius, Pos.y, 2);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AResetRestoresPropsToTheirDefaultsButLeavesLeverDrivenOnesToTheLever()
        {
            Start("Props_Key");
            Key key = Find<Key>();
            Door[] doors = All<Door>();
            Lever lever = Find<Lever>();
            bool open = doors[1].isOpen.Value;
            // The second door starts away from its default value, so the check that follows shows
            // the lever's door keeping its state rather than being reset.
            Assert.NotEqual(doors[1].isOpen.DefaultValue, open);
            Walk(1, () => key.inReach);
            Press("Interact");
            Walk(1, () => lever.inTrigger);
            Press("Interact");
            Assert.True(key.isDestroyed.Value && doors[0].isOpen.Value && lever.isOn.Value);

            // a death resets the puzzle on respawn
            GameManager.FailedLevel();
            // After the forced failure, play resumes and five frames run. The key is back
            // undestroyed at its default local position, the first door is closed with its
            // collider on, and the lever is off.
            Until(() => State == GameState.playing);
            Boot.Run("run 5");
            Assert.False(key.isDestroyed.Value);
            Assert.True(key.sprite.enabled);
            Assert.Equal(key.positionDefault.DefaultValue, key.transform.localPosition);
            Assert.False(doors[0].isOpen.Value);
            Assert.True(doors[0].boxCollider.enabled);
            Assert.False(lever.isOn.Value);
            // The lever-driven door keeps the state it had when the level loaded, not its default.
            Assert.Equal(open, doors[1].isOpen.Value);
            Assert.Empty(Host.Exceptions);
        }

        // A lever naming a prop the level no longer holds links the rest and flips them.
        [Fact]
        public void ALeverNamingAPropNoLongerInTheLevelDrivesTheRest()
        {
            // A copy of Props_Key is written with one lever entry changed so that it names an
            // extra prop and an extra value. The file is deleted once the level has started, so
            // later loads do not see it.
            string file = Path.Combine(Boot.Data, "Levels2000", "Props_Gone.dat");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Boot.Data, "Levels2000", "Props_Key.dat"))
                .Replace("coldykkt\r\nV\r\n-1", "coldykkt gone0000\r\nV\r\n-1 -1"));
            Start("Props_Gone");
            File.Delete(file);
            Lever lever = Find<Lever>();
            Door door = All<Door>()[1];
            // Only the door that still exists ends up linked, and a direct LeverCallback still
            // flips it.
            Assert.Equal(new Actionable[] { door }, lever.linkProp);
            bool open = door.isOpen.Value;
            lever.LeverCallback(false);
            Assert.NotEqual(open, door.isOpen.Value);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void LinkValuesNameTheLandingAndALinkRemovedTakesItsValue()
        {
            Start("Props_Elevator");
            ButtonProp button = Find<ButtonProp>();
            Elevator elevator = Find<Elevator>();
            // The button's single link value is 1, and its line ends at the elevator's connection
            // point 1. Released, it sends the elevator to 0; pressed, to 1.
            Assert.Equal(new[] { 1 }, button.values);
            Assert.Same(elevator.connectionPoints[1], button.lineConnection.lines[0].pointB);
            button.ButtonChanged(false);
            Assert.Equal(0, elevator.targetIndex.Value);
            button.ButtonChanged(true);
            Assert.Equal(1, elevator.targetIndex.Value);

            // Removing the link clears the value and the prop list on the button, and the button
            // from the elevator's list.
            button.RemoveLink(elevator);
            Assert.Empty(button.values);
            Assert.Empty(button.linkProp);
            Assert.Empty(elevator.linkProp);
        }

        [Fact]
        public void PistonStatesStepThroughDelaysAndSkipTheFirstAndAButtonStopsThemAtEachEnd()
        {
            Start("Props_Piston");
            Piston piston = Find<Piston>();
            Crusher crusher = Find<Crusher>();
            piston.FunctionSet(Find<Lever>(), true);
            // The first update after FunctionSet jumps straight to state 1 and clears
            // skipFirstDelay.
            piston.UpdateSim();
            Assert.Equal(1f, piston.currentState.Value);
            Assert.False(piston.skipFirstDelay.Value);
            piston.UpdateSim();
            // Each later update moves by 1 over (100 times length over moveSpeed); for a length of
            // 2 and a moveSpeed of 4, that is 1/50, or 0.02.
            Assert.Equal(1f + 1f / (100f * piston.length / piston.moveSpeed), piston.currentState.Value, 5);
            piston.currentState.Value = 2f;
            piston.UpdateSim();
            // At state 2 the step is 0.01 divided by (currentDelay / 100).
            Assert.Equal(2f + 0.01f / (piston.currentDelay.Value / 100f), piston.currentState.Value, 5);
            piston.delay = Piston.Delay.extended;
            piston.currentState.Value = 0.5f;
            piston.UpdateSim();
            // With the extended delay, one step from 0.5 lands on 1.5.
            Assert.Equal(1.5f, piston.currentState.Value, 5);
            piston.currentState.Value = 3.999f;
            piston.UpdateSim();
            // At 3.999, the step that follows is taken as 0.005, giving 4.004, which wraps to
            // 0.004.
            Assert.Equal(0.004f, piston.currentState.Value, 4);

            crusher.FunctionSet(Find<ButtonProp>(), true);
            crusher.UpdateSim();
            // The crusher's first update reaches 1.005. From 1.999 it stops exactly at 2 and stays
            // there until it is set again.
            Assert.Equal(1.005f, crusher.currentState.Value, 4);
            crusher.currentState.Value = 1.999f;
            crusher.UpdateSim();
            Assert.Equal(2f, crusher.currentState.Value);
            Assert.False(crusher.canMove.Value);
            crusher.UpdateSim();
            Assert.Equal(2f, crusher.currentState.Value);
            crusher.FunctionSet(Find<ButtonProp>(), true);
            crusher.UpdateSim();
            // Set again, it moves on to 3.005. From 3.999 it stops and ends at 1 instead of
            // wrapping to a small value as the piston does.
            Assert.Equal(3.005f, crusher.currentState.Value, 4);
            crusher.currentState.Value = 3.999f;
            crusher.UpdateSim();
            Assert.False(crusher.canMove.Value);
            Assert.Equal(1f, crusher.currentState.Value);
        }

        [Fact]
        public void AnElevatorStepsByItsLandingDistanceWhileItsLeverIsOn()
        {
            Start("Props_Switch");
            Elevator elevator = Find<Elevator>();
            Lever lever = Find<Lever>();
            // While the lever is off, MoveTo leaves the target at 0. The first LeverCallback turns
            // the lever on.
            elevator.MoveTo(1);
            Assert.Equal(0, elevator.targetIndex.Value);
            lever.LeverCallback(false);
            elevator.MoveTo(1);
            elevator.UpdateSim();
            // One step is 1 over (100 times 2 over moveSpeed), which is moveSpeed over 200; a
            // moveSpeed of 4 gives 0.02. The return step from 1 is the same amount, written as
            // 0.02 times moveSpeed over 4.
            Assert.Equal(1f / (100f * 2f / elevator.moveSpeed), elevator.currentState.Value, 5);
            for (int i = 0; i < 60 && !elevator.AtTarget; i++) elevator.UpdateSim();
            Assert.Equal(1f, elevator.currentState.Value);
            elevator.MoveTo(0);
            elevator.UpdateSim();
            Assert.Equal(1f - 0.02f * elevator.moveSpeed / 4f, elevator.currentState.Value, 5);

            // The second LeverCallback turns the lever off, which freezes currentState in place
            // and hides the status dot.
            lever.LeverCallback(false);
            float state = elevator.currentState.Value;
            elevator.UpdateSim();
            Assert.Equal(state, elevator.currentState.Value);
            Assert.False(elevator.statusDot.enabled);
        }

        [Fact]
        public void ALaserBeamEndsAtTheFirstColliderAndHitsOnlyThePlayer()
        {
            Start("Props_Laser");
            Laser laser = Find<Laser>();
            Crate crate = Find<Crate>();
            // Fire returns false while the beam stops at the crate, and the beam end is at the
            // crate's x, level with the origin.
            Assert.False(laser.Fire(true, false));
            Assert.Equal(crate.transform.position.x, laser.laserEnd.position.x, 3);
            Assert.Equal(laser.laserOrigin.position.y, laser.laserEnd.position.y, 3);

            // With the player placed 1.5 to the right of the origin, Fire returns true and the
            // beam ends at the player's left trigger edge.
            PlayerMotorBest.SetPosition(laser.laserOrigin.position + Vector3.right * 1.5f);
            Assert.True(laser.Fire(true, false));
            Assert.Equal(Pos.x - PlayerMotorBest.TriggerRadiusX, laser.laserEnd.position.x, 3);
            // The beam is switched by FunctionSet: while it is off an update leaves the game
            // playing, and once it is on again the same update fails the level.
            laser.FunctionSet(crate, false);
            laser.UpdateSim();
            Assert.Equal(GameState.playing, State);
            laser.FunctionSet(crate, true);
            laser.UpdateSim();
            Assert.Equal(GameState.failedLevel, State);
        }
    }
}

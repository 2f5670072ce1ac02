using System;
using System.Linq;
using AlriVex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Puzzle mode on signs side by side (Data/Levels2000/Puzzle_*.dat). Doors: a door on the first sign's right
    // edge, one on the second's left edge, a hatch, a loose small sign in a non-reset zone. Linked: the doors joined by
    // a saved link, a spare door, a key. Vertical: a floor hatch (in a gap of the floor, the player on it) linked to a
    // ceiling hatch of the sign below, a safe portal there linked to a pump. Depth: a small sign with a depth portal (the
    // player on it) over a larger one. Electric: two signs with an electric portal each.
    public class PuzzleTests
    {
        /// <summary>
        /// Every test boots its level fresh with the same skin, so state from an earlier test does
        /// not carry over.
        /// </summary>
        static void Start(string level) { Boot.Start(level, Player_SkinType.PlayerSkin_Male); }

        static GameState State { get { return GameManager.GetGameState(); } }

        /// <summary>
        /// Index i follows the order of GetSignGroups, which the Puzzle_*.dat level fixes. In
        /// Puzzle_Doors, 2 is the loose small sign.
        /// </summary>
        static SignGroup Sign(int i) { return LevelImproved.current.GetSignGroups()[i]; }

        static T[] All<T>() where T : Component { return UnityEngine.Object.FindObjectsOfType<T>().ToArray(); }

        // the doors by their node, left to right
        static DoorPortal[] Doors() { return UnityEngine.Object.FindObjectsOfType<DoorPortal>().OrderBy(d => d.Node.position.x).ToArray(); }

        /// <summary>
        /// The frames stop as soon as done holds. The last check runs once more, so a condition met
        /// on the final frame still passes.
        /// </summary>
        static void Until(Func<bool> done, int max = 400)
        {
            for (int n = 0; !done() && n < max; n++) Host.Frame();
            Assert.True(done(), "timed out");
        }

        // The mouse moves the cursor by its delta: move it so the cursor lands on a world point.
        static Vector3 mouse;
        /// <summary>
        /// The cursor moves by mouse delta and is not placed directly. The mouse therefore gets the
        /// screen-space gap between the target and the cursor, measured at the level's depth.
        /// </summary>
        static void Mouse(Vector2 world)
        {
            // A zero mouse means a new puzzle-mode session. The mouse restarts at screen centre
            // and two frames let the cursor settle before any delta is measured.
            if (mouse == Vector3.zero)
            {
                mouse = new Vector3(960, 540, 0);
                Boot.Run("mouse 960 540");
                Boot.Run("run 2");
            }
            Camera cam = Cursor3D.instance.cam;
            Vector3 screen = cam.WorldToScreenPoint(new Vector3(world.x, world.y, LevelImproved.current.LevelDepth));
            mouse += screen - (Vector3)Cursor3D.instance.GetCursorPositionScreen(false);
            // Invariant formatting keeps a period as the decimal separator whatever the culture,
            // so the console command parses.
            Boot.Run(FormattableString.Invariant($"mouse {mouse.x} {mouse.y}"));
            Boot.Run("run 3");
        }

        static void EnterPuzzleMode()
        {
            // This forces the next Mouse call to recentre, because the cursor from the previous
            // session is not where this one starts.
            mouse = Vector3.zero;
            Boot.Run("press PuzzleMode");
            Boot.Run("run 30");
            Assert.Equal(GameState.puzzleMode, State);
        }

        static void Drag(Vector2 from, Vector2 to)
        {
            Mouse(from);
            Boot.Run("hold Cursor Click");
            Boot.Run("run 2");
            Mouse(to);
            Boot.Run("release Cursor Click");
            Boot.Run("run 2");
        }

        static Vector2 Center(SignGroup sg) { return sg.GetBoundingBox_Quad().center; }

        // Enter, drag a sign to the top of the stack, leave; refused while a sign is held or the level disables it.
        [Fact]
        public void PuzzleModeDragsASignToTheTopAndReturnsToPlaying()
        {
            Start("Puzzle_Doors");
            Assert.Contains("puzzle=False", Boot.Run("state"));
            EnterPuzzleMode();
            Assert.Contains("puzzle=True", Boot.Run("state"));
            SignGroup loose = Sign(2);
            Vector2 start = Center(loose);
            Mouse(start);
            Boot.Run("hold Cursor Click");
            Boot.Run("run 2");
            // A small move after the click makes the drag start. The 0.1 in x must then show up
            // one-to-one in the sign's centre.
            Mouse(start + new Vector2(0.1f, 0.05f));
            Assert.Same(loose, PuzzleMode.instance.selectedSign);
            Assert.True(PuzzleMode.instance.IsTop(loose));
            Assert.True(loose.signGroupData.DepthIndex >= 3);
            Assert.Equal(0.1f, Center(loose).x - start.x, 2);
            // Leaving puzzle mode is refused while a sign is still held.
            Boot.Run("press PuzzleMode");
            Assert.Equal(GameState.puzzleMode, State);
            Boot.Run("release Cursor Click");
            Boot.Run("run 2");
            Assert.Null(PuzzleMode.instance.selectedSign);
            Boot.Run("press PuzzleMode");
            Assert.Equal(GameState.playing, State);
            Assert.Empty(Host.Exceptions);

            // With the level flag set, the press is ignored and the game stays in playing.
            LevelImproved.current.disablePuzzlemode = true;
            Boot.Run("press PuzzleMode");
            Assert.Equal(GameState.playing, State);
        }

        // A sign dropped with its electric portal over another sign's snaps so both portals meet.
        [Fact]
        public void ADroppedSignSnapsItsElectricPortalOntoAnother()
        {
            Start("Puzzle_Electric");
            // OrderBy on a bool puts false first. outlets[0] is therefore the portal on the other
            // sign and outlets[1] the one on Sign(1).
            Conductor[] outlets = All<ElectricPortal>().OrderBy(p => p.info.parent.Value == Sign(1).info.guid).Select(p => p.conductor).ToArray();
            EnterPuzzleMode();
            // Moving Sign(1) by "apart" would make the portals coincide. The extra (0.03, 0.02)
            // leaves them off by a little, so the snap has to close the gap.
            Vector2 c = Center(Sign(1)), apart = outlets[0].transform.position - outlets[1].transform.position;
            Drag(c, c + apart + new Vector2(0.03f, 0.02f));
            Boot.Run("run 2");
            Assert.True(outlets[1].IsTouching(outlets[0]));
            Assert.Equal(0f, Vector2.Distance(outlets[0].snapPoint.position, outlets[1].snapPoint.position), 3);
            Assert.Empty(Host.Exceptions);
        }

        // A level loaded again offers each of its portals once
        [Fact]
        public void AReloadedLevelOffersEachPortalOnce()
        {
            Start("Puzzle_Doors");
            LevelImproved level = LevelImproved.current;
            level.Unload();
            level.Load(true, true);
            // After Unload and Load, the portal list must hold exactly the sum of every sign's
            // PortalCount, with no duplicates from the first load.
            Assert.Equal(level.GetSignGroups().Sum(s => s.PortalCount), PuzzleMode.instance.portals.Count);
            Assert.Empty(Host.Exceptions);
        }

        // A node dragged onto a matching node links both doors; onto a hatch or an empty place it frees the link.
        [Fact]
        public void DraggingANodeToAMatchingNodeLinksTheDoors()
        {
            Start("Puzzle_Doors");
            DoorPortal[] doors = Doors();
            VerticalPortal hatch = All<VerticalPortal>()[0];
            Assert.True(doors[0].CanConnect(doors[1]));
            Assert.False(doors[0].CanConnect(doors[0]));
            Assert.False(doors[0].CanConnect(hatch));
            EnterPuzzleMode();

            // A node is dropped at NODE_DROP_OFFSET from its target, not on it.
            Drag(doors[0].Node.position, doors[1].Node.position + PuzzleMode.instance.NODE_DROP_OFFSET);
            LinkPuzzle link = doors[0].Link;
            Assert.NotNull(link);
            Assert.Same(link, doors[1].Link);
            Assert.True(link.IsFullyConnected);
            Assert.True(doors[0].IsUnlocked && doors[1].IsUnlocked);
            Assert.Equal(doors[0].Node.position.x, link.linePointA.x, 3);
            Assert.Equal(doors[1].Node.position.x, link.linePointB.x, 3);

            // A hatch cannot connect to a door, so dropping it on a door node leaves it unlinked.
            Drag(hatch.Node.position, doors[0].Node.position);
            Assert.Null(hatch.Link);
            // Dropping 0.3 below onto empty space frees the link on both doors and locks them
            // again.
            Drag(doors[1].Node.position, doors[1].Node.position + Vector3.down * 0.3f);
            Assert.Null(doors[0].Link);
            Assert.Null(doors[1].Link);
            Assert.False(doors[0].IsUnlocked);
            Assert.Empty(Host.Exceptions);
        }

        // A saved link joins its doors on load and is written back with the level.
        [Fact]
        public void ASavedLinkIsRestoredAndSavedAgain()
        {
            Start("Puzzle_Linked");
            DoorPortal[] doors = Doors();
            LinkPuzzle link = doors[0].Link;
            Assert.Same(link, doors[1].Link);
            Assert.Null(doors[2].Link);
            Assert.True(doors[0].IsUnlocked);
            link.used.Value = true;
            // The level file is read before Save and written back afterwards. This keeps
            // Puzzle_Linked on disk unchanged for the other tests.
            string path = SaveSystem.FindFilePath("Puzzle_Linked", ".dat"), level = System.IO.File.ReadAllText(path);
            LevelImproved.current.Save(false);
            string text = System.IO.File.ReadAllText(path);
            System.IO.File.WriteAllText(path, level);
            // The link is saved as CRLF-separated key and value lines, with A, B and BD in that
            // order.
            Assert.Contains("A\r\n" + link.portalA.info.guid + "\r\nB\r\n" + link.portalB.info.guid + "\r\nBD\r\n", text);
            Assert.Contains("U\r\nTrue", text);
        }

        // The player walks through the unlocked door with a key in hand and comes out of the linked one on the other sign.
        [Fact]
        public void WalkingIntoALinkedDoorComesOutOfTheOtherSign()
        {
            Start("Puzzle_Linked");
            SignGroup first = LevelImproved.currentSignGroup;
            DoorPortal[] doors = Doors();
            Key key = All<Key>()[0];
            // The player keeps walking right after picking up the key and goes on into the
            // unlocked door.
            Boot.Run("hold Move Horizontal 1");
            Until(() => key.inReach);
            Boot.Run("press Interact");
            Until(() => LevelImproved.currentSignGroup != first);
            Boot.Run("release Move Horizontal");
            Assert.Equal(doors[1].info.parent.Value, LevelImproved.currentSignGroup.info.guid);
            Assert.Same(key, Hands.GetHeldProp());
            // The held key is re-parented to the sign the player comes out on.
            Assert.Equal(doors[1].info.parent.Value, key.info.parent.Value);
            Assert.True(doors[0].Link.used.Value);
            Assert.Empty(Host.Exceptions);
        }

        // Standing on the floor hatch and pressing down drops the player through the linked hatch of the sign below.
        [Fact]
        public void DroppingThroughALinkedHatchComesOutOfTheSignBelow()
        {
            Start("Puzzle_Vertical");
            SignGroup first = LevelImproved.currentSignGroup;
            // The hatch the player stands on is the one whose doorFunction is exit.
            VerticalPortal top = All<VerticalPortal>().First(p => p.doorFunction == VerticalPortal.DoorFunction.exit);
            // Twenty frames let the player settle on the hatch before down is held.
            Boot.Run("run 20");
            Boot.Run("hold Move Vertical -1");
            Until(() => LevelImproved.currentSignGroup != first);
            Boot.Run("release Move Vertical");
            Assert.Equal(top.Link.GetOtherDoor(top).info.parent.Value, LevelImproved.currentSignGroup.info.guid);
            Assert.True(top.Link.used.Value);
            Assert.Empty(Host.Exceptions);
        }

        // A link freed while the player drops still lands him on the sign below and frees the hatch.
        [Fact]
        public void AHatchLinkFreedDuringTheDropStillLandsThePlayerBelow()
        {
            Start("Puzzle_Vertical");
            VerticalPortal top = All<VerticalPortal>().First(p => p.doorFunction == VerticalPortal.DoorFunction.exit);
            string below = top.Link.GetOtherDoor(top).info.parent.Value;
            Boot.Run("run 20");
            Boot.Run("hold Move Vertical -1");
            // The link is freed only once the drop has begun.
            Until(() => top.inTransit);
            LinkPuzzle.FreeLink(top.Link);
            Until(() => !top.inTransit);
            Boot.Run("release Move Vertical");
            Assert.Equal(below, LevelImproved.currentSignGroup.info.guid);
            // The player bit is back in the hatch's collisionDown mask.
            Assert.Equal(PhysicsCat.player, top.staticObject.collisionDown & PhysicsCat.player);
            Assert.Empty(Host.Exceptions);
        }

        // A safe portal linked to a pump makes its sign safe: a reset skips it.
        [Fact]
        public void ASafePortalLinkedToAPumpMakesItsSignSafe()
        {
            Start("Puzzle_Vertical");
            SafePortal socket = UnityEngine.Object.FindObjectsOfType<SafePortal>().First(p => !p.isPump);
            SignGroup safe = LevelImproved.current.GetSignGroup(socket.info.parent.Value);
            Assert.True(safe.IsSafe);
            Assert.False(LevelImproved.currentSignGroup.IsSafe);
        }

        // The depth portal moves the player into the sign behind once its sign lies above it.
        [Fact]
        public void ADepthPortalMovesThePlayerIntoTheSignBehind()
        {
            Start("Puzzle_Depth");
            SignGroup front = LevelImproved.currentSignGroup;
            EnterPuzzleMode();
            // Dropping a sign where it was picked up still raises it above the sign behind
            // (DepthIndex > 0).
            Drag(Center(front), Center(front));
            Assert.True(front.signGroupData.DepthIndex > 0);
            Boot.Run("press PuzzleMode");
            Boot.Run("run 30");
            Boot.Run("hold Move Horizontal 1");
            Until(() => LevelImproved.currentSignGroup != front, 60);
            Boot.Run("release Move Horizontal");
            // Sign(0) is the larger sign behind the small one.
            Assert.Same(Sign(0), LevelImproved.currentSignGroup);
            Assert.Empty(Host.Exceptions);
        }

        // GetArea: of the lower signs under a rect, the one with the highest depth.
        [Fact]
        public void GetAreaFindsTheClosestSignBelow()
        {
            Start("Puzzle_Doors");
            Sign(1).Move(new Vector2(-0.5f, 0));
            Sign(2).Move(new Vector2(0, 0.45f));
            Boot.Run("run 2");
            // The 0.01 rect sits over both moved signs and Sign(0).
            Rect r = new Rect(new Vector2(10.1f, 5.16f), Vector2.one * 0.01f);
            Sign(0).signGroupData.DepthIndex = 9;
            Sign(1).signGroupData.DepthIndex = 4;
            Sign(2).signGroupData.DepthIndex = 3;
            // Of the signs with lower depth than the given one, the highest wins. From 9 that is
            // Sign(1) at 4 over Sign(2) at 3. From 3 there is nothing below, so the result is
            // null.
            Assert.Same(Sign(1), LevelImproved.current.GetArea(Sign(0), r));
            Assert.Same(Sign(2), LevelImproved.current.GetArea(Sign(1), r));
            Assert.Null(LevelImproved.current.GetArea(Sign(2), r));
        }

        // Breaking a used link resets the props and respawns the player.
        [Fact]
        public void BreakingAUsedLinkResetsAndRespawns()
        {
            Start("Puzzle_Linked");
            DoorPortal[] doors = Doors();
            Vector3 spawn = PlayerMotorBest.GetPosition3();
            doors[0].Link.used.Value = true;
            Boot.Run("hold Move Horizontal 1");
            // Walking for 20 frames takes the player off the spawn point, so the reset can be seen
            // as a return to it.
            Boot.Run("run 20");
            Boot.Run("release Move Horizontal");
            Assert.NotEqual(spawn.x, PlayerMotorBest.GetPosition3().x, 2);
            EnterPuzzleMode();
            Drag(doors[0].Node.position, doors[0].Node.position + Vector3.down * 0.3f);
            Assert.Null(doors[1].Link);
            // changesMade stays true until the reset has run. When it clears, the player is back
            // at spawn x.
            Assert.True(PuzzleMode.instance.changesMade);
            Until(() => !PuzzleMode.instance.changesMade);
            Assert.Equal(spawn.x, PlayerMotorBest.GetPosition3().x, 2);
            Assert.Empty(Host.Exceptions);
        }

        // Hovering a used link with a new one previews the reset (the signs shake); leaving it ends the preview.
        [Fact]
        public void HoveringAUsedLinkPreviewsTheReset()
        {
            Start("Puzzle_Linked");
            DoorPortal[] doors = Doors();
            doors[0].Link.used.Value = true;
            EnterPuzzleMode();
            // The drag starts at the spare door, which has no link.
            Mouse(doors[2].Node.position);
            Boot.Run("hold Cursor Click");
            Boot.Run("run 2");
            Mouse(doors[1].Node.position + PuzzleMode.instance.NODE_DROP_OFFSET);
            Boot.Run("run 2");
            // Hovering a node whose link is used previews the reset before anything is dropped.
            Assert.True(PuzzleMode.instance.previewingReset);
            // Releasing on empty space cancels. The used link stays and nothing counts as changed.
            Mouse(doors[2].Node.position + Vector3.down * 0.3f);
            Boot.Run("release Cursor Click");
            Until(() => !PuzzleMode.instance.previewingReset);
            Assert.Same(doors[0].Link, doors[1].Link);
            Assert.False(PuzzleMode.instance.changesMade);
        }

        // A sign moved inside its non-reset zone keeps the puzzle's state; moved out of it, the puzzle resets.
        [Fact]
        public void ANonResetZoneHoldsItsSign()
        {
            Start("Puzzle_Doors");
            SignGroup loose = Sign(2);
            NonResetZone zone = All<NonResetZone>()[0];
            Assert.True(zone.IsInZone(loose));
            Assert.False(zone.IsInZone(Sign(0)));
            float spawn = PlayerMotorBest.GetPosition3().x;
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 20");
            Boot.Run("release Move Horizontal");
            EnterPuzzleMode();
            Assert.True(loose.isInZoneVisual);
            Vector2 c = Center(loose);
            // A 0.05 move keeps the sign inside the zone, so the player keeps his position. The
            // further 0.55 takes it out and the player returns to spawn.
            Drag(c, c + new Vector2(0.05f, 0));
            Assert.True(loose.isInZoneVisual);
            Boot.Run("run 10");
            Assert.NotEqual(spawn, PlayerMotorBest.GetPosition3().x, 2);
            Drag(c + new Vector2(0.05f, 0), c + new Vector2(0.6f, 0));
            Assert.False(loose.isInZoneVisual);
            Boot.Run("run 10");
            Assert.Equal(spawn, PlayerMotorBest.GetPosition3().x, 2);
        }

        // A sign left inside its zone but over another sign keeps puzzle mode on until it is moved off.
        [Fact]
        public void ASignInAZoneOverAnotherSignKeepsPuzzleMode()
        {
            Start("Puzzle_Doors");
            SignGroup loose = Sign(2);
            EnterPuzzleMode();
            Vector2 c = Center(loose);
            // Moving the sign up 0.36 keeps it in the zone but over another sign. Leaving puzzle
            // mode is refused until it is moved back.
            Drag(c, c + new Vector2(0, 0.36f));
            Assert.True(loose.isInZone && loose.Overlapping());
            Boot.Run("press PuzzleMode");
            Boot.Run("run 2");
            Assert.Equal(GameState.puzzleMode, State);
            Drag(c + new Vector2(0, 0.36f), c);
            Boot.Run("press PuzzleMode");
            Boot.Run("run 2");
            Assert.Equal(GameState.playing, State);
            Assert.Empty(Host.Exceptions);
        }
    }
}

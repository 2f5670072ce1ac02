/*
 * Checks the power model: wires plugged into outlets, conductors of a barrier and a button, chains
 * of conductors in a PowerSystem, loads, a conductor switch, the Gameboy's component portals and
 * the Hub's progress display. Scene parts are built with the statically imported Add helper, which
 * takes a setup callback and an optional parent. Host.Frames(2) then runs before any assertion so
 * the new parts have taken a step. Power reacts one step late: after a Connect, Disconnect or
 * plug, a test runs a frame before it reads hasPower or a load.
 */
using System.Linq;
using AlriVex;
using UnityEngine;
using Xunit;
using static Game.Tests.PropsTests;
using static Game.Tests.WorldTests;

namespace Game.Tests
{
    // Electricity and components. Signs from level files (Data/Levels2000/Power_*.dat): Wire: a wire, two
    // outlets, an electric button, an electric barrier. Saved: a wire saved plugged at its A end only. Gameboy: a loose
    // piece 6, seven component portals, a gameboy portal, pieces 0-5. The area scene's parts (PowerSystem, generator,
    // cables, switch, loads, Gameboy, Hub) are built in the test the way the start builds its scenes.
    public class PowerTests
    {
        static BoxCollider Trigger(Component c)
        {
            // A 0.05-unit trigger cube, so it overlaps another object only when placed at that
            // object's position. The box is returned so callers such as the Hub setup can resize
            // it.
            BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * 0.05f;
            return box;
        }

        // The area's power: a PowerSystem over the level and its sign, a generator feeding a cable (set in the inspector).
        static WireWorld Cable()
        {
            WireWorld cable = Add<WireWorld>("Cable", w =>
            {
                // Unity sends trigger events only when one of the overlapping colliders has a
                // Rigidbody.
                w.gameObject.AddComponent<Rigidbody>();
                Trigger(w);
                // maxValue counts down by one for each connection, as the chain test shows with 2
                // becoming 0. A value of 9 leaves the cable room for many touching conductors.
                w.maxValue = 9;
            });
            // The cable is parked at (500, 500, 500), away from the level, so it touches nothing
            // until a test moves it.
            cable.transform.position = Vector3.one * 500;
            Add<PowerSystem>("PowerSystem", p =>
            {
                // The system covers the current level and its current sign's data.
                p.includeInSystem.AddRange(new[] { LevelImproved.current.gameObject, LevelImproved.currentSignGroup.signGroupData.gameObject });
                // The generator touches the cable from the start, so the cable carries power
                // wherever it is moved.
                Add<Conductor>("Generator", c => { c.isPowerSource = true; c.touching.Add(cable); }, p.transform);
                // worldPositionStays is true, so the cable keeps its parked position when
                // reparented.
                cable.transform.SetParent(p.transform, true);
            });
            return cable;
        }

        [Fact]
        public void AWirePluggedIntoTwoOutletsCarriesTheCablesPowerAndUnpluggingCutsIt()
        {
            Boot.Start("Power_Wire", Player_SkinType.PlayerSkin_Male);
            WireSign wire = Find<WireSign>();
            ElectricPortal[] outlets = All<ElectricPortal>();
            WireWorld cable = Cable();
            cable.transform.position = outlets[0].conductor.transform.position;
            // Two steps let the trigger overlap with outlet 0's conductor register.
            Host.Frames(2);
            Assert.True(cable.IsTouching(outlets[0].conductor));

            Walk(1, () => wire.inReach);
            Press("Interact");
            Assert.Same(wire, Hands.GetHeldProp());
            Walk(1, () => Pos.x > outlets[0].transform.position.x + 0.5f);
            Press("Interact");
            // Plugging the first end marks outlet 0 in use, stores its guid in A, shows the line
            // and keeps the wire in the hands for its other end.
            Assert.True(outlets[0].IsInUse);
            Assert.Equal(outlets[0].info.guid, wire.A);
            Assert.True(wire.line.VisualEnabled);
            Assert.Same(wire, Hands.GetHeldProp());
            Boot.Run("run 1");
            Assert.True(wire.conductor.hasPower);
            Assert.False(outlets[1].conductor.hasPower);

            Walk(1, () => Pos.x > outlets[1].transform.position.x + 0.5f);
            Press("Interact");
            // Plugging the second end stores B, empties the hands and hides the wire's visual.
            // Outlet 1 is powered one step later.
            Assert.Equal(outlets[1].info.guid, wire.B);
            Assert.Null(Hands.GetHeldProp());
            Assert.False(wire.visual.activeSelf);
            Boot.Run("run 1");
            Assert.True(outlets[1].conductor.hasPower);

            // The player is still at outlet 1, so the next press unplugs end B only: the wire
            // returns to the hands and outlet 1 loses power.
            Press("Interact");
            Assert.False(outlets[1].IsInUse);
            Assert.Same(wire, Hands.GetHeldProp());
            Assert.Empty(wire.B);
            Boot.Run("run 1");
            Assert.False(outlets[1].conductor.hasPower);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AWireSavedPluggedAtOneEndComesBackPluggedAtThatEndOnly()
        {
            Boot.Start("Power_Saved", Player_SkinType.PlayerSkin_Male);
            WireSign wire = Find<WireSign>();
            ElectricPortal[] outlets = All<ElectricPortal>();
            Assert.Equal(outlets[0].info.guid, wire.A);
            Assert.True(string.IsNullOrEmpty(wire.B));
            // On load, the wire's conductor touches only outlet 0's conductor, and only outlet 0
            // is in use.
            Assert.Equal(new[] { outlets[0].conductor }, wire.conductor.touching);
            Assert.True(outlets[0].IsInUse);
            Assert.False(outlets[1].IsInUse);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ACableOverTheBarriersConductorOpensItAndAnElectricButtonPowersForItsBlinkTime()
        {
            Boot.Start("Power_Wire", Player_SkinType.PlayerSkin_Male);
            ElectricBarrier barrier = Find<ElectricBarrier>();
            ElectricButton button = Find<ElectricButton>();
            WireWorld cable = Cable();
            Vector3 away = cable.transform.position;
            cable.transform.position = barrier.conductor.transform.position;
            Host.Frames(2);
            // While powered, the barrier disables its collider and sets BarrierOpen. Moving the
            // cable away empties touching and closes the barrier again.
            Assert.True(barrier.conductor.hasPower);
            Assert.False(barrier.boxCollider.enabled);
            Assert.True(barrier.barrierAnimator.GetBool("BarrierOpen"));
            cable.transform.position = away;
            Host.Frames(2);
            Assert.Empty(cable.touching);
            Assert.True(barrier.boxCollider.enabled);
            Assert.False(barrier.barrierAnimator.GetBool("BarrierOpen"));

            // the button's conductor passes the cable's power only while it blinks
            cable.transform.position = button.conductor.transform.position;
            // The button is switched off before the walk, so its conductor starts unpowered even
            // with the cable on it.
            button.Power(false);
            Walk(1, () => Pos.x > button.transform.position.x + 0.5f);
            Assert.False(button.conductor.hasPower);
            Press("Interact");
            Assert.True(button.statusDot.enabled);
            Assert.True(button.load.isPowerOn);
            Assert.True(button.conductor.hasPower);
            // The status dot goes out within 40 frames, and by then Time.time has reached
            // BLINKDURATION_DEFAULT. One step after the blink ends, the conductor is disabled and
            // unpowered.
            Until(() => !button.statusDot.enabled, 40);
            Assert.True(Time.time >= ElectricButton.BLINKDURATION_DEFAULT);
            Assert.False(button.load.isPowerOn);
            Boot.Run("run 1");
            Assert.True(button.conductor.isDisabled);
            Assert.False(button.conductor.hasPower);
            Assert.Empty(Host.Exceptions);
        }

        // A chain of conductors in a PowerSystem: the generator, then a, b, c (b takes two).
        static Conductor[] Chain()
        {
            // Fresh start, then one source and three conductors that each allow two connections
            // and each carry a Load.
            Boot.Fresh();
            Conductor[] c = new Conductor[4];
            Add<PowerSystem>("PowerSystem", p =>
            {
                c[0] = Add<Conductor>("Generator", g => g.isPowerSource = true, p.transform);
                for (int i = 1; i < 4; i++) c[i] = Add<Conductor>("C" + i, x => { x.maxValue = 2; x.load = x.gameObject.AddComponent<Load>(); }, p.transform);
            });
            Host.Frames(2);
            return c;
        }

        [Fact]
        public void PowerFloodsFromTheSourcesThroughTouchingConductorsAndAppliesAFrameLater()
        {
            Conductor[] c = Chain();
            c[1].Connect(c[0]);
            c[2].Connect(c[1]);
            // Connect alone does not spread power: c[2] gets it only after the next step.
            Assert.False(c[2].hasPower);
            Host.Frame();
            Assert.True(c[1].hasPower && c[2].hasPower && c[2].load.isPowerOn);
            Assert.False(c[3].hasPower);

            // a disabled conductor neither takes nor passes power and keeps its load as it was
            c[3].Connect(c[2]);
            // c[2] stays disabled for a step, so neither it nor c[3] gets power, while c[2]'s load
            // keeps the on state from before. After EnablePower and one step, c[3] is powered.
            c[2].DisablePower();
            Host.Frame();
            Assert.False(c[2].hasPower || c[3].hasPower);
            Assert.True(c[2].load.isPowerOn);
            c[2].EnablePower();
            Host.Frame();
            Assert.True(c[3].hasPower);

            // maxValue: b already takes a and c; a further conductor is refused
            Conductor d = Add<Conductor>("D");
            c[2].Connect(d);
            Assert.False(c[2].IsTouching(d) || d.IsTouching(c[2]));
            // c[2] already connects c[1] and c[3], so its maxValue has fallen from 2 to 0 and D is
            // refused on both sides. Disconnecting c[1] frees one place and cuts c[2] and c[3] off
            // from the source.
            Assert.Equal(0, c[2].maxValue);
            c[2].Disconnect(c[1]);
            Assert.Equal(1, c[2].maxValue);
            Host.Frame();
            Assert.False(c[2].hasPower || c[3].hasPower || c[3].load.isPowerOn);
            Assert.True(c[1].hasPower);

            // a maxValue below 0 takes any number
            Conductor hub = Add<Conductor>("Hub", x => x.maxValue = -1);
            hub.Connect(d);
            hub.Connect(Add<Conductor>("E"));
            // With maxValue -1 the hub accepts both D and E, giving ConnectedCount 2.
            Assert.Equal(2, hub.ConnectedCount);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void LoadsSwitchObjectsSequencesAndSavablesOnceOrInvertedAsSet()
        {
            Boot.Fresh();
            GameObject on = new GameObject("On"), off = new GameObject("Off");
            SequenceObject seq = Seq("a", "b", Vector3.right, 0.1f);
            SequenceObjectSavable savable = Add<SequenceObjectSavable>("Savable", s => s.sequenceObjects = new[] { seq });
            Construction2_StairSequence stairs = Add<Construction2_StairSequence>("Stairs", s => s.animator = s.gameObject.AddComponent<Animator>());
            Load load = Add<Load>("Load", l =>
            {
                l.activatePowerOn.Add(on);
                l.deactivatePowerOn.Add(off);
                l.objects.Add(seq);
                l.entityPowerOn.Add(savable);
                l.entityPowerOff.Add(savable);
                l.sequenceLoad = stairs;
            });
            // A new GameObject starts active, so on is switched off first to show PowerLoad
            // turning it on.
            on.SetActive(false);
            // Powering the load activates the on list, deactivates the off list, plays the
            // sequence, completes the savable and runs the stair sequence.
            load.PowerLoad();
            Assert.True(on.activeSelf);
            Assert.False(off.activeSelf);
            Assert.True(seq.IsPlaying());
            Assert.True(savable.Completed);
            Assert.True(stairs.hasRan);
            load.PowerOffLoad();
            Assert.False(load.isPowerOn);
            Assert.False(savable.Completed);

            // inverted: power on switches the other way round
            load.invertResults = true;
            // With invertResults set, power on does the opposite: on is hidden, off is shown and
            // the savable stays incomplete until power off completes it.
            load.PowerLoad();
            Assert.False(on.activeSelf);
            Assert.True(off.activeSelf);
            Assert.False(savable.Completed);
            load.PowerOffLoad();
            Assert.True(savable.Completed);

            // once: a load that has powered does not power again
            load.once = true;
            on.SetActive(true);
            // on is reset to active first. The load is still inverted, so a power-on that ran
            // would hide it. It stays active and isPowerOn stays false, so the once load did
            // nothing.
            load.PowerLoad();
            Assert.True(on.activeSelf);
            Assert.False(load.isPowerOn);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AConductorSwitchTogglesWithEInItsTriggerAndPowersItsLoad()
        {
            Boot.Fresh();
            ConductorSwitch sw = null;
            Add<PowerSystem>("PowerSystem", p =>
            {
                Conductor generator = Add<Conductor>("Generator", g => g.isPowerSource = true, p.transform);
                sw = Add<ConductorSwitch>("Switch", s =>
                {
                    s.powerIn = generator;
                    s.load = s.gameObject.AddComponent<Load>();
                    s.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                }, p.transform);
            });
            GameObject fpc = new GameObject("FPC", typeof(SphereCollider), typeof(Rigidbody));
            fpc.tag = "FPC";
            fpc.transform.position = Vector3.one * 100;
            Host.Frames(2);
            Boot.Run("press E");
            Assert.False(sw.switchOn);

            fpc.transform.position = sw.transform.position;
            // One step inside the trigger lets the switch register the player before E toggles it
            // on, powering the switch and its load. A second E turns both off.
            Host.Frame();
            Boot.Run("press E");
            Assert.True(sw.switchOn);
            Assert.True(sw.hasPower);
            Assert.True(sw.load.isPowerOn);
            Boot.Run("press E");
            Assert.False(sw.switchOn);
            Assert.False(sw.load.isPowerOn);
            Assert.Empty(Host.Exceptions);
        }

        // Slots 0-5 hold modules 0-5 in the user save; the Gameboy over the level's portals and pieces.
        static Gameboy BootGameboy(string slots = "654321")
        {
            // The user save's slot line "S\r\n0\r\n" is replaced by one holding the slots string
            // before the game starts from that save.
            Boot.Start(Boot.UserSave("Power_Gameboy", Player_SkinType.PlayerSkin_Male).Replace("S\r\n0\r\n", "S\r\n" + slots + "\r\n"));
            LevelImproved level = LevelImproved.current;
            Gameboy gameboy = Add<Gameboy>("Gameboy", g =>
            {
                g.level = level;
                g.areaNumber = 6;
                g.signGroupData = LevelImproved.currentSignGroup.signGroupData;
                // A progress display of x scale 4 is full width, and the Gameboy scales it by the
                // share of portals filled.
                g.progressDisplay = new GameObject("Progress").transform;
                g.progressDisplay.localScale = new Vector3(4, 1, 1);
                g.mainPortalName = Find<GameboyPortal>().info.guid;
                g.portalNames = All<ComponentPortal>().Select(p => p.info.guid).ToList();
                // Pieces are ordered by index, so each entry's position in componentNames equals
                // that piece's index.
                g.componentNames = All<ComponentPiece>().OrderBy(p => p.index).Select(p => p.info.guid).ToList();
                // Seven modules and seven slot positions, one per component portal.
                g.modules = Enumerable.Range(0, 7).Select(i => new GameObject("Module" + i)).ToArray();
                g.modulePositions = Enumerable.Range(0, 7).Select(i => new GameObject("Slot" + i).transform).ToArray();
            });
            Host.Frames(2);
            return gameboy;
        }

        [Fact]
        public void APiecePluggedIntoTheLastPortalFillsTheGameboyAndOpensItsPortalWhichSeatsThePlayer()
        {
            Gameboy gameboy = BootGameboy();
            ComponentPortal[] portals = All<ComponentPortal>();
            ComponentPiece piece = gameboy.components[6];
            Assert.Equal(6, gameboy.portals.Count(p => p.component));
            Assert.True(gameboy.modules[5].activeSelf);
            Assert.False(gameboy.modules[6].activeSelf);
            Assert.False(gameboy.mainPortal.portal.activeSelf);
            // With six of seven portals filled, the scale is 4 × 6 / 7 ≈ 3.429.
            Assert.Equal(4f * 6f / 7f, gameboy.progressDisplay.localScale.x, 3);

            Walk(1, () => piece.inReach);
            Press("Interact");
            Assert.Same(piece, Hands.GetHeldProp());
            Walk(1, () => portals[6].inReach && Pos.x > portals[6].transform.position.x + 0.5f);
            Press("Interact");
            Assert.Same(piece, portals[6].component);
            Assert.True(piece.isConnected);
            Assert.False(piece.spriteRenderer.enabled);
            Assert.Null(Hands.GetHeldProp());
            // Plugging piece 6 writes 6 to slot 6, shows module 6, fills the display to 4, opens
            // the main portal and completes the Gameboy.
            Assert.Equal(6, ContentManager.GetSlotValue(6));
            Assert.True(gameboy.modules[6].activeSelf);
            Assert.Equal(4f, gameboy.progressDisplay.localScale.x, 3);
            Assert.True(gameboy.mainPortal.portal.activeSelf);
            Assert.True(gameboy.Completed);

            // and back out: the piece in the hands, the slot empty, the portal shut
            Press("Interact");
            Assert.Null(portals[6].component);
            Assert.Same(piece, Hands.GetHeldProp());
            // Taking the piece out sets slot 6 to -1 and reverses every effect. Pressing again
            // plugs the piece back and reopens the main portal.
            Assert.Equal(-1, ContentManager.GetSlotValue(6));
            Assert.False(gameboy.modules[6].activeSelf);
            Assert.False(gameboy.mainPortal.portal.activeSelf);
            Assert.False(gameboy.Completed);
            Press("Interact");
            Assert.True(gameboy.mainPortal.portal.activeSelf);

            Walk(1, () => Pos.x > gameboy.mainPortal.transform.position.x + 0.5f);
            Press("Interact");
            Assert.True(gameboy.mainPortal.inUse);
            // Using the open main portal seats the player at the portal's playerPoint x.
            Assert.Equal(gameboy.mainPortal.playerPoint.position.x, Pos.x, 3);
            Assert.True(AlriVex.Gameboy.MainPortalInUse());
            Assert.Empty(Host.Exceptions);
        }

        // A saved slot that names no piece (-2) stays empty; unloading the level takes its inactive conductors out of the system.
        [Fact]
        public void ASlotNamingNoPieceStaysEmptyAndAnUnloadedLevelLeavesThePowerSystem()
        {
            Gameboy gameboy = BootGameboy("-1");
            Assert.Equal(-2, ContentManager.GetSlotValue(0));
            Assert.Equal(0, gameboy.portals.Count(p => p.component));
            Assert.Empty(Host.Exceptions);

            // The spare conductor is parented under the level and then deactivated.
            Conductor spare = Add<Conductor>("Spare", null, LevelImproved.current.transform);
            spare.gameObject.SetActive(false);
            Cable();
            Host.Frames(2);
            PowerSystem system = Find<PowerSystem>();
            // Two steps after the system is built, the inactive spare is listed. Unloading the
            // level must remove it and clear its powerSystem.
            Assert.Contains(spare, system.conductors);
            LevelImproved.current.Unload();
            Assert.DoesNotContain(spare, system.conductors);
            Assert.Null(spare.powerSystem);
        }

        [Fact]
        public void TheHubShowsProgressFromCompletedLevelsAndPoweredConductors()
        {
            Boot.Start("Power_Wire", Player_SkinType.PlayerSkin_Male);
            SequenceObjectSavable done = Add<SequenceObjectSavable>("Done"), open = Add<SequenceObjectSavable>("Open");
            // done counts as completed from the save, while open stays incomplete.
            done.SetCompleted(true, false);
            done.completedFromSave = true;
            Conductor generator = null, powered = null;
            Add<PowerSystem>("PowerSystem", p =>
            {
                generator = Add<Conductor>("Generator", g => g.isPowerSource = true, p.transform);
                powered = Add<Conductor>("Powered", null, p.transform);
            });
            GameObject[] notes = { new GameObject("Note0"), new GameObject("Note1"), new GameObject("PowerNote") };
            Hub hub = Add<Hub>("Hub", h =>
            {
                h.level = LevelImproved.current;
                h.levels.AddRange(new IEntitySimple[] { done, open });
                h.collectedGUIDs.AddRange(new[] { "gone0", "gone1" });
                h.stickyNotes_CollectedGUIDs.AddRange(new[] { notes[0], notes[1] });
                h.powered.Add(powered);
                h.stickyNotes_Powered.Add(notes[2]);
                for (int i = 0; i < 4; i++) h.progressionObjects.Add(new GameObject("Progress" + i));
                for (int i = 1; i < 4; i++) h.progressionObjects[i].SetActive(false);
                // A 1-unit trigger, so the camera object placed at the hub's position falls inside
                // it.
                Trigger(h).size = Vector3.one;
            });
            Host.Frames(2);
            powered.Connect(generator);
            Host.Frame();
            // With powered connected, only progression object 2 and notes 0 and 2 are shown.
            Assert.Equal(new[] { false, false, true, false }, hub.progressionObjects.Select(o => o.activeSelf));
            Assert.Equal(new[] { true, false, true }, notes.Select(o => o.activeSelf));

            // unpowered, the camera entering the hub shows one step less
            powered.Disconnect(generator);
            Host.Frame();
            // A collider with a Rigidbody tagged "MainCamera" enters the trigger. The hub then
            // shows only progression object 1 and hides the power note, one step below the powered
            // case.
            GameObject eye = new GameObject("Eye", typeof(SphereCollider), typeof(Rigidbody));
            eye.tag = "MainCamera";
            eye.transform.position = hub.transform.position;
            Host.Frames(2);
            Assert.Equal(new[] { false, true, false, false }, hub.progressionObjects.Select(o => o.activeSelf));
            Assert.False(notes[2].activeSelf);
            Assert.Empty(Host.Exceptions);
        }
    }
}

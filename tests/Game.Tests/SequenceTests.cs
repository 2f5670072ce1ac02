/*
 * Builds SequenceObjects in a loaded scene, drives them with Play, StepSim or SetSim, steps Host
 * frames and checks position, rotation, current label, the playing flag and PlayCount. Seq places
 * each one 5 units along x, with a Down label at the first key and an Up label at the end, so the
 * assertions read those labels and offsets. The last test instead builds a lobby scene whose
 * level, generic and sequence savables are listed in a ContentBounds. It then loads Master and
 * checks what each savable restored from the save and what it writes back.
 */
using System.IO;
using AlriVex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // SequenceObject keyframes, labels and modes; the savables' completion bits through the area data.
    public class SequenceTests
    {
        // Two keys: `move` apart and a quarter turn about y.
        static SequenceObject Seq(SequenceObject.PlayMode mode, Vector3 move, bool applyMovement = false)
        {
            // Local x starts at 5, so the x positions below are 5 plus the progress times `move`.
            return WorldTests.Add<SequenceObject>("Sequence", s =>
            {
                s.transform.localPosition = new Vector3(5, 0, 0);
                s.mode = mode;
                s.applyMovement = applyMovement;
                s.startLabel = "Down";
                s.endLabel = "Up";
                s.points.AddRange(new[] { Vector3.zero, move });
                s.rots.AddRange(new[] { Quaternion.identity, Quaternion.Euler(0, 90, 0) });
            });
        }

        static void Boot()
        {
            Game.Tests.Boot.Start("World_Sign", Player_SkinType.PlayerSkin_Male);
        }

        [Fact]
        public void SequencePlaysOnceAlongItsKeysAndCurve()
        {
            Boot();
            SequenceObject s = Seq(SequenceObject.PlayMode.once, new Vector3(2, 0, 0));
            s.Play(true);
            Host.Frames(30);
            // After 30 frames the object is halfway: x is 5 plus half of 2 and the yaw is half of
            // 90. Between keys no label is current, so the label is empty.
            Assert.Equal(6f, s.transform.localPosition.x, 3);
            Assert.Equal(45f, s.transform.localEulerAngles.y, 2);
            Assert.Equal(string.Empty, s.currentLabel);
            // 70 frames in all is past the end, so it rests on the last key: 5 plus 2 and a full
            // quarter turn.
            Host.Frames(40);
            Assert.False(s.isPlaying);
            Assert.Equal(7f, s.transform.localPosition.x, 4);
            Assert.Equal(90f, s.transform.localEulerAngles.y, 2);
            Assert.Equal("Up", s.currentLabel);
            Assert.Equal(1, s.PlayCount);

            // once is once: playing again does not move it
            s.Play(true);
            Host.Frames(10);
            Assert.False(s.isPlaying);
            Assert.Equal(7f, s.transform.localPosition.x, 4);
        }

        [Fact]
        public void ModesDecideWhatHappensAtTheEnds()
        {
            Boot();
            SequenceObject loop = Seq(SequenceObject.PlayMode.loop, Vector3.up);
            SequenceObject carried = Seq(SequenceObject.PlayMode.loop, Vector3.up, true);
            SequenceObject pingpong = Seq(SequenceObject.PlayMode.pingpong, Vector3.up);
            SequenceObject replay = Seq(SequenceObject.PlayMode.@default, Vector3.up);
            SequenceObject finishing = Seq(SequenceObject.PlayMode.@default, Vector3.up);
            finishing.alwaysComplete = true;
            // All five start on the same frame; finishing is told to stop after 10 frames, and 80
            // more make 90 frames, about one and a half runs.
            foreach (SequenceObject s in new[] { loop, carried, pingpong, replay, finishing }) s.Play(true);
            Host.Frames(10);
            finishing.Play(false);
            Host.Frames(80);

            // loop wraps and keeps playing; with applyMovement each lap starts where the last one ended
            Assert.True(loop.isPlaying);
            Assert.Equal(1, loop.PlayCount);
            // loop has wrapped and is halfway through its second lap, yet PlayCount stays 1: a
            // wrap does not count as a play.
            Assert.InRange(loop.transform.localPosition.y, 0.4f, 0.6f);
            // carried keeps the 1 unit gained in its first lap and adds half of the second, giving
            // 1.5.
            Assert.InRange(carried.transform.localPosition.y, 1.4f, 1.6f);

            // pingpong stops at the end and the next play runs back
            Assert.False(pingpong.isPlaying);
            Assert.Equal("Up", pingpong.currentLabel);
            // Played again, pingpong runs from Up back to Down, and PlayCount counts the second
            // play.
            pingpong.Play(true);
            Host.Frames(70);
            Assert.Equal("Down", pingpong.currentLabel);
            Assert.Equal(0f, pingpong.transform.localPosition.y, 4);
            Assert.Equal(2, pingpong.PlayCount);

            // default stops at the end and starts over from the beginning when played again
            Assert.False(replay.isPlaying);
            replay.Play(true);
            Host.Frames(30);
            // Back at the start, 30 frames put replay halfway at 0.5, instead of continuing on
            // from the end.
            Assert.InRange(replay.transform.localPosition.y, 0.4f, 0.6f);

            // alwaysComplete finishes the run even though it was told to stop
            Assert.Equal("Up", finishing.currentLabel);
            Assert.False(finishing.isPlaying);
        }

        [Fact]
        public void StepSimAndSetSimReachTheirLabels()
        {
            Boot();
            SequenceObject door = Seq(SequenceObject.PlayMode.@default, Vector3.up);
            Assert.Equal("Down", door.currentLabel);
            // StepSim returns true at once when the object already sits at the label.
            Assert.True(door.StepSim("Down"));

            int frames = 0;
            // Each call moves the object one step toward the label and returns true when it
            // arrives, so the frames counted are the length of one run.
            while (!door.StepSim("Up"))
            {
                Host.Frame();
                frames++;
            }
            Assert.InRange(frames, 58, 62);
            Assert.Equal(1f, door.transform.localPosition.y, 4);

            // From Up, the first call toward Down only steps and returns false, leaving y just
            // under 1.
            Assert.False(door.StepSim("Down"));
            Assert.InRange(door.transform.localPosition.y, 0.9f, 1f);
            while (!door.StepSim("Down")) Host.Frame();
            Assert.Equal(0f, door.transform.localPosition.y, 4);

            // after stepping back, SetSim still goes where it is asked, to a label or to any time of the duration
            door.SetSim("Up");
            Assert.Equal("Up", door.currentLabel);
            Assert.Equal(1f, door.transform.localPosition.y, 4);
            door.duration = 4;
            // A number is a time within the duration: 2 of 4 is the middle, so y is 0.5.
            door.SetSim(2f);
            Assert.Equal(0.5f, door.transform.localPosition.y, 4);

            // SetSim jumps straight to a label
            SequenceObject gate = Seq(SequenceObject.PlayMode.@default, Vector3.up);
            gate.SetSim("Up");
            Assert.Equal("Up", gate.currentLabel);
            Assert.Equal(1f, gate.transform.localPosition.y, 4);
            gate.SetSim("Down");
            Assert.Equal(0f, gate.transform.localPosition.y, 4);

            string warning = null;
            System.Action<LogType, string> log = Host.Log;
            // The warning is caught by swapping Host.Log, which is put back before the assert so a
            // failure leaves logging as it was.
            Host.Log = (type, message) => { if (type == LogType.Warning) warning = message; };
            gate.SetSim("Ajar");
            Host.Log = log;
            Assert.Equal("Sequence State: couldn't find label Ajar", warning);

            // a removed key takes its own curve with it
            SequenceObject path = WorldTests.Add<SequenceObject>("Path", s =>
            {
                // With useGlobalCurve off, each key uses its own curve: key 0's curve is flat at
                // 0, and keys 1 and 2 use the global curve.
                s.useGlobalCurve = false;
                s.points.AddRange(new[] { Vector3.zero, Vector3.up, Vector3.up * 2 });
                s.rots.AddRange(new[] { Quaternion.identity, Quaternion.identity, Quaternion.identity });
                s.curves.AddRange(new[] { new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)), s.globalCurve, s.globalCurve });
            });
            // Removing key 0 leaves the keys at 1 and 2 with the global curve between them, so the
            // middle time gives 1.5; had the flat curve moved onto the remaining segment, y would
            // stay at 1.
            path.RemoveKey(0);
            path.SetSim(0.5f);
            Assert.Equal(1.5f, path.transform.localPosition.y, 4);
        }

        // The area data's bits restore each savable's completion at load; a change is saved back.
        [Fact]
        public void SavablesRestoreAndSaveTheirBitsThroughTheAreaData()
        {
            WorldTests.Fresh("World_Sign", 5);
            LevelSavable level = null;
            GenericSavable generic = null;
            SequenceObjectSavable crane = null;
            Host.RegisterScene("lobby", () =>
            {
                LevelImproved world = new GameObject("World_Sign").AddComponent<LevelImproved>();
                world.filename = "World_Sign";
                level = world.gameObject.AddComponent<LevelSavable>();
                level.level = world;
                world.savable = level;
                generic = WorldTests.Add<GenericSavable>("Generic", g =>
                {
                    BoxCollider box = g.gameObject.AddComponent<BoxCollider>();
                    box.isTrigger = true;
                    // Placed far from the camera so it is not completed while the scene loads.
                    g.transform.position = Vector3.right * 1000;
                });
                crane = WorldTests.Add<SequenceObjectSavable>("Crane", c => c.sequenceObjects = new[] { WorldTests.Seq("Position1", "Position2", Vector3.up) });
                ContentBounds bounds = new GameObject("Bounds").AddComponent<ContentBounds>();
                // The bounds list the three savables as their entities.
                bounds.entities.AddRange(new[] { level.gameObject, generic.gameObject, crane.gameObject });
            });
            SceneManager.LoadScene("Master");
            // Enough frames for Master to load the lobby and for the savables to read their bits
            // from the area data.
            Host.Frames(120);
            // The level was saved as completed and the generic savable was not; the crane restores
            // to its end label, Position2.
            Assert.True(level.Completed && level.CompletedFromSave);
            Assert.False(generic.Completed || generic.CompletedFromSave);
            Assert.True(crane.Completed);
            Assert.Equal("Position2", crane.sequenceObjects[0].currentLabel);

            // the camera reaching the generic savable completes it and autosaves
            generic.transform.position = CameraFollow.instance.transform.position;
            Host.Frames(2);
            Assert.True(generic.Completed);
            Assert.Contains("D\r\n7\r\n", File.ReadAllText(Path.Combine(Game.Tests.Boot.User, "ThePedestrian.save")));

            // complete by animation: the first sequence past its half
            crane.completeByAnimation = true;
            crane.sequenceObjects[0].SetSim("Position1");
            Assert.False(crane.Completed);
            Assert.Empty(Host.Exceptions);
        }
    }
}

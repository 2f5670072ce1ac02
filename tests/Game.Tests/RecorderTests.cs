/*
 * Tests drive the game through Host, which steps frames and sets actions, keys, the mouse and GUI
 * clicks, and check that recorded input plays back to the same result. The first two tests use
 * InputRecorderNEW, whose bool inputs come from the custom controller set up in StartRecorderNEW.
 * In them the tests press J to start a recording, K to stop it, Return with LeftCommand to save
 * it, Return with LeftShift to load it and L to play it. The third test uses InputRecorder through
 * its Record, Stop and Play buttons, with an InputTester that moves by what that recorder plays.
 */
using System.Collections.Generic;
using System.IO;
using AlriVex;
using Example;
using InputRecord;
using UnityEngine;
using Xunit;
using static Game.Tests.EditorTests;

namespace Game.Tests
{
    public class RecorderTests
    {
        /// <summary>
        /// Raises the action, steps the frames and lowers it afterwards, so the action reads as
        /// held for exactly `frames` frames and the release takes effect on whatever frame the
        /// caller steps next.
        /// </summary>
        static void Hold(string action, int frames)
        {
            Host.SetAction(action, 1f);
            Host.Frames(frames);
            Host.SetAction(action, 0f);
        }

        // The custom controller's buttons drive the actions of the recorder's bool inputs, in their order (Rewired editor data).
        static InputRecorderNEW StartRecorderNEW()
        {
            Boot.Fresh();
            Rewired.ReInput.customControllerButtons[0] = new[] { "Jump", "-Move Horizontal", "Move Horizontal", "Cursor Click", "Move Vertical", "-Move Vertical", "PuzzleMode", "Interact" };
            Boot.Start("U_Flat", Player_SkinType.PlayerSkin_Male);
            // The extra frame lets the component's Unity start-up run before the caller presses
            // its first key.
            InputRecorderNEW recorder = new GameObject("InputRecorder").AddComponent<InputRecorderNEW>();
            Host.Frame();
            return recorder;
        }

        [Fact]
        public void InputRecorderNEWRecordsSavesLoadsAndPlaysThePlayersRunBack()
        {
            InputRecorderNEW recorder = StartRecorderNEW();
            float start = PlayerMotorBest.GetPosition3().x;
            Press(KeyCode.J);
            Host.Frames(5);
            Hold("Move Horizontal", 20);
            Host.Frames(10);
            Press(KeyCode.K);
            // Measured right after K, so this is the distance covered while recording and nothing
            // after.
            float recorded = PlayerMotorBest.GetPosition3().x - start;
            Press(KeyCode.Return, KeyCode.LeftCommand);
            string file = Path.Combine(Application.dataPath, "InputRecording.json");
            // The save must have written a bool entry named MHR, so the later playback cannot pass
            // on an empty recording.
            Assert.Contains("\"n\":\"MHR\"", File.ReadAllText(file));

            // Dropping the in-memory recording, and deleting the file straight after the load,
            // means the playback below can only use what that load read from disk.
            recorder.recording = null;
            Press(KeyCode.Return, KeyCode.LeftShift);
            File.Delete(file);
            // A new player, so the replay is measured from its own start position.
            GameManager.SpawnPlayer();
            start = PlayerMotorBest.GetPosition3().x;
            Press(KeyCode.L);
            Host.Frames(40);
            Assert.Empty(Host.Exceptions);
            // Without this guard, a run that never moved would pass the equality below with two
            // zeros.
            Assert.True(recorded > 1.5f);
            // The 0.1 tolerance lets the replayed distance differ slightly from the recorded one.
            Assert.Equal(recorded, PlayerMotorBest.GetPosition3().x - start, 0.1);
        }

        // At 64 frames a second the frame times are exact in float, so the recorder's time comparisons are too.
        [Fact]
        public void InputRecorderNEWStampsStepsAndTimeAndPlaysEachActionBackAsLongAndAsLateAsRecorded()
        {
            Boot.Fresh();
            float frameTime = Host.FrameTime;
            // The old frame time is put back in finally, so a failing assert does not change the
            // frame rate of later tests.
            Host.FrameTime = 1f / 64f;
            try
            {
                InputRecorderNEW recorder = StartRecorderNEW();
                Press(KeyCode.J);
                Host.Frames(9);
                Hold("Interact", 3);
                Host.Frames(5);
                Press(KeyCode.K);
                List<InputRecorderNEW.Recording.BoolData> recorded = recorder.recording.bufferBool;
                // Exactly two entries, the press and the release, both named I; nothing is
                // recorded while the action sits idle.
                Assert.Equal(new[] { "I:True", "I:False" }, recorded.ConvertAll(b => b.n + ":" + b.d));
                // 11 and 14 frames after J; the steps are the recorder's own, 100 a second.
                Assert.Equal(new[] { 11f / 64f, 14f / 64f }, recorded.ConvertAll(b => b.t));
                // f counts the recorder's steps at 100 a second: 11/64 s is about 17.2 steps, so
                // 17 or 18 depending on where the steps fall, and the 3/64 s hold is about 4.7
                // steps, so 4 or 5 apart.
                Assert.InRange(recorded[0].f, 17, 18);
                Assert.InRange(recorded[1].f - recorded[0].f, 4, 5);

                // Played through the controller from the next frame's input update on.
                Host.SetKey(KeyCode.L, true);
                List<int> held = new List<int>();
                for (int frame = 0; frame < 20; frame++)
                {
                    Host.Frame();
                    Host.SetKey(KeyCode.L, false);
                    if (InputManager.GetButton("Interact")) held.Add(frame);
                }
                // Three frames for the three recorded, one index past the 11-frame offset, since
                // playback starts on the next input update and the loop index starts at 0.
                Assert.Equal(new[] { 12, 13, 14 }, held);
                // This is the same list object the recorder holds; playback removes entries as it
                // plays them, so it is empty once the press and release have been used.
                Assert.Empty(recorded);
            }
            finally
            {
                Host.FrameTime = frameTime;
            }
        }

        // InputTester moves and turns by the recorder's axes and mouse each recorder step; the recorder plays keys and mouse back into them.
        [Fact]
        public void InputRecorderPlaysKeysAndMouseBackSoTheTesterMovesTheSameWay()
        {
            Boot.Fresh();
            Scenes.Register(Boot.Data, Boot.User);
            InputRecorder recorder = new GameObject("InputRecorder").AddComponent<InputRecorder>();
            InputTester tester = new GameObject("InputTester", typeof(CapsuleCollider)).AddComponent<InputTester>();
            // The tester reads its input from this recorder, so the recorder's playback is what
            // moves it.
            tester.inputRecorder = recorder;
            tester.isActive = true;
            tester.moveSpeed = 5f;
            tester.head = new GameObject("Head").transform;
            tester.head.SetParent(tester.transform, false);
            tester.cam = new GameObject("Camera").AddComponent<Camera>();
            tester.verticalAngleClampMin = -80f;
            tester.verticalAngleClampMax = 80f;
            // Lets both components start before the Record click.
            Host.Frame();

            Host.Click("Record");
            Host.Frame();
            // over ten thousand key events first, on keys the tester doesn't read
            KeyCode[] keys = System.Array.FindAll((KeyCode[])System.Enum.GetValues(typeof(KeyCode)), k => k > KeyCode.Space && k != KeyCode.A && k != KeyCode.D && k != KeyCode.S && k != KeyCode.W);
            for (int n = 0; n < 170; n++)
            {
                // Alternating on even and odd n makes every listed key change state on every
                // frame, so each frame adds one event per key before the movement that is checked.
                foreach (KeyCode k in keys) Host.SetKey(k, n % 2 == 0);
                Host.Frame();
            }
            Host.SetKey(KeyCode.D, true);
            // Twenty mouse steps of 5 along x while D is held, ending at 100.
            for (int x = 5; x <= 100; x += 5)
            {
                Host.SetMouse(new Vector3(x, 0, 0));
                Host.Frame();
            }
            Host.SetKey(KeyCode.W, true);
            Host.Frames(7);
            Host.SetKey(KeyCode.D, false);
            Host.Frames(13);
            Host.SetKey(KeyCode.W, false);
            Host.Frames(30);
            Host.Click("Stop");
            Host.Frame();
            Vector3 recorded = tester.transform.position;
            float turned = tester.angle.y;
            // The live mouse goes back to zero, so the position left at 100 cannot account for the
            // turn seen in the replay.
            Host.SetMouse(Vector3.zero);
            Host.Frame();
            Host.Click("Play");
            Host.Frame();
            // Reset after the Play frame, so the replay's movement and turn are measured from the
            // origin and a zero angle.
            tester.transform.position = Vector3.zero;
            tester.angle = Vector3.zero;
            Host.Frames(250);
            Assert.Empty(Host.Exceptions);
            // Both axes must have moved, so the equalities below cannot pass on a tester that
            // stayed still.
            Assert.True(recorded.x > 1f && recorded.z > 1f);
            Assert.Equal(10f, turned, 0.001);
            Assert.Equal(turned, tester.angle.y, 0.001);
            Assert.Equal(recorded.x, tester.transform.position.x, 0.001);
            Assert.Equal(recorded.z, tester.transform.position.z, 0.001);

            // a playback stopped while D is held leaves nothing held for the next one
            Host.Click("Stop");
            Host.Frame();
            Host.Click("Play");
            // 191 frames into the replay, D is still held by the playback when Stop is clicked, as
            // the next assert confirms.
            Host.Frames(191);
            Host.Click("Stop");
            Host.Frame();
            Assert.Contains(KeyCode.D, recorder.pressed);
            Host.Click("Play");
            Host.Frame();
            tester.transform.position = Vector3.zero;
            tester.angle = Vector3.zero;
            Host.Frames(250);
            Assert.Equal(recorded.x, tester.transform.position.x, 0.001);
            // The new playback must start with D released: x matches the full run, and D is no
            // longer in the pressed set afterwards.
            Assert.DoesNotContain(KeyCode.D, recorder.pressed);
        }
    }
}

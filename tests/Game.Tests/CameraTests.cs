/*
 * Checks the camera side of a running game: CameraFollow after Boot.Start, and the focus, follow,
 * camera and shake volumes placed into that level. It also covers the Cursor3D modes and
 * ScreenUtility on a bare engine. Volume builds each volume as a scene object would be built, with
 * its fields set while it is inactive, so each component starts with its settings. Near compares
 * vectors by distance within a margin.
 */
using System;
using System.Collections.Generic;
using AlriVex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // CameraFollow from the start, and the camera volumes, Cursor3D and ScreenUtility in the start's scene.
    public class CameraTests
    {
        /// <summary>
        /// The point CameraFollow is heading to, read fresh on every use.
        /// </summary>
        static Vector3 Target { get { return CameraFollow.GetTargetPosition(); } }

        static void Near(Vector3 expected, Vector3 actual, float margin = 0.001f)
        {
            // Compares by distance rather than axis by axis, and puts both vectors in the failure
            // message.
            Assert.True((expected - actual).magnitude < margin, expected + " != " + actual);
        }

        // A scene object as Unity makes it: inspector fields set before Awake, with a trigger the camera enters.
        static T Volume<T>(Vector3 position, Action<T> set = null) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = position;
            // A FocusObject gets a sphere trigger, whose radius its test sets; every other volume
            // gets a box trigger.
            Collider trigger = typeof(T) == typeof(FocusObject) ? (Collider)go.AddComponent<SphereCollider>() : go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            T c = go.AddComponent<T>();
            // Runs while the object is inactive, so Awake sees the values set here.
            if (set != null) set(c);
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void CameraFollowFollowsThePlayerShakesAndAnswersTheConsole()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            CameraFollow follow = CameraFollow.instance;
            Assert.True(follow.active);
            Assert.Equal(0.8f, follow.smooth);
            Vector3 player = PlayerMotorBest.GetPosition3(), target = Target;
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 30");
            Boot.Run("release Move Horizontal");
            Boot.Run("run 300");
            float walked = PlayerMotorBest.GetPosition3().x - player.x;
            Assert.True(walked > 2f);
            // The target is expected to move by 5 percent of the distance walked, times the
            // current sign group's scale. Walking 4 units with scale 1 moves it 0.2.
            Near(target + Vector3.right * walked * 0.05f * LevelImproved.currentSignGroup.signGroupData.scale, Target);
            // After 300 frames without input, the camera is expected within 0.01 of its target.
            Near(Target, CameraFollow.GetPosition(), 0.01f);

            target = Target;
            // Shaking moves the target away; once shaking stops, 120 frames bring it back within
            // 0.001 of where it was.
            CameraFollow.SetShake(2f, 0.1f);
            CameraFollow.Shake(true);
            Boot.Run("run 10");
            Assert.True((Target - target).magnitude > 0.001f);
            CameraFollow.Shake(false);
            Boot.Run("run 120");
            Near(target, Target);

            // Puzzle mode is expected to lower smooth to 0.3 and stop rotating with movement;
            // playing restores 0.8.
            GameManager.SetGameState(GameState.puzzleMode);
            Assert.Equal(0.3f, follow.smooth);
            Assert.False(follow.rotateWithMovement);
            GameManager.SetGameState(GameState.playing);
            Assert.Equal(0.8f, follow.smooth);

            Boot.Run("Camera_SetOffset 1 2 -3");
            // The offset comes back in Unity's one-decimal Vector3 text format.
            Assert.Equal("(1.0, 2.0, -3.0)", Boot.Run("Camera_DisplayOffset"));
            Boot.Run("PostProcess_Enable False");
            Assert.False(follow.postProcessLayer.enabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FocusFollowAndCameraVolumesAndCameraShakeMoveTheCameraAsWritten()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            // A focus one unit right of the target, with a trigger radius of 3 so the target is
            // inside it. With an angle of 10, the test expects the target rotation's y to be 5.
            FocusObject focus = Volume<FocusObject>(Target + Vector3.right, f => { f.radius = 2f; f.angle = 10f; f.GetComponent<SphereCollider>().radius = 3f; });
            Boot.Run("run 5");
            Assert.True(focus.inReach);
            Assert.Equal(5f, CameraFollow.GetTargetRotation().y, 2);
            focus.gameObject.SetActive(false);
            // Deactivated before Destroy, because Destroy only takes effect at the end of the
            // frame.
            UnityEngine.Object.Destroy(focus.gameObject);
            Boot.Run("run 5");

            FollowObject follow = Volume<FollowObject>(Target, f => { f.isGlobal = true; f.posX = f.posY = true; });
            Vector3 target = Target;
            // Moving the global follow object by (1, 2, 3) is expected to move the target by (1,
            // 2, 0), since only x and y are followed.
            follow.transform.position += new Vector3(1f, 2f, 3f);
            Boot.Run("run 2");
            Near(target + new Vector3(1f, 2f, 0f), Target);
            // Switched off so the follow object stops driving the target in the steps that follow.
            follow.isGlobal = false;

            Vector3 quad = PlayerMotorBest.GetPosition_Quad();
            // A camera volume one unit left of the player's quad, so walking right enters it. It
            // moves the target 0.05 along z.
            CameraVolume volume = Volume<CameraVolume>(quad - Vector3.right, v => { v.moveAxis = Vector3.forward; v.moveDistance = 0.05f; v.trackDistance = 0.1f; });
            target = Target;
            Boot.Run("hold Move Horizontal 1");
            Boot.Run("run 60");
            Boot.Run("release Move Horizontal");
            // Both the volume's applied movement and the target's z are expected to show the full
            // 0.05.
            Assert.Equal(0.05f, volume.appliedMovement, 4);
            Assert.Equal(target.z + 0.05f, Target.z, 4);

            SequenceObject sequence = Volume<SequenceObject>(Vector3.zero, s => { s.duration = 0.5f; s.points.AddRange(new[] { Vector3.zero, Vector3.up }); s.rots.AddRange(new[] { Quaternion.identity, Quaternion.identity }); });
            // The shake volume watches the sequence: it shakes with its intensity while the
            // sequence plays and stops after it ends.
            CameraShake shake = Volume<CameraShake>(Vector3.zero, s => { s.shakeIntensity = 2f; s.shakeSmoothing = 0.1f; s.sequenceObject = new List<SequenceObject> { sequence }; });
            sequence.Play(true);
            Boot.Run("run 2");
            Assert.True(CameraFollow.instance.shake);
            Assert.Equal(2f, CameraFollow.instance.shakeIntensity);
            Boot.Run("run 60");
            Assert.False(sequence.IsPlaying());
            Assert.False(CameraFollow.instance.shake);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheCursorTakesItsModesAndPutsTheWorldCursorUnderTheMouse()
        {
            Boot.Start("Player_Motor", Player_SkinType.PlayerSkin_Male);
            // the camera a unit in front of the sign, as a sign's camera offset puts it on spawn
            Boot.Run("Camera_SetOffset 0 0 1");
            // Placed at the level's spawn camera position, with one frame run before the cursor is
            // read.
            CameraFollow.SetPosition(LevelImproved.current.GetCameraPosition_Spawn, false);
            Boot.Run("run 1");
            Cursor3D cursor = Cursor3D.instance;
            Assert.Equal(Cursor3D.CursorMode.hidden, cursor.mode);
            Assert.False(cursor.cursorMesh.enabled);

            cursor.SetMode(Cursor3D.CursorMode.cursor);
            Assert.True(cursor.cursorMesh.enabled);
            cursor.CenterCursorPosition();
            // The mouse starts at the screen centre and then moves to (1160, 640). The screen
            // cursor is expected to follow exactly, and the world cursor to project back onto the
            // same pixel at the level's depth.
            Boot.Run("mouse 960 540");
            Boot.Run("run 1");
            Boot.Run("mouse 1160 640");
            Boot.Run("run 1");
            Vector2 screen = cursor.GetCursorPositionScreen(false);
            Assert.Equal(new Vector2(1160f, 640f), screen);
            Vector3 world = cursor.worldCursor.position;
            Assert.Equal(LevelImproved.current.LevelDepth, world.z, 3);
            Vector3 back = cursor.cam.WorldToScreenPoint(world);
            Assert.Equal(1160f, back.x, 1);
            Assert.Equal(640f, back.y, 1);

            cursor.SetMode(Cursor3D.CursorMode.reticle);
            Boot.Run("run 1");
            Assert.True(cursor.reticleMesh_InnerRing.enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // In reticle mode the cursor is locked and the reticle sits one unit in front of the
            // camera.
            Near(cursor.cam.transform.TransformPoint(Vector3.forward), cursor.reticleTrans.position);
            cursor.SetMode(Cursor3D.CursorMode.OSDefault);
            Assert.True(Cursor.visible);
            Assert.False(cursor.reticleMesh_InnerRing.enabled);
        }

        [Fact]
        public void ScreenUtilityLetterboxesTheCamerasToSixteenByNine()
        {
            Boot.Fresh();
            // At 1920x1200 a 16:9 picture is 1920x1080, so the camera rect keeps width 1, with
            // height 1080 / 1200 = 0.9 and y offset 60 / 1200 = 0.05. GetRect gives the same box
            // in pixels.
            Host.SetScreen(1920, 1200);
            Camera cam = new GameObject("Camera").AddComponent<Camera>();
            ScreenUtility screen = new GameObject("ScreenUtility").AddComponent<ScreenUtility>();
            screen.cameras.Add(cam);
            Host.Frame();
            Assert.Equal(1f, cam.rect.width, 4);
            Assert.Equal(0.9f, cam.rect.height, 4);
            Assert.Equal(0.05f, cam.rect.y, 4);
            Assert.Equal(new Rect(0f, 60f, 1920f, 1080f), ScreenUtility.GetRect(0f, 0f, 1920f, 1200f));

            // At 2560x1080 the bars move to the sides. 16:9 at height 1080 is 1920 wide, so the
            // width is 1920 / 2560 = 0.75 and x is (1 - 0.75) / 2 = 0.125. 70 frames pass before
            // the check.
            Host.SetScreen(2560, 1080);
            Host.Frames(70);
            Assert.Equal(0.75f, cam.rect.width, 4);
            Assert.Equal(0.125f, cam.rect.x, 4);
            Assert.Equal(1f, cam.rect.height, 4);
        }
    }
}

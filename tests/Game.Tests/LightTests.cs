/*
 * Exercises the lighting components under the test host. It covers a manager that switches an
 * area's lights as a target crosses the area's four corners, lights that fade with distance from
 * the camera, ambient colour blended from nearby points, and several render helpers and camera
 * image effects. Each test resets through Boot and builds its GameObjects in code. It then
 * advances simulated frames with Host and asserts on component fields and RenderSettings. The F
 * helpers turn colours and vectors into invariant three-decimal strings, so float results compare
 * as exact text.
 */
using System.Globalization;
using AlriVex;
using UnityEngine;
using UnityStandardAssets.Water;
using Xunit;

namespace Game.Tests
{
    // Light managers and render helpers.
    public class LightTests
    {
        /// <summary>
        /// Invariant culture keeps the decimal separator a dot on every locale, so (1, 0, 0.5, 2)
        /// always becomes "1.000 0.000 0.500 2.000".
        /// </summary>
        static string F(float r, float g, float b, float a) { return string.Format(CultureInfo.InvariantCulture, "{0:0.000} {1:0.000} {2:0.000} {3:0.000}", r, g, b, a); }
        static string F(Color c) { return F(c.r, c.g, c.b, c.a); }
        static string F(Vector4 v) { return F(v.x, v.y, v.z, v.w); }

        /// <summary>
        /// Creates a new transform with no parent at (x, y, 0); the tests use these for area
        /// corners and for the manager's target.
        /// </summary>
        static Transform At(string name, float x, float y)
        {
            Transform t = new GameObject(name).transform;
            t.position = new Vector3(x, y, 0);
            return t;
        }

        [Fact]
        public void TheLightManagerSwitchesAnAreasLightsAsItsTargetEntersAndLeaves()
        {
            Boot.Fresh();
            GameObject go = new GameObject("LightArea");
            // The object stays inactive while its fields are assigned. Unity delays Awake on an
            // inactive object until it is activated, so the component starts with its corners and
            // lights already set.
            go.SetActive(false);
            LightArea area = go.AddComponent<LightArea>();
            // The corners span a 10 by 10 square from (0,0) to (10,10), and the target starts
            // outside it at (20,5).
            area.bottomL = At("BottomL", 0, 0);
            area.topL = At("TopL", 0, 10);
            area.topR = At("TopR", 10, 10);
            area.bottomR = At("BottomR", 10, 0);
            Light lamp = new GameObject("Lamp").AddComponent<Light>();
            area.lights = new[] { lamp };
            go.SetActive(true);
            LightManager manager = new GameObject("LightManager").AddComponent<LightManager>();
            manager.target = At("Target", 20, 5);
            manager.lightAreas = new[] { area };

            // Two frames let both components start. The lamp starts off while the target is
            // outside the square.
            Host.Frames(2);
            Assert.False(lamp.enabled);
            // (5,5) lies inside the square. The lamp is only asserted on after 61 frames, so the
            // switch is not expected at once.
            manager.target.position = new Vector3(5, 5, 0);
            Host.Frames(61);
            Assert.True(lamp.enabled);
            // (5,11) is just above the top edge. The lamp is still on after 30 frames and off by
            // frame 61, so leaving lags by more than 30 frames.
            manager.target.position = new Vector3(5, 11, 0);
            Host.Frames(30);
            Assert.True(lamp.enabled);
            Host.Frames(31);
            Assert.False(lamp.enabled);
        }

        /// <summary>
        /// Builds a light of intensity 2 whose occlusion fades between radius 2 and radius 10. The
        /// invert flag selects the complementary fade.
        /// </summary>
        static LightOcclusion Occlusion(Vector3 position, bool invert)
        {
            GameObject go = new GameObject("Light", typeof(Light));
            go.transform.position = position;
            go.GetComponent<Light>().intensity = 2f;
            LightOcclusion occlusion = go.AddComponent<LightOcclusion>();
            occlusion.innerRadius = 2f;
            occlusion.outerRadius = 10f;
            occlusion.invert = invert;
            return occlusion;
        }

        /// <summary>
        /// The ambient point has full effect within radius 1 and none beyond radius 4, going by the
        /// assertions at distances 0, 2.5 and 5.
        /// </summary>
        static AmbientPoint Point(Vector3 position, Color color)
        {
            AmbientPoint point = new GameObject("AmbientPoint").AddComponent<AmbientPoint>();
            point.transform.position = position;
            point.color = color;
            point.innerRadius = 1f;
            point.radius = 4f;
            return point;
        }

        [Fact]
        public void LightsFadeWithTheCameraAndTheAmbientBlendsThePlayersPoints()
        {
            Boot.Start();
            Vector3 camera = CameraFollow.instance.transform.position;
            // The near and inverted lights sit 5 units in front of the camera, and the far light
            // sits 12 units away, beyond the outer radius of 10.
            Light near = Occlusion(camera + new Vector3(0, 0, 5), false).GetComponent<Light>();
            Light inverted = Occlusion(camera + new Vector3(0, 0, 5), true).GetComponent<Light>();
            Light far = Occlusion(camera + new Vector3(0, 0, 12), false).GetComponent<Light>();
            Vector3 player = PlayerMotorBest.GetPosition3();
            AmbientManager ambient = new GameObject("AmbientManager").AddComponent<AmbientManager>();
            ambient.globalAmbient = Color.blue;
            AmbientPoint red = Point(player, Color.red);
            Host.Frames(2);

            // The expected factors fit a linear fade between the radii. (5 − 2) / (10 − 2) =
            // 0.375, which gives 1 − 0.375 = 0.625 for the normal light and 0.375 for the inverted
            // one, each times intensity 2.
            Assert.Equal(2f * 0.625f, near.intensity, 3);
            Assert.Equal(2f * 0.375f, inverted.intensity, 3);
            Assert.Equal(0f, far.intensity);
            Assert.False(far.enabled);
            Assert.True(near.enabled);
            // With the red point on the player, the ambient is pure red. Its alpha reads 2.
            Assert.Equal("1.000 0.000 0.000 2.000", F(RenderSettings.ambientLight));
            red.transform.position = player + new Vector3(2.5f, 0, 0);
            Host.Frame();
            Assert.Equal("0.250 0.000 0.500 1.250", F(RenderSettings.ambientLight));
            // At 5 units the point is outside its radius of 4, so only the global blue remains.
            red.transform.position = player + new Vector3(5, 0, 0);
            Host.Frame();
            Assert.Equal(F(Color.blue), F(RenderSettings.ambientLight));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void RenderHelpersSetTheirMaterialsAndLayersAndTheImageEffectsDrawNothing()
        {
            Boot.Fresh();
            // The water's wave speed is (5, 10, −5, 0) with scale 1. After 60 frames the offset
            // that the WaterBasic component writes is asserted.
            MeshRenderer water = new GameObject("Water", typeof(MeshRenderer), typeof(WaterBasic)).GetComponent<MeshRenderer>();
            water.sharedMaterial = new Material(Shader.Find("FX/Water (Basic)"));
            water.sharedMaterial.SetVector("WaveSpeed", new Vector4(5, 10, -5, 0));
            water.sharedMaterial.SetFloat("_WaveScale", 1f);
            GameObject sprite = new GameObject("Sprite", typeof(SpriteRenderer));
            // The sprite is deactivated while SortLayer is configured, for the same reason as the
            // light area above. It then reports sorting layer 3.
            sprite.SetActive(false);
            sprite.AddComponent<SortLayer>().rendererTypeInUse = SortLayer.RendererType.sprite;
            sprite.GetComponent<SortLayer>().sortingLayer = 3;
            sprite.SetActive(true);
            CommandBufferBlurRefraction window = new GameObject("Window").AddComponent<CommandBufferBlurRefraction>();
            window.windowMaterial = new Material(Shader.Find("Window"));
            LightMapManager lightmaps = new GameObject("LightMaps").AddComponent<LightMapManager>();
            lightmaps.far1 = new Texture2D(4, 4);

            GameObject cam = new GameObject("Camera", typeof(Camera), typeof(StencilScreenImageEffect), typeof(StencilScreenMarktwo), typeof(CopyToScreenRT));
            // The camera stays inactive until the downscale and clip distance are set, so its
            // effects start with those values.
            cam.SetActive(false);
            cam.AddComponent<PuzzleModePost>().downscale = 2;
            ScreenOptimize optimize = cam.AddComponent<ScreenOptimize>();
            optimize.downscale = 2;
            optimize.clipDistance = 100;
            cam.SetActive(true);
            // A second ScreenOptimize with default fields is expected to make its far-camera
            // render texture as wide as the screen.
            ScreenOptimize plain = new GameObject("Plain", typeof(Camera)).AddComponent<ScreenOptimize>();
            Host.Frames(60);

            Assert.Equal("0.250 0.500 0.750 0.000", F(water.sharedMaterial.GetVector("_WaveOffset")));
            Assert.Equal(3, sprite.GetComponent<SpriteRenderer>().sortingLayerID);
            // The tint is set after the frames have run and read back from the material's
            // _TintColor vector.
            window.SetTint(Color.green);
            window.BlendRange = 0.5f;
            Assert.Equal(F(Color.green), F(window.windowMaterial.GetVector("_TintColor")));
            // After 60 frames, the lightmap manager's far1 texture must be the colour map of
            // lightmap slot 0.
            Assert.Same(lightmaps.far1, LightmapSettings.lightmaps[0].lightmapColor);
            Assert.Equal(105f, cam.GetComponent<Camera>().farClipPlane);
            Assert.Equal(Screen.width, plain.camFar.targetTexture.width);
            // Disabling the camera runs its components' disable handling before the exception
            // check.
            cam.SetActive(false);
            Assert.Empty(Host.Exceptions);
        }
    }
}

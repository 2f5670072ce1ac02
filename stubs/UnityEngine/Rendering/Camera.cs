// Stand-in for UnityEngine (Unity engine): Camera with a real projection and a sprite-rectangle colour render, Light. Not Unity's code.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ImageEffectOpaque : Attribute { }

    public class Camera : Behaviour
    {
        float m_Aspect = float.NaN;

        /// <summary>
        /// This is always null here; in Unity, it is the camera that is rendering during render
        /// callbacks.
        /// </summary>
        public static Camera current { get { return null; } }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }
        public bool clearStencilAfterLightingPass { get; set; } = true;

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect
        {
            get { return float.IsNaN(m_Aspect) ? pixelRect.width / pixelRect.height : m_Aspect; }
            set { m_Aspect = value; }
        }

        // Half extents of the view at depth z in front of the camera.
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            Vector2 half = HalfSize(position.z);
            Vector3 local = new Vector3(((position.x - r.x) / r.width * 2f - 1f) * half.x,
                ((position.y - r.y) / r.height * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(local.z);
            return new Vector3(r.x + (local.x / half.x + 1f) * 0.5f * r.width,
                r.y + (local.y / half.y + 1f) * 0.5f * r.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = nearClipPlane;
            Vector3 origin = ScreenToWorldPoint(position);
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        /// <summary>
        /// This does nothing here; Unity's Render draws the camera's view into its target.
        /// </summary>
        public void Render() { }
        // The only replacement render the game asks for paints each visible sprite in the global `_ObjectColor`: the
        // stand-in fills the sprite's projected rectangle (its size at its transform) in the target texture.
        public void RenderWithShader(Shader shader, string replacementTag)
        {
            RenderTexture target = targetTexture;
            if (target == null) return;
            if (clearFlags != CameraClearFlags.Nothing && clearFlags != CameraClearFlags.Depth)
                for (int i = 0; i < target.pixels.Length; i++) target.pixels[i] = backgroundColor;
            Color color;
            Shader.GlobalColors.TryGetValue("_ObjectColor", out color);
            foreach (SpriteRenderer sprite in Component.AllLive<SpriteRenderer>())
            {
                if (!sprite.enabled || !sprite.gameObject.activeInHierarchy || (cullingMask & 1 << sprite.gameObject.layer) == 0) continue;
                Vector3 a = WorldToScreenPoint(sprite.transform.TransformPoint(-sprite.size * 0.5f));
                Vector3 b = WorldToScreenPoint(sprite.transform.TransformPoint(sprite.size * 0.5f));
                int x1 = Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(a.x, b.x)), 0, target.width), y1 = Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(a.y, b.y)), 0, target.height);
                for (int y = Mathf.Max(0, Mathf.RoundToInt(Mathf.Min(a.y, b.y))); y < y1; y++)
                    for (int x = Mathf.Max(0, Mathf.RoundToInt(Mathf.Min(a.x, b.x))); x < x1; x++)
                        target.pixels[y * target.width + x] = color;
            }
        }
        /// <summary>
        /// Both command-buffer calls ignore their arguments here; Unity runs an added buffer at the
        /// given camera event until it is removed.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}

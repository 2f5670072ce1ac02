// Stand-in for UnityEngine.Rendering (Unity engine): command buffers and render enums. Plain: records nothing, draws nothing. Not Unity's code.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType { CurrentActive = 1 }
    public enum CameraEvent { AfterDepthNormalsTexture = 3, AfterSkybox = 9 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1 }

    /// <summary>
    /// Both conversions discard their argument, so every identifier is the same empty value;
    /// Unity's identifier keeps the built-in type or the name ID.
    /// </summary>
    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(); }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
        public void SetGlobalVector(string name, Vector4 value) { }
    }
}

using UnityEngine;

// Shaders are created with DepthNormals texture
// because it works in Scene view too (MRT doesn't render into Depth/Color target on Xbox 360 would complicate this).

public class StencilScreenMarktwo : MonoBehaviour {

    public RenderTexture buffer;

    Material mat;

    // Use this for initialization
    void Start()
    {
        Camera cam = GetComponent<Camera>();

        cam.depthTextureMode = DepthTextureMode.DepthNormals;

        mat = new Material(Shader.Find("Hidden/StencilScreen"));

        UnityEngine.Rendering.CommandBuffer cb = new UnityEngine.Rendering.CommandBuffer();
        cb.name = "Copy Depth Texture please";
        
        // Copies the active target after the depth-normals texture is built. Size -1, -1 means
        // camera pixel size, with a 24-bit depth buffer.
        int DepthA = UnityEngine.Shader.PropertyToID("_ScreenCopyTexture");
        cb.GetTemporaryRT(DepthA, -1, -1, 24 /*DepthBits*/, FilterMode.Bilinear);
        cb.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.CurrentActive, DepthA);
        
        // Exposed globally as _DepthB so the image effect shader can sample the copy.
        cb.SetGlobalTexture("_DepthB", DepthA);

        cam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterDepthNormalsTexture, cb);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}

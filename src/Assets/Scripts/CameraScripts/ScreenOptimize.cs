/*
 * Splits this camera's rendering at clipDistance. Start adds a child camera that draws from
 * clipDistance outward into a downscaled render texture, while this camera draws up to
 * clipDistance + 5, so the ranges overlap by 5 units. OnRenderImage blits the far image into the
 * source through the ScreenCombine material, then copies the result to the destination.
 */
using AlriVex;
using UnityEngine;

public class ScreenOptimize : MonoBehaviour
{
    public int clipDistance;
    [Range(1, 8)]
    public int downscale = 1;
    public Material mat;
    public Camera camFar;
    // Use this for initialization
    public void Start()
    {
        // A downscale of 2 on a 1920x1080 screen gives a 960x540 texture with a 16-bit depth
        // buffer.
        RenderTexture rt = new RenderTexture(Screen.width / downscale, Screen.height / downscale, 16);
        GameObject go    = new GameObject("ScreenOptimizeCam");
        go.transform.parent         = transform;
        go.transform.localPosition  = Vector3.zero;
        go.transform.localRotation  = Quaternion.identity;
        camFar                      = go.AddComponent<Camera>();
        camFar.targetTexture        = rt;
        camFar.nearClipPlane        = clipDistance;
        Camera c                    = GetComponent<Camera>();
        c.farClipPlane              = clipDistance + 5;
        c.depthTextureMode = DepthTextureMode.Depth;
        mat                         = new Material(Shader.Find("Hidden/ScreenCombine"));
        mat.hideFlags               = HideFlags.HideAndDontSave;
    }

    public void OnDisable()
    {
        camFar.targetTexture.Release();
    }

    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        Graphics.Blit(camFar.targetTexture, src, mat);
        Graphics.Blit(src, dst);
    }
}

/*
 * Sends each frame of the attached camera through a hidden shader material. Start turns on the
 * depth texture and keeps the stencil after the lighting pass, so the shader can read both.
 */
using UnityEngine;

public class StencilScreenImageEffect : MonoBehaviour {

    Material mat;

    // Use this for initialization
	void Start () {
        Camera cam = GetComponent<Camera>();

        cam.depthTextureMode = DepthTextureMode.Depth;
        cam.clearStencilAfterLightingPass = false;

        mat = new Material(Shader.Find("Hidden/ScreenStencilImageEffect"));
	}

    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}

/*
 * Copies each rendered frame into the render texture that was active before rendering, and passes
 * it on unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyToScreenRT : MonoBehaviour 
{
	private RenderTexture activeRT;

	void OnPreRender()
	{
		activeRT = RenderTexture.active;
	}
	void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		Graphics.Blit(src,activeRT);
		Graphics.Blit(src,dest);
	}
}

/*
 * Builds a blurred, video-blended copy of the screen for a window refraction effect. When the
 * camera taken from CameraFollow renders this object, a command buffer is built once and attached
 * after the skybox. The buffer grabs the screen and blends it with the frame the VideoPlayer
 * writes into rt. It then blurs the result in horizontal and vertical passes and publishes it as
 * the global _GrabBlurTexture. Cleanup detaches the buffer and frees the materials, so the next
 * render builds them again.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Rewired;
using UnityEngine.Video;

namespace AlriVex
{
	public class CommandBufferBlurRefraction : MonoBehaviour {
		
		public Shader m_BlurShader;
		public Shader m_Combined;
	
		[Range(0.0F, 1)]
		public float value;
		public VideoPlayer videoPlayer;
		public RenderTexture rt;
		public Material windowMaterial;
		
		/// <summary>
		/// Has no effect until the combine material exists, which happens on the first render. A
		/// value of 1 or more stops the video, and anything below 1 plays it.
		/// </summary>
		public float BlendRange
		{
			set
			{
				if(m_Material_Combine != null)
				{
					// Inside the setter, value is the assigned value, not the serialized field of
					// the same name.
					float v = value;
					if(v >= 1 && videoPlayer.isPlaying) 
						videoPlayer.Stop();
					else if(v < 1 && !videoPlayer.isPlaying)
						videoPlayer.Play();
					m_Material_Combine.SetFloat("_Range", v);
				}
			}
		}
		
		public void SetTint(Color c)
		{
			if(windowMaterial != null)
			{
				// A value of -1 means the property ID has not been looked up yet.
				if(tintColor_ID == -1) tintColor_ID = Shader.PropertyToID("_TintColor");
				windowMaterial.SetColor(tintColor_ID, c);
			}
		}

		private int tintColor_ID = -1;
		private Material m_Material;
		private Material m_Material_Combine;
		private Camera m_Cam;
		private CommandBuffer cb;

		private void Cleanup()
		{
			if(m_Cam && cb != null)
				m_Cam.RemoveCommandBuffer(CameraEvent.AfterSkybox, cb);
			// Clearing cb lets OnWillRenderObject build a new buffer on the next render.
			cb = null;
			DestroyImmediate(m_Material);
			DestroyImmediate(m_Material_Combine);
			if(rt) 
				rt.Release();
		}
		
		public void OnEnable()
		{
			Cleanup();
			
			m_Cam = CameraFollow.GetCamera();
			// Half the screen resolution; the video player draws its frames here.
			rt = new RenderTexture(Screen.width/2, Screen.height/2, 0);
			if(videoPlayer)
				videoPlayer.targetTexture = rt;
		}
		
		public void OnDisable()
		{
			Cleanup();
		}

		public void OnWillRenderObject()
		{
			var act = gameObject.activeInHierarchy && enabled;
			if(!act)
			{
				Cleanup();
				return;
			}
			
			if(!m_Cam) 
				return;
			if(m_Cam != Camera.current) 
				return;
			
			// The buffer is built only once, and its blur offsets use the screen size at build
			// time, so a resize takes effect only after Cleanup.
			if(cb != null) 
				return;
			
			if(!m_Material)
			{
				m_Material = new Material(m_BlurShader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			
			if(!m_Material_Combine)
			{
				m_Material_Combine = new Material(m_Combined);
				m_Material_Combine.hideFlags = HideFlags.HideAndDontSave;
			}

			cb = new CommandBuffer();
			cb.name = "Grab screen and blur";
	
			// copy screen into temporary RT
			int screenCopyID = Shader.PropertyToID("_ScreenCopyTexture");
			// A negative size asks for a fraction of the camera size, so -2 gives half width and
			// half height.
			cb.GetTemporaryRT (screenCopyID, -2, -2, 0, FilterMode.Bilinear);
			cb.Blit (BuiltinRenderTextureType.CurrentActive, screenCopyID);
			int combinedID = Shader.PropertyToID("_Combined");
			cb.GetTemporaryRT(combinedID, -2, -2, 0, FilterMode.Bilinear);
			m_Material_Combine.SetTexture("_TexB", rt);
			cb.Blit (screenCopyID, combinedID, m_Material_Combine);
			// get two smaller RTs
			int blurredID = Shader.PropertyToID("_Temp1");
			int blurredID2 = Shader.PropertyToID("_Temp2");
			cb.GetTemporaryRT (blurredID, -2, -2, 0, FilterMode.Bilinear);
			cb.GetTemporaryRT (blurredID2, -2, -2, 0, FilterMode.Bilinear);
			
			// copy combined image into blur RT, release screen RTs
			cb.Blit (combinedID, blurredID);
			cb.ReleaseTemporaryRT(screenCopyID);
			cb.ReleaseTemporaryRT(combinedID);
			
			// horizontal blur
			cb.SetGlobalVector("offsets", new Vector4(2.0f/Screen.width, 0, 0, 0));
			cb.Blit (blurredID, blurredID2, m_Material);
			// vertical blur
			cb.SetGlobalVector("offsets", new Vector4(0, 2.0f/Screen.height, 0, 0));
			cb.Blit (blurredID2, blurredID, m_Material);
			// horizontal blur
			cb.SetGlobalVector("offsets", new Vector4(4.0f/Screen.width, 0, 0, 0));
			cb.Blit (blurredID, blurredID2, m_Material);
			// vertical blur
			cb.SetGlobalVector("offsets", new Vector4(0, 4.0f/Screen.height, 0, 0));
			cb.Blit (blurredID2, blurredID, m_Material);
			var combine = Shader.PropertyToID("_GrabBlurTexture");
			cb.SetGlobalTexture(combine, blurredID);
			m_Cam.AddCommandBuffer(CameraEvent.AfterSkybox, cb);    	
		}
	}
}

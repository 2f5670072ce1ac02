/*
 * Post effect that renders chosen layers through a hidden, downscaled camera each frame and blends
 * that image over the main camera's output with a tinted material.
 */
using UnityEngine;
using System;

namespace AlriVex
{
	public class PuzzleModePost : MonoBehaviour 
	{
		public Color overlayColor;
		public LayerMask mask;
		[Range(1,8)]
		public int downscale;
		public Material mat;
		public Camera cam;

		public void Start()
		{
			// With downscale 2 and a 1920x1080 screen, the texture is 960x540, and its size is set
			// once here at Start.
			RenderTexture rt = new RenderTexture(Screen.width/downscale, Screen.height/ downscale,0);
			GameObject g = new GameObject("PMCamera");
			g.transform.parent = transform;
			g.transform.localPosition = Vector3.zero;
			g.transform.localRotation = Quaternion.identity;
			cam = g.AddComponent<Camera>();
			cam.enabled = false;
			cam.clearFlags = CameraClearFlags.SolidColor;
			cam.backgroundColor = Color.black;
			cam.cullingMask = mask;
			cam.targetTexture = rt;
			mat = new Material(Shader.Find("Hidden/PuzzleModeShader"));
			mat.color = overlayColor;
		}

		public void Update()
		{
			cam.Render();
		}

		void OnRenderImage(RenderTexture src, RenderTexture dst)
		{
			Graphics.Blit(cam.targetTexture, src, mat);
			Graphics.Blit(src,dst);
		}
	}
}

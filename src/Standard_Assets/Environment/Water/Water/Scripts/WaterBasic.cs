/*
 * Runs in edit mode and play mode, scrolling the shared water material's wave offset each frame
 * from its WaveSpeed and _WaveScale values.
 */
using UnityEngine;

namespace UnityStandardAssets.Water {
	[ExecuteInEditMode]
	public class WaterBasic : MonoBehaviour {

		void Update () {
			Renderer waterRenderer = GetComponent<Renderer>();
			if (!waterRenderer) {
				return;
			}
			Material material = waterRenderer.sharedMaterial;
			if (!material) {
				return;
			}

			Vector4 waveSpeed = material.GetVector("WaveSpeed");
			float waveScale = material.GetFloat("_WaveScale");
			// Example: WaveSpeed.x 3, scale 0.5 and Time.time 40 give time 2 and offset 3, which
			// Repeat wraps to 0.
			float time = Time.time / 20f;

			//scroll the waves and keep the offset within 0..1
			Vector4 offset = waveSpeed * (time * waveScale);
			Vector4 wrappedOffset = new Vector4(Mathf.Repeat(offset.x, 1f), Mathf.Repeat(offset.y, 1f), Mathf.Repeat(offset.z, 1f), Mathf.Repeat(offset.w, 1f));
			// Writing to sharedMaterial changes every renderer that uses this material.
			material.SetVector("_WaveOffset", wrappedOffset);
		}
	}
}

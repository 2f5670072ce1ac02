/*
 * Fades this object's Light by the distance from an offset point to the camera-follow transform:
 * full inside innerRadius, off beyond outerRadius, reversed by invert. Start stores the base
 * intensity that Update scales.
 */
using UnityEngine;

namespace AlriVex
{
	[RequireComponent(typeof(Light))]
	public class LightOcclusion : MonoBehaviour
	{
		public float innerRadius, outerRadius;
		public Vector3 offset;

		[ReadOnly]
		public Transform target;
		private float startingIntensity;
		private Light myLight;

		public bool invert;

		void Start()
		{
			if (CameraFollow.instance)
			{
				target = CameraFollow.instance.transform;
			}
			myLight = GetComponent<Light>();
			startingIntensity = myLight.intensity;
		}

		void Update()
		{
			if (target)
			{
				float distance = Vector3.Distance(transform.position + offset, target.position);
				// With inner 2, outer 6 and distance 3 this gives 0.25, so the factor is 0.75
				// (0.25 if inverted).
				float intensityFactor = (distance - innerRadius) / (outerRadius - innerRadius);
				intensityFactor = 1 - Mathf.Clamp01(intensityFactor);
				if (invert)
				{
					intensityFactor = 1 - Mathf.Clamp01(intensityFactor);
				}
				myLight.intensity = Mathf.Lerp(0, startingIntensity, intensityFactor);
				// Disables the light once it has faded to zero and re-enables it when the factor
				// rises.
				if (intensityFactor == 0)
				{
					myLight.enabled = false;
				}
				else if (intensityFactor > 0)
				{
					myLight.enabled = true;
				}
			}
		}

		void OnDrawGizmosSelected()
		{
			Color save = Gizmos.color;
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position + offset, outerRadius);
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position + offset, innerRadius);
		}
	}
}

/*
 * Each frame, compares each SequenceObject's playing state with isShaking. The first mismatch
 * flips isShaking, reapplies the intensity and smoothing to CameraFollow and starts or stops its
 * shake, so at most one flip happens per frame.
 */
using UnityEngine;

using AlriVex;

using System.Collections.Generic;

namespace AlriVex
{
	public class CameraShake : MonoBehaviour {

		public bool isShaking;

		public float shakeIntensity;
		public float shakeSmoothing;

		public List<SequenceObject> sequenceObject;

		public void Update()
		{
			ApplyShake ();
		}

		private void ApplyShake()
		{

			for (int i = 0; i < sequenceObject.Count; i++) {
				if (sequenceObject[i].IsPlaying() != isShaking)
				{
					isShaking = !isShaking;


					CameraFollow.SetShake (shakeIntensity, shakeSmoothing);
					CameraFollow.Shake (isShaking);
					break;
				}
			}

		}
	}
}

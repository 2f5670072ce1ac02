/*
 * Mirrors the main camera into a second region while the player is inside an elevator, and runs a
 * three-digit code panel that picks another elevator location. Function is the entry point: id -1
 * with values[0] of 1 or 0 marks entering or leaving, and any other id steps a digit or submits
 * the code. Entering adds a camera that copies the main camera's rotation and its offset from the
 * current location, re-placed around bounds.center each LateUpdate. A matching code runs
 * TeleportToElevator, and HasTeleported later adopts the stored target index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Rewired;

namespace AlriVex
{
	public class CameraMimic : WorldSequence 
	{
		public bool shouldMimic;
		public bool insideElevator;
		public GameObject original;
		public ElevatorLocation[] locations;
		/// <summary>
		/// Index into locations of the elevator the player is at; offsets and floor numbers are
		/// measured from it.
		/// </summary>
		public int locIndex;
		public string layer;
		private Camera mimicCam;
		private Camera myCam;

		[Header ("Minimum and maximum aperture focus")]
		public int minimumDOF;
		public int maximumDOF;
		private WaitForSeconds opDelay;
		public TextMesh floorDisplay;
		private int codeOne;
		private int codeTen;
		private int codeHund;
		public TextMesh codeMesh;
		public Animator doorAnim;
		private int doorsCloseHash;
		private int doorsOpenHash;
		/// <summary>
		/// Target index kept by Function's code submit until HasTeleported copies it into locIndex.
		/// </summary>
		private int tmpTeleIndex;
		public Bounds bounds;

		void Start()
		{
			doorsCloseHash = Animator.StringToHash("Base Layer.MasterElevator_DoorsClose");
			doorsOpenHash = Animator.StringToHash("Base Layer.MasterElevator_DoorsOpen");
			floorDisplay.text = locations[locIndex].floorNumber.ToString();
			opDelay = new WaitForSeconds(0.5f);

		}

		public override void Function (int id, params int[] values)
		{
			if(id == -1)
			{
				if(values[0] == 1)
				{
					if(!insideElevator)
					{
						insideElevator = true;
						StartCoroutine(FadeDOF());
						StartMimic();
					}
				}
				else
				if(values[0] == 0)
				{
					// Signed z distance from the current location; its sign tells which side the
					// player stepped out to, and only the side matching directionForward counts as
					// leaving.
					float dtc = PlayerMotorBest.Transform.position.z - locations[locIndex].transform.position.z;

					if( locations[locIndex].directionForward == false && Mathf.Sign (dtc) == -1.0f )
					{
						insideElevator = false;
						StopMimic();
					}
					else
					if(locations[locIndex].directionForward == true && Mathf.Sign (dtc) == 1.0f)
					{
						insideElevator = false;
						StopMimic();
					}
				}
			}
			else
			{
				if(values[0] == 1)
				{
					codeOne++;
					if(codeOne>9)
					{
						codeOne = 0;
					}
				}
				else
				if(values[0] == 2)
				{
					codeTen++;
					if(codeTen>9)
					{
						codeTen = 0;
					}
				}
				else
				if(values[0] == 3)
				{
					codeHund++;
					if(codeHund>9)
					{
						codeHund = 0;
					}
				}
				else
				if(values[0] == 4)
				{
					// Digits combine as hundreds, tens, ones, so 2, 0, 7 gives 207; every location
					// with that code other than the current one starts a sequence.
					int cd = codeOne + codeTen * 10 + codeHund * 100;
					for(int i=0;i<locations.Length;i++)
					{
						if(locations[i].code == cd && locIndex != i)
						{
							StartCoroutine(TeleportToElevator(i));
						}
					}
				}
			}

			codeMesh.text = string.Format("{0}{1}{2}", codeHund, codeTen, codeOne);
		}

		IEnumerator FadeDOF()
		{
			while(insideElevator)
			{
				float dtc = Mathf.Abs(PlayerMotorBest.Transform.position.z - locations[locIndex].focusPoint.position.z );
				yield return null;
			}
		}

		/// <summary>
		/// percent picks a floor between a and b, rounded; from floor 3 to 7 at 0.25 it shows 4.
		/// </summary>
		void LerpFloorNumber(int a, int b, float percent)
		{
			floorDisplay.text = Mathf.RoundToInt( Mathf.Lerp(a,b,percent) ).ToString();
		}

		IEnumerator TeleportToElevator(int index)
		{
			int floorA = locations[locIndex].floorNumber;
			int floorB = locations[index].floorNumber;

			float currentOp = 1f;
			// currentOp starts at 1, so with two scenes at each end the display steps through 1/4,
			// 2/4, 3/4 and 4/4 of the way.
			float totalOps = (float)locations[locIndex].scenes.Length + (float)locations[index].scenes.Length;

			if(doorAnim.GetCurrentAnimatorStateInfo(0).fullPathHash != doorsCloseHash)
			{
				doorAnim.SetTrigger("closeDoors");
			}

			AnimatorStateInfo state;
			// Waits until the animator has left the open state and the close clip has played
			// through to normalizedTime 1.
			do
			{
				state = doorAnim.GetCurrentAnimatorStateInfo(0);
				yield return null;
			}
			while(state.fullPathHash == doorsOpenHash ||
				(state.fullPathHash == doorsCloseHash && state.normalizedTime < 1.0f));

			if (locations[index].scenes != null)
			{
				for (int i = 0; i < locations[locIndex].scenes.Length; i++)
				{
					LerpFloorNumber(floorA,floorB, currentOp / totalOps);
					currentOp += 1f;
					yield return opDelay;
				}
			}

			Vector3 offset = PlayerMotorBest.GetPosition3() - locations[locIndex].transform.position;
			tmpTeleIndex = index;

			if (locations[index].scenes != null)
			{
				for (int i = 0; i < locations[index].scenes.Length; i++)
				{
					LerpFloorNumber(floorA,floorB, currentOp / totalOps);
					currentOp += 1f;
					yield return opDelay;
				}
			}

			yield return opDelay;

			if (locations[index].directionForward == true)
			{
				doorAnim.SetTrigger ("openDoors");
			}
		}

		public void StartMimic()
		{
			// The extra camera and the layer change are set up once; later calls only re-enable
			// it.
			if(!mimicCam)
			{
				mimicCam = CameraFollow.GetCamera();
				myCam = gameObject.AddComponent<Camera>();
				// The mimic camera renders only the named layer, which the original's meshes are
				// moved onto below.
				myCam.cullingMask = LayerMask.GetMask(new string[]{layer});

				MeshRenderer [] mRen = original.GetComponentsInChildren<MeshRenderer>();
				for(int i=0;i<mRen.Length;i++)
				{
					mRen[i].gameObject.layer = LayerMask.NameToLayer(layer);
				}
			}
			shouldMimic = true;
			myCam.enabled = true;
		}

		public void StopMimic()
		{
			// Relies on StartMimic having created myCam.
			shouldMimic = false;
			myCam.enabled = false;
		}

		void LateUpdate()
		{
			UpdateCamTransform();
		}

		void UpdateCamTransform()
		{
			if(myCam && mimicCam && shouldMimic)
			{
				//do position transform
				myCam.transform.position = bounds.center + (mimicCam.transform.position - locations[locIndex].transform.position);
				//do rotational transform
				myCam.transform.rotation = mimicCam.transform.rotation;
			}
		}

		public void HasTeleported()
		{
			// Updates the transform at once so the mirrored view matches the new location without
			// waiting for LateUpdate.
			locIndex = tmpTeleIndex;
			UpdateCamTransform();
		}
	} 
}

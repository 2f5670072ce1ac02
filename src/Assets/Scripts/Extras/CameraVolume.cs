/*
 * Moves the camera along moveAxis in step with the player's forward x progress past this object,
 * keeping the total offset between 0 and moveDistance. The offset applied so far builds up in
 * appliedMovement. Trigger events from a MainCamera-tagged collider enable and disable the
 * component.
 */
using UnityEngine;

namespace AlriVex
{
	public class CameraVolume : MonoBehaviour {

		public Vector3 trackAxis;
		public float trackDistance;

		public Vector3 moveAxis;
		public float moveDistance;

		public float appliedMovement;

		[ReadOnly]
		public bool inTrigger;


		/// <summary>
		/// -Vector3.one marks that no position has been recorded yet, so the first frame's delta is
		/// zero.
		/// </summary>
		Vector3 lastFramePos = -Vector3.one;

		void LateUpdate()
		{
			if( LevelImproved.current == null )
			{
				return;
			}

			Vector3 pos = PlayerMotorBest.GetPosition_Quad ();

			if( pos.x < transform.position.x )
			{
				return;
			}

			if( lastFramePos == -Vector3.one )
			{
				lastFramePos = pos;
			}

			Vector3 deltaPos = pos - lastFramePos;

			if( deltaPos.x < 0 )
			{
				deltaPos.x = 0;
			}

			// For example, with trackDistance 10 and moveDistance 2, a 0.5 x step moves the camera
			// 0.1. If appliedMovement is 1.95, that step is cut to 0.05.
			float camMoveFloat = deltaPos.x * (moveDistance / trackDistance);
			if (appliedMovement + camMoveFloat > moveDistance) 
			{
				camMoveFloat = moveDistance - appliedMovement;
			} 
			else if (appliedMovement + camMoveFloat < 0) 
			{
				camMoveFloat = 0 - appliedMovement;
			}


			if (camMoveFloat != 0) 
			{
				CameraFollow.Move (moveAxis * camMoveFloat);
				appliedMovement += camMoveFloat;
			}

			lastFramePos = pos;

		}

		public void OnTriggerEnter(Collider other)
		{
			if (other.tag == "MainCamera") 
			{
				enabled = true;
			}
		}
		public void OnTriggerExit(Collider other)
		{
			if (other.tag == "MainCamera") 
			{
				enabled = false;
			}
		}

		void OnDrawGizmos()
		{
			Gizmos.DrawLine (transform.position, transform.position + trackAxis * trackDistance);
			Gizmos.DrawLine (transform.position, transform.position + moveAxis * moveDistance);
		}
	}
}

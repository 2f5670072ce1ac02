/*
 * A box the player can carry and set down on a MovableObjectGrid. While it has a target transform,
 * UpdateFrame (registered with TimeManager while enabled) moves it to follow that target. Picking
 * it up mutes its colliders, moves its renderers to a separate layer and marks its grid cell
 * empty. Dropping it snaps it to the nearest cell position, parents it under the grid's parent and
 * marks the cell inUse. Positions subtract center (the pickup collider's centre) plus offset from
 * the target, so the collider sits under the carry point.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
	[RequireComponent(typeof(BoxCollider))]
	[RequireComponent(typeof(Rigidbody))]
	public class MovableObjectWorld : FirstPersonController_Brain.I3DInteractable
    {
		public List<MeshRenderer> meshRenderer;
		public Transform target;
		public Vector3 offset;

        public bool adoptRotation;

		[ReadOnly]
		public bool inView;
		[ReadOnly]
        public bool isLatched;

		public string pickedUpLayer_Name;
		private int pickedUpLayer;
		private int defaultLayer;

		public BoxCollider movementCollider;
		public BoxCollider pickupCollider;
        private Vector3 center;

        // check if the grid cell below the carried box is empty
        public bool CanDrop
        {
            get {
                Debug.DrawRay(target.position - (center + offset), Vector3.up, Color.green, 10);
                // Tests the same point the drops use for placement, so it is true only when that
                // cell exists on some grid and holds nothing. Points off every grid read as
                // blocked, which makes it false. The debug ray stays visible for 10 seconds.
                return MovableObjectGrid.GetCellType_ForClosestGrid(target.position - (center + offset)) == MovableObjectGrid.CellType.empty;
                }
        }

		private void Awake()
        {
			center = pickupCollider.center;

			// The picked-up layer is resolved only when there are renderers to move; defaultLayer
			// is layer 0.
			if(meshRenderer.Count > 0)
			{
				pickedUpLayer = LayerMask.NameToLayer(pickedUpLayer_Name);
				defaultLayer = 0;
			}
		}

		public void ChangeLayer(int layer)
		{
			for (int i = 0; i < meshRenderer.Count; ++i)
				meshRenderer[i].gameObject.layer = layer;
		}

		private void OnEnable()
		{
			TimeManager.AddToUpdate(UpdateFrame);
		}

		private void OnDisable()
		{
			TimeManager.RemoveFromUpdate(UpdateFrame);
		}

		// gets called once every frame
		public void UpdateFrame(float step)
		{
            if (target != null)
            {
                if (adoptRotation)
                {
                    // also adopts rotation
                    transform.position = target.TransformPoint(-center + offset);
				}
				else
                {
                    // regular transform, target is over it
                    transform.position = target.position - (center + offset);
				}
                // Rotation is copied in both modes; only the position calculation differs.
                transform.rotation = target.rotation;
            }
        }

		public override bool IsInteracting
		{
			get { return isLatched; }
		}

		public override Vector3 InteractPosition
		{
			get { return transform.position + center; }
		}

		public override void Interact(Transform t)
		{
			if (!isLatched)
			{
				// Sets isLatched, which IsInteracting reports, so the next interaction goes to the
				// drop overload.
				Pickup(t);
				isLatched = true;
			}
		}

		public override void Interact(Vector3 p)
		{
			if(isLatched)
			{
				Drop(p);
				isLatched = false;
			}
		}
		public void Pickup(Transform target)
		{
			ContentManager_Audio.SetEvent("Box_Pickup", true);
			ChangeLayer(pickedUpLayer);
			
			pickupCollider.enabled = false;
			if(movementCollider)
				movementCollider.enabled = false;

			this.target = target;

			// Frees the cell the box was standing on so the box or another object can be put
			// there.
			MovableObjectGrid.SetCellType_ForClosestGrid(transform.position, MovableObjectGrid.CellType.empty);
		}

		public void Drop(Vector3 pos)
		{
			ContentManager_Audio.SetEvent("Box_Place", true);
			ChangeLayer(defaultLayer);

			Debug.Log("drop");
			// The adjusted point must lie inside an enabled grid, since the GetGrid result is used
			// without a null check.
			pos -= (center + offset);
            MovableObjectGrid grid = MovableObjectGrid.GetGrid(pos);

            transform.position = grid.GetCellPos(pos);
			transform.SetParent(grid.Parent);
			// Rotation is reset, discarding any rotation copied from the target while carried.
			transform.rotation = Quaternion.identity;

			target = null;

			pickupCollider.enabled = true;
			if (movementCollider)
				movementCollider.enabled = true;

            grid.SetCellType(pos, MovableObjectGrid.CellType.inUse);
		}

		/// <summary>
		/// Drops at the carry point without playing the place sound and without clearing isLatched;
		/// target must still be set.
		/// </summary>
		public void Drop()
		{
			ChangeLayer(defaultLayer);

			Vector3 pos = target.position - (center + offset);
            MovableObjectGrid grid = MovableObjectGrid.GetGrid(pos);

            transform.position = grid.GetCellPos(pos);
			transform.SetParent(grid.Parent);
			transform.rotation = Quaternion.identity;

            target = null;

			pickupCollider.enabled = true;
			if (movementCollider)
				movementCollider.enabled = true;

            grid.SetCellType(pos, MovableObjectGrid.CellType.inUse);

        }
    }
}

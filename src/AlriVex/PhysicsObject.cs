/*
 * Per-object collision settings: one flag mask per side, the object's own layer, and a raycast
 * mask that leaves out the player trigger and ignore layers. Awake records the inspector masks as
 * defaults, so SetAllCollisionMask can override all sides for a while and ResetCollisionMasks can
 * restore them. The layer field is not recorded.
 */
using UnityEngine;

namespace AlriVex
{
	public class PhysicsObject : MonoBehaviour
	{
		[Header("PhysicsObject")]
		public BoxCollider2D[] myCollider;

		public bool ignoreHCollision;

		public bool ignoreVCollision;

		[EnumFlag]
		public PhysicsCat collisionUp;

		[EnumFlag]
		public PhysicsCat collisionDown;

		[EnumFlag]
		public PhysicsCat collisionLeft;

		[EnumFlag]
		public PhysicsCat collisionRight;

		[EnumFlag]
		public PhysicsCat layer;

		private PhysicsCat upDefault;

		private PhysicsCat downDefault;

		private PhysicsCat leftDefault;

		private PhysicsCat rightDefault;

		protected LayerMask raycastMask;

		private void Awake()
		{
			// Every layer is included except the two named ones.
			raycastMask = ~((1 << LayerMask.NameToLayer("Player/Trigger")) | (1 << LayerMask.NameToLayer("IgnoreCollider")));
			upDefault = collisionUp;
			downDefault = collisionDown;
			leftDefault = collisionLeft;
			rightDefault = collisionRight;
		}

		public void ResetCollisionMasks()
		{
			collisionUp = upDefault;
			collisionDown = downDefault;
			collisionLeft = leftDefault;
			collisionRight = rightDefault;
		}

		public void SetAllCollisionMask(PhysicsCat cat)
		{
			collisionUp = cat;
			collisionDown = cat;
			collisionLeft = cat;
			collisionRight = cat;
		}

		public virtual void OnDestroyProp()
		{
		}
	}
}

/*
 * Holds the active level's static and dynamic physics objects and steps them. When a level becomes
 * active, Initialize takes that level's lookup tables by instance ID and copies its collision and
 * update lists into arrays. Each frame, TimeManager then calls the restore, input, simulation,
 * gravity, collision, commit and lerp passes in a fixed order. Lookups go through the static
 * instance, which is set by the last Awake.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
	public class PhysicsObjectManager : MonoBehaviour {
		public static PhysicsObjectManager instance;

		//Non Settings
		public Dictionary<int, StaticObject> SOCollisionLookup = new Dictionary<int, StaticObject>();
		/// <summary>
		/// Both lookups are keyed by instance ID. After Initialize they are the level's own
		/// dictionaries, not copies.
		/// </summary>
		public Dictionary<int, DynamicObject> DOCollisionLookup = new Dictionary<int, DynamicObject>();

		/// <summary>
		/// DOCollisionList takes part in gravity, collisions, state restore and lerping.
		/// DOUpdateList receives input and simulation calls through each object's actionable.
		/// </summary>
		public DynamicObject[] DOCollisionList = new DynamicObject[0];
		public DynamicObject[] DOUpdateList = new DynamicObject[0];

		void Awake()
		{
			// A second manager logs a warning and still takes over the instance.
			if (instance)
				Debug.LogWarning("This shouldn't be initialized to anything!!");

			instance = this;
		}

        public void OnEnable()
        {
            // Subscribed only while enabled, so a disabled manager keeps the previous level's
            // objects.
            LevelImproved.OnActiveLevelChanged += Initialize;
        }

        public void OnDisable()
        {
            LevelImproved.OnActiveLevelChanged -= Initialize;
        }

        public void Initialize(LevelImproved level)
		{
            SOCollisionLookup = level.SOCollisionLookup;
            DOCollisionLookup = level.DOCollisionLookup;
            // ToArray takes a snapshot of the lists, so objects added to the level afterwards are
            // not stepped until the next Initialize.
            DOCollisionList = level.DOCollisionList.ToArray();
            DOUpdateList = level.DOUpdateList.ToArray();
        }


		/// <summary>
		/// Scratch out-parameters shared by the lookups below.
		/// </summary>
		static StaticObject staticFind;
		static DynamicObject dynFind;
		public static StaticObject GetStaticObject(int instanceID)
		{
			if (instance.SOCollisionLookup.TryGetValue(instanceID, out staticFind)) {
				return staticFind;
			}

			return null;
		}


		public static DynamicObject GetDynamicObject(int instanceID)
		{
			if (instance.DOCollisionLookup.TryGetValue(instanceID, out dynFind)) {
				return dynFind;
			}

			return null;
		}

		/// <summary>
		/// The direction must be an exact unit along an axis. x is tested first, so (1,1) uses the
		/// right side, and any other direction logs a warning and returns null. The object is
		/// returned only if its layer shares no bits with that side's category. For example, layer
		/// 0b0100 against category 0b0110 gives 0b0100, so the result is null.
		/// </summary>
		public static DynamicObject GetDynamicObject(int instanceID, Vector2 direction, PhysicsCat catLayer)
		{
			if (instance.DOCollisionLookup.TryGetValue(instanceID, out dynFind)) {
				PhysicsCat cat;

				if (direction.x == 1) {
					cat = dynFind.collisionRight;
				}
				else if (direction.x == -1) {
					cat = dynFind.collisionLeft;
				}
				else if (direction.y == 1) {
					cat = dynFind.collisionUp;
				}
				else if (direction.y == -1) {
					cat = dynFind.collisionDown;
				}
				else {
					Debug.LogWarning("Bad direction. Shouldn't be zero");
					return null;
				}

				if ((dynFind.layer & cat) == 0) {
					return dynFind;
				}
				else {
					return null;
				}
			}

			return null;
		}

		public void CheckCollisions()
		{
			// Only moving actors are checked. Non-pushable ones go in this first pass and pushable
			// ones in the second.
			for (int i = 0; i < DOCollisionList.Length; i++) {
				if (DOCollisionList[i].actor && DOCollisionList[i].velocity != Vector3.zero && !DOCollisionList[i].pushable) {
					DOCollisionList[i].CheckCollision();
				}
			}

            for (int i = 0; i < DOCollisionList.Length; i++) {
				if (DOCollisionList[i].actor && DOCollisionList[i].velocity != Vector3.zero && DOCollisionList[i].pushable) {
					DOCollisionList[i].CheckCollision();
				}
			}

            //Reset the ground states
            for (int i = 0; i < DOCollisionList.Length; i++) {
				// ranDown and ranUp are cleared on every object after both passes, ready for the
				// next step.
				DOCollisionList[i].ranDown = false;
				DOCollisionList[i].ranUp = false;
			}
		}

        public void CommitRecordedDeltas()
        {
            for (int i = 0; i < DOCollisionList.Length; i++)
            {
                DOCollisionList[i].CommitRecordedVelocity();
            }
        }

		
        public void RestoreFixedUpdateState()
        {
            for (int i = 0; i < DOCollisionList.Length; i++) {
                //Hack to deal with how scene start/Awake work 
                if (DOCollisionList[i].currentState == -Vector3.one) {
                    DOCollisionList[i].currentState = DOCollisionList[i].transform.position;
                    DOCollisionList[i].previousState = DOCollisionList[i].currentState;
                }
                else {
                    // Otherwise the transform is put back to the simulated state, which undoes the
                    // lerped display position that DisplayLerpedState wrote in the previous frame.
                    DOCollisionList[i].transform.position = DOCollisionList[i].currentState;
                }
            }
        }

        public void UpdateInputs()
        {
            for (int i = 0; i < DOUpdateList.Length; i++) {
                DOUpdateList[i].actionable.UpdateInput();
            }
        }

        public void UpdateSimulation()
        {
            for (int i = 0; i < DOUpdateList.Length; i++) {
                DOUpdateList[i].actionable.UpdateSim();
            }
        }

        public void UpdateGravityAndDrag()
        {
            for (int i = 0; i < DOCollisionList.Length; i++) {
                DOCollisionList[i].UpdateGravityAndDrag();
            }
        }

        public void DisplayLerpedState(float alpha)
        {
            for (int i = 0; i < DOCollisionList.Length; i++) {
                // An alpha of 0 shows previousState and 1 shows currentState. For example, 0.4
                // places the object 40% of the way from one to the other.
                DOCollisionList[i].transform.position = Vector3.Lerp(DOCollisionList[i].previousState, DOCollisionList[i].currentState, alpha);
            }
        }
    }
}

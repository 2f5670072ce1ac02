/*
 * Tracks what the player's hands hold, latch and attach, keeping all of it in static state plus
 * one instance that Awake sets. During a frame, props queue interaction requests with
 * RequestInteract. CommitRequests then runs the callback of the single highest-valued allowed
 * interaction type, reports that prop to the current level and empties the queue. Held and latched
 * props are passed on level, sign group and portal changes. A reach list raises enter and exit
 * events.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class Hands : MonoBehaviour
	{
		/// <summary>
		/// Values double as priorities because CommitRequests picks the largest: inserting a
		/// component (17) outranks pressing a button (7), and none (-1) never wins.
		/// </summary>
		public enum InteractType
		{
			componentInsert = 0x11,
			componentExtract = 0x10,
			doorPickup = 0xF,
			batteryPickup = 0xE,
			keyPickup = 0xD,
			componentPickup = 0xC,
			wirePickup = 0xB,
			crateLatch = 0xA,
			wireAttach = 0x9,
			leverFlip = 0x8,
			buttonPress = 0x7,
			wireDetach = 0x6,
			crateUnlatch = 0x5,
			wireDrop = 0x4,
			componentDrop = 0x3,
			keyDrop = 0x2,
			batteryDrop = 0x1,
			doorDrop = 0x0,
			none = -1
		}

		/// <summary>
		/// One queued request. Clear resets it between frames and leaves sound to be overwritten by
		/// the next request.
		/// </summary>
		public struct RequestedInteraction
		{
			public InteractType interactType;

			public Prop prop;

			public float proximity;

			public Callback callback;

			public bool sound;

			public void Clear()
			{
				interactType = InteractType.none;
				prop = null;
				proximity = -1f;
				callback = null;
			}
		}

		public delegate void Callback(bool sound);

		private static Movable heldProp;

		private static Movable latchedProp;

		private static Prop attachedProp;

		private static Hands instance;

		private List<Prop> inReach = new List<Prop>();

		public static Transform hands = null;

		/// <summary>
		/// Request queue: only the first requestCount slots are live, and cleared slots carry a
		/// null callback.
		/// </summary>
		private static RequestedInteraction[] requestedInteractions;

		private static int requestCount;

		public static bool IsEmpty => heldProp == null && latchedProp == null && attachedProp == null;

		private void Awake()
		{
			instance = this;
			// Starts with room for five requests, and RequestInteract doubles the array when it is
			// full.
			requestedInteractions = new RequestedInteraction[5];
			for (int i = 0; i < requestedInteractions.Length; i++)
			{
				requestedInteractions[i] = default(RequestedInteraction);
			}
		}

		public static void RequestInteract(InteractType interact, Prop prop, float proximity, Callback callback, bool sound = true)
		{
			// Grows by doubling; for example, a sixth request in one frame resizes the array from
			// 5 to 10 slots.
			if (requestCount == requestedInteractions.Length)
			{
				System.Array.Resize(ref requestedInteractions, requestCount * 2);
			}
			requestedInteractions[requestCount].interactType = interact;
			requestedInteractions[requestCount].prop = prop;
			requestedInteractions[requestCount].proximity = proximity;
			requestedInteractions[requestCount].callback = callback;
			requestedInteractions[requestCount].sound = sound;
			requestCount++;
		}

		public static void CommitRequests()
		{
			int highestType = -1;
			int chosenIndex = -1;
			// Scans every slot rather than just requestCount; empty slots are skipped below
			// because their callback is null.
			for (int i = 0; i < requestedInteractions.Length; i++)
			{
				// Pickups are refused while something is held, and latch or attach requests are
				// refused while something is attached.
				if (((requestedInteractions[i].interactType == InteractType.keyPickup || requestedInteractions[i].interactType == InteractType.doorPickup || requestedInteractions[i].interactType == InteractType.wirePickup || requestedInteractions[i].interactType == InteractType.componentPickup) && heldProp != null) || ((requestedInteractions[i].interactType == InteractType.crateLatch || requestedInteractions[i].interactType == InteractType.wireAttach) && attachedProp != null))
				{
					continue;
				}
				if (requestedInteractions[i].callback != null)
				{
					// The strict comparison keeps the earliest request when two share the highest
					// type.
					if ((int)requestedInteractions[i].interactType > highestType)
					{
						highestType = (int)requestedInteractions[i].interactType;
						chosenIndex = i;
					}
				}
			}
			if (chosenIndex != -1)
			{
				RequestedInteraction chosen = requestedInteractions[chosenIndex];
				chosen.callback(chosen.sound);
				// The level is told only when a request was chosen, and only if a current level
				// exists.
				if (LevelImproved.current != null)
				{
					LevelImproved.current.PropInteracted(chosen.prop);
				}
			}
			// The queue is cleared whether or not anything ran, so requests never carry over to
			// the next commit.
			for (int j = 0; j < requestedInteractions.Length; j++)
			{
				requestedInteractions[j].Clear();
			}
			requestCount = 0;
		}

		/// <summary>
		/// Looks up the player's attach point on first use and caches it.
		/// </summary>
		public static Transform GetTransform()
		{
			if (hands == null)
			{
				hands = PlayerMotorBest.GetAttachPoint();
			}
			return hands;
		}

		/// <summary>
		/// Same lazy lookup; the Vector3 position is narrowed to a Vector2, which drops z.
		/// </summary>
		public static Vector2 HeldPosition()
		{
			if (hands == null)
			{
				hands = PlayerMotorBest.GetAttachPoint();
			}
			return hands.position;
		}

		public static System.Type GetHeldPropType()
		{
			// Unity's bool conversion also treats a destroyed prop as absent.
			if ((bool)heldProp)
			{
				return heldProp.GetType();
			}
			return null;
		}

		public static Movable GetHeldProp()
		{
			return heldProp;
		}

		public static Movable GetLatchedProp()
		{
			return latchedProp;
		}

		public static Prop GetAttachedProp()
		{
			return attachedProp;
		}

		/// <summary>
		/// Only held and latched props follow the player; the attached prop is not moved.
		/// </summary>
		public static void ChangeLevel(LevelImproved level, string Guid)
		{
			if ((bool)heldProp)
			{
				heldProp.ChangeLevel(level, Guid);
			}
			if ((bool)latchedProp)
			{
				latchedProp.ChangeLevel(level, Guid);
			}
		}

		public static void ChangeSignGroup(string Guid)
		{
			if ((bool)heldProp)
			{
				heldProp.ChangeSignGroup(Guid);
			}
			if ((bool)latchedProp)
			{
				latchedProp.ChangeSignGroup(Guid);
			}
		}

		public static event LevelImproved.OnPropEventHandler OnPropEnter;

		public static event LevelImproved.OnPropEventHandler OnPropExit;

		/// <summary>
		/// Duplicates are logged and ignored, so OnPropEnter fires once per entry. Needs Awake to
		/// have set instance.
		/// </summary>
		public static void NowInReach(Prop propInReach)
		{
			if (instance.inReach.Contains(propInReach))
			{
				Debug.Log("Already in reach list");
				return;
			}
			instance.inReach.Add(propInReach);
			if (Hands.OnPropEnter != null)
			{
				Hands.OnPropEnter(propInReach);
			}
		}

		/// <summary>
		/// Props not in the list are logged and ignored, so OnPropExit fires only for props that
		/// were added.
		/// </summary>
		public static void NotInReach(Prop propInReach)
		{
			if (!instance.inReach.Contains(propInReach))
			{
				Debug.Log("Not in reach list");
				return;
			}
			instance.inReach.Remove(propInReach);
			if (Hands.OnPropExit != null)
			{
				Hands.OnPropExit(propInReach);
			}
		}

		/// <summary>
		/// Overwrites any previous held prop without dropping it.
		/// </summary>
		public static void PickupProp(Movable prop, bool playsound)
		{
			heldProp = prop;
			if (playsound)
			{
				ContentManager_Audio.SetEvent("Player_Pickup", true);
			}
		}

		/// <summary>
		/// The drop sound plays only if something was actually held.
		/// </summary>
		public static void DropProp(bool playsound)
		{
			if ((bool)heldProp)
			{
				heldProp = null;
				if (playsound)
				{
					ContentManager_Audio.SetEvent("Player_Drop", true);
				}
			}
		}

		public static void AttachProp(Prop prop)
		{
			attachedProp = prop;
		}

		public static void DetachProp()
		{
			if ((bool)attachedProp)
			{
				attachedProp = null;
			}
		}

		/// <summary>
		/// Latching slows the player. UnlatchProp restores speed only when a prop is latched, which
		/// keeps the two calls paired.
		/// </summary>
		public static void LatchProp(Movable prop)
		{
			latchedProp = prop;
			PlayerMotorBest.LowerMoveSpeed();
		}

		public static void UnlatchProp()
		{
			if ((bool)latchedProp)
			{
				PlayerMotorBest.RestoreMoveSpeed();
				latchedProp = null;
			}
		}

		public static void EnteringPortal(Vector3 direction)
		{
			if ((bool)heldProp)
			{
				heldProp.EnteringPortal(direction);
			}
			if ((bool)latchedProp)
			{
				latchedProp.EnteringPortal(direction);
			}
		}

		public static void ExitingPortal(Vector3 direction)
		{
			if ((bool)heldProp)
			{
				heldProp.ExitingPortal(direction);
			}
			if ((bool)latchedProp)
			{
				latchedProp.ExitingPortal(direction);
			}
		}
	}
}

/*
 * Switches the player between first-person control in a 3D space and a 2D level played on the
 * "gameboy" level, and keeps the 2D level (level2D) and its 3D counterpart (level3D) in sync by
 * saving one into the shared StringBuilder and loading the other from its text. Interact, in FPC
 * state, starts TransferToLevel. UpdateFrame, in puzzleMode when the Interact button is pressed,
 * starts TransferToGameboy. The transitioning flag blocks new transfers and the trigger handlers
 * while a coroutine runs. The trigger handlers rebuild level2D from level3D's saved text when the
 * player enters the trigger volume and unload it when the player leaves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AlriVex
{
	public class LevelTransferer : FirstPersonController_Brain.I3DInteractable
	{
		public LevelImproved level2D;

		public Level3D level3D;

		public Transform chairPoint;

		public ApartmentDoor apartmentDoor;

		public WorldSequence sequence;

		public bool inLevel;

		public string signGUID;

		public Vector3 playerPos;

		/// <summary>
		/// Makes Update3DLevel append its fixed text block only on its first call that reaches the
		/// append.
		/// </summary>
		private bool first = true;

		/// <summary>
		/// Set when TransferToLevel starts; the next UpdateFrame tick that gets past the game-state
		/// check clears it and returns without reading input.
		/// </summary>
		private bool justTransferred;

		private Collider interactionCollider;

		public bool transitioning;

		private StringBuilder sb;
		public override bool IsInteracting
		{
			get { return false; }
		}

		public override Vector3 InteractPosition
		{
			get { return transform.position; }
		}

		public void Awake()
		{
			interactionCollider = GetComponent<BoxCollider>();

			sb = new StringBuilder();
		}

		public void SetActive(bool value)
		{
			interactionCollider.enabled = value;
		}

		public override void Interact(Transform t)
		{
			// A transfer starts only when no coroutine is running, the game is in FPC state and
			// level2D has finished loading.
			if (!transitioning && GameManager.GetGameState() == GameState.FPC
				&& level2D.status == LevelImproved.Status.loaded)
			{
				// Turns off the interaction collider so it can't be used again mid-transfer;
				// TransferToGameboy turns it back on at its end.
				SetActive(false);
				StartCoroutine(TransferToLevel());
			}
		}

		public void Update3DLevel()
		{
			if (!level3D)
				return;

			// level2D has to be loaded before its contents can be saved into the builder.
			if (level2D.status == LevelImproved.Status.unloaded)
				level2D.Load();

			level2D.SaveInto(sb, level3D.entityTypes);

			if (first)
			{
				sb.Append(
"|T:Link:G:gr86dxk6:PA:-1:|\r\n" +
"TP\r\n" +
"0,0,0\r\n" +
"TR\r\n" +
"0,0,0\r\n" +
"A\r\n" +
"kjy2srbx\r\n" +
"B\r\n" +
"l9a6ax9t\r\n" +
"BD\r\n" +
"(1.0, 0.0, 0.0)\r\n" +
"U\r\n" +
"False\r\n" +
"|T:Link:G:gr8nnxk6:PA:-1:|\r\n" +
"TP\r\n" +
"0,0,0\r\n" +
"TR\r\n" +
"0,0,0\r\n" +
"A\r\n" +
"qkjw820e\r\n" +
"B\r\n" +
"2oip2vky\r\n" +
"BD\r\n" +
"(0.0, 1.0, 0.0)\r\n" +
"U\r\n" +
"False\r\n");
				first = false;
			}

			// level3D is rebuilt from the level2D save plus, on the first call only, the fixed
			// block appended above.
			level3D.LoadWith(sb.ToString());
		}

		private IEnumerator TransferToLevel()
		{
			transitioning = true;
			justTransferred = true;

			FirstPersonController_Brain.TriggerAnimation("armsdown");
			GameManager.SpawnSplatter();

			LevelImproved gameboyLevel = LevelImproved.GetLevel("gameboy");
			gameboyLevel.RenderLevel(2);

			// An empty signGUID means no sign group has been recorded yet, so the level is
			// activated without one and the player is placed by SpawnPlayer.
			if (!string.IsNullOrEmpty(signGUID))
			{
				LevelImproved.SetActiveLevel(level2D, signGUID, false);

				SignGroup signGroup = level2D.GetSignGroup(signGUID);

				// playerPos is stored relative to the sign group (see TransferToGameboy), so
				// TransformPoint turns it back into a world position that follows the group if it
				// has moved.
				PlayerMotorBest.SetPosition(signGroup.transform.TransformPoint(playerPos));
			}
			else
			{
				LevelImproved.SetActiveLevel(level2D, false);
				GameManager.SpawnPlayer();
			}

			GameManager.SpawnSplatter();

			// The hand-off to the sign-level camera waits 0.75 seconds after the level switch.
			yield return new WaitForSeconds(.75f);

			FirstPersonController_Brain.TransitionToSignLevel(chairPoint, false);

			inLevel = true;
			transitioning = false;
		}

		private IEnumerator TransferToGameboy()
		{
			transitioning = true;

			if (level3D)
			{
				// Copies the current 2D state into level3D before leaving, so the 3D side matches
				// what was played.
				level2D.SaveInto(sb, level3D.entityTypes);
				level3D.LoadWith(sb.ToString());
			}

			inLevel = false;
			level2D.RenderLevel(2);

			// remember the current sign group for when we afterwards transfer back
			SignGroup currSignGroup = LevelImproved.currentSignGroup;
			signGUID = currSignGroup.info.guid;

			// Stored in the sign group's local space, so TransferToLevel can restore it with
			// TransformPoint.
			playerPos = currSignGroup.transform.InverseTransformPoint(PlayerMotorBest.GetPosition3());

			FirstPersonController_Brain.TriggerAnimation("armsup");
			GameManager.SpawnSplatter();

			LevelImproved gameboyLevel = LevelImproved.GetLevel("gameboy");
			LevelImproved.SetActiveLevel(gameboyLevel, false);
			GameManager.SpawnPlayer();

			GameManager.SpawnSplatter();

			Cursor3D.instance.SetMode(Cursor3D.CursorMode.reticle);

			// Waits one frame before updating the door and sequence and handing back first-person
			// control.
			yield return null;

			if (apartmentDoor)
				apartmentDoor.UpdateDoor();

			if (sequence)
				sequence.Function(0);

			FirstPersonController_Brain.TransitionToFPC(chairPoint, false);

			SetActive(true);

			transitioning = false;
		}

		public void OnEnable()
		{
			TimeManager.AddToUpdate(UpdateFrame);
		}

		public void OnDisable()
		{
			TimeManager.RemoveFromUpdate(UpdateFrame);
		}

		private void OnTriggerEnter(Collider other)
		{
			if (transitioning || GameManager.GetGameState() != GameState.FPC)
				return;

			if (other.tag == "FPC" || other.tag == "FPC_Portal")
			{
				Debug.Log("1");
				// Any loaded copy is unloaded first, so level2D is always rebuilt from level3D's
				// current saved state.
				if (level2D.status == LevelImproved.Status.loaded)
					level2D.Unload();

				// Checked again because Unload may not leave the level in the unloaded state.
				if (level2D.status == LevelImproved.Status.unloaded)
				{
					level3D.SaveInto(sb);
					level2D.LoadWith(sb.ToString());
				}
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (transitioning || GameManager.GetGameState() != GameState.FPC)
				return;

			if (other.tag == "FPC" || other.tag == "FPC_Portal")
			{
				Debug.Log("2");
				level2D.Unload();
			}
		}

		public void UpdateFrame(float dt)
		{
			GameState state = GameManager.GetGameState();
			// Outside puzzleMode and FPC the tick does nothing, and it does not clear
			// justTransferred either.
			if (state != GameState.puzzleMode && state != GameState.FPC)
				return;

			if (justTransferred)
			{
				justTransferred = false;
				return;
			}

			// Only puzzleMode leads back to the gameboy; FPC ticks just pass through.
			if (!transitioning && level2D && level2D.IsCurrent && InputManager.GetButtonDown("Interact") && state == GameState.puzzleMode)
				StartCoroutine(TransferToGameboy());
		}
	}
}

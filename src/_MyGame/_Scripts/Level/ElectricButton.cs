/*
 * An interactable button that powers its conductor for a short blink. While activated, with the
 * player inside its trigger, pressing Interact requests a hand button-press. The callback powers
 * the conductor, lights the status dot and powers the load. Update counts blinkDuration down each
 * frame, and when it reaches exactly zero it cuts power, powers off the load, hides the dot and
 * parks the timer at -1 so the shutdown runs once. On start the conductor is handed to the parent
 * sign group, and on destroy it is taken back.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
	public class ElectricButton : Actionable
	{
		[SaveField(10, "SE")]
		public bool status3DEnabled;
		public SpriteRenderer statusDot;
		public Conductor conductor;
		public Load load;
		private bool inTrigger;
		public bool pulsing;
		[ReadOnly]
		public float blinkDuration;
		public const float BLINKDURATION_DEFAULT = 0.4f;

		public override void Activate(bool activate)
		{
			isActivated = activate;
		}

		public override void EntityAfterStart()
		{
			base.EntityAfterStart();
			SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
			signGroup.Use3DProp(conductor.transform);
			// The 3D status load is shown only when the saved flag is set.
			load.gameObject.SetActive(status3DEnabled);
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (isActivated && other.tag == "Player")
			{
				inTrigger = true;
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.tag == "Player")
			{
				inTrigger = false;
			}
		}

		public override void UpdateInput()
		{
			Function(this);
		}

		public void ButtonPressCallback(bool playsound)
		{
			if (playsound)
			{
				ContentManager_Audio.SetEvent("Button_Press", true);
			}
			Power(true);
		}

		public void Update()
		{
			if (!isActivated)
			{
				return;
			}
			// Zero is the only value that triggers shutdown: the countdown below clamps to 0
			// instead of going negative, and -1 marks the idle state.
			if (blinkDuration == 0f)
			{
				Power(false);
				load.PowerOffLoad();
				statusDot.enabled = false;
				blinkDuration = -1f;
			}
			if (blinkDuration > 0f)
			{
				blinkDuration -= Time.deltaTime;
				// Clamping lands the timer on exactly 0, so the shutdown branch runs on the next
				// frame; e.g. 0.05 left with a 0.1 s frame becomes 0 rather than -0.05.
				if (blinkDuration < 0f)
				{
					blinkDuration = 0f;
				}
			}
		}

		public void Blink(float time)
		{
			blinkDuration = time;
			statusDot.enabled = true;
			load.PowerLoad();
		}

		public void Power(bool value)
		{
			if (value)
			{
				conductor.EnablePower();
				Blink(BLINKDURATION_DEFAULT);
			}
			else
			{
				conductor.DisablePower();
			}
		}

		public override void Function(Prop callerPropID)
		{
			if (isActivated && inTrigger && InputManager.GetButtonDown("Interact"))
			{
				Hands.RequestInteract(Hands.InteractType.buttonPress, this, 1f, ButtonPressCallback, true);
			}
		}

		protected override void HardResetProp()
		{
			base.HardResetProp();
			inTrigger = false;
			pulsing = false;
		}

		public override void OnDestroyProp()
		{
			inTrigger = false;
			pulsing = false;
			conductor.Clear();
			SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
			signGroup.TakeBack3DProp(conductor.gameObject, transform);
			base.OnDestroyProp();
		}
	}
}

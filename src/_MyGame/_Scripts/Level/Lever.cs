/*
 * A lever that drives linked props. linkProp and values are parallel lists: values[i] is the
 * connection point on linkProp[i], or -1 to call the two-argument FunctionSet. The saved isOn
 * property's change callback, FlipOnOff, pushes the state to every link and flips the sprite and
 * status dot. Links are saved as guids in PrepSave and rebuilt from them in EntityStart.
 * EntityAfterStart draws a line from the lever to each link's connection point.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
	public class Lever : Actionable
	{
		[SaveField(10, "G")]
		public PropertyList<string> linkPropGuids;
		[SaveField(11, "V")]
		public PropertyList<int> values = new PropertyList<int>();
		[SaveField(12, "IO")]
		public Property<bool> isOn;
		public bool inTrigger;
		public bool gettingLinkProp;
		public SpriteRenderer statusDot;
		public LineConnection lineConnection;

		public override void PrepSave()
		{
			base.PrepSave();
			linkPropGuids = new PropertyList<string>(linkProp.Count);
			for (int i = 0; i < linkProp.Count; i++)
			{
				// Links without info are skipped and not saved.
				if (linkProp[i].info != null)
				{
					linkPropGuids.Add(linkProp[i].info.guid);
				}
			}
		}

		public override void EntityStart()
		{
			base.EntityStart();
			if (linkPropGuids != null)
			{
				for (int i = 0; i < linkPropGuids.Count; i++)
				{
					LinkProps(this, (Actionable)levelImproved.GetProp(linkPropGuids[i]));
				}
			}
			// The callback is attached only after the links are rebuilt, so FlipOnOff sees the
			// full link list.
			isOn.OnChanged = FlipOnOff;
			isOn.Changed();
		}

		public override void EntityAfterStart()
		{
			base.EntityAfterStart();
			if (linkProp.Count > 0)
			{
				// Points come in pairs, lever then target, giving the even count SetLines
				// requires; e.g. two links give four points and two lines.
				Transform[] points = new Transform[linkProp.Count * 2];
				int pointIndex = 0;
				for (int i = 0; i < linkProp.Count; i++)
				{
					points[pointIndex++] = ConnectionPoint();
					// values[i] is used as the connection index, so values needs an entry for
					// every link.
					points[pointIndex++] = linkProp[i].ConnectionPoint(values[i]);
				}
				Color color = levelImproved.GetSignGroup(info.parent.Value).signGroupData.propColor_Default;
				lineConnection.SetLines(points, false, color);
			}
		}

		public override bool CanSaveMidGame()
		{
            return true;
		}

		public override bool Changed()
		{
			return isOn.IsDifferent;
		}

		public override void Activate(bool activate)
		{
			isActivated = activate;
		}

		public override void Init()
		{
			base.Init();
			isOn = new Property<bool>(false);
		}

		protected override void RemoveLinkInternal(Actionable p)
		{
			// The index is read before the base removes the link, so the matching values entry is
			// dropped and both lists stay aligned.
			int index = linkProp.IndexOf(p);
			values.RemoveAt(index);
			base.RemoveLinkInternal(p);
		}

		public override void UpdateInput()
		{
			Function(this);
		}

		private void FlipOnOff(bool value)
		{
			for (int i = 0; i < linkProp.Count; i++)
			{
				if (values[i] == -1)
				{
					linkProp[i].FunctionSet(this, value);
				}
				else
				{
					linkProp[i].FunctionSet(this, value, values[i]);
				}
			}
			// Flipping the first sprite horizontally shows the handle position.
			spriteRenderers[0].flipX = value;
			statusDot.enabled = value;
		}

		public void LeverCallback(bool playsound)
		{
			isOn.Value = !isOn.Value;
            if (playsound)
            {
                if (isOn.Value)
                {
					ContentManager_Audio.SetEvent("Lever_On", true);
                }
                else
                {
                    ContentManager_Audio.SetEvent("Lever_Off", true);
                }
            }
		}

		public override void Function(Prop callerPropID)
		{
			if (isActivated && inTrigger && InputManager.GetButtonDown("Interact"))
			{
				Hands.RequestInteract(Hands.InteractType.leverFlip, this, 1f, LeverCallback, true);
			}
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
			if (isActivated && other.tag == "Player")
			{
				inTrigger = false;
			}
		}

		public override void ResetVisual(bool enable)
		{
			base.ResetVisual(enable);
			for (int i = 0; i < linkProp.Count; i++)
			{
				linkProp[i].ResetVisual(enable);
			}
		}

		protected override void HardResetProp()
		{
			inTrigger = false;
			isOn.ResetValue();
			base.HardResetProp();
		}

		public override void OnDestroyProp()
		{
			base.OnDestroyProp();
			inTrigger = false;
			isOn.ResetValue();
			lineConnection.Clear();
		}
	}
}

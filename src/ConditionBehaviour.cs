/*
 * Timeline behaviour that forces a ConditionalValue to a chosen bool while its clip plays, then
 * puts back the value it held before.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace AlriVex
{
	public class ConditionBehaviour : PlayableBehaviour 
	{
		public ConditionalValue conValue;
		public bool value;
		private bool prevValue;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if(conValue)
			{
				prevValue = conValue.Value;
				conValue.SetValue(value);
			}
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			if(conValue)
			{
				conValue.SetValue(prevValue);
			}
		}
	}
}

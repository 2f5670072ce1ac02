/*
 * Timeline clip asset that builds a ConditionBehaviour for each playable, resolving its scene
 * ConditionalValue and copying the bool to set.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace AlriVex
{
	public class ConditionClip : PlayableAsset
	{
		public ExposedReference<ConditionalValue> value;
		public bool set;

		public ConditionBehaviour template = new ConditionBehaviour();

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			var scriptPlayable = ScriptPlayable<ConditionBehaviour>.Create(graph, template);
			ConditionBehaviour clone = scriptPlayable.GetBehaviour();

			
			ConditionalValue conv = value.Resolve(graph.GetResolver());

			// If the reference does not resolve, the clone keeps the template's fields unchanged.
			if(conv)
			{
				clone.conValue = conv;
				clone.value = set;
			}
			return scriptPlayable;
		}
	}
}

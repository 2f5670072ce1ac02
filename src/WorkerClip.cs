/*
 * Timeline clip asset that creates a WorkerBehaviour and copies the condition, expected bool, clip
 * region and wrap mode onto it.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace AlriVex
{
	public class WorkerClip : PlayableAsset
	{
		public ExposedReference<ConditionalValue> condition;
		public bool _is;
		public ClipRegion _at;
		public DirectorWrapMode _do;

		public WorkerBehaviour template = new WorkerBehaviour();

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			var playable = ScriptPlayable<WorkerBehaviour>.Create(graph, template, 0);
			WorkerBehaviour clone = playable.GetBehaviour();

			
			ConditionalValue cond = condition.Resolve(graph.GetResolver());
			// An unresolved condition leaves the template's value in place; the other fields are
			// copied regardless.
			if(cond)
			{
				clone.condition = cond;
			}
			clone.testAgainst = _is;
			clone._do = _do;
			clone.clipRegion = _at;
			
			return playable;
		}
	}
}

/*
 * Timeline clip asset that creates a DirectorHandlerBehaviour, resolving its director and
 * condition from the graph's resolver and copying the expected bool.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class DirectorHandlerClip : PlayableAsset
{
	public ExposedReference<PlayableDirector> director;
	public ExposedReference<AlriVex.ConditionalValue> condition;
	public bool isTrue;

	public DirectorHandlerBehaviour template = new DirectorHandlerBehaviour();

	public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
	{
		// Zero inputs: the playable is a leaf with no child playables to mix.
		var playable = ScriptPlayable<DirectorHandlerBehaviour>.Create(graph, template, 0);
		DirectorHandlerBehaviour clone = playable.GetBehaviour();

		clone.director = director.Resolve(graph.GetResolver());
		clone.condition = condition.Resolve(graph.GetResolver());
		clone.testAgainst = isTrue;
		
		return playable;
	}
}

/*
 * Timeline behaviour that, each frame while its clip is active, plays or pauses a separate
 * PlayableDirector depending on whether a ConditionalValue equals the expected bool.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using AlriVex;

public class DirectorHandlerBehaviour : PlayableBehaviour
{
	public PlayableDirector director;
	public AlriVex.ConditionalValue condition;
	public bool testAgainst;

	private bool inBehaviour;
	TimelineManager m_TrackBinding;

	public override void OnBehaviourPlay(Playable playable, FrameData info)
	{
		inBehaviour = true;
	}

	public override void OnBehaviourPause(Playable playable, FrameData info)
	{
		inBehaviour = false;
	}

	public override void OnGraphStart(Playable playable)
	{

	}

	public override void OnGraphStop(Playable playable)
	{

	}

	public void DirectorAction()
	{
		// Outside the clip's span nothing changes, so the other director keeps its last state.
		if(!inBehaviour){return;}
		if(condition.Value == testAgainst)
		{
			director.Play();
		}
		else
		{
			director.Pause();
		}
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		m_TrackBinding = playerData as TimelineManager;
		DirectorAction();
	}
}

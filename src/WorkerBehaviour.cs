using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using AlriVex;

namespace AlriVex
{
	/// <summary>
	/// Timeline clip that holds or loops the bound TimelineManager, depending on condition, at the
	/// start, the end or every frame of the clip.
	/// </summary>
	public class WorkerBehaviour : PlayableBehaviour
	{
		public ClipRegion clipRegion;
		public bool testAgainst;
		public DirectorWrapMode _do;
		public ConditionalValue condition;

		private TimelineManager m_TrackBinding;

		public override void OnGraphStart (Playable playable)
		{

		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			//if not at start of clip exit
			if(clipRegion != ClipRegion.start)
			{
				return;
			}

			//if there is a condition and this block holds
			if(condition && m_TrackBinding && _do == DirectorWrapMode.Hold)
			{
				//Hold timeline from logic tick until conditional receives what it wants
				m_TrackBinding.Hold(condition,!testAgainst);
			}
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			//if not at end of clip exit
			if(clipRegion != ClipRegion.end)
			{
				return;
			}
			
			if(condition && m_TrackBinding)
			{
				//Move past if it was requiring a loop
				if(_do == DirectorWrapMode.Loop && condition.Value == testAgainst)
				{
					ScriptPlayable<WorkerBehaviour> inputPlayable = (ScriptPlayable<WorkerBehaviour>)playable;
					m_TrackBinding.Evaluate(-inputPlayable.GetDuration());
				}
				//Hold if this block is holding until its condition matches
				else if(_do == DirectorWrapMode.Hold)
				{
					//Hold timeline from logic tick until conditional receives what it wants
					m_TrackBinding.Hold(condition,!testAgainst);
				}
			}
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			// Read before reassignment, so the entry is replayed on frames that start unbound.
			// OnBehaviourPlay does nothing while the binding is still null.
			bool bound = m_TrackBinding;
			m_TrackBinding = playerData as TimelineManager;
			//the first entry came before the binding was known: enter again with it
			if(!bound)
				OnBehaviourPlay(playable, info);

			// Start and end regions act only in the play and pause callbacks; only any acts every
			// frame.
			if(clipRegion != ClipRegion.any)
			{
				return;
			}
			//only act when the condition matches
			if(condition && condition.Value == testAgainst && m_TrackBinding)
			{
				//if just loop -- move back to start of clip
				if(_do == DirectorWrapMode.Loop)
				{
					ScriptPlayable<WorkerBehaviour> inputPlayable = (ScriptPlayable<WorkerBehaviour>)playable;
					m_TrackBinding.Evaluate(-inputPlayable.GetDuration());
				}
				//Hold if holding
				else if(_do == DirectorWrapMode.Hold)
				{
					//Hold timeline from logic tick until conditional receives what it wants
					m_TrackBinding.Hold(condition,!testAgainst);
				}
			}

		}
	}
}

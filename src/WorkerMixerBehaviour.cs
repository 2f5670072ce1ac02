/*
 * Playable behaviour with no members, adding nothing to the base class.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using AlriVex;

namespace AlriVex
{
	public class WorkerMixerBehaviour : PlayableBehaviour
	{

	}
}

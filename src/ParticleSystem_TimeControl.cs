/*
 * Lets a Timeline control clip start and stop a particle system, while time seeking is ignored.
 */
using UnityEngine;
using UnityEngine.Timeline;

public class ParticleSystem_TimeControl : MonoBehaviour, ITimeControl 
{
	public ParticleSystem ps;

	public void OnControlTimeStart ()
	{
		if(ps)
		{
			ps.Play();
		}
	}

	public void OnControlTimeStop ()
	{
		if(ps)
		{
			ps.Stop();
		}
	}

	public void SetTime (double time)
	{
	}
}

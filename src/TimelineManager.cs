/*
 * Drives its PlayableDirector by hand each frame, advancing time by the frame delta unless a
 * registered condition is still unmet. Hold registers a condition and the bool it must equal; once
 * that is met, the entry is dropped and playback goes on. Time past the end loops or pauses
 * according to the wrap mode.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using AlriVex;
using System.Collections.Generic;

[RequireComponent(typeof(PlayableDirector))]
public class TimelineManager : MonoBehaviour 
{
	PlayableDirector director;
	List<ConditionalValue> conditions = new List<ConditionalValue>();
	List<bool> testAgainsts = new List<bool>();
	
	void Start () 
	{
		director = GetComponent<PlayableDirector>();
	}

	// Update is called once per frame
	void Update()
	{
		//Nothing to evaluate if directive is not running
		if(director.state == PlayState.Paused) 
			return; 

		//Check conditions
		for(int i=0;i<conditions.Count;i++)
		{
			// An unmet condition freezes time for this frame; entries whose ConditionalValue is
			// null neither block nor get removed.
			if(conditions[i] && conditions[i].Value != testAgainsts[i])
				return;

			if(conditions[i] && conditions[i].Value == testAgainsts[i])
			{
				conditions.RemoveAt(i);
				testAgainsts.RemoveAt(i);
				// Step back so the element shifted into slot i is checked too.
				i--;
			}
		}
		
		//Tick time forward
		director.time += Time.deltaTime;

		//apply time
		director.Evaluate ();
		
		if( director.time > director.duration )
		{
			//Loop
			if( director.extrapolationMode == DirectorWrapMode.Loop )
			{
				director.time = director.initialTime;
				director.Evaluate ();
			}
			if( director.extrapolationMode == DirectorWrapMode.Hold )
			{
				director.Pause ();
			}
		}
	}
	
	public void Play () 
	{
		if(director)
		director.Play();
	}
	
	public void Pause ()
	{
		if(director)
		director.Pause ();
	}
	
	public void SetTime (double time)
	{
		director.time = time;
		director.Evaluate ();
	}
	public void Evaluate (double deltaTime)
	{
		director.time += deltaTime;
		director.Evaluate();
	}

	public void Hold(ConditionalValue con, bool value)
	{
		if(!conditions.Contains(con))
		{
			conditions.Add(con);
			testAgainsts.Add(value);
		}
	}
}

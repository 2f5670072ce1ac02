/*
 * Plays a keyframed move of this transform. The points and rots lists hold offsets from the pose
 * captured by SetStartingValues, and curves holds one easing curve per key. StepSim(float) moves
 * time within 0..duration in the direction given by the sign of stepMultiplier, applies the play
 * mode at either end, and then calls UpdateState, which maps time to a segment and interpolates
 * the pose. The string overloads treat startLabel and endLabel as the two ends; currentLabel names
 * the end last reached and is cleared in between. Update steps once per frame while isPlaying is
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace AlriVex
{
public class SequenceObject : MonoBehaviour
{
	[FormerlySerializedAs("PlayOnAwake")]
	public bool isPlaying = false;
	[ReadOnly]
	public bool shouldPlay = false;
	public enum PlayMode { loop, once, @default, pingpong }
	public PlayMode mode = PlayMode.@default;

	public bool applyMovement = false;
	public bool alwaysComplete = false;

	public float duration = 1;
	/// <summary>
	/// Its sign sets the direction: StepSim(float) multiplies each step by it, and pingpong flips
	/// it at each end.
	/// </summary>
	public float stepMultiplier = 1;

	public bool useGlobalCurve = true;
	public AnimationCurve globalCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

	[HideInInspector]
	public List<Vector3> points = new List<Vector3>();
	[HideInInspector]
	public List<Quaternion> rots = new List<Quaternion>();
	[HideInInspector]
	public List<AnimationCurve> curves = new List<AnimationCurve>();

	[HideInInspector]
	public string startLabel = string.Empty;
	[HideInInspector]
	public string endLabel = string.Empty;
	[HideInInspector]
	public string currentLabel = string.Empty;

	[Space]
	public bool useWorldSpace = false;

	public float time = 0;
	private float percent;
	int segIndex = 0;
	float segPercent = 0;
	[HideInInspector]
	public int playCount = 0;
	[HideInInspector]
	public Vector3 startingPos;
	[HideInInspector]
	public Quaternion startingRot;

	void Awake()
	{
		//Set bool to original state
		shouldPlay = isPlaying;
		SetStartingValues();
		currentLabel = startLabel;
	}
	
	#region Public Functions
	public Vector3 Position
	{
		set
		{
			if (useWorldSpace)
				transform.position = value;
			else
				transform.localPosition = value;
		}
		get
		{
			return useWorldSpace? transform.position : transform.localPosition;
		}
	}

	public Quaternion Rotation
	{
		set
		{
			if (useWorldSpace)
				transform.rotation = value;
			else
				transform.localRotation = value;
		}
		get
		{
			return useWorldSpace? transform.rotation : transform.localRotation;
		}
	}

	public int PlayCount
	{
		get { return playCount; }
	}

	public float Percent
	{
		get { return percent; }
	}

	public int KeyCount
	{
		get { return points != null ? points.Count : 0; }
	}

	public string GetKeyInfo(int keyIndex)
	{
		return "(" + points[keyIndex].x + "," + points[keyIndex].y + "," + points[keyIndex].z + ")" + " " + "(" + rots[keyIndex].eulerAngles.x + "," + rots[keyIndex].eulerAngles.y + "," + rots[keyIndex].eulerAngles.z + ")";
	}

	/// <summary>
	/// Curve i eases segment i. The last key starts no segment, so it gets null, as every key does
	/// while the global curve is in use.
	/// </summary>
	public AnimationCurve GetCurve(int keyIndex)
	{
		if (useGlobalCurve || keyIndex == curves.Count - 1)
			return null;

		return curves[keyIndex];
	}

	public void SetCurve(int keyIndex, AnimationCurve curve)
	{
		curves[keyIndex] = curve;
	}

	public void MoveToKey(int keyIndex)
	{
		Position = points[keyIndex] + startingPos;
		Rotation = rots[keyIndex] * startingRot;
	}

	/// <summary>
	/// Keys are stored relative to the start pose: position minus startingPos, and rotation times
	/// the inverse of startingRot. MoveToKey and UpdateState undo both.
	/// </summary>
	public void SetKey(int keyIndex)
	{
		points[keyIndex] = Position - startingPos;
		rots[keyIndex] = Rotation * Quaternion.Inverse(startingRot);
	}

	public void RemoveKey(int keyIndex)
	{
		points.RemoveAt(keyIndex);
		rots.RemoveAt(keyIndex);
		curves.RemoveAt(keyIndex);
	}

	public void AddKey()
	{
		points.Add(Position - startingPos);
		rots.Add(Rotation * Quaternion.Inverse(startingRot));
		curves.Add(new AnimationCurve(globalCurve.keys));
	}

	public void SetStartingValues()
	{
		startingPos = Position;
		startingRot = Rotation;
	}

	public Vector3 GetStartingValues()
	{
		return startingPos;
	}

	public bool IsAtStartingState()
	{
		if (Position == startingPos && Rotation == startingRot)
			return true;

		return false;
	}

	public void Clear()
	{
		points.Clear();
		rots.Clear();
		curves.Clear();
	}
#endregion

	/// <summary>
	/// Assumes at least two keys, evenly spaced in percent. With 3 keys each segment covers 0.5, so
	/// percent 0.75 gives segment 1 at 0.5. Percent 1 gives index 2, which becomes the end of
	/// segment 1 after the clamp.
	/// </summary>
	void GetSegment(float percent)
	{
		//Get the segment index and the percentage across the segment we are
		float totalPercent = 1 / (points.Count-1f); 
		float percentOfSegment = (percent / totalPercent);

		segPercent = percentOfSegment % 1;
		segIndex = Mathf.FloorToInt( percentOfSegment );
		if (segIndex == points.Count-1) //We are on the last point
			segPercent = 1; //End of the animation
		//Clamp segIndex just in case it goes beyond array bounds
		segIndex = Mathf.Clamp(segIndex, 0, points.Count-2);
	}

    //Steps the simulation towards the wanted state, which can be forwards or backwards
    //Returns true if simulation is at the wanted state
    public bool StepSim(string state)
    {
        // Returns true once the wanted end is reached. Until then each call steps one frame toward
        // it, and an unknown label keeps the current direction.
        if (state == currentLabel)
            return true;

        float dt = Time.deltaTime;

        if (state == startLabel)
            stepMultiplier = -1;
        else if (state == endLabel)
            stepMultiplier = 1;

        StepSim(dt);

        return false;
    }

    //Instantly move simulation to a certain state
    public void SetSim(string state)
    {
        if (state == currentLabel)
            return;

        float dif = 0;

        if (state == startLabel)
            dif = -time;
        else if (state == endLabel)
            dif = duration - time;
        else
            Debug.LogWarning("Sequence State: couldn't find label " + state);

        // Dividing by stepMultiplier cancels the multiplication inside StepSim(float), so time
        // moves by exactly dif. Landing on a bound then runs the end handling there, so the play
        // mode decides the final time.
        StepSim(dif / stepMultiplier);
    }

    public void SetSim(float time)
    {
        float clampedTime = Mathf.Clamp(time, 0, duration);

        float dif = clampedTime - this.time;

        StepSim(dif / stepMultiplier);
    }

	public void StepSim(float dt)
	{
        // A once sequence that has completed a play stops without moving.
        if (mode == PlayMode.once && playCount > 0)
        {
            isPlaying = false;
            return;
        }

        // Without alwaysComplete, Play(false) stops playback on the next step. With it, isPlaying
        // is only resynced when a loop wraps, or cleared when a play ends.
        if (!alwaysComplete)
            isPlaying = shouldPlay;

        dt *= stepMultiplier;

        if (time + dt < 0 || Mathf.Approximately(time + dt, 0))
		{
			currentLabel = startLabel;
			if (mode == PlayMode.loop)
			{
				// Looping wraps to the opposite end. With applyMovement the current pose becomes
				// the new start, so each cycle carries on from where the last one ended.
				time = duration;

				if (applyMovement)
					SetStartingValues();
				if (alwaysComplete)
					isPlaying = shouldPlay;
				playCount++;
			}
			else if (mode == PlayMode.once || mode == PlayMode.@default || mode == PlayMode.pingpong)
			{
				if (mode == PlayMode.pingpong)
					stepMultiplier *= -1;
				
				// The first step that reaches a bound clamps time there and ends the play. A step
				// out of a bound that time already sits on jumps to the opposite end instead. For
				// example, in default mode, time 0.05 and a step of -0.1 give time 0 and stop; a
				// later step of -0.1 sets time to duration.
				if (Mathf.Approximately(time, 0))
				{
					if (applyMovement)
						SetStartingValues();

					//Flip back to the end
					time = duration;
				}
				else
				{
					time = 0;
                    isPlaying = false;
                    shouldPlay = false;
                    playCount++;
                }
            }
        }
        else if (time + dt > duration || Mathf.Approximately(time + dt, duration))
        {
            currentLabel = endLabel;
            if (mode == PlayMode.loop)
            {
                time = 0;

				if (applyMovement)
					SetStartingValues();
				if (alwaysComplete)
					isPlaying = shouldPlay;
				playCount++;
			}
			else if (mode == PlayMode.once || mode == PlayMode.@default || mode == PlayMode.pingpong)
			{
				if (mode == PlayMode.pingpong)
					stepMultiplier *= -1;
				
				if (Mathf.Approximately(time, duration))
				{
					if (applyMovement)
						SetStartingValues();

					time = 0;
				}
				else
				{
					time = duration;
					isPlaying = false;
					shouldPlay = false;
					playCount++;
				}
			}
		}
		else
		{
			time += dt;
			currentLabel = string.Empty;
		}

        UpdateState();
	}

    /// <summary>
    /// With the global curve, the whole sequence time is eased. Otherwise time stays linear and
    /// each segment's own curve eases segPercent.
    /// </summary>
    void UpdateState()
    {
        //Get the percentage and the segment, so you know what keyframe you are closest towards
        //this is assuming each key is at an even time increment. Like a gradient curve
        if (useGlobalCurve)
            percent = globalCurve.Evaluate(Mathf.Clamp01(time / duration));
        else
            percent = Mathf.Clamp01(time / duration);

        GetSegment(percent);

        //Evaluate a specific curve if not using a global curve
        if (!useGlobalCurve)
            segPercent = curves[segIndex].Evaluate(segPercent);

        //Lerp motion between 2 key frames
        Rotation = Quaternion.LerpUnclamped(rots[segIndex], rots[segIndex + 1], segPercent) * startingRot;
        // LerpUnclamped lets a curve that overshoots 0..1 carry the pose past a key. Rotation is
        // applied on top of startingRot, the way SetKey stored it.
        Position = startingPos + Vector3.LerpUnclamped(points[segIndex], points[segIndex + 1], segPercent);
    }

	public void Play(bool value)
	{
		// Only starts playback; Play(false) just clears shouldPlay, and StepSim stops playback
		// later.
		shouldPlay = value;
		if (shouldPlay && !isPlaying)
			isPlaying = true;
	}

	public bool IsPlaying()
	{
		return isPlaying;
	}

    public void Update()
	{
		if (isPlaying)
			StepSim(Time.deltaTime);
	}
}
}

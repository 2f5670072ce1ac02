using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class DirectorHandlerMixerBehaviour : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}

/*
 * Empty component that adds no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ConditionMixerBehaviour : MonoBehaviour
{
}

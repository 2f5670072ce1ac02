/*
 * Holds the last controller to run Awake in a static field and forwards static level calls to it,
 * doing nothing when none exists; subclasses override the protected hooks.
 */
using UnityEngine;

namespace AlriVex
{
public class WorldController : MonoBehaviour
{
	public static WorldController currentController;

	public static void ControllerFunction(string levelName)
	{
		if (currentController)
			currentController.ControllerFunctionInternal(levelName);
	}

	public static void ActivateCurrentController(string levelName, bool value)
	{
		if (currentController)
			currentController.Activate(levelName, value);
	}

	public virtual void Function(params int[] values) { }

	//Function for controller to implement when function is called
	protected virtual void ControllerFunctionInternal(string levelName) { }

	//Activate when reaching controller tile
	protected virtual void Activate(string levelName, bool value) { }


	/// <summary>
	/// Each Awake overwrites currentController, so only the latest instance receives forwarded
	/// calls.
	/// </summary>
	public void Awake()
	{
		currentController = this;
	}
}
}

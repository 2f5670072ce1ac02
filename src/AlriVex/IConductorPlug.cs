/*
 * Exposes an attached Conductor and receives a bool through PluggedIn.
 */
using UnityEngine;

namespace AlriVex
{
	public interface IConductorPlug
	{
		Conductor Conductor { get; }
		void PluggedIn(bool value);
	}
}

/*
 * Interface for objects that expose separate simulation and input update steps.
 */
using UnityEngine;

namespace AlriVex
{
	public interface FixedSim
	{ void UpdateSim(); void UpdateInput(); }
}

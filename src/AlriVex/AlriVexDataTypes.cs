/*
 * Declares a save-preparation interface for data objects and an enum with the two values and and
 * or.
 */
using UnityEngine;

namespace AlriVex
{
	public interface IPedData
	{
		void PrepSave();
	}

	public enum Operator
	{
		and,
		or
	}
}

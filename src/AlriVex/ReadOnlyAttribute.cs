/*
 * An empty Unity PropertyAttribute used only as a marker on serialized fields.
 */
using UnityEngine;

namespace AlriVex
{
	public class ReadOnlyAttribute : PropertyAttribute
	{
	}
}

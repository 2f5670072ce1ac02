/*
 * Declares a three-value enum, start, end and any, numbered 0 to 2.
 */
namespace AlriVex
{
	public enum ClipRegion
	{
		start,
		end,
		any
	}
}

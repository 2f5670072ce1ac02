/*
 * Tracks which integer IDs are in use, with an array indexed by ID that holds 1 for taken and 0
 * for free. GetAvailablePropID reuses the lowest free slot before growing the array by one.
 * TakePropID claims a given ID and grows the array to fit it.
 */
using UnityEngine;

namespace AlriVex
{
	// A class to track and maintain prop IDs.
	// Props are used to store data, and maintain connections to things (buttons to props; etc.)
	public static class PropID
	{
		static int[] propIDs;

		static PropID()
		{
			propIDs = new int[0];
		}

		public static int GetAvailablePropID()
		{
			for (int i = 0; i < propIDs.Length; i++)
			{
				if (propIDs[i] == 0)
				{
					propIDs[i] = 1;
					return i;
				}
			}
			propIDs = Utilities.AddElementToArray(propIDs, 1);
			return propIDs.Length - 1;
		}

		public static void TakePropID(int propID)
		{
			if (propID <= propIDs.Length - 1 && propIDs[propID] == 1)
			{
				// A duplicate only triggers a warning, and the ID stays taken.
				Debug.LogWarning("Duplicate PropIDs! " + propID);
			}
			if (propID == 0)
			{
				if (propIDs.Length == 0)
				{
					propIDs = Utilities.AddElementToArray(propIDs, 1);
				}
				else
				{
					propIDs[0] = 1;
				}
				return;
			}
			// Taking ID 5 on a 2-slot table grows it to 6 slots, leaving 2 to 4 free.
			if (propID > propIDs.Length - 1)
			{
				int[] tmpArray = propIDs;
				propIDs = new int[propID + 1];
				for (int i = 0; i < tmpArray.Length; i++)
				{
					propIDs[i] = tmpArray[i];
				}
				propIDs[propID] = 1;
			}
			else
			{
				propIDs[propID] = 1;
			}
		}

		public static int GetHighestPropID()
		{
			// Returns the slot count, one more than the highest ID ever held.
			return propIDs.Length;
		}

		public static void FreePropID(int propID)
		{
			propIDs[propID] = 0;
		}

		public static void FreeAllPropIDs()
		{
			propIDs = new int[0];
		}
	}
}

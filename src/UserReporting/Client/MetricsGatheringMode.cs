/*
 * Selects how metrics are gathered: automatically, manually, or not at all.
 */
using Unity.Cloud.UserReporting;
using UnityEngine;

namespace Unity.Cloud.UserReporting.Client
{
	public enum MetricsGatheringMode
	{
		Automatic,
		Manual,
		Disabled
	}
}

/*
 * Enumerates appearance hints for a user report: Normal, Landscape, Portrait and Large.
 */
namespace Unity.Cloud.UserReporting
{
	public enum UserReportAppearanceHint
	{
		Normal,
		Landscape,
		Portrait,
		Large
	}
}

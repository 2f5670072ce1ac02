/*
 * Severity levels for user report events, from Info up to Error.
 */
namespace Unity.Cloud.UserReporting
{
	public enum UserReportEventLevel
	{
		Info,
		Success,
		Warning,
		Error
	}
}

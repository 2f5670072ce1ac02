/*
 * Lists named game events such as level, sign-group, puzzle-mode, survey and app-quit
 * notifications.
 */
namespace AlriVex
{
	public enum Events
	{
		LevelEntered,
		LevelExited,
		LevelFinished,
		LevelFailed,
		SignGroupEntered,
		SignGroupExited,
		PuzzleModeEntered,
		PuzzleModeExited,
		PuzzleModeReset,
		FPSDrop,
		SurveyFinished,
		PrepforAppQuit
	}
}

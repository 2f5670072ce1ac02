/*
 * Enumerates game states, including playing, editing, menus, credits and scene transitions.
 */
namespace AlriVex
{
	public enum GameState
	{
		notSpawned,
		playing,
		editing,
		failedLevel,
		puzzleMode,
		FPC,
		optionsMenu,
		consoleMenu,
		credits,
		previous,
		SceneTransition
	}
}

/*
 * Sets up the game for tests the way a real launch would. A temp root for each process holds a
 * copy of the shipped data and a user folder that Start empties. Fresh restores static state and
 * resets the host engine between tests. UserSave writes a save in the game's text format so a test
 * can start in a chosen level and skin, and Run sends a console command and joins its output
 * lines. Parallel test runs are switched off for the assembly because the tests share the static
 * Host engine and these folders.
 */
using System;
using System.IO;
using AlriVex;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Boots the game the way the start does, in a fresh engine, with a clean user folder.
    public static class Boot
    {
        /// <summary>
        /// The process id keeps concurrent test processes out of each other's folders. Data and
        /// User are derived from it once per run.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "alrivex-tests-" + Environment.ProcessId);
        public static readonly string Data = Path.Combine(Root, "data");
        public static readonly string User = Path.Combine(Root, "user");

        // The shipped data plus the test levels (Data/Levels2000 beside the tests), once per run.
        static Boot()
        {
            // Runs once per process. Stale data is removed, then the shipped StreamingAssets are
            // copied and the test Data folder over them, so a test file replaces a shipped file at
            // the same relative path.
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
            Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Data);
            Copy(Path.Combine(AppContext.BaseDirectory, "Data"), Data);
        }

        static void Copy(string from, string to)
        {
            // A missing source folder is skipped quietly, so a build without test levels still
            // boots.
            if (!Directory.Exists(from)) return;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Each file keeps its path relative to the source, with subfolders created as
                // needed; existing files are overwritten.
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        // A user save that starts the lobby area in the given level with the given skin.
        public static string UserSave(string level, Player_SkinType skin, int version = Scenes.BuildVersion)
        {
            // Two sections, save info and ContentManager, each holding keys and values on
            // alternating CRLF lines. A holds area 129, L the level, P the skin's enum number and
            // V the version. A mismatched version makes the start fall back to its default, as
            // ASaveOfAnotherVersionFallsBackToTheDefault expects.
            return "|T:SavefileInfo:G:-1:PA:-1:|\r\nversion\r\n1\r\n|T:ContentManager:G:-1:PA:-1:|\r\nA\r\n129\r\nL\r\n" + level +
                "\r\nD\r\n0\r\nS\r\n0\r\nP\r\n" + (int)skin + "\r\nH\r\n0\r\nHC\r\n-1\r\nV\r\n" + version + "\r\n";
        }

        // A fresh engine and game, as a new process has them; a test may set things up between this and Start.
        public static void Fresh()
        {
            // A brand new engine has no frame and no scene, so there is nothing to restore.
            // Otherwise the statics are put back before the host is reset.
            if (Time.frameCount == 0 && UnityEngine.SceneManagement.SceneManager.sceneCount == 0) return;
            Statics.Restore();
            Host.Reset();
        }

        public static void Start(string userSave = null, int frames = 120)
        {
            Fresh();
            // Start always begins from an empty user folder; with no save given, the game starts
            // from its defaults.
            if (Directory.Exists(User)) Directory.Delete(User, true);
            Directory.CreateDirectory(User);
            // The game reads its save from this file name in the user folder.
            if (userSave != null) File.WriteAllText(Path.Combine(User, "ThePedestrian.save"), userSave);
            Scenes.Start(Data, User);
            // The default of 120 frames lets the start load Master and its level before the test
            // looks.
            Host.Frames(frames);
        }

        public static void Start(string level, Player_SkinType skin, int frames = 120) { Start(UserSave(level, skin), frames); }

        /// <summary>
        /// Program.Command returns lines; joining them with "\n" lets a test compare a one-line
        /// answer exactly.
        /// </summary>
        public static string Run(string line) { return string.Join("\n", Program.Command(line)); }
    }

    public class BootTests
    {
        [Fact]
        public void StartsInTheLobbyOnTheSpawn()
        {
            Boot.Start();
            Assert.Empty(Host.Exceptions);
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Equal(129, ContentManager.instance.area);
            Assert.Equal("LobbySpawn", LevelImproved.current.filename);
            // The player is expected at the spawn's position, and the current sign group is
            // expected to be the spawn's sign group.
            Assert.Equal(LevelImproved.current.spawn.ToSpawn_Position, PlayerMotorBest.GetPosition3());
            Assert.Equal(LevelImproved.current.spawn.ToSpawn_SignGUID, LevelImproved.currentSignGroup.info.guid);
        }

        [Fact]
        public void ConsoleAnswersItsCommands()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            Assert.Contains("Echo", Boot.Run("Help"));
            Assert.Equal("hi", Boot.Run("Echo hi"));
            Assert.Equal("Boot_Props", Boot.Run("CurrentLevel"));
            // A missing argument and an argument of the wrong type each return an error text
            // instead of throwing.
            Assert.StartsWith("Command invalid : Wrong number of arguments", Boot.Run("Echo"));
            Assert.StartsWith("Argument type is invalid", Boot.Run("FrameRateCap_Set x"));
            Boot.Run("FrameRateCap_Set 60");
            Assert.Equal("60", Boot.Run("FrameRateCap_Display"));
            Assert.Equal(GameState.playing, GameManager.GetGameState());

            // a command that throws is logged and the next lines still run
            Boot.Run("Player_SetSkin PlayerSkin_Femal");
            // The misspelt skin name throws ArgumentException, which the host records as the only
            // exception so far. The correctly spelt command that follows still changes the skin.
            Assert.IsType<ArgumentException>(Assert.Single(Host.Exceptions));
            Boot.Run("Player_SetSkin PlayerSkin_Female");
            Assert.Equal(Player_SkinType.PlayerSkin_Female, PlayerMotorBest.GetPlayerSkin().skinType);

            // the demo opens it only with C held; Tab completes the typed command
            Boot.Run("press Console Menu");
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Boot.Run("hold C");
            Boot.Run("press Console Menu");
            Boot.Run("release C");
            Assert.Equal(GameState.consoleMenu, GameManager.GetGameState());
            InGameConsole console = UnityEngine.Object.FindObjectOfType<InGameConsole>();
            // The typed "ech" is expected to be completed by Tab to the full command name "Echo".
            console.inputText.text = "ech";
            Boot.Run("press Tab");
            Assert.Equal("Echo", console.inputText.text);
        }

        [Fact]
        public void TheFullVersionDoesNotOverwriteTheDemoSave()
        {
            Boot.Fresh();
            // The flag is set before the start reads it, which is why this test uses Fresh and
            // Scenes.Start rather than Boot.Start. Any earlier save file is deleted first.
            PlayerPrefs.SetInt("hasFullVersion", 1);
            Directory.CreateDirectory(Boot.User);
            File.Delete(Path.Combine(Boot.User, "ThePedestrian.save"));
            Scenes.Start(Boot.Data, Boot.User);
            Host.Frames(60);
            Assert.True(ContentManager.instance.hasFullVersion);
            Boot.Run("SaveGame");
            // With the full version, SaveGame is expected not to write the save file at all.
            Assert.False(File.Exists(Path.Combine(Boot.User, "ThePedestrian.save")));
        }

        [Fact]
        public void SaveGameWritesTheUserSaveAndASecondStartReadsIt()
        {
            Boot.Start();
            // Slot 2 is set so the second start can show the value came from the file; slot 3 was
            // never set and reads -1.
            ContentManager.SetSlotValue(2, 5);
            Boot.Run("SaveGame");
            string saved = File.ReadAllText(Path.Combine(Boot.User, "ThePedestrian.save"));
            Assert.StartsWith("|T:SavefileInfo:", saved);
            Assert.Contains("L\r\nLobbySpawn\r\n", saved);

            // Fresh and Scenes.Start, without Boot.Start, keep the user folder and the save just
            // written.
            Boot.Fresh();
            Scenes.Start(Boot.Data, Boot.User);
            Host.Frames(60);
            Assert.Equal(5, ContentManager.GetSlotValue(2));
            Assert.Equal(-1, ContentManager.GetSlotValue(3));
        }

        [Fact]
        public void ASaveOfAnotherVersionFallsBackToTheDefault()
        {
            // Both the unknown level and the later version point away from the save, and the start
            // is expected to use the default LobbySpawn.
            Boot.Start(Boot.UserSave("NoSuchLevel", Player_SkinType.PlayerSkin_Male, Scenes.BuildVersion + 1));
            Assert.Equal("LobbySpawn", LevelImproved.current.filename);
        }

        [Fact]
        public void LoadWithDataPassesThroughTheIntermediarySceneBackToMaster()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            // a prop taken back from the pool (after the level reloads) goes with the area's scenes as a new one does
            LevelImproved level = LevelImproved.current;
            // Two anchors are made, one new and one after the level is unloaded and loaded again.
            // Both must be gone after the area change.
            for (int i = 0; i < 2; i++)
            {
                if (i == 1) { level.Unload(); level.Load(true, true); }
                Prop anchor = (Prop)level.CreateProp(EntityType.PuzzleCamAnchor, LevelImproved.currentSignGroup.info.guid);
                anchor.positionDefault = anchor.rotationDefault = new Property<Vector3>(Vector3.zero);
                anchor.EntityStart();
            }
            // The command only starts the load and answers "Loading". Thirty frames later the
            // intermediary scene is expected to be up; the test then presses Space after 120 more
            // frames and waits another 120.
            Assert.Equal("Loading", Boot.Run("LoadWithData lobby boot_second 0"));
            Boot.Run("run 30");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Intermediary_SceneChange>());
            Boot.Run("run 120");
            Boot.Run("press Space");
            Boot.Run("run 120");
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Equal("Boot_Second", LevelImproved.current.filename);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<PuzzleCamAnchor>());
            // An unknown area name is reported as text rather than thrown.
            Assert.Equal("Area \"nowhere\" could not be found", Boot.Run("Load nowhere x"));

            // the save after the area change holds the content manager's area and level; a second start comes back there
            Boot.Run("SaveGame");
            Assert.Contains("A\r\n129\r\nL\r\nBoot_Second\r\n", File.ReadAllText(Path.Combine(Boot.User, "ThePedestrian.save")));
            Boot.Fresh();
            Scenes.Start(Boot.Data, Boot.User);
            Host.Frames(120);
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Equal("Boot_Second", LevelImproved.current.filename);
        }

        [Fact]
        public void ASawFailsTheLevelAndThePlayerRespawnsAfterTheWait()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            Vector3 spawn = LevelImproved.current.spawn.ToSpawn_Position;
            // Moving the player 10 units right is expected to fail the level within 2 frames and
            // leave a Splatter. After 90 frames the player is back at the spawn's x.
            Boot.Run("Player_Move 10 0 0");
            Boot.Run("run 2");
            Assert.Equal(GameState.failedLevel, GameManager.GetGameState());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Splatter>());
            Boot.Run("run 90");
            Assert.Equal(GameState.playing, GameManager.GetGameState());
            Assert.Equal(spawn.x, PlayerMotorBest.GetPosition3().x, 3);
        }
    }
}

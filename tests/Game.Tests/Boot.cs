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
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static readonly string User = Path.Combine(Path.GetTempPath(), "alrivex-tests-user");

        public static void Start(string userSave = null, int frames = 120)
        {
            Host.Reset();
            if (Directory.Exists(User)) Directory.Delete(User, true);
            Directory.CreateDirectory(User);
            if (userSave != null) File.WriteAllText(Path.Combine(User, "ThePedestrian.save"), userSave);
            Scenes.Start(Data, User);
            Host.Frames(frames);
        }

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
            Assert.Equal(LevelImproved.current.spawn.ToSpawn_Position, PlayerMotorBest.GetPosition3());
            Assert.Equal(LevelImproved.current.spawn.ToSpawn_SignGUID, LevelImproved.currentSignGroup.info.guid);
        }
    }
}

/*
 * Exercises the level-file and save pipeline against a booted scene. Each test starts the game on
 * a named level through Boot.Start, then either drives LevelImproved unloading and loading or
 * calls a SaveSystem serializer directly, and checks that entity values come back unchanged. The
 * tests share global state: LevelImproved.current, ContentManager.instance, the save folder and
 * the current culture. A written save file and a swapped culture are therefore restored or removed
 * in finally blocks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AlriVex;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelFileTests
    {
        [Fact]
        public void ALevelFileLoadsEachPropFromItsPrefabImmediateAndSlow()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            LevelImproved level = LevelImproved.current;
            Assert.Equal("Boot_Props", level.filename);
            // These prop types are checked both before the unload and after the reload, so a prop
            // lost on reload fails with its type name as the message.
            EntityType[] types = { EntityType.Key, EntityType.Crate, EntityType.Door, EntityType.Lever, EntityType.Saw };
            foreach (EntityType type in types) Assert.True(level.HasProp(type), type.ToString());
            // The key's position is captured before unloading so the reloaded key can be compared
            // against it.
            Vector3 key = level.Props.First(p => p.info.type == EntityType.Key).positionDefault.Value;

            level.Unload();
            Assert.Equal(LevelImproved.Status.unloaded, level.status);
            level.Load(false, false);
            // The test advances 30 frames before checking the status, so loading is given time to
            // finish after Load returns.
            Host.Frames(30);
            Assert.Equal(LevelImproved.Status.loaded, level.status);
            foreach (EntityType type in types) Assert.True(level.HasProp(type), type.ToString());
            Assert.Equal(key, level.Props.First(p => p.info.type == EntityType.Key).positionDefault.Value);
        }

        [Fact]
        public void SaveCurrentLevelWritesTheSaveAndACompletedLevelLoadsMergedWithIt()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            LevelImproved level = LevelImproved.current;
            // This run must write Boot_Props.save under SaveSystem.PathToSave, which is checked
            // below.
            Boot.Run("SaveCurrentLevel");
            // the crate fell onto the floor since the level file placed it
            Vector3 fallen = level.Props.First(p => p.info.type == EntityType.Crate).positionDefault.Value;
            Assert.NotEqual(new Vector3(-1, -1.5f, 0), fallen);
            string save = Path.Combine(SaveSystem.PathToSave, "Boot_Props.save");
            Assert.True(File.Exists(save));
            // The finally deletes the save file even when an assertion fails, so it does not
            // outlive this test.
            try
            {
                // The level is marked completed before reloading with Load(true, false). The test
                // then expects wasLoadedWithSave and the crate at its saved, fallen position
                // rather than its level-file position.
                level.savable.SetCompleted(true, false);
                level.Unload();
                level.Load(true, false);
                Assert.True(level.wasLoadedWithSave);
                Assert.Equal(fallen, level.Props.First(p => p.info.type == EntityType.Crate).positionDefault.Value);
            }
            finally
            {
                File.Delete(save);
            }
        }

        // Write with SaveInto and read back with Load_Immediate_WithData through real entity types.
        [Fact]
        public void SaveSystemRoundTripsTheEntitiesSaveFields()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            ContentManager content = ContentManager.instance;
            ContentManager.SetSlotValue(1, 4);
            content.hatProgress = 3;
            // The serializer is given one type and its matching EntityType, so only ContentManager
            // entities are handled.
            SaveSystem serializer = new SaveSystem(new List<System.Type> { typeof(ContentManager) }, new List<EntityType> { EntityType.ContentManager });
            StringBuilder sb = new StringBuilder();
            serializer.SaveInto(new List<IEntity> { content }, sb);
            // Saved text begins with a SavefileInfo header line, then a version line, joined by
            // CRLF.
            Assert.StartsWith("|T:SavefileInfo:G:-1:PA:-1:|\r\nversion\r\n", sb.ToString());

            // The fields are cleared so the asserts prove the values came from the text. The level
            // name was captured at save time from the booted level.
            content.hatProgress = 0;
            content.slots = 0;
            content.level = "";
            // The factory returns the existing instance, so loading writes into it instead of
            // creating a new entity.
            serializer.Load_Immediate_WithData(sb.ToString(), info => content);
            Assert.Equal(3, content.hatProgress);
            Assert.Equal(4, ContentManager.GetSlotValue(1));
            Assert.Equal("Boot_Props", content.level);
        }

        // Where the culture writes a decimal comma, a field and a Property<float> still load back.
        [Fact]
        public void FloatsSavedInACommaDecimalCultureLoadBack()
        {
            Boot.Start("Props_Piston", Player_SkinType.PlayerSkin_Male);
            Piston piston = LevelImproved.current.Props.OfType<Piston>().First();
            piston.moveSpeed = 2.5f;
            piston.currentState.Value = 1.5f;
            SaveSystem serializer = new SaveSystem(new List<System.Type> { typeof(Piston) }, new List<EntityType> { EntityType.Piston });
            StringBuilder sb = new StringBuilder();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, 2.5 formats as "2,5". Only saving runs in that culture; it is restored
            // before loading.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { serializer.SaveInto(new List<IEntity> { piston }, sb); }
            finally { CultureInfo.CurrentCulture = culture; }

            piston.moveSpeed = 0;
            piston.currentState.Value = 0;
            serializer.Load_Immediate_WithData(sb.ToString(), info => piston);
            Assert.Equal(2.5f, piston.moveSpeed);
            Assert.Equal(1.5f, piston.currentState.Value);
        }

        // Empty CSV cells keep their place; an empty list's text loads as an empty list.
        [Fact]
        public void EmptyValuesLoadBackFromACSVAndAsLists()
        {
            string path = Path.GetTempFileName();
            // The empty second cell must come back as an empty string in its own position, not be
            // dropped.
            SaveSystem.SaveCSV(path, new[] { "a", "", "b", "c" }, 2);
            Assert.Equal(new[] { "a", "", "b", "c" }, SaveSystem.LoadCSV(path));
            File.Delete(path);
            Assert.Empty((PropertyList<int>)new IntListConverter().ConvertFromInvariantString(""));
            Assert.Empty((PropertyList<string>)new StringListConverter().ConvertFromInvariantString(""));
        }

        // The save's value wins and the base file's value becomes the Property's default.
        [Fact]
        public void AMergeTakesTheSaveValueAndKeepsTheBaseAsDefault()
        {
            Boot.Start("Boot_Props", Player_SkinType.PlayerSkin_Male);
            string path = SaveSystem.FindFilePath("Boot_Props", ".dat");
            string baseText = File.ReadAllText(path);
            // Only the key's TP line differs, with x moving from -3 to -2. If the file lacks this
            // exact CRLF text, both strings match and the next asserts fail.
            string saveText = baseText.Replace("TP\r\n-3,-1.5,0", "TP\r\n-2,-1.5,0");
            Dictionary<string, Prop> loaded = new Dictionary<string, Prop>();
            LevelImproved level = LevelImproved.current;
            // Unloading first means every prop is created fresh through CreateProp during the
            // merge.
            level.Unload();
            SaveSystem.Serializer.LoadMerge_WithData(baseText, saveText, info =>
            {
                object entity = level.CreateProp(info);
                // Only Prop results are recorded, keyed by guid; any other entity is returned
                // unrecorded.
                if (entity is Prop prop) loaded[info.guid] = prop;
                return entity;
            });
            Prop key = loaded.Values.First(p => p.info.type == EntityType.Key);
            Assert.Equal(new Vector3(-2, -1.5f, 0), key.positionDefault.Value);
            Assert.Equal(new Vector3(-3, -1.5f, 0), key.positionDefault.DefaultValue);
        }
    }
}

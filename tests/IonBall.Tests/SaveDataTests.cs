/*
 * Checks the save file in the storage container and the tips that the loading screen cycles
 * through. The constructor writes the current data to the file and keeps its text. Dispose resets
 * the settings, writes that text back and reruns Start, so Global.GameData is read again from the
 * restored file. Start feeds the storage selector's result to the program's private StorageResult,
 * which reads the data as the program does at start. The tests change the static Global.GameData
 * and the file freely, because every run ends with this restore.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The saved data in the storage folder, and the tips of the loading screen.
    /// </summary>
    public class SaveDataTests : IDisposable
    {
        /// <summary>
        /// The save file's text as it stood before the test.
        /// </summary>
        private readonly string m_Saved;

        /// <summary>
        /// The game started; what it holds is saved to be put back after the test.
        /// </summary>
        public SaveDataTests()
        {
            Assert.NotNull(Menus.G);
            // Saving first makes the file exist and match the data in memory, so the text kept
            // here is a complete restore point.
            Global.GameData.SaveToFile();
            m_Saved = System.IO.File.ReadAllText(SaveFile);
        }

        public void Dispose()
        {
            Menus.ResetSettings();
            // The file is written back after ResetSettings, and Start then reads it, so GameData
            // ends up rebuilt from the kept text.
            System.IO.File.WriteAllText(SaveFile, m_Saved);
            Start();
        }

        private static string SaveFile
        {
            get { return Path.Combine(Global.Container.Path, Global.StorageFile); }
        }

        /// <summary>
        /// Reads the saved data back as the program's start does, once the storage device is chosen.
        /// </summary>
        private static void Start()
        {
            // StorageResult is a private instance method. Invoke needs Menus.G to be an
            // IonBall360.
            MethodInfo storageResult = typeof(IonBall360).GetMethod("StorageResult", BindingFlags.NonPublic | BindingFlags.Instance);
            Guide.BeginShowStorageDeviceSelector(result => storageResult.Invoke(Menus.G, new object[] { result }), null);
        }

        [Fact]
        public void NewGameSavesTheDataThatTheNextStartReadsBack()
        {
            Menus.ResetSettings();
            TitleScene title = Menus.Title();
            SystemData data = Global.GameData;
            // These values are changed only in memory; the test expects starting a new game to
            // write them to the file.
            data.HighScore = 777;
            data.HighScorePlayerName = "Ion";
            data.TipIndex = 3;
            data.LastLevel = 10;
            data.GameHasBeenCompleted = true;
            Menus.Turn(title, TitleMenu.AutoAssist);
            Menus.Tap(Buttons.DPadRight);
            Menus.Title();
            Menus.Tap(Buttons.A);
            Assert.True(Menus.Until(() => Menus.G.Scene<GameScene>() != null, 30));

            // A fresh read must produce a new GameData object (NotSame), which shows the values
            // below come from the file and not from the object kept in memory.
            Start();
            Assert.NotSame(data, Global.GameData);
            Assert.Equal(777, Global.GameData.HighScore);
            Assert.Equal("Ion", Global.GameData.HighScorePlayerName);
            Assert.Equal(3, Global.GameData.TipIndex);
            Assert.Equal(10, Global.GameData.LastLevel);
            Assert.True(Global.GameData.GameHasBeenCompleted);
            // The AutoAssist choice made with DPadRight also survives: the reloaded title's menu
            // shows sub-index 1.
            Assert.Equal(1, GameHost.Field<MenuItem[]>(Menus.Title(), "m_Menus")[(int)TitleMenu.AutoAssist].SubMenuIndex);
        }

        [Fact]
        public void LosingFocusSavesTheData()
        {
            // Game's non-public Platform exposes IsActive, and setting it to false stands in for
            // losing focus. The file is deleted first, so reading 4242 back proves the focus
            // change wrote it.
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menus.G);
            PropertyInfo isActive = platform.GetType().GetProperty("IsActive");
            System.IO.File.Delete(SaveFile);
            Global.GameData.HighScore = 4242;
            try
            {
                isActive.SetValue(platform, false);
                Assert.Equal(4242, SystemData.FromFile().HighScore);
            }
            finally
            {
                isActive.SetValue(platform, true);
            }
        }

        [Fact]
        public void AMissingOrUnreadableSaveFileStartsFresh()
        {
            // With no file, start-up falls back to fresh data, where LastLevel is 1.
            System.IO.File.Delete(SaveFile);
            Start();
            Assert.Equal(1, Global.GameData.LastLevel);
            // Unterminated XML with a non-numeric HighScore must also give fresh data: HighScore 0
            // and all 10 menu sub-indexes.
            System.IO.File.WriteAllText(SaveFile, "<SystemData><HighScore>many</HighScore>");
            Start();
            Assert.Equal(0, Global.GameData.HighScore);
            Assert.Equal(10, Global.GameData.MenuSubIndexes.Length);
        }

        [Fact]
        public void EachLoadingScreenShowsTheNextTipInTurn()
        {
            // Starting at 16, two loads leave the index at 1, so it wraps around on the way.
            Global.GameData.TipIndex = 16;
            string[] shown = new string[2];
            for (int i = 0; i < 2; i++)
            {
                Scene[] scenes = i == 0 ? new Scene[] { new GameBackgroundScene(Menus.G.Manager), new GameScene(Menus.G.Manager) } : new Scene[] { new TitleScene(Menus.G.Manager) };
                LoadingScene.Load(Menus.G.Manager, true, scenes);
                LoadingScene loading = Menus.G.Scene<LoadingScene>();
                // The loading scene is gone by now, so m_Tip is read through the reference taken
                // before.
                Assert.True(Menus.Until(() => Menus.G.Scene<LoadingScene>() == null, 30));
                // Line breaks in the tip are turned into spaces so that StartsWith can match text
                // that spans a break.
                shown[i] = GameHost.Field<string>(loading, "m_Tip").Replace(Environment.NewLine, " ");
            }
            Assert.StartsWith("The credit sequence can be viewed", shown[0]);
            Assert.StartsWith("When releasing a ball, press the trigger", shown[1]);
            Assert.Equal(1, Global.GameData.TipIndex);
        }
    }
}

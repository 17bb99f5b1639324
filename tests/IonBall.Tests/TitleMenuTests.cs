/*
 * Holds the pad-driven menu helpers and the title menu tests. Until steps frames for at most
 * seconds × TargetFPS and draws a frame only when LoadingScene is the sole scene. Tap spends one
 * frame holding a button and the next releasing it. Load goes through LoadingScene and waits until
 * the target scene is Active. Turn moves the wheel one press at a time, letting each rotation
 * settle. ResetSettings puts the shared settings back before and after the settings test, so a
 * failure cannot leave them changed for the other tests.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The game's menus driven with the pad: scenes loaded as the game loads them, frames drawn only where loading needs them.
    /// </summary>
    internal static class Menus
    {
        public static GameHost G
        {
            get { return GameHost.Game; }
        }

        public static T Static<T>(Type type, string name)
        {
            // GetField returns null for a field that does not exist, so a wrong name fails here
            // with a NullReferenceException.
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Steps frames until the condition holds, drawing only when the loading screen stands alone (it loads on its draw).
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds)
        {
            // The condition is checked before every step and once more at the end. If it already
            // holds, no frame is stepped, and with a TargetFPS of 60, Until(c, 2) steps at most
            // 120 frames.
            for (int i = 0; i < seconds * Global.TargetFPS && !condition(); i++)
            {
                // The flag passed to Step decides whether that frame is drawn.
                G.Step(G.Manager.Scenes.Count == 1 && G.Scene<LoadingScene>() != null);
            }
            return condition();
        }

        public static void Tap(Buttons button)
        {
            // A held frame followed by a released frame, both undrawn, gives the scene exactly one
            // press.
            G.Hold(button, true);
            G.Step(false);
            G.Hold(button, false);
            G.Step(false);
        }

        public static T Load<T>(bool slow, params Scene[] scenes) where T : Scene
        {
            LoadingScene.Load(G.Manager, slow, scenes);
            // Loading is finished only when the loading scene is gone and the target scene exists
            // and is Active.
            Assert.True(Until(() => G.Scene<LoadingScene>() == null && G.Scene<T>() != null && G.Scene<T>().State == SceneState.Active, 30));
            return G.Scene<T>();
        }

        /// <summary>
        /// A fresh title with its menu showing for the pad.
        /// </summary>
        public static TitleScene Title()
        {
            TitleScene title = Load<TitleScene>(false, new TitleScene(G.Manager));
            // A is tapped only while the title still waits for a controlling pad, as it does after
            // a start.
            if (Global.GettingActiveController)
            {
                Tap(Buttons.A);
            }
            return title;
        }

        /// <summary>
        /// A game as New Game loads it (at another first level if given), played until its level is on.
        /// </summary>
        public static GameScene Game(int level = 0)
        {
            // This is the slow load with both scenes, the background scene first.
            GameScene game = Load<GameScene>(true, new GameBackgroundScene(G.Manager), new GameScene(G.Manager));
            if (level > 0)
            {
                // The start level is changed after loading but before the wait for Playing.
                GameHost.Field<IBEngine>(game, "m_Engine").SetStartLevel(level, 0);
            }
            Assert.True(Until(() => GameHost.Field<GameMode>(game, "m_Mode") == GameMode.Playing, 15));
            return game;
        }

        /// <summary>
        /// Turns the wheel down to an item.
        /// </summary>
        public static void Turn(TitleScene title, TitleMenu item)
        {
            // The wheel only moves down here, so an item above the current one leaves it
            // unchanged. Each press waits up to a second for m_RotateWheelDir to return to 0, so
            // the next press is not lost while the wheel turns.
            while (GameHost.Field<int>(title, "m_MenuIndex") < (int)item)
            {
                Tap(Buttons.DPadDown);
                Assert.True(Until(() => GameHost.Field<int>(title, "m_RotateWheelDir") == 0, 1));
            }
            G.Step(false);
        }

        public static string Message()
        {
            MessageBoxScene box = G.Scene<MessageBoxScene>();
            // Gives null when no message box is open.
            return box == null ? null : GameHost.Field<string>(box, "m_Message");
        }

        /// <summary>
        /// Puts back the title's settings and what they set.
        /// </summary>
        public static void ResetSettings()
        {
            // Clearing all sub-indexes to 0 returns every title setting to its first option.
            Array.Clear(Global.GameData.MenuSubIndexes, 0, Global.GameData.MenuSubIndexes.Length);
            Global.GameDifficulty = Difficulty.Normal;
            Global.GameAssistLevel = AutoAssistLevel.Off;
            Global.ControllerHintsOn = true;
            AudioManager.SetMasterVolumes(1f, 1f);
        }
    }

    public class TitleMenuTests
    {
        [Fact]
        public void WheelTurnsLeftAndRightChangeSettingsAndAAppliesThem()
        {
            // Settings are reset both before the test and in the finally block, so the shared
            // statics do not carry over into other tests even if an assertion fails.
            Menus.ResetSettings();
            TitleScene title = Menus.Title();
            try
            {
                Menus.Turn(title, TitleMenu.Difficulty);
                Menus.Tap(Buttons.DPadLeft);
                Menus.Turn(title, TitleMenu.AmbienceVolume);
                Menus.Tap(Buttons.DPadRight);
                Menus.Turn(title, TitleMenu.EffectsVolume);
                Menus.Tap(Buttons.DPadLeft);
                // From all zeros, left on Difficulty wraps to 2, right on the ambience volume
                // gives 1, and left on the effects volume wraps to 2. Untouched items stay 0.
                Assert.Equal(new int[] { 2, 0, 0, 1, 2 }, Global.GameData.MenuSubIndexes.Skip(2).Take(5));
                // Changing a sub-index alone leaves the volume at 1 until A applies it.
                Assert.Equal(1f, AudioManager.MasterAmbientVolume);

                Menus.Tap(Buttons.A);
                Assert.Equal(Difficulty.Hard, Global.GameDifficulty);
                // Ambience option 1 applies 0.45, and effects option 2 applies 0.
                Assert.Equal(0.45f, AudioManager.MasterAmbientVolume);
                Assert.Equal(0f, AudioManager.MasterEffectsVolume);

                Menus.Tap(Buttons.DPadUp);
                // Up turns the wheel back one item, from the effects volume to the ambience
                // volume.
                Assert.True(Menus.Until(() => GameHost.Field<int>(title, "m_MenuIndex") == (int)TitleMenu.AmbienceVolume, 1));
            }
            finally
            {
                Menus.ResetSettings();
            }
        }

        [Fact]
        public void UnlockFullGameSignsInThenSaysALiveAccountIsRequired()
        {
            Menus.Title();
            // Player one is signed out so that the first X press has to sign in.
            Gamer.SignedInGamers[PlayerIndex.One] = null;
            Menus.Tap(Buttons.X);
            Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
            Assert.Null(Menus.Message());

            // The second X, now signed in, brings up the Live account message, and A closes it
            // with the game still in trial mode.
            Menus.Tap(Buttons.X);
            Assert.Equal("Live account required to purchase game", Menus.Message());
            Menus.Tap(Buttons.A);
            Assert.Null(Menus.Message());
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void CreditSequenceIsLockedUntilTheGameIsCompleted()
        {
            TitleScene title = Menus.Title();
            Menus.Turn(title, TitleMenu.CreditSequence);
            // A and B each close the locked message, and no end sequence scene is started.
            foreach (Buttons close in new Buttons[] { Buttons.A, Buttons.B })
            {
                Menus.Tap(Buttons.A);
                Assert.Equal("Complete the game to unlock credit sequence", Menus.Message());
                Menus.Tap(close);
                Assert.Null(Menus.Message());
            }
            Assert.Null(Menus.G.Scene<EndSequenceScene>());
        }

        [Fact]
        public void SubMenusWrapAndItemsWithoutThemDoNotChange()
        {
            TitleScene title = Menus.Title();
            MenuItem[] items = GameHost.Field<MenuItem[]>(title, "m_Menus");
            // NewGame has no sub-menu, so ChangeSubMenu refuses. On ControllerHints, −1 wraps
            // round to index 1.
            Assert.False(items[(int)TitleMenu.NewGame].ChangeSubMenu(1));
            Assert.True(items[(int)TitleMenu.ControllerHints].ChangeSubMenu(-1));
            Assert.Equal(1, items[(int)TitleMenu.ControllerHints].SubMenuIndex);
        }
    }
}

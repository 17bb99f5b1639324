/*
 * Drives the pause scene with pad buttons and checks what each button leads to. Start in a game
 * slides the pause in from above with the high score, and A resumes. The menu items mute the music
 * and effects and then unmute them. Quit asks a question: B keeps the pause and yes loads the
 * title. Back inside a game freezes the engine without any pause scene, and Back over the XP stats
 * opens a pause that B closes, leaving the stats active. Private fields are read by reflection,
 * and tests that open the pause wait through Pause until the scene is Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The pause scene over a game and over the XP stats, its menu, and the engine's own pause.
    /// </summary>
    public class PauseTests
    {
        /// <summary>
        /// Taps the button, then finds the pause scene it opened and asserts that the scene reaches
        /// Active within one second, so later taps reach a settled scene.
        /// </summary>
        private static PauseScene Pause(Buttons button)
        {
            Menus.Tap(button);
            PauseScene pause = Menus.G.Scene<PauseScene>();
            Assert.True(Menus.Until(() => pause.State == SceneState.Active, 1));
            return pause;
        }

        /// <summary>
        /// Reads the text of one of the scene's private SpriteText fields, named by the caller.
        /// </summary>
        private static string Text(PauseScene pause, string field)
        {
            return GameHost.Field<SpriteText>(pause, field).Text;
        }

        [Fact]
        public void StartSlidesInThePauseWithTheHighScoreAndResumeGoesBackToTheGame()
        {
            Menus.Game();
            // Global.GameData is static and shared by every test, so the high score and name are
            // kept here and restored in finally.
            int score = Global.GameData.HighScore;
            string name = Global.GameData.HighScorePlayerName;
            Global.GameData.HighScore = 4321;
            Global.GameData.HighScorePlayerName = "Ion";
            try
            {
                Menus.Tap(Buttons.Start);
                PauseScene pause = Menus.G.Scene<PauseScene>();
                Assert.Equal(SceneState.TransitionOn, pause.State);
                // In TransitionOn the scene still sits above the screen (negative Y) and comes to
                // rest at zero once Active, which is the slide in.
                Assert.True(pause.Position.Y < 0);
                Assert.True(Menus.Until(() => pause.State == SceneState.Active, 1));
                Assert.Equal(Vector2.Zero, pause.Position);
                // m_SceneItems is private to the base Scene, so it is looked up on typeof(Scene),
                // because reflection on the derived type does not return a base class's private
                // fields.
                Assert.Contains(((List<SceneItem>)typeof(Scene).GetField("m_SceneItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pause)).OfType<SpriteText>(), t => t.Text == "High Score: 4321 - Ion");

                Menus.Tap(Buttons.A);
                Assert.True(Menus.Until(() => Menus.G.Scene<PauseScene>() == null, 1));
            }
            finally
            {
                Global.GameData.HighScore = score;
                Global.GameData.HighScorePlayerName = name;
            }
        }

        [Fact]
        public void MuteMusicAndMuteEffectsToggleTheirTextAndTheVolumes()
        {
            Menus.Game();
            PauseScene pause = Pause(Buttons.Start);
            // One DPadDown from the top item selects Mute Music. The first A mutes it: master
            // ambient volume 0 and every level ambient controller at 0. The second A restores 1.
            Menus.Tap(Buttons.DPadDown);
            Menus.Tap(Buttons.A);
            Assert.Equal("Mute Music: (On)", Text(pause, "m_MuteAmbient"));
            Assert.Equal(0f, AudioManager.MasterAmbientVolume);
            Assert.All(AudioTests.Controllers(SoundLayerSetType.LevelAmbient, 0), c => Assert.Equal(0f, c.Volume));
            Menus.Tap(Buttons.A);
            Assert.Equal("Mute Music: (Off)", Text(pause, "m_MuteAmbient"));
            Assert.Equal(1f, AudioManager.MasterAmbientVolume);

            // One step further down is Mute Effects, which toggles the master effects volume in
            // the same way.
            Menus.Tap(Buttons.DPadDown);
            Menus.Tap(Buttons.A);
            Assert.Equal("Mute Effects: (On)", Text(pause, "m_MuteEffects"));
            Assert.Equal(0f, AudioManager.MasterEffectsVolume);
            Menus.Tap(Buttons.A);
            Assert.Equal("Mute Effects: (Off)", Text(pause, "m_MuteEffects"));
            Assert.Equal(1f, AudioManager.MasterEffectsVolume);
        }

        [Fact]
        public void QuitGameAsksNoReturnsToThePauseAndYesLoadsTheTitle()
        {
            Menus.Game();
            PauseScene pause = Pause(Buttons.Start);
            // Four steps down from the top reach Quit Game.
            for (int i = 0; i < 4; i++)
            {
                Menus.Tap(Buttons.DPadDown);
            }
            Menus.Tap(Buttons.A);
            Assert.Equal("Are you sure you want to quit?", Menus.Message());
            // B dismisses the question and leaves the pause Active underneath.
            Menus.Tap(Buttons.B);
            Assert.Null(Menus.Message());
            Assert.Equal(SceneState.Active, pause.State);

            // The selection is still on Quit Game, so the first A asks again and the second
            // answers it. The 30 s wait leaves room for the loading scene.
            Menus.Tap(Buttons.A);
            Menus.Tap(Buttons.A);
            Assert.True(Menus.Until(() => Menus.G.Scene<LoadingScene>() == null && Menus.G.Scene<TitleScene>() != null, 30));
            Assert.Null(Menus.G.Scene<GameScene>());
        }

        [Fact]
        public void BackInAGameTogglesTheEnginesPause()
        {
            GameScene game = Menus.Game();
            IBBall ball = (IBBall)GameHost.Field<IBEngine>(game, "m_Engine").Balls[0];
            // The ball is freed at (400, 500) and aimed straight up, so it moves on every frame
            // that the engine runs.
            ball.Held = false;
            ball.Position = new Vector2(400, 500);
            ball.Direction = new Vector2(0, -1);
            Menus.Tap(Buttons.Back);
            Vector2 position = ball.Position;
            // A condition that is always false makes Until just step frames for the given time.
            Menus.Until(() => false, 0.5);
            Assert.Equal(position, ball.Position);
            Assert.Null(Menus.G.Scene<PauseScene>());

            // A second Back resumes the engine, so the ball has moved within 0.2 s.
            Menus.Tap(Buttons.Back);
            Menus.Until(() => false, 0.2);
            Assert.NotEqual(position, ball.Position);
        }

        [Fact]
        public void BackOverTheXPStatsPauses()
        {
            IBEngine engine = GameHost.Field<IBEngine>(Menus.Game(), "m_Engine");
            // Keeps the lowest non-eternal brick (largest Y) and deactivates all others, eternal
            // ones included. The ball is launched 60 px below that brick, straight up, to clear
            // the level.
            IBBrick last = engine.Bricks().Where(b => b.BrickType != BrickType.Eternal).OrderBy(b => b.Position.Y).Last();
            engine.Bricks().Where(b => b != last).ToList().ForEach(b => b.Active = false);
            ((IBBall)engine.Balls[0]).Launch(last.Bounds.Center.X, last.Bounds.Bottom + 60, 0, -1);
            Assert.True(Menus.Until(() => Menus.G.Scene<XPStatScene>() != null && Menus.G.Scene<XPStatScene>().State == SceneState.Active, 60));
            PauseScene pause = Pause(Buttons.Back);
            // B closes this pause and the XP stats underneath stay Active.
            Menus.Tap(Buttons.B);
            Assert.True(Menus.Until(() => Menus.G.Scene<PauseScene>() == null, 1));
            Assert.Equal(SceneState.Active, Menus.G.Scene<XPStatScene>().State);
        }
    }
}

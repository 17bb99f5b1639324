/*
 * Drives the start of the game on the shared GameHost.Game. StartOver re-enters the first scene
 * through LoadingScene with GettingActiveController set, and ToMenu waits for the title and
 * presses A to claim the pad. The tests then check which hints and menus show, which player
 * controls the game, and that Quit or Back saves the data and requests exit. Because every test
 * uses the same game, the quit test clears the exit flag afterwards.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The start: logo, title, the controlling pad, and leaving the game.
    /// </summary>
    public class StartTests
    {
        private GameHost Game
        {
            get { return GameHost.Game; }
        }

        /// <summary>
        /// Starts over as IonBall360.Initialize does: the logo scene, waiting for a pad.
        /// </summary>
        private void StartOver()
        {
            // This is set before the load, so the title waits for a pad to claim control.
            Global.GettingActiveController = true;
            LoadingScene.Load(Game.Manager, false, new TelvaRiaScene(Game.Manager));
            // The wait is not asserted here; the first test checks its outcome.
            Game.RunUntil(() => Game.Scene<TelvaRiaScene>() != null && !Global.Loading, 5);
        }

        private TitleScene ToMenu()
        {
            StartOver();
            Assert.True(Game.RunUntil(() => Game.Scene<TitleScene>() != null && !Global.Loading, 20));
            // A pressed on pad one claims control, which makes PlayerIndex.One the controlling
            // player.
            Game.Press(Buttons.A);
            return Game.Scene<TitleScene>();
        }

        [Fact]
        public void StartShowsTheLogoThenTheTitleWithItsContinueHint()
        {
            StartOver();
            Assert.NotNull(Game.Scene<TelvaRiaScene>());
            Assert.Null(Game.Scene<TitleScene>());

            Assert.True(Game.RunUntil(() => Game.Scene<TitleScene>() != null && !Global.Loading, 20));
            Assert.Null(Game.Scene<TelvaRiaScene>());
            ControllerHint hint = GameHost.Field<ControllerHint>(Game.Scene<TitleScene>(), "m_PressAHint");
            Assert.False(hint.Hidden);
            // Every menu item stays hidden until a pad has claimed control.
            Assert.All(GameHost.Field<MenuItem[]>(Game.Scene<TitleScene>(), "m_Menus"), menu => Assert.True(menu.Hidden));
        }

        [Fact]
        public void ATurnsThePadIntoTheControllingOneAndBringsUpTheWheel()
        {
            TitleScene title = ToMenu();

            Assert.False(Global.GettingActiveController);
            Assert.Equal(PlayerIndex.One, Global.ControllingPlayer);
            Assert.True(GameHost.Field<ControllerHint>(title, "m_PressAHint").Hidden);
            Assert.All(GameHost.Field<MenuItem[]>(title, "m_Menus"), menu => Assert.False(menu.Hidden));
        }

        [Theory]
        [InlineData(Buttons.A)]
        [InlineData(Buttons.Back)]
        public void QuitAndBackSaveTheDataAndExit(Buttons button)
        {
            TitleScene title = ToMenu();
            string file = Path.Combine(Global.Container.Path, Global.StorageFile);
            // The save file is deleted first, so the later read can only find data written by this
            // quit.
            File.Delete(file);
            if (button == Buttons.A)
            {
                // The test steps down to Quit, waiting half a second between presses while the
                // wheel turns.
                while (GameHost.Field<int>(title, "m_MenuIndex") < (int)TitleMenu.Quit)
                {
                    Game.Press(Buttons.DPadDown);
                    Game.Run(0.5);
                }
            }
            // A distinctive tip index is set so it can be found in the saved file.
            Global.GameData.TipIndex = 7;

            Game.Press(button);

            // The base Game's private _shouldExit field is read by reflection as the sign that an
            // exit was requested.
            FieldInfo exiting = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)exiting.GetValue(Game));
            Assert.Equal(7, SystemData.FromFile().TipIndex);

            // the test goes on with the same game
            exiting.SetValue(Game, false);
            // Bloom is initialised again before later tests use the same game.
            Game.Manager.Bloom.Initialise();
        }
    }
}

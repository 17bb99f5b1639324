/*
 * Exercises play mechanics and the upgrade shop on one shared running game: a falling mutator that
 * the platform catches, a moving hazard that the ball destroys, and buying from or leaving the
 * shop opened over a game in play. Each test takes the host and a playing scene from Play and
 * steers the IBEngine directly, by resetting the platform, zeroing a timer or placing objects. It
 * then steps frames, polling with Play.Until against a budget in seconds. The bought levels sit on
 * the static IBEngine.ShopUpgrades, so the assertions read them there rather than from the shop
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Mutators and mechanoids in a game in play, and the shop that sells the upgrades.
    /// </summary>
    public class ShopTests : IClassFixture<TitleAfterwards>
    {
        /// <summary>
        /// The hand's rotation is the tests' measure of mutator time: above zero while a mutator
        /// runs, back to exactly zero once it ends.
        /// </summary>
        private static float TimerHand(GameScene scene)
        {
            return Play.Part(scene, CompositeType.HUD, "Mutator_TimerHand").Rotation;
        }

        [Fact]
        public void MutatorFallsIsCaughtRunsWithItsIconAndTimerThenEnds()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            engine.ResetPlatform();
            // XNA screen y grows downward, so this starts the mutator 300 units above the
            // platform, and it has to fall onto it.
            engine.DropMutator(Mutator.BulkUp, engine.Platform.Position - new Vector2(0, 300));
            // The dropped mutator is taken as the last one in the list, so it can be checked for
            // deactivation once it is caught.
            IBObject mutator = engine.GameObjects[GameObjectType.Mutator].Last();

            Assert.True(Play.Until(() => engine.MutatorActive, 3));
            Assert.False(mutator.Active);
            Assert.Equal(Mutator.BulkUp, engine.Platform.CurrentMutator);
            // BulkUp widens the platform cells from 128 to 192, that is 1.5 times. The end of the
            // test checks that they return to 128.
            Assert.Equal(192, engine.Platform.Info.CellWidth);
            Assert.True(Play.Field<Sequencer>(scene, "m_EnergyBarSequencer").Executing);
            // Three seconds of play give the timer hand time to turn away from zero.
            g.Run(3);
            Assert.True(TimerHand(scene) > 0);

            Assert.True(Play.Until(() => !engine.MutatorActive, 10));
            Assert.Equal(0, TimerHand(scene));
            Assert.Equal(128, engine.Platform.Info.CellWidth);
        }

        [Fact]
        public void MechanoidMovesAndTheBallDestroysIt()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            engine.ResetPlatform();
            // With the spawn timer zeroed, the next step is expected to spawn a hazard, which is
            // then taken as the last in the list.
            Play.SetField(engine, "m_HazardTimer", 0.0);
            g.Step();
            IBHazard hazard = (IBHazard)engine.GameObjects[GameObjectType.Hazard].Last();
            Vector2 position = hazard.Position;
            // One second of play must move the hazard off its spawn position.
            g.Run(1);
            Assert.NotEqual(position, hazard.Position);

            int score = engine.Score;
            // clear of the bricks, with the ball coming up at it
            hazard.Position = new Vector2(IBGlobal.PlayArea.Center.X, 400);
            ((IBBall)engine.Balls[0]).Launch(hazard.Position.X, 460, 0, -1);
            // The ball is launched from y 460, 60 units below the hazard at 400, heading straight
            // up along (0, -1), so it should reach the hazard within a second.
            Assert.True(Play.Until(() => !hazard.Active, 1));
            Assert.True(engine.Score > score);
            // The hazard leaves the object list one step after it goes inactive, not in the same
            // frame.
            g.Step();
            Assert.DoesNotContain(hazard, engine.GameObjects[GameObjectType.Hazard]);
        }

        /// <summary>
        /// The shop as a finished level opens it, over a game in play, with the XP given.
        /// </summary>
        private static ShopScene Shop(GameScene scene, int xp)
        {
            GameHost g = Play.G;
            // XP is set before the shop scene is added, so the shop starts out with that amount.
            Play.Engine(scene).XP = xp;
            g.Manager.AddScene(new ShopScene(g.Manager, Play.Engine(scene)));
            Assert.True(Play.Until(Play.Loaded<ShopScene>, 5));
            return g.Scene<ShopScene>();
        }

        [Fact]
        public void ShopListsTheUpgradesAndThePadBuysOne()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            ShopScene shop = Shop(scene, 500);
            ShopWindow window = Play.Field<ShopWindow>(shop, "m_ItemsWindow");
            List<ShopWindowItem> items = Play.Field<List<ShopWindowItem>>(window, "m_WindowItems");
            // The window lists one item per upgrade, in the same order as ShopUpgrades.Values.
            Assert.Equal(IBEngine.ShopUpgrades.Values, items.Select(i => i.Upgrade));
            g.Step();

            // down to the platform shields, the list scrolling with the highlight
            Play.Press(Buttons.DPadDown);
            // Together with the first down press this moves the highlight 0 → 1 → 2 → 1 → 2, so it
            // ends on index 2.
            Play.Press(Buttons.DPadDown);
            Play.Press(Buttons.DPadUp);
            Play.Press(Buttons.DPadDown);
            Assert.Equal(2, Play.Field<int>(window, "m_HighlightedIndex"));
            g.Run(1);
            // After a second of scrolling, the offset must have settled within 10 of ScrollMin.
            Assert.InRange(window.ScrollOffsetY, window.ScrollMin, window.ScrollMin + 10);

            // A with nothing added, or more than the XP covers, buys nothing
            Play.Press(Buttons.A);
            // Four Y presses raise the pending cost to 1200. That is more than the 500 XP, so the
            // XP counter shows dashes, and the following A press leaves the shop open.
            for (int i = 0; i < 4; i++)
            {
                Play.Press(Buttons.Y);
            }
            Assert.Equal("01200", Play.Counter(shop, "m_TotalFR"));
            Assert.Equal("------", Play.Counter(shop, "m_XPFR"));
            Play.Press(Buttons.A);
            Assert.Equal(SceneState.Active, shop.State);

            // Three X presses bring the pending cost down to 120, leaving 500 − 120 = 380 XP,
            // which is the amount the purchase then deducts.
            for (int i = 0; i < 3; i++)
            {
                Play.Press(Buttons.X);
            }
            Assert.Equal("00120", Play.Counter(shop, "m_TotalFR"));
            Assert.Equal("000380", Play.Counter(shop, "m_XPFR"));
            Play.Press(Buttons.A);
            Assert.Equal(380, engine.XP);
            Assert.Equal(1, IBEngine.ShopUpgrades[UpgradeType.PlatformShields].BoughtLevel);

            // the next platform comes with the shield bought
            Assert.True(Play.Until(() => Play.G.Scene<ShopScene>() == null && Play.Mode(scene) == GameMode.Playing, 15));
            Assert.Equal(1, engine.Platform.Shields);
            Assert.Equal("1", Play.Counter(scene, "m_ShieldFR"));
        }

        [Fact]
        public void ShopBackPausesAndBLeavesWithoutBuying()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            ShopScene shop = Shop(scene, 500);
            // Y adds a pending level. The final checks show that leaving discards it.
            Play.Press(Buttons.Y);

            // Back opens the pause scene over the shop. B closes it again and returns the shop to
            // Active.
            Play.Press(Buttons.Back);
            Assert.True(Play.Until(Play.Loaded<PauseScene>, 3));
            Play.Press(Buttons.B);
            Assert.True(Play.Until(() => g.Scene<PauseScene>() == null && shop.State == SceneState.Active, 3));

            Play.Press(Buttons.B);
            Assert.Equal(500, Play.Engine(scene).XP);
            // Every upgrade's Level equals its BoughtLevel again, so the pending level was
            // dropped, and the XP stays at 500.
            Assert.True(IBEngine.ShopUpgrades.Values.All(u => u.Level == u.BoughtLevel));
            Assert.True(Play.Until(() => g.Scene<ShopScene>() == null, 3));
        }
    }
}

/*
 * Plays boss levels, the end of the demo, continuing a saved game and the end of the game. Each
 * case is set up by writing private fields and saved data, then the test waits on conditions with
 * time limits. GameAt starts a new game, changes its start level before play begins and waits for
 * Playing; Hit sets the boss's hit points and launches the ball at it. The tests that set the last
 * level, the completed flag, trial mode or the continuing flag put them back in finally and save
 * again. xUnit creates TitleAfterwards once for the class and disposes it after its last test.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Boss levels, the end of the demo, projectiles, continuing a game and the end of the game.
    /// </summary>
    public class BossTests : IClassFixture<TitleAfterwards>
    {
        /// <summary>
        /// A new game whose first level is set, while the background scrolls, to the one given; in play.
        /// </summary>
        private static GameScene GameAt(int level, bool trial = true)
        {
            GameScene scene = Play.NewGame(trial);
            // Set before play begins, so the level that starts is the one given; the assert below
            // checks that it took.
            Play.Engine(scene).SetStartLevel(level, 0);
            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 15));
            Assert.Equal(level, Play.Engine(scene).Level);
            return scene;
        }

        /// <summary>
        /// Single throws unless exactly one boss object exists.
        /// </summary>
        private static IBBoss Boss(IBEngine engine) => (IBBoss)engine.GameObjects[GameObjectType.Boss].Single();

        /// <summary>
        /// Leaves the boss the hit points given and sends the ball into its body beside its shield.
        /// </summary>
        private static void Hit(IBEngine engine, int hitPoints = 1)
        {
            IBBoss boss = Boss(engine);
            Play.SetField(boss, "m_HitPoints", hitPoints);
            ((IBBall)engine.Balls[0]).Launch(boss.Position.X + 80, boss.Position.Y + 150, 0, -1);
        }

        [Fact]
        public void BossLevelPlaysToItsEndAndSavesTheNextLevel()
        {
            GameHost g = Play.G;
            int lastLevel = Global.GameData.LastLevel;
            try
            {
                // Level 5 with trial off; 5 + 1 is the 6 expected as the last level below.
                GameScene scene = GameAt(5, false);
                IBEngine engine = Play.Engine(scene);
                IBBoss boss = Boss(engine);
                // On a boss level, the scene's level name shows the boss's name.
                Assert.Equal(engine.BossName, Play.Field<SpriteText>(scene, "m_LevelName").Text);
                Assert.True(Play.Field<bool>(scene, "m_BossPlateSequencerRun"));
                // Kept to show, once a projectile is out, that the boss has moved.
                float x = boss.Position.X;

                // it moves and fires
                Assert.True(Play.Until(() => engine.Projectiles.Any(p => p.Active), 4));
                Assert.NotEqual(x, boss.Position.X);
                g.Step();

                // it is hit, and explodes
                Hit(engine, 2);
                // A hit with 2 points left leaves 1, and at that point the boss draws its
                // alternate texture.
                Assert.True(Play.Until(() => boss.HitPoints == 1, 1));
                Assert.True(boss.UseAltTexture);
                g.Step();
                Hit(engine);
                // The last hit turns on the private active flag of the boss's emitter trigger, and
                // no projectile stays active.
                Assert.True(Play.Until(() => Play.Field<bool>(Play.Field<EmitterSetTrigger>(scene, "m_BossEmitterTrigger"), "m_Active"), 1));
                Assert.DoesNotContain(engine.Projectiles, p => p.Active);
                g.Step();

                // then the level ends and the next level is the one to continue from
                Assert.True(Play.Until(() => !boss.Active, 5));
                Assert.Equal(6, Global.GameData.LastLevel);
                Assert.False(Play.Field<bool>(Play.Field<EmitterSetTrigger>(scene, "m_BossEmitterTrigger"), "m_Active"));
                Assert.True(Play.Until(() => g.Scene<XPStatScene>() != null, 60));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Global.GameData.LastLevel = lastLevel;
                Global.GameData.SaveToFile();
            }
        }

        [Fact]
        public void ProjectilesTakeThePlatformsShieldsThenThePlatform()
        {
            GameScene scene = GameAt(5);
            IBEngine engine = Play.Engine(scene);
            // With one shield, the first projectile hit takes it, leaving the lives unchanged and
            // the shield counter at 0; the next hit costs a life and the game moves to
            // NewPlatform.
            engine.Platform.Shields = 1;
            int lives = engine.Lives;

            Assert.True(Play.Until(() => engine.Platform.Shields == 0, 10));
            Assert.True(engine.Platform.IsHit);
            Assert.Equal("0", Play.Counter(scene, "m_ShieldFR"));
            Assert.Equal(lives, engine.Lives);
            Play.G.Step();
            Assert.True(Play.Until(() => engine.Lives == lives - 1, 10));
            Assert.Equal(GameMode.NewPlatform, Play.Mode(scene));
        }

        [Fact]
        public void DemoEndsAfterItsBossAndATakesThePlayerToTheTitle()
        {
            GameHost g = Play.G;
            int lastLevel = Global.GameData.LastLevel;
            try
            {
                // Trial is left on, so beating the boss at BaseBossLevel ends the demo.
                GameScene scene = GameAt(IBEngine.BaseBossLevel);
                Hit(Play.Engine(scene));
                Assert.True(Play.Until(Play.Loaded<EndDemoScene>, 60));
                // A is pressed only once the scene is active, so the press reaches it.
                Assert.True(Play.Until(() => g.Scene<EndDemoScene>().State == SceneState.Active, 2));
                g.Step();
                Play.Press(Buttons.A);
                Assert.True(Play.Until(Play.Loaded<TitleScene>, 30));
            }
            finally
            {
                Global.GameData.LastLevel = lastLevel;
                Global.GameData.SaveToFile();
            }
        }

        [Fact]
        public void ContinueGameResumesAfterTheLastBossWithTheShopFirst()
        {
            GameHost g = Play.G;
            int lastLevel = Global.GameData.LastLevel;
            try
            {
                Play.Title(false);
                // Set after the title loads, so continuing reads level 11; the XPBonus bought here
                // is expected to be cleared, since continuing starts with every upgrade at 0.
                Global.GameData.LastLevel = 11;
                IBEngine.ShopUpgrades[UpgradeType.XPBonus].AddLevel();
                IBEngine.ShopUpgrades[UpgradeType.XPBonus].PurchaseUpgrade();
                Play.Choose(TitleMenu.ContinueGame);
                Assert.True(Play.Until(Play.Loaded<GameScene>, 30));
                GameScene scene = g.Scene<GameScene>();
                IBEngine engine = Play.Engine(scene);
                Assert.Equal(11, engine.Level);
                // Continuing grants 120 XP per level: 11 * 120 = 1320.
                Assert.Equal(11 * 120, engine.XP);
                Assert.True(IBEngine.ShopUpgrades.Values.All(u => u.Level == 0));

                // The shop opens first; B leaves it, and play resumes on the same level.
                Assert.True(Play.Until(() => g.Scene<ShopScene>() != null && g.Scene<ShopScene>().State == SceneState.Active, 15));
                Play.Press(Buttons.B);
                Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 8));
                Assert.Equal(11, engine.Level);
                // The continuing flag is cleared once play starts.
                Assert.False(Global.Continuing);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Global.GameData.LastLevel = lastLevel;
                Global.GameData.SaveToFile();
                Global.Continuing = false;
            }
        }

        [Fact]
        public void ContinueGameInTrialLeadsToTheShopThenTheFirstLevel()
        {
            GameHost g = Play.G;
            int lastLevel = Global.GameData.LastLevel;
            try
            {
                // Trial stays on, so a last level of 6 still leads to the shop and then to level
                // 1.
                Play.Title();
                Global.GameData.LastLevel = 6;
                Play.Choose(TitleMenu.ContinueGame);
                Assert.True(Play.Until(Play.Loaded<GameScene>, 30));
                GameScene scene = g.Scene<GameScene>();
                Assert.True(Play.Until(() => g.Scene<ShopScene>() != null && g.Scene<ShopScene>().State == SceneState.Active, 15));
                Play.Press(Buttons.B);
                Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 8));
                Assert.Equal(1, Play.Engine(scene).Level);
            }
            finally
            {
                Global.GameData.LastLevel = lastLevel;
                Global.GameData.SaveToFile();
                Global.Continuing = false;
            }
        }

        [Fact]
        public void CompletingTheLastLevelShowsTheEndSequenceThenTheTitleOpensIt()
        {
            GameHost g = Play.G;
            try
            {
                // The last level with trial off; one hit ends it.
                GameScene scene = GameAt(IBEngine.TotalLevels, false);
                Hit(Play.Engine(scene));
                Assert.True(Play.Until(Play.Loaded<EndSequenceScene>, 60));
                Assert.True(Global.GameData.GameHasBeenCompleted);

                // A only once the scroll has ended
                g.Step();
                Play.Press(Buttons.A);
                // An A pressed before the scroll ends starts no loading.
                Assert.Null(g.Scene<LoadingScene>());
                // Waits for the first background layer to reach 0.9, the end of the scroll, before
                // A takes effect.
                Assert.True(Play.Until(() => Play.Field<BGLayer[]>(g.Scene<EndSequenceScene>(), "m_Layers")[0].NormalY == 0.9f, 60));
                Play.Press(Buttons.A);
                Assert.True(Play.Until(Play.Loaded<TitleScene>, 30));

                // the title's Credit Sequence opens it now; Back leaves it
                Play.Choose(TitleMenu.CreditSequence);
                // With the game completed, the title's Credit Sequence opens the same scene, and
                // Back leaves it.
                Assert.True(Play.Until(Play.Loaded<EndSequenceScene>, 30));
                g.Step();
                Play.Press(Buttons.Back);
                Assert.True(Play.Until(Play.Loaded<TitleScene>, 30));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // Clears the completed flag so later tests start from an uncompleted game.
                Global.GameData.GameHasBeenCompleted = false;
                Global.GameData.SaveToFile();
            }
        }
    }
}

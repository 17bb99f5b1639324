using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;
using static IonBall.Tests.Play;

namespace IonBall.Tests
{
    /// <summary>
    /// The HUD of a started game: its sequences on the composite textures, its counters, and the helpers they rest on.
    /// </summary>
    public class HudTests : IClassFixture<HudTests.BackToTitle>
    {
        /// <summary>
        /// Leaves the game at the title after these tests, so that no game scene listens to the engine's events.
        /// </summary>
        public class BackToTitle : IDisposable
        {
            public void Dispose()
            {
                GameHost game = GameHost.Game;
                if (game.Scene<GameScene>() != null)
                {
                    LoadingScene.Load(game.Manager, false, new TitleScene(game.Manager));
                    game.RunUntil(() => game.Scene<GameScene>() == null && game.Scene<LoadingScene>() == null, 30);
                }
            }
        }

        /// <summary>
        /// A new game scene in play, started as the title's New Game starts one.
        /// </summary>
        private static GameScene Playing()
        {
            GameHost game = GameHost.Game;
            LoadingScene.Load(game.Manager, false, new GameBackgroundScene(game.Manager), new GameScene(game.Manager));
            Assert.True(game.RunUntil(() => game.Scene<GameScene>() != null && game.Scene<LoadingScene>() == null
                && Field<GameMode>(game.Scene<GameScene>(), "m_Mode") == GameMode.Playing, 30));
            return game.Scene<GameScene>();
        }

        private static CompositeDrawInfo Part(GameScene scene, CompositeType composite, string key, int index)
        {
            return Field<CompositeTextureRenderer>(scene, "m_CompositeRenderer").GetDrawInfo(composite, key, index);
        }

        /// <summary>
        /// Runs the scene's own update, without drawing, until the condition holds; false if it did not within the time.
        /// </summary>
        private static bool UpdateUntil(GameScene scene, Func<bool> condition, double seconds)
        {
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.05));
            for (double t = 0; t < seconds && condition() == false; t += 0.05)
            {
                scene.Update(time, false);
            }
            return condition();
        }

        [Fact]
        public void BulbsLightOneByOneAsXPRises()
        {
            GameScene scene = Playing();
            int lit = Field<int>(scene, "m_BulbIndex");
            SetField(scene, "m_TargetBulbIndex", lit + 2);

            // the orange bulbs light from the bottom (draw info 9), the next only when the last is lit
            Assert.True(UpdateUntil(scene, () => Part(scene, CompositeType.HUD, "Bulb_Orange", 9 - lit).Alpha > 0.999f, 5));
            Assert.True(Part(scene, CompositeType.HUD, "Bulb_Orange", 8 - lit).Alpha < 0.999f);
            Assert.True(UpdateUntil(scene, () => Part(scene, CompositeType.HUD, "Bulb_Orange", 8 - lit).Alpha > 0.999f, 5));
            Assert.Equal(lit + 2, Field<int>(scene, "m_BulbIndex"));
        }

        [Fact]
        public void WallLightsWhereTheBallStrikesThenDims()
        {
            GameScene scene = Playing();
            Sequencer wall = Field<Sequencer>(scene, "m_LeftWallSequencer");
            wall.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
            wall.LinkedPosition = new Vector2(-1, 300);

            wall.Update(0.1);
            CompositeDrawInfo glow = Part(scene, CompositeType.HUD, "Wall_LeftGlow", 0);
            Assert.Equal(new Vector2(70, 300), glow.Position);
            Assert.Equal(1f, glow.Alpha, 3);

            // the scene dims the wall when the light sequence tells the manager it has finished
            Assert.True(wall.Executing);
            wall.Update(0.6);
            Assert.False(wall.Executing);
            Assert.Equal(0f, Part(scene, CompositeType.HUD, "Wall_LeftGlow", 0).Alpha, 3);
        }

        [Fact]
        public void NewPlatformTextShowsThenPlayGoesOn()
        {
            GameScene scene = Playing();
            SetField(scene, "m_Mode", GameMode.NewPlatform);
            Sequencer text = Field<Sequencer>(scene, "m_GeneralSequencer");
            text.ExecuteSequence(CompositeType.HUD, SequenceKey.NewPlatform);

            text.Update(1);
            Assert.Equal(360, Part(scene, CompositeType.HUD, "Text_NewPlatform", 0).Position.Y);
            Assert.Equal(GameMode.NewPlatform, Field<GameMode>(scene, "m_Mode"));

            text.Update(1.5);
            Assert.Equal(GameMode.Playing, Field<GameMode>(scene, "m_Mode"));
            Assert.Equal(-100, Part(scene, CompositeType.HUD, "Text_NewPlatform", 0).Position.Y);
        }

        [Fact]
        public void InfoPlatesSwapForABossLevelAndBack()
        {
            GameScene scene = Playing();
            Sequencer plates = Field<Sequencer>(scene, "m_InfoPlateSequencer");
            plates.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapLevelBossInfo, true);
            plates.Update(0.8);
            Assert.Equal(new Vector2(1090, 117), Part(scene, CompositeType.HUD, "InfoPlate_Boss", 0).Position);

            plates.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapBossLevelInfo, true);
            plates.Update(0.8);
            Assert.Equal(new Vector2(1090, 117), Part(scene, CompositeType.HUD, "InfoPlate_Level", 0).Position);
        }

        [Fact]
        public void StepTimesFollowOverrideStepTime()
        {
            GameScene scene = Playing();
            Sequencer bulb = Field<Sequencer[]>(scene, "m_BulbSequencer")[0];
            bulb.OverrideStepTime = 0.375;
            bulb.ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulbSmall, 0);

            // 0.125 s of the data plus 0.375 s: half way after 0.25 s
            bulb.Update(0.25);
            Assert.Equal(0.2f, Part(scene, CompositeType.HUD, "Bulb_Orange", 0).Alpha, 3);
            bulb.Update(0.2499);
            Assert.True(bulb.Executing);
            bulb.Update(0.0002);
            Assert.False(bulb.Executing);
        }

        [Fact]
        public void RunningSequenceIsOnlyCutShortWhenAsked()
        {
            GameScene scene = Playing();
            Sequencer bar = Field<Sequencer>(scene, "m_EnergyBarSequencer");
            bar.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleInEnergyBar, true);
            bar.Update(0.25);

            bar.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar);
            bar.Update(0.25);
            Assert.Equal(1f, Part(scene, CompositeType.HUD, "EnergyBar", 0).Scale.X);

            bar.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            bar.Update(0.5);
            Assert.Equal(0f, Part(scene, CompositeType.HUD, "EnergyBar", 0).Scale.X);
        }

        [Fact]
        public void GameOverTextSlidesInThenTheContinueHintShows()
        {
            GameScene scene = Playing();
            SetField(scene, "m_Mode", GameMode.GameOver);
            Sequencer text = Field<Sequencer>(scene, "m_GameTextSequencer");
            text.ExecuteSequence(CompositeType.GameOver, SequenceKey.GameOver);

            text.Update(1);
            Assert.False(text.Executing);
            Assert.Equal(300, Part(scene, CompositeType.GameOver, "Text_GameOver", 0).Position.Y);
            ControllerHint continueHint = Field<ControllerHint>(scene, "m_AHint");
            Assert.False(continueHint.Hidden);

            continueHint.Hide();
            SetField(scene, "m_Mode", GameMode.Playing);
        }

        [Fact]
        public void BossExplosionsGoOffWithinTheAreaUntilDeactivated()
        {
            GameScene scene = Playing();
            EmitterSetTrigger trigger = Field<EmitterSetTrigger>(scene, "m_BossEmitterTrigger");
            List<EmitterSet> sets = Field<Dictionary<ParticleEffect, List<EmitterSet>>>(
                Field<ParticleSystem>(scene, "m_ParticleSystem"), "m_EmitterSets")[ParticleEffect.BossExplosion];
            Rectangle area = new Rectangle(300, 100, 200, 80);

            // the first at once, then one every 0.2 to 0.4 s
            trigger.Activate(null, 0, area);
            for (int i = 0; i < 20; i++)
            {
                trigger.Update(0.05);
            }
            List<EmitterSet> active = sets.FindAll(set => set.Active);
            Assert.InRange(active.Count, 3, 5);
            Assert.All(active, set => Assert.True(area.Contains(set.Position)));

            trigger.Deactivate();
            trigger.Update(1);
            Assert.Equal(active.Count, sets.FindAll(set => set.Active).Count);
        }

        [Fact]
        public void ShopTotalCounterFollowsTheAddedLevels()
        {
            GameHost game = GameHost.Game;
            GameScene scene = Playing();
            game.Manager.AddScene(new ShopScene(game.Manager, Field<IBEngine>(scene, "m_Engine")));
            ShopScene shop = game.Scene<ShopScene>();
            Assert.True(game.RunUntil(() => shop.State == SceneState.Active, 5));

            game.Press(Buttons.Y);
            int total = Field<ShopWindow>(shop, "m_ItemsWindow").TotalCost;
            Assert.NotEqual(0, total);
            Assert.Equal(total.ToString("00000"), Field<string>(Field<FontRenderer>(shop, "m_TotalFR"), "m_Text"));

            game.Press(Buttons.B);
        }
    }
}

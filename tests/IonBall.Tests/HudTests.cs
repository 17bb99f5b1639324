using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            /// <summary>
            /// Runs once after all of the class's tests, giving the return to the title up to 30 s.
            /// </summary>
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
            // The title's New Game loads this same pair of scenes. The wait lasts until the game
            // mode is Playing, not just until the scene exists.
            LoadingScene.Load(game.Manager, false, new GameBackgroundScene(game.Manager), new GameScene(game.Manager));
            Assert.True(game.RunUntil(() => game.Scene<GameScene>() != null && game.Scene<LoadingScene>() == null
                && Field<GameMode>(game.Scene<GameScene>(), "m_Mode") == GameMode.Playing, 30));
            return game.Scene<GameScene>();
        }

        /// <summary>
        /// Runs the scene's own update, without drawing, until the condition holds; false if it did not within the time.
        /// </summary>
        private static bool UpdateUntil(GameScene scene, Func<bool> condition, double seconds)
        {
            // Each update passes 0.05 s, so 1 s allows up to 20 of them. A condition that already
            // holds costs none.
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
            IBEngine engine = Field<IBEngine>(scene, "m_Engine");
            IBBall ball = (IBBall)engine.Balls[0];

            // the next to last brick smashed puts the level's bulbs out
            IBBrick last = LastBrick(engine);
            IBBrick other = engine.Bricks().First(b => b != last && b.BrickType == BrickType.Normal);
            // Making this brick active guarantees a brick other than the last one to smash.
            other.Active = true;
            ball.Launch(other.Bounds.Center.X, other.Bounds.Bottom + 13, 0, -1);
            Assert.True(UpdateUntil(scene, () => !other.Active, 1));
            ball.Held = true;
            Assert.True(UpdateUntil(scene, () => Field<int>(scene, "m_ExtBulbIndex") == 0, 20));

            // then a mechanoid destroyed awards XP, which the bulbs count from the bottom (draw info 9), one after another
            SetField(engine, "m_HazardTimer", 0.0);
            UpdateUntil(scene, () => false, 0.05);
            IBObject hazard = engine.GameObjects[GameObjectType.Hazard].Last();
            ball.Launch(hazard.Position.X, hazard.Position.Y + 40, 0, -1);
            Assert.True(UpdateUntil(scene, () => !hazard.Active, 1));
            ball.Held = true;
            Assert.True(UpdateUntil(scene, () => Part(scene, CompositeType.HUD, "Bulb_Orange", 9).Alpha > 0.999f, 5));
            // Bulb 8 must still be short of full when 9 is lit, which shows they light one after
            // another.
            Assert.True(Part(scene, CompositeType.HUD, "Bulb_Orange", 8).Alpha < 0.999f);
            Assert.True(UpdateUntil(scene, () => Part(scene, CompositeType.HUD, "Bulb_Orange", 8).Alpha > 0.999f, 5));
        }

        [Fact]
        public void WallLightsWhereTheBallStrikesThenDims()
        {
            GameScene scene = Playing();
            IBBall ball = (IBBall)Field<IBEngine>(scene, "m_Engine").Balls[0];
            Sequencer wall = Field<Sequencer>(scene, "m_LeftWallSequencer");
            ball.Launch(IBGlobal.PlayArea.Left + 20, 300, -1, 0);
            Assert.True(UpdateUntil(scene, () => wall.Executing, 1));
            ball.Held = true;

            Assert.True(UpdateUntil(scene, () => Part(scene, CompositeType.HUD, "Wall_LeftGlow", 0).Alpha > 0.999f, 0.2));
            // The glow follows the ball's height of 300.
            Assert.Equal(new Vector2(70, 300), Part(scene, CompositeType.HUD, "Wall_LeftGlow", 0).Position);

            // the scene dims the wall when the light sequence tells the manager it has finished
            Assert.True(UpdateUntil(scene, () => !wall.Executing, 1));
            Assert.Equal(0f, Part(scene, CompositeType.HUD, "Wall_LeftGlow", 0).Alpha, 3);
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
            // 0.5 s in all, so 0.25 s is half way. 0.4999 s is still short of the end, and 0.5001
            // s is past it.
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
            // The scale in sequence runs to its end at 0.5 s.
            bar.Update(0.25);

            // Without the flag, the new sequence waits behind the running one, so the bar stays at
            // full scale.
            bar.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar);
            bar.Update(0.25);
            Assert.Equal(1f, Part(scene, CompositeType.HUD, "EnergyBar", 0).Scale.X);

            bar.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            bar.Update(0.5);
            Assert.Equal(0f, Part(scene, CompositeType.HUD, "EnergyBar", 0).Scale.X);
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
                // 20 updates of 0.05 s make one second.
                trigger.Update(0.05);
            }
            List<EmitterSet> active = sets.FindAll(set => set.Active);
            Assert.InRange(active.Count, 3, 5);
            Assert.All(active, set => Assert.True(area.Contains(set.Position)));

            trigger.Deactivate();
            trigger.Update(1);
            // Deactivating stops new explosions but leaves those already going.
            Assert.Equal(active.Count, sets.FindAll(set => set.Active).Count);
        }

        /// <summary>
        /// The brightest channel drawn into the scene image (before the bloom) around a hint.
        /// </summary>
        private static int Brightest(GameHost game, ControllerHint hint)
        {
            // The area starts 32 px left of and above the hint and must lie inside the render
            // target, or GetData throws.
            Rectangle area = new Rectangle((int)hint.Position.X - 32, (int)hint.Position.Y - 32, 200, 64);
            Color[] pixels = new Color[area.Width * area.Height];
            Field<RenderTarget2D>(game.Manager.Bloom, "resolveTarget").GetData(0, area, pixels, 0, pixels.Length);
            int brightest = 0;
            foreach (Color pixel in pixels)
            {
                brightest = Math.Max(brightest, Math.Max(pixel.R, Math.Max(pixel.G, pixel.B)));
            }
            return brightest;
        }

        [Fact]
        public void HintFadesOutToNothingAsWithXNAsAlphaBlending()
        {
            GameHost game = GameHost.Game;
            // With the game's scenes removed, only the stats scene draws into the image.
            GameHost.Leave();
            XPStatScene stats = new XPStatScene(game.Manager);
            stats.SetValues(10, 25, 3, 1.0f);
            game.Manager.AddScene(stats);
            ControllerHint hint = Field<ControllerHint>(stats, "m_PressAHint");
            Assert.True(Until(() => stats.State == SceneState.Active && !hint.Hidden, 6));
            game.Step();
            Assert.True(Brightest(game, hint) > 200);

            // drawn in the frame its fade out ends
            Assert.True(Until(() => hint.Alpha < 0.3f, 3));
            // Up to ten frames, ending with the one drawn at alpha 0. That frame's pixels must be
            // near black.
            for (int i = 0; i < 10 && hint.Alpha > 0.0f; i++)
            {
                game.Step();
            }
            Assert.Equal(0.0f, hint.Alpha);
            Assert.True(Brightest(game, hint) < 8);
            // Returns to the title, so that later tests start from there.
            Title();
        }

    }
}

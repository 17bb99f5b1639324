using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Boss levels, projectiles and the end of the game, driven without a window.
    /// </summary>
    public class EngineBossTests : IDisposable
    {
        private readonly List<string> m_Events = new List<string>();
        private readonly EventHandler m_Start, m_Finished, m_Demo, m_EndSeq;
        private readonly EventHandler<EventManager.IBEventArgs> m_Destruction, m_Completed, m_Smashed, m_Shield;
        private readonly EventHandler<EventManager.BossHitEventArgs> m_Hit;
        private readonly EventHandler<EventManager.LifeStatusChangeEventArgs> m_Life;

        public EngineBossTests()
        {
            EventManager.BossLevelStart += m_Start = (s, e) => m_Events.Add("BossLevelStart");
            EventManager.LevelFinished += m_Finished = (s, e) => m_Events.Add("LevelFinished");
            EventManager.DemoFinished += m_Demo = (s, e) => m_Events.Add("DemoFinished");
            EventManager.LevelEndSequence += m_EndSeq = (s, e) => m_Events.Add("LevelEndSequence");
            EventManager.BossDestructionSequence += m_Destruction = (s, e) => m_Events.Add("BossDestructionSequence");
            EventManager.BossLevelCompleted += m_Completed = (s, e) => m_Events.Add("BossLevelCompleted");
            EventManager.BallSmashed += m_Smashed = (s, e) => m_Events.Add("BallSmashed");
            EventManager.ProjectileHitPlatformShield += m_Shield = (s, e) => m_Events.Add("Shield");
            EventManager.BossHit += m_Hit = (s, e) => m_Events.Add("BossHit");
            EventManager.LifeStatusChange += m_Life = (s, e) => m_Events.Add("LifeLost");
        }

        public void Dispose()
        {
            EventManager.BossLevelStart -= m_Start;
            EventManager.LevelFinished -= m_Finished;
            EventManager.DemoFinished -= m_Demo;
            EventManager.LevelEndSequence -= m_EndSeq;
            EventManager.BossDestructionSequence -= m_Destruction;
            EventManager.BossLevelCompleted -= m_Completed;
            EventManager.BallSmashed -= m_Smashed;
            EventManager.ProjectileHitPlatformShield -= m_Shield;
            EventManager.BossHit -= m_Hit;
            EventManager.LifeStatusChange -= m_Life;
        }

        private static IBBoss Boss(IBEngine engine) => (IBBoss)engine.GameObjects[GameObjectType.Boss].Single();

        /// <summary>Sends the ball up into the side of the crawler's body, clear of its shield plate.</summary>
        private static void HitCrawler(IBEngine engine)
        {
            IBBall ball = (IBBall)engine.Balls.First(b => b.Active);
            ball.Launch(Boss(engine).Position.X + 90, 200, 0, -1);
            engine.Update(0.15);
        }

        [Fact]
        public void BossFightRunsToTheBossExplosionAndTheLevelsEnd()
        {
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(5, 0);
            engine.Play();
            IBBoss boss = Boss(engine);
            Assert.Equal("Iron Warden", engine.BossName);
            float x = boss.Position.X;
            engine.Update(0.5);
            Assert.NotEqual(x, boss.Position.X);
            Assert.Equal(8, boss.HitPoints);

            IBBall ball = (IBBall)engine.Balls[0];
            ball.Launch(boss.Position.X, 250, 0, -1);
            engine.Update(0.2);
            Assert.Equal(8, boss.HitPoints);
            Assert.True(ball.Direction.Y > 0);

            for (int i = 0; i < 8; i++)
            {
                HitCrawler(engine);
                Assert.True(boss.UseAltTexture);
            }
            Assert.Equal(0.0f, boss.UnitHitPoints);
            Assert.True(boss.DestructionArea.Width >= 256);
            engine.Update(3.1);
            engine.Update(2.1);

            Assert.Equal(new[] { "BossLevelStart", "BossHit", "BossHit", "BossHit", "BossHit", "BossHit", "BossHit", "BossHit", "BossHit",
                                 "BossDestructionSequence", "BossLevelCompleted", "LevelEndSequence", "LevelFinished" }, m_Events);
            Assert.Equal(6, engine.Level);
            Assert.Equal(25, engine.PerfectRoundXP);
            Assert.InRange(engine.LevelXP - 40, 27, 30);
        }

        [Fact]
        public void LasersTakeTheShieldsThenThePlatform()
        {
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(5, 0);
            engine.Play();
            engine.Platform.Shields = 1;
            for (int i = 0; i < 1200 && engine.Lives == 3; i++)
            {
                engine.Update(1.0 / 60.0);
            }

            Assert.Equal(new[] { "BossLevelStart", "Shield", "LifeLost" }, m_Events);
            Assert.Equal(0, engine.Platform.Shields);
            Assert.True(engine.Projectiles.Cast<IBProjectile>().All(p => p.HasTrail && p.ProjectileType == ProjectileType.Laser));
        }

        [Fact]
        public void BallSmashingBossIsBeatenByItsOwnBallsDeflected()
        {
            // the boss fires at random times: the same ones each run
            typeof(RandomHelper).GetField("m_Random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(1));
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(10, 0);
            IBBall ball = engine.Play();
            ball.Launch(Boss(engine).Position.X, 300, 0, -1);
            engine.Update(0.5);
            Assert.Equal("BallSmashed", m_Events.Last());
            Assert.True(((IBBall)engine.Balls.Single()).Held);

            for (int i = 0; i < 1800 && !m_Events.Contains("BossHit"); i++)
            {
                EventManager.MovePlatformToTarget(Math.Clamp((engine.Projectiles.FirstOrDefault(p => p.Active)?.Position.X ?? 538) - engine.Platform.Position.X, -11, 11), PlatformMoveType.Rate);
                engine.Update(1.0 / 60.0);
            }
            Assert.Contains("BossHit", m_Events);
            Assert.Equal(3, engine.Lives);
        }

        [Fact]
        public void DemoEndsAfterTheFirstBossAndTheGameAfterTheLastLevel()
        {
            foreach (int level in new[] { 5, 35 })
            {
                IBEngine engine = EngineFixture.Create(trial: level == 5);
                engine.SetStartLevel(level, 0);
                engine.Play();
                Boss(engine).HitPoints = 1;
                HitCrawler(engine);
                engine.Update(3.1);
                engine.Update(2.1);
                Assert.Equal(level == 5 ? 5 : 36, engine.Level);
            }
            Assert.Equal(new[] { "DemoFinished", "LevelFinished" }, m_Events.Where(e => e.EndsWith("Finished")));
        }
    }
}

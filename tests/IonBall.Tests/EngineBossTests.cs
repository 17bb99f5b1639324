/*
 * Tests boss levels on an engine built by EngineFixture with no window, logging the
 * BossLevelStart, BallSmashed and BossHit static events into one list in the order they are
 * raised. The constructor subscribes one handler per event, and Dispose removes those same
 * delegate instances. Each test builds its own engine and jumps to a boss level with SetStartLevel
 * before Play. It places the ball by hand with Launch, steps with Update or Run, then checks the
 * event sequence, the boss's hit points, the weapon's aim or the lives left.
 */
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
        /// <summary>
        /// Assertions compare the whole list, so an event raised out of turn or twice fails the
        /// test.
        /// </summary>
        private readonly List<string> m_Events = new List<string>();
        /// <summary>
        /// Handlers are kept in fields so Dispose can unsubscribe the exact delegates the
        /// constructor added; the events are static and would otherwise keep feeding this list.
        /// </summary>
        private readonly EventHandler m_Start;
        private readonly EventHandler<EventManager.IBEventArgs> m_Smashed;
        private readonly EventHandler<EventManager.BossHitEventArgs> m_Hit;

        public EngineBossTests()
        {
            EventManager.BossLevelStart += m_Start = (s, e) => m_Events.Add("BossLevelStart");
            EventManager.BallSmashed += m_Smashed = (s, e) => m_Events.Add("BallSmashed");
            EventManager.BossHit += m_Hit = (s, e) => m_Events.Add("BossHit");
        }

        public void Dispose()
        {
            EventManager.BossLevelStart -= m_Start;
            EventManager.BallSmashed -= m_Smashed;
            EventManager.BossHit -= m_Hit;
        }

        /// <summary>
        /// Single throws unless the level holds exactly one boss, so a level without one fails
        /// here.
        /// </summary>
        private static IBBoss Boss(IBEngine engine) => (IBBoss)engine.GameObjects[GameObjectType.Boss].Single();

        [Fact]
        public void ShieldTurnsTheBallAwayAndTheMovingBossGrazingABallTakesOneHit()
        {
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(5, 0);
            IBBall ball = engine.Play();
            IBBoss boss = Boss(engine);
            // The ball goes straight up from below the boss's centre at y 250; after 0.2 s it must
            // be heading down with the boss still on 8 hit points, so the shield turned it without
            // damage.
            ball.Launch(boss.Position.X, 250, 0, -1);
            engine.Update(0.2);
            Assert.True(ball.Direction.Y > 0);
            Assert.Equal(8, boss.HitPoints);

            // just ahead of the crawler's side, moving up along it, away from it
            float side = Math.Sign(boss.Velocity.X);
            ball.Launch(boss.Position.X + side * (80 + 40 + 12 + 0.5f), boss.Position.Y, 0, -1);
            // Run steps in 1/60 s frames, so 0.15 s is about nine frames of the boss closing on
            // the ball.
            engine.Run(0.15);

            // Exactly one BossHit: a graze lasting several frames still counts once.
            Assert.Equal(new[] { "BossLevelStart", "BossHit" }, m_Events);
            Assert.Equal(7, boss.HitPoints);
        }

        [Fact]
        public void FullCircleWeaponTurnsTheShortWayToATargetAcrossItsBack()
        {
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(5, 0);
            engine.Play();
            IBBoss boss = Boss(engine);
            // FindIndex returns -1 if no part has a positive weapon projection, and the indexing
            // below would then throw.
            int cannon = boss.PartInfos.FindIndex(p => p.WeaponProjection > 0);
            // Limits of -180 to 180 degrees let the weapon turn right round, so the short way to
            // the target may cross the back of its range.
            Play.SetField(boss.PartInfos[cannon], "m_MinAngle", -180f);
            Play.SetField(boss.PartInfos[cannon], "m_MaxAngle", 180f);

            // aiming left and a little down, at a target left and a little up
            boss.PartDatasList[cannon].Rotation = MathHelper.ToRadians(89);
            // The target lies 300 to the left of the part and 5 above it.
            Vector2 target = boss.PartDatasList[cannon].Position + new Vector2(-300, -5);
            boss.Update(0.1, target);
            // For unit vectors a dot product above 0.9995 means the aim is within about 1.8
            // degrees of the target after a single 0.1 s update.
            Assert.True(Vector2.Dot(Vector2.Normalize(target - boss.PartDatasList[cannon].Position), boss.WeaponDirection(cannon)) > 0.9995f);
        }

        [Fact]
        public void BallSmashingBossIsBeatenByItsOwnBallsDeflected()
        {
            // the boss fires at random times: the same ones each run
            typeof(RandomHelper).GetField("m_Random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(1));
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(10, 0);
            IBBall ball = engine.Play();
            // On this level the boss smashes the ball, and the next ball is then held on the
            // platform.
            ball.Launch(Boss(engine).Position.X, 300, 0, -1);
            engine.Update(0.5);
            Assert.Equal("BallSmashed", m_Events.Last());
            Assert.True(((IBBall)engine.Balls.Single()).Held);

            // At most 1800 frames, thirty seconds at 60 per second, stopping at the first BossHit.
            for (int i = 0; i < 1800 && !m_Events.Contains("BossHit"); i++)
            {
                // Each frame the platform steers towards the first active projectile, or towards
                // the play area's centre when none is active, with the step clamped to between -11
                // and 11.
                EventManager.MovePlatformToTarget(Math.Clamp((engine.Projectiles.FirstOrDefault(p => p.Active)?.Position.X ?? IBGlobal.PlayArea.Center.X) - engine.Platform.Position.X, -11, 11), PlatformMoveType.Rate);
                engine.Update(1.0 / 60.0);
            }
            Assert.Contains("BossHit", m_Events);
            // Three lives at the end show that neither the smashed ball nor the projectiles cost a
            // life.
            Assert.Equal(3, engine.Lives);
        }
    }
}

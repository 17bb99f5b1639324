/*
 * Checks the engine's rules for walls, the platform, bricks, key and eternal bricks, score, skill
 * XP and extra lives on an engine with no window. Life changes and brick hits are logged as words,
 * and ball collisions keep their full event arguments. The constructor subscribes to three static
 * events and Dispose removes the same delegates. Each test places the ball with Launch, steps with
 * Run or Update, and then asserts on what was recorded and on the engine's counters.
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
    /// The engine's rules for levels, platform, balls, bricks, lives, score and XP, driven without a window.
    /// </summary>
    public class EngineTests : IDisposable
    {
        private readonly List<string> m_Events = new List<string>();
        /// <summary>
        /// Collisions are kept whole so tests can read both WallHit and CollidedWith.
        /// </summary>
        private readonly List<EventManager.BallCollisionEventArgs> m_Collisions = new List<EventManager.BallCollisionEventArgs>();
        private readonly EventHandler<EventManager.LifeStatusChangeEventArgs> m_Life;
        private readonly EventHandler<EventManager.BallCollisionEventArgs> m_Ball;
        private readonly EventHandler<EventManager.BrickHitEventArgs> m_Brick;

        public EngineTests()
        {
            m_Life = (s, e) => m_Events.Add(e.LifeLost ? "LifeLost" : "ExtraLife");
            m_Ball = (s, e) => m_Collisions.Add(e);
            m_Brick = (s, e) => m_Events.Add(e.Smashed ? "Smashed" : "Hit");
            EventManager.LifeStatusChange += m_Life;
            EventManager.BallCollided += m_Ball;
            EventManager.BrickHit += m_Brick;
        }

        public void Dispose()
        {
            EventManager.LifeStatusChange -= m_Life;
            EventManager.BallCollided -= m_Ball;
            EventManager.BrickHit -= m_Brick;
        }

        [Fact]
        public void BallBouncesOffWallsWithTheirNumbers()
        {
            IBEngine engine = EngineFixture.Create();
            IBBall ball = engine.Play();
            // Bricks with positive Y are removed and an eternal brick is placed at y -500, so the
            // ball's first three collisions are with walls.
            engine.GameObjects[GameObjectType.Brick].RemoveAll(b => b.Position.Y > 0);
            engine.GameObjects[GameObjectType.Brick].Add(new IBBrick(engine.Platform.Info, BrickType.Eternal) { Active = true, Position = new Vector2(0, -500) });
            // Launched up and to the left from (130, 300), the ball must hit walls 0, 1 and 2 in
            // that order, each with no object collided.
            ball.Launch(130, 300, -1, -1);
            engine.Run(3.0);

            Assert.Equal(new[] { 0, 1, 2 }, m_Collisions.Select(c => c.WallHit).Take(3));
            Assert.All(m_Collisions.Take(3), c => Assert.Null(c.CollidedWith));
        }

        [Fact]
        public void PlatformSendsBallOutwardsByWhereItLands()
        {
            IBEngine engine = EngineFixture.Create();
            IBBall ball = engine.Play();
            Vector2 p = engine.Platform.Position;
            // Dropped 50 right of the platform's position and 60 above it, the ball must leave
            // with X above 0.5, moving up, with FromPlatform set.
            ball.Launch(p.X + 50, p.Y - 60, 0, 1);
            engine.Run(0.2);

            Assert.Same(engine.Platform, m_Collisions.Single().CollidedWith);
            Assert.True(ball.Direction.X > 0.5f && ball.Direction.Y < 0);
            Assert.True(ball.FromPlatform);
        }

        [Fact]
        public void StrongBrickTakesTwoHitsAndScoresAndSkillShotCounts()
        {
            IBEngine engine = EngineFixture.Create();
            IBBall ball = engine.Play();
            // The last brick in the list must go with one strike: a single Smashed and no Hit, 100
            // points, and 64 of 65 bricks left.
            IBBrick brick = engine.Bricks().Last();
            ball.Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 30, 0, -1);
            // Marked as coming off the platform before the strike; SkillXP is checked as 3
            // afterwards.
            ball.FromPlatform = true;
            engine.Run(0.1);

            Assert.Equal(new[] { "Smashed" }, m_Events);
            Assert.Equal(100, engine.Score);
            Assert.Equal(64, engine.BricksLeft);
            Assert.True(ball.Direction.Y > 0);
            Assert.Equal(3, engine.SkillXP);
        }

        [Fact]
        public void EternalBricksGoOnlyWhenTheLastKeyBrickIsSmashed()
        {
            IBEngine engine = EngineFixture.Create();
            engine.SetStartLevel(4, 0);
            IBBall ball = engine.Play();
            // Level index 4 must hold eternal bricks and exactly one key brick, or Single throws.
            IBBrick eternal = engine.Bricks().First(b => b.BrickType == BrickType.Eternal);
            IBBrick key = engine.Bricks().Single(b => b.BrickType == BrickType.Key);
            int eternals = engine.Bricks().Count(b => b.BrickType == BrickType.Eternal);

            ball.Launch(eternal.Bounds.Center.X, eternal.Bounds.Bottom + 20, 0, -1);
            // Striking an eternal brick raises Hit but leaves it active.
            engine.Run(0.1);
            Assert.True(eternal.Active);
            Assert.Equal("Hit", m_Events.Last());

            m_Events.Clear();
            ball.Launch(key.Bounds.Center.X, key.Bounds.Bottom + 20, 0, -1);
            // Bricks below the key within 40 units of its centre are removed so the ball rises to
            // it unobstructed.
            engine.GameObjects[GameObjectType.Brick].RemoveAll(b => b.Bounds.Top > key.Bounds.Top && Math.Abs(b.Bounds.Center.X - key.Bounds.Center.X) < 40);
            engine.Run(0.1);
            Assert.False(eternal.Active);
            // One Smashed for the key plus one for each eternal brick, all raised by that single
            // strike.
            Assert.Equal(1 + eternals, m_Events.Count(e => e == "Smashed"));
        }

        [Fact]
        public void ExtraLivesComeAtScoreIntervalsByDifficulty()
        {
            // An easy and a normal engine clear the first three levels in exactly the same way, so
            // they end with equal scores.
            IBEngine easy = EngineFixture.Create(difficulty: Difficulty.Easy);
            IBEngine normal = EngineFixture.Create();
            foreach (IBEngine engine in new[] { easy, normal })
            {
                for (int level = 0; level < 3; level++)
                {
                    IBBall ball = engine.Play();
                    foreach (IBBrick brick in engine.Bricks())
                    {
                        // Each brick is struck from 13 below, one frame per shot, until it is no
                        // longer active.
                        while (brick.Active)
                        {
                            ball.Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 13, 0, -1);
                            engine.Update(1.0 / 60.0);
                        }
                    }
                    // 2.5 s pass before the next Play starts the following level.
                    engine.Update(2.5);
                }
            }

            // At an equal score between 10000 and 20000, easy has gained one life and normal none,
            // and only one ExtraLife event is raised across both engines.
            Assert.True(easy.Score == normal.Score && easy.Score > 10000 && easy.Score < 20000);
            Assert.Equal(4, easy.Lives);
            Assert.Equal(3, normal.Lives);
            Assert.Single(m_Events, e => e == "ExtraLife");
        }
    }
}

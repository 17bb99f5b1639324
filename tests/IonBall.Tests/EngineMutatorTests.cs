/*
 * Tests mutators, hazards, death blossom bricks and shop upgrades on an engine with no window,
 * logging eight static engine events as short strings in the order they are raised. Most tests
 * start from Playing, which turns off random mutator drops so that only mutators a test drops with
 * Catch reach the platform. Catch drops a mutator 40 units above the platform and runs 0.3 s so it
 * can be caught. Tests then check the platform's texture and state, the ball's state, the event
 * log, the lives and the upgrade levels and costs. Dispose removes every handler the constructor
 * added.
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
    /// Mutators, mechanoids, death blossom pieces and the upgrades, driven without a window.
    /// </summary>
    public class EngineMutatorTests : IDisposable
    {
        /// <summary>
        /// Caught, Lost and Reset entries carry a mutator name, and ball collisions carry the wall
        /// number.
        /// </summary>
        private readonly List<string> m_Events = new List<string>();
        private readonly EventHandler<EventManager.IBEventArgs> m_Caught, m_Lost, m_Reset, m_Ion, m_Chance, m_Hazard, m_Shield;
        private readonly EventHandler<EventManager.BallCollisionEventArgs> m_Ball;

        public EngineMutatorTests()
        {
            // Caught names the mutator that raised the event, while Lost and Reset read the
            // platform's current mutator, which is still the old one when those events fire.
            EventManager.MutatorCaught += m_Caught = (s, e) => m_Events.Add("Caught " + ((IBMutator)e.Sender).MutatorType);
            EventManager.MutatorLost += m_Lost = (s, e) => m_Events.Add("Lost " + ((IBPlatform)e.Sender).CurrentMutator);
            EventManager.MutatorReset += m_Reset = (s, e) => m_Events.Add("Reset " + ((IBPlatform)e.Sender).CurrentMutator);
            EventManager.IonBall += m_Ion = (s, e) => m_Events.Add("IonBall");
            EventManager.SecondChance += m_Chance = (s, e) => m_Events.Add("SecondChance");
            EventManager.HazardDestroyed += m_Hazard = (s, e) => m_Events.Add("HazardDestroyed");
            EventManager.ProjectileHitPlatformShield += m_Shield = (s, e) => m_Events.Add("Shield");
            // WallHit is appended as it stands, giving entries such as Wall3 or Wall-1.
            EventManager.BallCollided += m_Ball = (s, e) => m_Events.Add("Wall" + e.WallHit);
        }

        public void Dispose()
        {
            EventManager.MutatorCaught -= m_Caught;
            EventManager.MutatorLost -= m_Lost;
            EventManager.MutatorReset -= m_Reset;
            EventManager.IonBall -= m_Ion;
            EventManager.SecondChance -= m_Chance;
            EventManager.HazardDestroyed -= m_Hazard;
            EventManager.ProjectileHitPlatformShield -= m_Shield;
            EventManager.BallCollided -= m_Ball;
        }

        private static IBEngine Playing(out IBBall ball)
        {
            IBEngine engine = EngineFixture.Create();
            // Random mutator drops are switched off before Play, so the event log holds only what
            // the test itself causes.
            Play.SetField(engine, "m_MutatorDropChance", 0.0f);
            ball = engine.Play();
            return engine;
        }

        private static void Catch(IBEngine engine, Mutator mutator)
        {
            // The mutator is dropped 40 units above the platform's position, and the 0.3 s update
            // lets it land on the platform.
            engine.DropMutator(mutator, engine.Platform.Position - new Vector2(0, 40));
            engine.Update(0.3);
        }

        [Fact]
        public void EachMutatorTakesEffectWhenCaughtAndTheNextSetsItBack()
        {
            IBEngine engine = Playing(out IBBall ball);
            Catch(engine, Mutator.BulkUp);
            Assert.Equal("PlatformBulkUp", engine.Platform.TextureKey);
            // A second catch resets the first mutator, so BulkUp's texture gives way to the plain
            // Platform texture.
            Catch(engine, Mutator.ExplosiveBall);
            Assert.Equal("Platform", engine.Platform.TextureKey);
            Assert.Equal(BallState.Explode, ball.State);
            Catch(engine, Mutator.Freeze);
            Assert.Equal(BallState.Normal, ball.State);
            // The platform's x is recorded so a move at the fastest rate can be shown to leave it
            // in place while frozen.
            float x = engine.Platform.Position.X;
            EventManager.MovePlatformToTarget(11, PlatformMoveType.Rate);
            engine.Update(0.1);
            Assert.True(engine.Platform.Frozen);
            Assert.Equal(x, engine.Platform.Position.X);
            // SecondChance replaces Freeze, and that reset unfreezes the platform.
            Catch(engine, Mutator.SecondChance);
            Assert.False(engine.Platform.Frozen);

            // Each catch after the first raises Reset for the mutator it replaces, before the new
            // Caught.
            Assert.Equal(new[] { "Caught BulkUp", "Reset BulkUp", "Caught ExplosiveBall", "Reset ExplosiveBall", "Caught Freeze",
                                 "Reset Freeze", "Caught SecondChance" }, m_Events);
            Assert.Equal(Mutator.SecondChance, engine.Platform.CurrentMutator);
        }

        [Fact]
        public void SecondChanceBallBouncesOnceOffTheEnergyBarrier()
        {
            IBEngine engine = Playing(out IBBall ball);
            Catch(engine, Mutator.SecondChance);
            Vector2 p = engine.Platform.Position;
            // The ball is dropped straight onto the platform from 60 above, and that bounce puts
            // it into the SecondChance state.
            ball.Launch(p.X, p.Y - 60, 0, 1);
            engine.Update(0.2);
            Assert.Equal(BallState.SecondChance, ball.State);
            // It is then sent down 300 units to the right of the platform; the barrier turns it
            // back once, the ball returns to Normal, and no life is lost.
            ball.Launch(p.X + 300, 690, 0, 1);
            engine.Run(0.2);

            // Wall-1 is the platform bounce and SecondChance is the barrier, followed by another
            // collision logged as Wall3.
            Assert.Equal(new[] { "Caught SecondChance", "Wall-1", "SecondChance", "Wall3" }, m_Events);
            Assert.Equal(BallState.Normal, ball.State);
            Assert.Equal(3, engine.Lives);
        }

        [Fact]
        public void IonBallSmashesTheBricksAroundTheOneStruck()
        {
            IBEngine engine = Playing(out IBBall ball);
            Catch(engine, Mutator.IonBall);
            // The ball starts 13 below brick 58 moving up, so it strikes in the first frame.
            IBBrick brick = engine.Bricks()[58];
            ball.Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 13, 0, -1);
            engine.Update(1.0 / 60.0);

            Assert.Contains("IonBall", m_Events);
            // The level starts with 65 bricks (EngineTests sees 64 after one smash), so six bricks
            // go in a single frame.
            Assert.Equal(65 - 6, engine.BricksLeft);
        }

        [Fact]
        public void PositiveMutatorsLastLongerWithTheUpgradeNegativeOnesDoNot()
        {
            IBEngine engine = Playing(out IBBall ball);
            // The XP covers the cost of the two staged levels.
            engine.XP = 1000;
            // AddLevel only stages a level; PurchaseUpgrade commits the staged levels and charges
            // XP, as the upgrade test below shows.
            IBEngine.ShopUpgrades[UpgradeType.MutatorTime].AddLevel();
            IBEngine.ShopUpgrades[UpgradeType.MutatorTime].AddLevel();
            IBEngine.ShopUpgrades[UpgradeType.MutatorTime].PurchaseUpgrade();
            foreach (Mutator mutator in new[] { Mutator.BulkUp, Mutator.Freeze })
            {
                Catch(engine, mutator);
                // After the same 3.6 s, ActiveMutatorUnitTime reads 0.24 for BulkUp but 0.9 for
                // Freeze, compared to two decimals.
                engine.Run(3.6);
                Assert.Equal(mutator == Mutator.BulkUp ? 0.24 : 0.9, engine.ActiveMutatorUnitTime, 2);
                // Twelve more seconds let the mutator run out, so it raises Lost before the next
                // one is caught.
                engine.Run(12.0);
            }

            // Lost and no Reset: each mutator expired before the next catch.
            Assert.Equal(new[] { "Caught BulkUp", "Lost BulkUp", "Caught Freeze", "Lost Freeze" }, m_Events);
            Assert.False(engine.MutatorActive);
        }

        [Fact]
        public void ExplosiveBallSmashesThroughBricksButBouncesOffMechanoids()
        {
            IBEngine engine = Playing(out IBBall ball);
            Catch(engine, Mutator.ExplosiveBall);
            IBBrick brick = engine.Bricks()[58];
            ball.Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 13, 0, -1);
            engine.Update(0.2);
            // Direction Y is still -1 after 0.2 s, so the ball kept rising through the bricks, and
            // more than two of the 65 are gone.
            Assert.Equal(-1, ball.Direction.Y, 3);
            Assert.True(engine.BricksLeft < 63);

            // The ball is held while 25 s pass, after which the level must hold exactly one
            // hazard.
            ball.Held = true;
            engine.Run(25);
            Catch(engine, Mutator.ExplosiveBall);
            IBObject hazard = engine.GameObjects[GameObjectType.Hazard].Single();
            // Starting 28 below the hazard and moving up, one frame destroys the hazard and sends
            // the ball back down.
            ball.Launch(hazard.Position.X, hazard.Position.Y + 28, 0, -1);
            engine.Update(1.0 / 60.0);
            Assert.Equal("HazardDestroyed", m_Events.Last());
            Assert.True(ball.Direction.Y > 0);
        }

        [Fact]
        public void DeathBlossomPiecesTakeAShieldThenThePlatform()
        {
            IBEngine engine = EngineFixture.Create();
            Play.SetField(engine, "m_MutatorDropChance", 0.0f);
            engine.SetStartLevel(3, 0);
            IBBall ball = engine.Play();
            // One shield for the first piece to take before any reaches the platform.
            engine.Platform.Shields = 1;
            // Every other brick is removed, and an eternal brick is placed at y -500.
            engine.GameObjects[GameObjectType.Brick].RemoveAll(b => ((IBBrick)b).BrickType != BrickType.DeathBlossom);
            engine.GameObjects[GameObjectType.Brick].Add(new IBBrick(engine.Platform.Info, BrickType.Eternal) { Active = true, Position = new Vector2(0, -500) });
            foreach (IBBrick blossom in engine.Bricks().Where(b => b.BrickType == BrickType.DeathBlossom))
            {
                // The platform is steered by its horizontal offset from the blossom divided by
                // 1.8, for 0.03 s.
                EventManager.MovePlatformToTarget((blossom.Bounds.Center.X - engine.Platform.Position.X) / 1.8f, PlatformMoveType.Rate);
                engine.Update(0.03);
                // Each blossom is struck from 13 below in one frame, then 3.5 s pass for its
                // pieces to fall.
                ball.Launch(blossom.Bounds.Center.X, blossom.Bounds.Bottom + 13, 0, -1);
                engine.Update(1.0 / 60.0);
                engine.Run(3.5);
            }

            // The shield takes one piece and is used up, and a later piece costs one life, leaving
            // 2.
            Assert.Contains("Shield", m_Events);
            Assert.Equal(0, engine.Platform.Shields);
            Assert.Equal(2, engine.Lives);
        }

        [Fact]
        public void UpgradeLevelsArePendingUntilBoughtAndStayWithinLimits()
        {
            IBEngine engine = EngineFixture.Create();
            engine.XP = 2000;
            IBUpgrade xp = IBEngine.ShopUpgrades[UpgradeType.XPBonus];
            // Two staged levels cost 300; buying them takes 2000 XP down to 1700 and sets the
            // modifier to 1.2.
            xp.AddLevel();
            xp.AddLevel();
            Assert.Equal(300, xp.PurchaseCost);
            xp.PurchaseUpgrade();
            Assert.Equal(1700, engine.XP);
            Assert.Equal(1.2f, xp.Modifier, 3);
            // RemoveLevel leaves Level at 2, so levels already bought are not taken back.
            xp.RemoveLevel();
            Assert.Equal(2, xp.Level);
            // Five more calls stop at level 4; the two staged levels cost 700 while Cost reads
            // 500.
            for (int i = 0; i < 5; i++)
            {
                xp.AddLevel();
            }
            Assert.Equal(4, xp.Level);
            Assert.Equal(700, xp.PurchaseCost);
            Assert.Equal(500, xp.Cost);
            // ResetUpgrade drops the staged levels: the purchase cost returns to 0 and the
            // modifier stays at the bought 1.2.
            xp.ResetUpgrade();
            Assert.Equal(0, xp.PurchaseCost);
            Assert.Equal(1.2f, xp.Modifier, 3);

            // ShopUpgrades is static and shared by every engine; starting at level 6 with 720 XP
            // brings the XP bonus back to level 0.
            engine.SetStartLevel(6, 720);
            Assert.Equal(0, IBEngine.ShopUpgrades[UpgradeType.XPBonus].Level);
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The real game, started and played with the pad, for the jobs of the tests that follow.
    /// </summary>
    internal static class Play
    {
        public static GameHost G => GameHost.Game;

        public static T Field<T>(object o, string name) => GameHost.Field<T>(o, name);

        /// <summary>
        /// Type.GetField with NonPublic finds only the fields declared on the object's own type or
        /// visible from it. A private field of a base class gives null here.
        /// </summary>
        public static void SetField(object o, string name, object value) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        public static GameMode Mode(GameScene scene) => Field<GameMode>(scene, "m_Mode");

        public static IBEngine Engine(GameScene scene) => Field<IBEngine>(scene, "m_Engine");

        /// <summary>
        /// The HUD counters are FontRenderers, and the shown text sits in their private m_Text.
        /// </summary>
        public static string Counter(object scene, string name) => Field<string>(Field<FontRenderer>(scene, name), "m_Text");

        public static CompositeDrawInfo Part(GameScene scene, CompositeType composite, string key, int index = 0) => Field<CompositeTextureRenderer>(scene, "m_CompositeRenderer").GetDrawInfo(composite, key, index);

        /// <summary>
        /// Steps frames until the condition holds, drawing only when a loading screen stands alone (it loads on its draw).
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds)
        {
            // Runs for seconds × TargetFPS frames, checking before each step. With a TargetFPS of
            // 60, 0.5 gives 30 steps. A zero time still checks the condition once after the loop.
            for (int i = 0; i < seconds * Global.TargetFPS; i++)
            {
                if (condition())
                {
                    return true;
                }
                G.Step(G.Manager.Scenes.Count == 1 && G.Scene<LoadingScene>() != null);
            }
            return condition();
        }

        /// <summary>
        /// Presses and releases a button over two frames, without drawing them.
        /// </summary>
        public static void Press(Buttons button)
        {
            // The release takes a frame of its own, so a following Press counts as a new press
            // rather than a held button.
            G.Hold(button, true);
            G.Step(false);
            G.Hold(button, false);
            G.Step(false);
        }

        /// <summary>
        /// Whether a scene of the kind is loaded and has come on.
        /// </summary>
        public static bool Loaded<T>() where T : Scene => G.Scene<LoadingScene>() == null && G.Manager.Scenes.OfType<T>().Any(s => s.State == SceneState.Active);

        /// <summary>
        /// Loads scenes through the loading screen; once the scenes before have gone, the game is the trial or the full one.
        /// </summary>
        public static void Load(bool slow, bool trial, params Scene[] scenes)
        {
            // The count reaches 1 when the loading screen stands alone, with the old scenes gone
            // and the new ones not yet added. Trial mode is set only then.
            LoadingScene.Load(G.Manager, slow, scenes);
            Assert.True(Until(() => G.Manager.Scenes.Count == 1, 10));
            Guide.SimulateTrialMode = trial;
        }

        /// <summary>
        /// Loads a game as the title's New Game (or Continue Game) loads it; it stands at the start of its background scroll.
        /// </summary>
        public static GameScene NewGame(bool trial = true)
        {
            Load(true, trial, new GameBackgroundScene(G.Manager), new GameScene(G.Manager));
            Assert.True(Until(Loaded<GameScene>, 30));
            return G.Scene<GameScene>();
        }

        /// <summary>
        /// The title, loaded afresh, with the pad made the controlling one.
        /// </summary>
        public static TitleScene Title(bool trial = true)
        {
            Load(false, trial, new TitleScene(G.Manager));
            Assert.True(Until(Loaded<TitleScene>, 30));
            // While the game still waits for a controlling pad, the first A claims it instead of
            // choosing a menu item.
            if (Global.GettingActiveController)
            {
                Press(Buttons.A);
            }
            return G.Scene<TitleScene>();
        }

        /// <summary>
        /// Turns the title's menu wheel down to an item and presses A on it.
        /// </summary>
        public static void Choose(TitleMenu item)
        {
            // The enum value of the item is the number of steps down. Each step waits for the
            // wheel to stop turning, so every press starts from a still wheel.
            for (int i = 0; i < (int)item; i++)
            {
                Press(Buttons.DPadDown);
                Until(() => Field<int>(G.Scene<TitleScene>(), "m_RotateWheelDir") == 0, 1);
            }
            Press(Buttons.A);
        }

        /// <summary>
        /// A game in play: the one running if it is, else a new one.
        /// </summary>
        public static GameScene Playing()
        {
            GameScene scene = G.Scene<GameScene>();
            // The running game is reused only if nothing is over it, it is playing, and it has at
            // least two lives. A test that loses a ball then never ends the game.
            if (scene == null || G.Manager.Scenes.Last() != scene || Mode(scene) != GameMode.Playing || Engine(scene).Lives < 2)
            {
                scene = NewGame();
            }
            Assert.True(Until(() => Mode(scene) == GameMode.Playing, 15));
            return scene;
        }

        /// <summary>
        /// Leaves one brick, the one nearest the platform, and a ball on its way to it.
        /// </summary>
        public static IBBrick LastBrick(IBEngine engine)
        {
            // The brick with the largest Y is the lowest one. With one hit point it breaks on the
            // first hit, and the ball starts 60 below it heading straight up.
            IBBrick last = engine.Bricks().Where(b => b.BrickType != BrickType.Eternal).OrderBy(b => b.Position.Y).Last();
            engine.Bricks().Where(b => b != last).ToList().ForEach(b => b.Active = false);
            last.HitPoints = 1;
            ((IBBall)engine.Balls[0]).Launch(last.Bounds.Center.X, last.Bounds.Bottom + 60, 0, -1);
            return last;
        }
    }

    /// <summary>
    /// Takes the game back to its title after a class's tests, so that the next class starts from no game in play.
    /// </summary>
    public class TitleAfterwards : IDisposable
    {
        /// <summary>
        /// A class fixture is disposed after the last test of its class.
        /// </summary>
        public void Dispose()
        {
            Play.Title();
        }
    }

    /// <summary>
    /// A new game from the title, played with the pad through its levels.
    /// </summary>
    public class PlayTests : IClassFixture<TitleAfterwards>
    {
        [Fact]
        public void NewGameOnTheTitleLoadsALevelWithBricksPlatformAndBall()
        {
            GameHost g = Play.G;
            Play.Title();
            Play.Choose(TitleMenu.NewGame);
            Assert.NotNull(g.Scene<LoadingScene>());
            Assert.True(Play.Until(Play.Loaded<GameScene>, 30));
            GameScene scene = g.Scene<GameScene>();
            Assert.NotNull(g.Scene<GameBackgroundScene>());
            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 15));

            IBEngine engine = Play.Engine(scene);
            Assert.Equal(1, engine.Level);
            Assert.Equal("Foundry Gate", Play.Field<SpriteText>(scene, "m_LevelName").Text);
            Assert.True(engine.Bricks().Count > 20 && engine.Bricks().All(b => b.Active && b.Enabled));
            Assert.True(engine.Platform.Enabled && engine.Balls.Single().Enabled);
            g.Step();
        }

        [Fact]
        public void LeftStickMovesThePlatformAndTheBackgroundFollows()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBPlatform platform = Play.Engine(scene).Platform;
            // The test takes background layer 6 as the right wall; it shifts when the platform
            // moves.
            BGLayer rightWall = Play.Field<BGLayer[]>(g.Scene<GameBackgroundScene>(), "m_Layers")[6];
            float x = platform.Position.X, wallX = rightWall.Position.X;

            // Axis 0 is the left stick's X, and -1 is full left. Within 0.3 s the platform moves
            // more than 100; after a further second it rests at the left end, where NormalPosition
            // is 0.
            g.Axis(0, -1);
            g.Run(0.3);
            Assert.True(x - platform.Position.X > 100);
            g.Run(1);
            g.Axis(0, 0);
            Assert.Equal(0.0f, platform.NormalPosition);
            Assert.NotEqual(wallX, rightWall.Position.X);
        }

        [Fact]
        public void TriggerReleasesTheBallAtTheAngleOfItsPressure()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            // Puts the ball back on the platform, held, so the trigger is what releases it.
            engine.ResetPlatform();
            g.Step();

            // a half pull of the left trigger (the pad's -1..1): up and to the left, 42.5 degrees from upright
            g.Axis(4, 0);
            g.Step();
            g.Axis(4, -1);
            IBBall ball = (IBBall)engine.Balls[0];
            Assert.False(ball.Held);
            // Atan2(X, -Y) measures from straight up, with negative angles to the left. A
            // direction of about (-0.676, -0.737) gives -42.5.
            Assert.Equal(-42.5, MathHelper.ToDegrees((float)Math.Atan2(ball.Direction.X, -ball.Direction.Y)), 0);
        }

        [Fact]
        public void BallSmashesBricksAndScoreAndXPRise()
        {
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            engine.ResetPlatform();
            int score = engine.Score;
            IBBrick brick = engine.Bricks().Where(b => b.BrickType == BrickType.Normal).OrderBy(b => b.Position.Y).Last();
            ((IBBall)engine.Balls[0]).Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 60, 0, -1);

            Assert.True(Play.Until(() => !brick.Active, 1));
            Assert.True(engine.Score > score);
            Assert.True(engine.LevelXP > 0);
            Assert.True(Play.Until(() => Play.Field<int>(scene, "m_ExtBulbIndex") < 15, 2));
            // The score counter shows six zero-padded digits, so 1250 shows as "001250".
            Assert.Equal(engine.Score.ToString("000000"), Play.Counter(scene, "m_ScoreFR"));
        }

        [Fact]
        public void LostBallCostsALifeAndBringsANewPlatform()
        {
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            int lives = engine.Lives;
            ((IBBall)engine.Balls[0]).Launch(engine.Platform.Position.X - 200, 700, 0, 1);

            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.NewPlatform, 1));
            Assert.Equal(lives - 1, engine.Lives);
            Assert.False(engine.Platform.Active);
            Assert.True(Play.Until(() => Play.Part(scene, CompositeType.HUD, "Text_NewPlatform").Position.Y == 360, 2));
            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 5));
            Assert.True(engine.Platform.Active && ((IBBall)engine.Balls.Single()).Held);
            Assert.Equal((lives - 1).ToString(), Play.Counter(scene, "m_LivesFR"));
        }

        [Fact]
        public void LosingTheLastLifeShowsGameOverAndAReturnsToTheTitle()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            // With one life left, losing the ball ends the game.
            Play.SetField(engine, "m_Lives", 1);
            ((IBBall)engine.Balls[0]).Launch(engine.Platform.Position.X - 200, 700, 0, 1);

            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.GameOver, 1));
            g.Step();
            // A is waited on only once its hint shows.
            Assert.True(Play.Until(() => !Play.Field<ControllerHint>(scene, "m_AHint").Hidden, 3));
            Assert.Equal(300, Play.Part(scene, CompositeType.GameOver, "Text_GameOver").Position.Y);
            Play.Press(Buttons.A);
            Assert.True(Play.Until(() => Play.Loaded<TitleScene>(), 30));
            Assert.Null(g.Scene<GameScene>());
        }

        [Fact]
        public void ClearingALevelShowsTheXPStatsThenTheShopThenTheNextLevel()
        {
            GameHost g = Play.G;
            GameScene scene = Play.Playing();
            IBEngine engine = Play.Engine(scene);
            int level = engine.Level, xp = engine.XP;
            Play.LastBrick(engine);

            Assert.True(Play.Until(() => g.Scene<XPStatScene>() != null, 60));
            Assert.Equal(0, engine.BricksLeft);
            // The gain is (LevelXP + PerfectRoundXP + SkillXP) × the XP bonus modifier, rounded by
            // Convert.ToInt32. For example, 200 × 1.25 adds 250.
            Assert.Equal(xp + Convert.ToInt32((engine.LevelXP + engine.PerfectRoundXP + engine.SkillXP) * IBEngine.ShopUpgrades[UpgradeType.XPBonus].Modifier), engine.XP);
            g.Step();
            SpriteText total = Play.Field<SpriteText>(g.Scene<XPStatScene>(), "m_TotalXP");
            // The total starts scaled above 3 and is drawn centred on its position, within one
            // pixel.
            Assert.True(total.Scale.X > 3);
            Assert.InRange(total.Bounds.Center.X, total.Position.X - 1, total.Position.X + 1);
            // The first A does not close the stats. A press once the total's timer has reached 2.5
            // s opens the shop.
            Play.Press(Buttons.A);
            Assert.NotNull(g.Scene<XPStatScene>());
            Assert.True(Play.Until(() => g.Scene<XPStatScene>().State == SceneState.Active && Play.Field<double>(g.Scene<XPStatScene>(), "m_TotalXPTimer") >= 2.5, 5));
            Play.Press(Buttons.A);
            Assert.True(Play.Until(() => g.Scene<ShopScene>() != null && g.Scene<ShopScene>().State == SceneState.Active, 5));
            Assert.Null(g.Scene<XPStatScene>());
            g.Step();
            // B leaves the shop without buying, and the next level's starting sequence begins.
            Play.Press(Buttons.B);

            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.StartingSequence, 3));
            Assert.Equal(level + 1, engine.Level);
            Assert.True(Play.Until(() => Play.Mode(scene) == GameMode.Playing, 8));
            Assert.True(engine.BricksLeft > 0);
            // Background layer 4 stands at the engine's LevelUnitValue for the new level.
            Assert.Equal(engine.LevelUnitValue, Play.Field<BGLayer[]>(g.Scene<GameBackgroundScene>(), "m_Layers")[4].NormalY);
        }
    }
}

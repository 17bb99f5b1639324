/*
 * Plays through the title and a level and checks music, ambience and effect volumes by reading the
 * audio manager's private static fields by reflection: the current layer set, each layer's
 * controllers and the loaded sound effects. Played looks into MonoGame's internal pool of playing
 * instances for the last one made from an effect. One test turns two title volumes up a step and
 * follows the title song to the level ambience and two effects; the other checks the boss layer,
 * the level layer after the boss's defeat and the saved next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IonBall.Engine;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The layered music and ambience as the audio manager keeps them (the sounds are silent placeholders).
    /// </summary>
    public class AudioTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this check runs before every test.
        /// </summary>
        public AudioTests()
        {
            // the game started, with its saved data read
            Assert.NotNull(Menus.G);
        }

        private static SoundLayerSetType Current()
        {
            // The private field is read by name, so renaming it in AudioManager fails here at run
            // time, not at build.
            return Menus.Static<SoundLayerSetType>(typeof(AudioManager), "m_CurrentSet");
        }

        internal static List<SoundEffectController> Controllers(SoundLayerSetType set, int layer)
        {
            Dictionary<SoundLayerSetType, List<SoundLayer>> sets = Menus.Static<Dictionary<SoundLayerSetType, List<SoundLayer>>>(typeof(AudioManager), "m_LayerSets");
            // Throws if the set has no entry or fewer layers than the index.
            return GameHost.Field<List<SoundEffectController>>(sets[set][layer], "m_Controllers");
        }

        /// <summary>
        /// The volume of the sound last started, while the frame it started in is the last one; 0 if it did not.
        /// </summary>
        private static float Played(SoundEffectType sound)
        {
            SoundEffect effect = Menus.Static<Dictionary<SoundEffectType, SoundEffect>>(typeof(AudioManager), "m_SoundEffects")[sound];
            Type pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            // _playingInstances and _effect are MonoGame internals reached by reflection; if
            // GetField finds no such field it returns null and GetValue throws.
            List<SoundEffectInstance> playing = (List<SoundEffectInstance>)pool.GetField("_playingInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            SoundEffectInstance instance = playing.LastOrDefault(i => GameHost.Field<SoundEffect>(i, "_effect") == effect);
            return instance == null ? 0 : instance.Volume;
        }

        [Fact]
        public void TitleSongThenTheGamesAmbienceAndEffectsAtTheVolumesChosen()
        {
            // Called here and again in finally, so whatever it resets is the same before and after
            // this test, even when an assert throws.
            Menus.ResetSettings();
            TitleScene title = Menus.Title();
            try
            {
                Assert.Equal(SoundLayerSetType.Titles, Current());
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // Single throws unless layer 0 of the title set has exactly one controller.
                Assert.True(Controllers(SoundLayerSetType.Titles, 0).Single().IsSong);
                Menus.Turn(title, TitleMenu.AmbienceVolume);
                // One DPadRight on each volume; both are expected to read 0.45 below.
                Menus.Tap(Buttons.DPadRight);
                Menus.Turn(title, TitleMenu.EffectsVolume);
                Menus.Tap(Buttons.DPadRight);
                Menus.Tap(Buttons.A);

                // the ambience fades in over 3 s to the volume chosen
                GameScene game = Menus.Game();
                // A condition that never holds makes Until run to its limit, here 1, letting the
                // game advance; with the 2.5 below this goes past the 3 s fade.
                Menus.Until(() => false, 1);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                Assert.Equal(SoundLayerSetType.LevelAmbient, Current());
                // Midway through the fade, the loudest playing controller is above 0.01 and at
                // most 0.45.
                Assert.InRange(Controllers(SoundLayerSetType.LevelAmbient, 0).Where(c => c.IsPlaying).Max(c => c.Volume), 0.01f, 0.45f);
                Menus.Until(() => false, 2.5);
                // The last argument compares to 3 decimal places.
                Assert.Equal(0.45f, Controllers(SoundLayerSetType.LevelAmbient, 0).Where(c => c.IsPlaying).Max(c => c.Volume), 3);

                // a sound played with a pitch (the ball at the left wall), and one by its name (a bulb going out)
                IBEngine engine = GameHost.Field<IBEngine>(game, "m_Engine");
                ((IBBall)engine.Balls[0]).Launch(IBGlobal.PlayArea.Left + 20, 300, -1, 0);
                Assert.True(Menus.Until(() => Played(SoundEffectType.HitEnergyBarrier) > 0, 1));
                Assert.Equal(0.45f, Played(SoundEffectType.HitEnergyBarrier), 3);
                // Ordering by Y and taking the last gives the normal brick with the greatest Y.
                IBBrick brick = engine.Bricks().Where(b => b.BrickType == BrickType.Normal).OrderBy(b => b.Position.Y).Last();
                ((IBBall)engine.Balls[0]).Launch(brick.Bounds.Center.X, brick.Bounds.Bottom + 60, 0, -1);
                Assert.True(Menus.Until(() => Played(SoundEffectType.ExtinguishBulb) > 0, 2));
                Assert.Equal(0.45f, Played(SoundEffectType.ExtinguishBulb), 3);
            }
            finally
            {
                Menus.ResetSettings();
            }
        }

        [Fact]
        public void BossLevelSwitchesToTheBossLayerAndItsDefeatBack()
        {
            int lastLevel = Global.GameData.LastLevel;
            // Trial is switched off for this test and set back to true, the value Guide starts
            // with, in finally.
            Guide.SimulateTrialMode = false;
            try
            {
                GameScene game = Menus.Game(IBEngine.BaseBossLevel);
                Assert.True(Menus.Until(() => Current() == SoundLayerSetType.BossAmbient, 4));
                Assert.True(Controllers(SoundLayerSetType.BossAmbient, 0).Single().IsPlaying);

                IBEngine engine = GameHost.Field<IBEngine>(game, "m_Engine");
                IBBoss boss = (IBBoss)engine.GameObjects[GameObjectType.Boss].Single();
                // Sets the boss's private hit points to 1, so the next hit beats it.
                Play.SetField(boss, "m_HitPoints", 1);
                ((IBBall)engine.Balls[0]).Launch(boss.Position.X + 80, boss.Position.Y + 150, 0, -1);
                Assert.True(Menus.Until(() => Current() == SoundLayerSetType.LevelAmbient, 5));
                Assert.Contains(Controllers(SoundLayerSetType.LevelAmbient, 0), c => c.IsPlaying);

                // the boss beaten, the level after it is saved to continue from
                Assert.True(Menus.Until(() => !boss.Active, 5));
                // Reads the save file back, so this checks what was written rather than the data
                // in memory.
                Assert.Equal(IBEngine.BaseBossLevel + 1, SystemData.FromFile().LastLevel);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // Restores the last level and writes it, so the saved file does not keep
                // BaseBossLevel + 1 for later tests.
                Global.GameData.LastLevel = lastLevel;
                Global.GameData.SaveToFile();
            }
        }
    }
}

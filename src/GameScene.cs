#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using IonBall.Engine;
#endregion

namespace IonBall
{
    /// <summary>
    /// A class representing a game scene
    /// </summary>
    public class GameScene : Scene
    {
        #region Constants
        private const double LevelDigitSequenceTime = 2.0;
        /// <summary>
        /// Seconds the level name takes to fade in, and the same again to fade out.
        /// </summary>
        private const double LevelNameTime = 2.0;
        private const float DrawOrder_Hints = 0.3f;
        #endregion


        #region Fields
        private IBEngine m_Engine;
        private CompositeTextureRenderer m_CompositeRenderer;
        private Texture2D m_HudTexture;
        private Texture2D m_PlatformShield;
        private Vector2 m_PlatformShieldOrigin;
        private Dictionary<String, GameObjectTextureInfo> m_Textures;
        private Dictionary<String, GameObjectCompositeTextureInfo> m_CompositeTextures;

        #region Scene data member
        /// <summary>
        /// Decides which input is taken and whether the engine updates; Update and the event
        /// handlers move it forward.
        /// </summary>
        private GameMode m_Mode;
        #endregion

        #region HUD member
        private FontRenderer m_ScoreFR;
        private FontRenderer m_LivesFR;
        private FontRenderer m_LevelFR;
        private FontRenderer m_ShieldFR;
        #endregion

        #region Sequencer member
        private Sequencer m_GeneralSequencer;
        private Sequencer m_InfoPlateSequencer;
        /// <summary>
        /// Fifteen bulbs, ten orange and five blue, match the 15 used in the XP, progress and boss
        /// hit sums.
        /// </summary>
        private Sequencer[] m_BulbSequencer = new Sequencer[15];
        /// <summary>
        /// True while the info plate shows the boss info, so the next normal level swaps it back
        /// exactly once.
        /// </summary>
        private bool m_BossPlateSequencerRun;
        private Sequencer m_LeftWallSequencer;
        private Sequencer m_RightWallSequencer;
        private Sequencer m_EnergyBarSequencer;
        private Sequencer m_FloorSequencer;
        private Sequencer m_GameTextSequencer;
        #endregion

        #region Scene transition member
        private Sprite m_SpiderWeb;
        private SpriteText m_LevelName;
        private double m_LevelNameTimer;
        private int m_LevelNameDir;
        private Vector2 m_LevelNameStandardPos;
        private Vector2 m_LevelNameBossPos;
        #endregion

        #region Particle member
        private ParticleSystem m_ParticleSystem;
        private EmitterSetTrigger m_BossEmitterTrigger;

        private Color m_BallTrailNormalStartColor = new Color(68, 251, 19, 180);
        private Color m_BallTrailNormalEndColor = new Color(95, 135, 133, 0);
        private Color m_BallTrailExplodeStartColor = new Color(251, 68, 19, 180);
        private Color m_BallTrailExplodeEndColor = new Color(235, 167, 95, 0);
        private Color m_BallTrailBadStartColor = new Color(251, 68, 19, 180);
        private Color m_BallTrailBadEndColor = new Color(235, 95, 233, 0);
        #endregion

        #region Score counter member
        /// <summary>
        /// m_BulbIndex counts lit XP bulbs up toward 15. m_ExtBulbIndex counts bulbs still lit for
        /// level progress, down from 15. Update moves each one step toward its target.
        /// </summary>
        private int m_BulbIndex;
        private int m_TargetBulbIndex;
        private int m_ExtBulbIndex;
        private int m_TargetExtBulbIndex;
        #endregion

        #region Platform hit member
        /// <summary>
        /// Frames left before another platform hit sound may play. A ball touching the platform on
        /// several frames in a row sounds only once every 5 frames.
        /// </summary>
        private int m_PlatformHitFrameCount;
        #endregion

        #region Hint members
        private ControllerHint[] m_Hints;
        private ControllerHint m_AHint;
        #endregion

        #region Screenshot members
        /// <summary>
        /// While true, only the engine stops. Sequencers, particles and counters keep running.
        /// </summary>
        private bool m_PauseForScreenshot;
        #endregion
        #endregion


        #region Initialisation
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="manager">The scene manager object managing this scene</param>
        public GameScene(SceneManager manager)
            : base(manager, 0.0, 1.5, SceneTransitionStyle.None)
        {
            // Sets for normal and boss levels; the layers themselves are added in
            // SetupSoundLayers.
            SetSoundLayerSetTypes(SoundLayerSetType.LevelAmbient, SoundLayerSetType.BossAmbient);
            // Seven steps: two in GenerateTextureInfos, one in Initialise, two in LoadContent and
            // two in SetupSoundLayers. Keep this count in step with them.
            ProgressTotal = 7;
        }

        /// <summary>
        /// Handle the background finished scrolling event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void Manager_BackgroundFinishedScrolling(object sender, EventArgs e)
        {
            // check to see if a previous game is being continued
            if (Global.Continuing)
            {
                // start the shop scene
                Manager.AddScene(new ShopScene(Manager, m_Engine));
            }
            else
            {
                // normal level, start it
                m_Engine.StartLevel();
            }
        }

        /// <summary>
        /// Handle the sequence finished event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        void Manager_SequenceFinished(object sender, SceneManager.SequenceFinishedEventArgs e)
        {
            // check which Sequencer key for feedback
            if ((e.SequenceKey == SequenceKey.InitialScreen) || (e.SequenceKey == SequenceKey.NewPlatform))
            {
                // reset the platform
                m_Engine.ResetPlatform();

                // change the mode
                m_Mode = GameMode.Playing;

                // flash up the controller hints
                this.ShowHints();
            }
            else if (e.SequenceKey == SequenceKey.LightOrangeBulb)
            {
                // sequence to start to light the orange bulb has finished, nuffink to do
                return;
            }
            else if (e.SequenceKey == SequenceKey.LightBlueBulb)
            {
                // sequence to start to light the blue bulb has finished, nuffink to do
                return;
            }
            else if (e.SequenceKey == SequenceKey.LightLeftWall)
            {
                // sequence to start to light the left wall has finished, dim the wall now
                m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimLeftWall, true);
            }
            else if (e.SequenceKey == SequenceKey.LightRightWall)
            {
                // sequence to start to light the right wall has finished, dim the wall now
                m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimRightWall, true);
            }
            else if (e.SequenceKey == SequenceKey.LightEnergyBarrier)
            {
                // sequence to start to light the energy barrier has finished, dim the floor now
                m_FloorSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimEnergyBarrier);
            }
            else if (e.SequenceKey == SequenceKey.GameOver)
            {
                // show the continue hint
                m_AHint.Show();
            }
        }

        /// <summary>
        /// Handle the scene exited event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        void Manager_SceneExited(object sender, SceneManager.SceneExitedEventArgs e)
        {
            // Scene exits during loading are ignored, so the shop chain below does not start.
            if (Global.Loading)
            {
                return;
            }

            // wait for the XP Stat scene to exit
            if (e.SceneType == typeof(XPStatScene))
            {
                // show the shop scene
                Manager.AddScene(new ShopScene(Manager, m_Engine));
            }
            else if (e.SceneType == typeof(ShopScene))
            {
                // check to see which exit
                if (Global.Continuing)
                {
                    // continuing a previous game, start the level
                    Global.Continuing = false;
                    // The flag is cleared first, so the next shop exit scrolls the background as
                    // usual.
                    m_Engine.StartLevel();
                }
                else
                {
                    // start scrolling the background
                    Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.LevelUnitValue, Axis.YAxis, false));
                    // StartingSequence blocks play input until the scroll ends and
                    // Manager_BackgroundFinishedScrolling starts the level.
                    m_Mode = GameMode.StartingSequence;
                }
            }
        }

        /// <summary>
        /// Handle the event when the engine has started a level without a sequence
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_LevelStarted(object sender, EventArgs e)
        {
            // A level started without its sequence goes straight to play.
            m_Mode = GameMode.Playing;

            // update the level FR
            m_LevelFR.SetText(m_Engine.Level.ToString("00"), true);
        }

        /// <summary>
        /// Handle the event when the engine has started a level sequence
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_LevelSequenceStarted(object sender, EventArgs e)
        {
            // check if this is a boss level
            if (m_Engine.IsBossLevel == false)
            {
                // need to run the level info sequencer
                if (m_BossPlateSequencerRun == true)
                {
                    // Swapped back only when the boss info was showing, as recorded in
                    // m_BossPlateSequencerRun.
                    m_InfoPlateSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapBossLevelInfo, true);
                    m_BossPlateSequencerRun = false;
                }
            }

            // restart the bulb sequencers
            for (int i = 0; i < m_BulbSequencer.Length; i++)
            {
                // update the sequencer item timings
                m_BulbSequencer[i].OverrideStepTime = 0.125 + (i * 0.125);

                // Step times 0.125 s apart light the bulbs in turn, slot 0 at 0.125 s and slot 14
                // at 1.875 s. Slots 10 to 14 drive blue bulbs 4 to 0 and slots 0 to 9 drive orange
                // bulbs 9 to 0.
                if (i > 9)
                {
                    m_BulbSequencer[i].ExecuteSequence(CompositeType.HUD, SequenceKey.LightBlueBulbSmall, 14 - i);
                }
                else
                {
                    m_BulbSequencer[i].ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulbSmall, 9 - i);
                }
            }

            // play the sound
            AudioManager.PlaySound(SoundEffectType.XPBonusUp, -0.5f);

            // reset the external bulb
            m_ExtBulbIndex = 15;
            // All 15 progress bulbs count as lit. While m_ExtBulbIndex is above 0, XPGained leaves
            // the XP bulbs alone.
            m_TargetExtBulbIndex = 15;

            // reset the level stuff
            m_LevelName.Position = m_LevelNameStandardPos;
            // Direction 1 starts the name fading in; Update then fades it out and stops.
            m_LevelNameDir = 1;
            m_LevelNameTimer = 0.0;
            m_LevelName.Text = m_Engine.LevelName;
        }

        /// <summary>
        /// Handle the event when the engine level has finished
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_LevelFinished(object sender, EventArgs e)
        {
            m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);
            // LevelComplete waits in Update until all progress bulbs are out, then moves on to the
            // XP scene.
            m_Mode = GameMode.LevelComplete;
        }

        /// <summary>
        /// Handle the event when the engine level end sequence has safely started, last ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_LevelEndSequence(object sender, EventArgs e)
        {
            // check if the external bulb is lit
            if (m_TargetExtBulbIndex > 0)
            {
                // restart the bulb sequencers to the un-lit state
                for (int i = 0; i < m_BulbSequencer.Length; i++)
                {
                    // update the sequencer item timings
                    m_BulbSequencer[i].OverrideStepTime = -0.1;
                }

                // set the index value for the external bulb
                m_TargetExtBulbIndex = 0;
            }

            // set the mode so the sequencers complete their run
            m_Mode = GameMode.LevelEndSequence;
        }

        /// <summary>
        /// Handle the event when there has been a life status change
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_LifeStatusChange(object sender, EventManager.LifeStatusChangeEventArgs e)
        {
            // LifeLost false means an extra life. NewPlatform and GameOver both stop engine
            // updates in Update until a sequence or a key press moves the mode on.
            if (e.LifeLost == true)
            {
                m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);

                // trigger the lost ball effect
                m_ParticleSystem.Trigger(ParticleEffect.LostBall, e.PlatformPosition);

                // check if the game is over
                if (m_Engine.Lives > 0)
                {
                    // trigger the HUD sequencer
                    m_GeneralSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.NewPlatform);

                    // change the mode to show the new platform message
                    m_Mode = GameMode.NewPlatform;
                }
                else
                {
                    // change the mode to show the game over message
                    m_Mode = GameMode.GameOver;

                    // trigger the game text sequencer
                    m_GameTextSequencer.ExecuteSequence(CompositeType.GameOver, SequenceKey.GameOver);
                }
            }
            else
            {
                // trigger the extra life effect
                m_ParticleSystem.Trigger(ParticleEffect.ExtraLife, new Vector2(1107.0f, 619.0f));
            }

            // update the lives FR
            m_LivesFR.SetText(m_Engine.Lives.ToString("0"));
        }

        /// <summary>
        /// Handle the event when a ball has collided with something
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BallCollided(object sender, EventManager.BallCollisionEventArgs e)
        {
            // A null CollidedWith means a wall or floor hit. Only WallHit 1 plays the wall sound;
            // 0, 2 and 3 play the barrier sound and light the left wall, right wall and floor.
            if (e.CollidedWith == null)
            {
                // play the collision sound
                if (e.WallHit == 1)
                {
                    AudioManager.PlaySound(SoundEffectType.HitWall);
                }
                else
                {
                    AudioManager.PlaySound(SoundEffectType.HitEnergyBarrier, RandomHelper.GetRandomFloat(-0.3f, 0.3f));
                }

                // check which wall has been hit
                if (e.WallHit == 0)
                {
                    this.m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
                    // A side wall light follows the ball's Y; the floor light follows its X.
                    this.m_LeftWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
                }
                else if (e.WallHit == 2)
                {
                    this.m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightRightWall, true);
                    this.m_RightWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
                }
                else if (e.WallHit == 3)
                {
                    this.m_FloorSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightEnergyBarrier);
                    this.m_FloorSequencer.LinkedPosition = new Vector2(e.Sender.Position.X, -1);
                }
            }
            else if ((e.CollidedWith is IBPlatform) && (m_PlatformHitFrameCount == 0))
            {
                // play the collison sound
                AudioManager.PlaySound(SoundEffectType.HitPlatform);

                // set the platform hit frame count
                m_PlatformHitFrameCount = 5;
            }
        }

        /// <summary>
        /// Handle the event when a hazard sprite has been destroyed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_HazardDestroyed(object sender, EventManager.IBEventArgs e)
        {
            // trigger the particle system to show some explosions
            m_ParticleSystem.Trigger(ParticleEffect.HazardExplosion, e.Sender.Position, e.Sender);
        }

        /// <summary>
        /// Handle the event when a projectile has hit a wall
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_ProjectileHitWall(object sender, EventManager.ProjectileHitWallEventArgs e)
        {
            // play the sound
            AudioManager.PlaySound(SoundEffectType.HitEnergyBarrier, RandomHelper.GetRandomFloat(-0.3f, 0.3f));

            // check which wall has been hit
            if (e.WallHit == 0)
            {
                // Projectiles light only the side walls; any other WallHit lights nothing here.
                this.m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
                this.m_LeftWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
            }
            else if (e.WallHit == 2)
            {
                this.m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightRightWall, true);
                this.m_RightWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
            }
        }

        /// <summary>
        /// Handle the event when a brick has been hit by a ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BrickHit(object sender, EventManager.BrickHitEventArgs e)
        {
            // Only a smashed brick moves the bulbs; a hit that does not smash only plays a sound.
            if (e.Smashed == true)
            {
                // play the sound
                if (e.NoSound == false)
                {
                    AudioManager.PlaySound(SoundEffectType.SmashBrick);
                }

                // update the brick XP bulb
                m_TargetBulbIndex = 0;

                // update the XP meter (15 = (10, 5))
                m_TargetExtBulbIndex = (int)(15 * m_Engine.LevelProgressUnit);
                // The cast truncates: progress 0.5 gives 7 bulbs. Below 1/15 it gives 0, so one
                // bulb is kept lit while more than one brick is left.
                if ((m_TargetExtBulbIndex == 0) && (m_Engine.BricksLeft > 1))
                {
                    m_TargetExtBulbIndex = 1;
                }
            }
            else
            {
                // play the sound
                AudioManager.PlaySound(SoundEffectType.HitBrick);
            }
        }

        /// <summary>
        /// Handle the event when the score has added to the players overall score
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_ScoreAdded(object sender, EventManager.ScoreAddedEventArgs e)
        {
            // set the score FR
            m_ScoreFR.SetText(m_Engine.Score.ToString("000000"));

            // check if we have a new high score
            if (m_Engine.Score > Global.GameData.HighScore)
            {
                // update the high score
                Global.GameData.HighScore = m_Engine.Score;

                // check if signed in
                if (Global.SignedGamer != null)
                {
                    // check to see if the gamers tag can be written to a characters sized font
                    Boolean fits = true;
                    // The gamertag is stored only if every character is in MenuFont_Main, so the
                    // name can always be drawn with that font. Otherwise the previous name stays
                    // beside the new score.
                    for (int i = 0; i < Global.SignedGamer.Gamertag.Length; i++)
                    {
                        if (!Manager.Fonts[SceneFont.MenuFont_Main].Characters.Contains(Global.SignedGamer.Gamertag[i]))
                        {
                            fits = false;
                            break;
                        }
                    }

                    if (fits == true)
                    {
                        Global.GameData.HighScorePlayerName = Global.SignedGamer.Gamertag;
                    }
                }
            }
        }

        /// <summary>
        /// Handle the event when the player has gained XP and updates the various indicators
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_XPGained(object sender, EventArgs e)
        {
            // check if we have the external bulb lit, don't interfere
            if (m_ExtBulbIndex > 0)
            {
                // Progress bulbs still lit own the display; XP shows only once they are all out.
                return;
            }

            // calculate the new XP index (15 = (10, 5))
            int xpIndex = (int)(15 * m_Engine.XPUnit);

            // Example: XPUnit 0.4 gives 6 bulbs. A higher value raises the target; a lower one
            // sets it to 15.
            if (xpIndex > m_TargetBulbIndex)
            {
                m_TargetBulbIndex = xpIndex;
            }
            else if (xpIndex < m_TargetBulbIndex)
            {
                // a random bonus was lost for taking too long
                m_TargetBulbIndex = 15;
            }
        }

        /// <summary>
        /// Handle the event when a mutator has been caught
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_MutatorCaught(object sender, EventManager.IBEventArgs e)
        {
            // play the sound
            AudioManager.PlaySound(SoundEffectType.MutatorOn);

            // The sender must be an IBMutator; "as" gives null for any other type.
            IBMutator mutator = e.Sender as IBMutator;

            // check the type of mutator
            if (mutator.MutatorType == Mutator.BulkUp)
            {
                // trigger the extra platform width effect
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleInEnergyBar, true);
            }
        }

        /// <summary>
        /// Handle the event when a mutator has been lost
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_MutatorLost(object sender, EventManager.IBEventArgs e)
        {
            // play the sound
            AudioManager.PlaySound(SoundEffectType.MutatorOff);

            // The sender here is the platform, not the mutator.
            IBPlatform platform = e.Sender as IBPlatform;

            // check the type of mutator
            if (platform.CurrentMutator == Mutator.BulkUp)
            {
                // trigger the extra platform width effect
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            }

            // hide the mutator timer
            m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);
        }

        /// <summary>
        /// Handle the event when a mutator has reset back to normal
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_MutatorReset(object sender, EventManager.IBEventArgs e)
        {
            IBPlatform platform = e.Sender as IBPlatform;

            // check the type of mutator
            if (platform.CurrentMutator == Mutator.BulkUp)
            {
                // trigger the extra platform width effect
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            }
        }

        /// <summary>
        /// Handle the event when an object has a sound to play
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_PlaySound(object sender, EventManager.PlaySoundEventArgs e)
        {
            AudioManager.PlaySound(e.Sound);
        }

        /// <summary>
        /// Handle the event when a boss level has begin to start
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BossLevelStart(object sender, EventArgs e)
        {
            // reset the bulb sequencers to the un-lit state
            foreach (Sequencer sequencer in m_BulbSequencer)
            {
                sequencer.OverrideStepTime = 0;
            }

            // set the index values for the bulbs
            m_TargetBulbIndex = 15;
            // All targets at 15 fill the bulbs before the boss; BossHit then lowers the progress
            // target.
            m_ExtBulbIndex = 15;
            m_TargetExtBulbIndex = 15;

            // trigger the info screen to change
            m_InfoPlateSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapLevelBossInfo, true);
            // The next normal level swaps the plate back.
            m_BossPlateSequencerRun = true;

            // reset the level name
            m_LevelName.Position = m_LevelNameBossPos;
            m_LevelNameDir = 1;
            m_LevelNameTimer = 0.0;
            m_LevelName.Text = m_Engine.BossName;

            // Fades to the boss ambient over 3 s; BossDestructionSequence fades back.
            AudioManager.SwitchLayers(SoundLayerSetType.BossAmbient, 3.0);
        }

        /// <summary>
        /// Handle the event when the boss has been hit by a ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BossHit(object sender, EventManager.BossHitEventArgs e)
        {
            // play the sound
            AudioManager.PlaySound(SoundEffectType.BossHit);

            // The sender must be an IBBoss. The progress target follows its hit points:
            // UnitHitPoints 0.2 leaves 3 bulbs lit.
            IBBoss boss = (e.Sender as IBBoss);

            // update the XP meter
            m_TargetBulbIndex = 0;

            // update the XP meter (15 = 10 normal + 5 star)
            m_TargetExtBulbIndex = (int)(15 * boss.UnitHitPoints);
        }

        /// <summary>
        /// Handle the event when the boss level has begun its destruction sequence
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BossDestructionSequence(object sender, EventManager.IBEventArgs e)
        {
            // Level ambient returns as soon as destruction starts, not when the level completes.
            AudioManager.SwitchLayers(SoundLayerSetType.LevelAmbient, 3.0);

            // Explosions keep going until BossLevelCompleted deactivates the trigger.
            IBBoss boss = (e.Sender as IBBoss);

            // start the emitter trigger
            m_BossEmitterTrigger.Activate(boss, 0, boss.DestructionArea);
        }

        /// <summary>
        /// Handle the event when the boss level has been completed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BossLevelCompleted(object sender, EventManager.IBEventArgs e)
        {
            // stop the emitter trigger
            m_BossEmitterTrigger.Deactivate();

            // check if the player will unlock the next level
            if ((m_Engine.Level + 1 > Global.GameData.LastLevel) && (m_Engine.Level < IBEngine.TotalLevels))
            {
                // Unlocks the next level only when it is new and within TotalLevels, and saves at
                // once.
                Global.GameData.LastLevel = m_Engine.Level + 1;
                Global.GameData.SaveToFile();
            }
        }

        /// <summary>
        /// Handle the event when a projectile hits the platform shield
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_ProjectileHitPlatformShield(object sender, EventManager.IBEventArgs e)
        {
            // trigger the particle system to show some explosions
            m_ParticleSystem.Trigger(ParticleEffect.PlatformShield, e.Sender.Position, e.Sender);

            // update the sheild FR
            m_ShieldFR.SetText(m_Engine.Platform.Shields.ToString("0"), true);
        }

        /// <summary>
        /// Handle the event when the platform has been reset after losing a ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_PlatformReset(object sender, EventManager.IBEventArgs e)
        {
            // update the sheild FR
            m_ShieldFR.SetText(m_Engine.Platform.Shields.ToString("0"), true);

            // Hints show only for an active platform.
            if (m_Engine.Platform.Active == true)
            {
                // flash up the controller hints
                this.ShowHints();
            }
        }

        /// <summary>
        /// Handle the event when a platform state has changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_PlatformStateChanged(object sender, EventManager.IBEventArgs e)
        {
        }

        /// <summary>
        /// Handle the event when an ball has been smashed by another ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_BallSmashed(object sender, EventManager.IBEventArgs e)
        {
            // trigger the ball smashed effect
            m_ParticleSystem.Trigger(ParticleEffect.BallSmashed, e.Sender.Position, e.Sender);
        }

        /// <summary>
        /// Handle the ion ball event
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_IonBall(object sender, EventManager.IBEventArgs e)
        {
            // work out the position of where the ball will hit in the brick wall
            Vector2 position = e.Sender.Position + new Vector2(m_Textures[e.Sender.TextureKey].DrawRect.Width / 2,
                                                               m_Textures[e.Sender.TextureKey].DrawRect.Height / 2);

            // trigger the ion ball effect
            m_ParticleSystem.Trigger(ParticleEffect.IonBall, position, e.Sender);
        }

        /// <summary>
        /// Handle the event when the platform has converted a ball into a SC Ball
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void EventManager_SecondChance(object sender, EventManager.IBEventArgs e)
        {
            m_ParticleSystem.Trigger(ParticleEffect.SecondChance, e.Sender.Position);
        }

        /// <summary>
        /// Handle the event when the demo level finishes
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        void EventManager_DemoFinished(object sender, EventArgs e)
        {
            // Go to the end of demo screen
            LoadingScene.Load(Manager, false, new EndDemoScene(Manager));
        }

        /// <summary>
        /// Generate all the possible texture info that can be used in the game
        /// </summary>
        private void GenerateTextureInfos()
        {
            // initialise the dictionary
            m_Textures = new Dictionary<String, GameObjectTextureInfo>();
            // Both dictionaries are keyed by texture key; a duplicate key in the file throws on
            // Add.
            m_CompositeTextures = new Dictionary<String, GameObjectCompositeTextureInfo>();

            int count = 0;
            // CloseInput closes the content stream together with the reader.
            XmlReader reader = XmlReader.Create(TitleContainer.OpenStream("Data\\ObjectTexture_Info.xml"), new XmlReaderSettings { CloseInput = true });
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    String elementName = reader.Name;
                    // ToLower makes element names case-insensitive; attribute names stay
                    // case-sensitive.
                    if (elementName.ToLower() == "texture")
                    {
                        // get the info
                        String folder = reader.GetAttribute("folder");
                        String key = reader.GetAttribute("key");
                        // cellwidth and cellheight are required; int.Parse throws when one is
                        // missing.
                        int cellWidth = int.Parse(reader.GetAttribute("cellwidth"));
                        int cellHeight = int.Parse(reader.GetAttribute("cellheight"));
                        int frames = 1;
                        if (reader.GetAttribute("frames") != null)
                        {
                            frames = int.Parse(reader.GetAttribute("frames"));
                        }
                        int columns = 1;
                        if (reader.GetAttribute("columns") != null)
                        {
                            columns = int.Parse(reader.GetAttribute("columns"));
                        }
                        Rectangle cellBounds = new Rectangle(0, 0, cellWidth, cellHeight);
                        // Bounds are written as "x,y,width,height" and default to the whole cell.
                        if (reader.GetAttribute("bounds") != null)
                        {
                            String[] attrs = reader.GetAttribute("bounds").Split(new char[] { ',' });
                            cellBounds = new Rectangle(int.Parse(attrs[0]), int.Parse(attrs[1]),
                                                       int.Parse(attrs[2]), int.Parse(attrs[3]));
                        }
                        int fps = 0;
                        if (reader.GetAttribute("fps") != null)
                        {
                            fps = int.Parse(reader.GetAttribute("fps"));
                        }
                        Boolean loopAnim = false;
                        if (reader.GetAttribute("loopanim") != null)
                        {
                            // Only "1" turns looping on; any other value leaves it off.
                            loopAnim = (reader.GetAttribute("loopanim") == "1");
                        }
                        Boolean midHandle = (reader.GetAttribute("midhandle") == "1");
                        Vector2 offset = Vector2.Zero;
                        if (reader.GetAttribute("offset") != null)
                        {
                            String[] attrs = reader.GetAttribute("offset").Split(new char[] { ',' });
                            offset.X = int.Parse(attrs[0]);
                            offset.Y = int.Parse(attrs[1]);
                        }

                        // read the sub-tree for the collision circle node
                        List<CollisionCircle> projectedCircles = new List<CollisionCircle>();
                        // ReadSubtree reads only this element's children. Closing it leaves the
                        // outer reader at this element's end, so the loop continues with the next
                        // element.
                        XmlReader reader2 = reader.ReadSubtree();
                        while (reader2.Read())
                        {
                            if (reader2.NodeType == XmlNodeType.Element)
                            {
                                String elementName2 = reader2.Name;
                                // A circle is read unless projection is an empty string.
                                // Projection, rotationoffset and radius are then all parsed with
                                // the invariant culture, so "0.5" reads the same under every
                                // locale.
                                if ((elementName2.ToLower() == "collisioncircle") && (reader2.GetAttribute("projection") != ""))
                                {
                                    float projection = float.Parse(reader2.GetAttribute("projection"), CultureInfo.InvariantCulture);
                                    float rotation = float.Parse(reader2.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture);
                                    float radius = float.Parse(reader2.GetAttribute("radius"), CultureInfo.InvariantCulture);
                                    projectedCircles.Add(new CollisionCircle(projection, rotation, radius));
                                }
                            }
                        }
                        // close the sub-tree reader
                        reader2.Close();

                        // create the texture info
                        GameObjectTextureInfo textureInfo = new GameObjectTextureInfo(Content.Load<Texture2D>(Path.Combine(folder, key)),
                                                                                      cellWidth, cellHeight, frames, columns,
                                                                                      cellBounds, midHandle, offset);
                        // Add throws on a duplicate key.
                        m_Textures.Add(key, textureInfo);

                        // get the pixel data for the texture
                        List<System.Collections.BitArray> pixels = textureInfo.GetPixelData();

                        // update the engines object info array
                        if (projectedCircles.Count > 0)
                        {
                            // The circle list is passed only when the file gave at least one
                            // circle.
                            m_Engine.SetObjectInfo(key, pixels, projectedCircles, cellWidth, cellHeight, cellBounds,
                                                   textureInfo.Origin, frames, fps, loopAnim);
                        }
                        else
                        {
                            m_Engine.SetObjectInfo(key, pixels, cellWidth, cellHeight, cellBounds,
                                                   textureInfo.Origin, frames, fps, loopAnim);
                        }
                    }
                    else if (elementName.ToLower() == "compositetexture")
                    {
                        // get the info
                        String folder = reader.GetAttribute("folder");
                        String key = reader.GetAttribute("key");

                        // load up the texture
                        Texture2D texture = Content.Load<Texture2D>(Path.Combine(folder, key));

                        // create the texture info
                        GameObjectCompositeTextureInfo textureInfo = new GameObjectCompositeTextureInfo(texture);

                        // optional asset
                        if (reader.GetAttribute("alt") != null)
                        {
                            // load up the texture
                            textureInfo.AltTexture = Content.Load<Texture2D>(Path.Combine(folder, reader.GetAttribute("alt")));
                        }

                        List<CompositeObjectPartInfo> partList = new List<CompositeObjectPartInfo>();

                        // read the sub-tree for the part nodes
                        XmlReader reader2 = reader.ReadSubtree();
                        while (reader2.Read())
                        {
                            if (reader2.NodeType == XmlNodeType.Element)
                            {
                                String elementName2 = reader2.Name;
                                if (elementName2.ToLower() == "part")
                                {
                                    String key2 = reader2.GetAttribute("key");

                                    // drawregion and handle are required on every part.
                                    String[] attrs = reader2.GetAttribute("drawregion").Split(new char[] { ',' });
                                    Rectangle drawRegion = new Rectangle(int.Parse(attrs[0]), int.Parse(attrs[1]), int.Parse(attrs[2]), int.Parse(attrs[3]));

                                    attrs = reader2.GetAttribute("handle").Split(new char[] { ',' });
                                    Vector2 handle = new Vector2(int.Parse(attrs[0]), int.Parse(attrs[1]));

                                    int topOffset = 0;
                                    if (reader2.GetAttribute("topoffset") != null)
                                    {
                                        topOffset = int.Parse(reader2.GetAttribute("topoffset"));
                                    }

                                    // -1 marks a part with no parent.
                                    int parentIndex = -1;
                                    if (reader2.GetAttribute("parentindex") != null)
                                    {
                                        parentIndex = int.Parse(reader2.GetAttribute("parentindex"));
                                    }

                                    Vector2 offset = Vector2.Zero;
                                    if (reader2.GetAttribute("handleoffset") != null)
                                    {
                                        attrs = reader2.GetAttribute("handleoffset").Split(new char[] { ',' });
                                        offset = new Vector2(int.Parse(attrs[0]), int.Parse(attrs[1]));
                                    }

                                    // the single GameObject will build its projection through its parent subtractions
                                    if (reader2.GetAttribute("projection") != null)
                                    {
                                        int projection = int.Parse(reader2.GetAttribute("projection"));
                                    }

                                    // the single GameObject will build its rotation offset through its parent subtractions
                                    if (reader2.GetAttribute("rotationoffset") != null)
                                    {
                                        float rotationOffset = float.Parse(reader2.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture);
                                    }

                                    int weaponProjection = 0;
                                    if (reader2.GetAttribute("weaponprojection") != null)
                                    {
                                        weaponProjection = int.Parse(reader2.GetAttribute("weaponprojection"));
                                    }

                                    // Defaults when an attribute is absent: weapon rotation 90,
                                    // velocity 14, angles from 0 to 360.
                                    int weaponRotationOffset = 90;
                                    if (reader2.GetAttribute("weaponrotationoffset") != null)
                                    {
                                        weaponRotationOffset = int.Parse(reader2.GetAttribute("weaponrotationoffset"));
                                    }

                                    String projectileTexture = String.Empty;
                                    if (reader2.GetAttribute("projectiletexture") != null)
                                    {
                                        projectileTexture = reader2.GetAttribute("projectiletexture");
                                    }

                                    int projectileVelocity = 14;
                                    if (reader2.GetAttribute("projectilevelocity") != null)
                                    {
                                        projectileVelocity = int.Parse(reader2.GetAttribute("projectilevelocity"));
                                    }

                                    float minAngle = 0;
                                    if (reader2.GetAttribute("minangle") != null)
                                    {
                                        minAngle = float.Parse(reader2.GetAttribute("minangle"), CultureInfo.InvariantCulture);
                                    }

                                    float maxAngle = 360;
                                    if (reader2.GetAttribute("maxangle") != null)
                                    {
                                        maxAngle = float.Parse(reader2.GetAttribute("maxangle"), CultureInfo.InvariantCulture);
                                    }

                                    Boolean shielded = false;
                                    if (reader2.GetAttribute("shielded") != null)
                                    {
                                        shielded = (reader.GetAttribute("shielded") == "1");
                                    }

                                    // add the part info to the temp texture info
                                    GameObjectCompositeTexturePartInfo partInfo = new GameObjectCompositeTexturePartInfo(
                                                    key2, drawRegion, handle, offset);
                                    // The part key links this info to the part data looked up in
                                    // Draw through PartInfos.
                                    textureInfo.AddPartInfo(key2, partInfo);

                                    // get the pixel data for the texture
                                    textureInfo.GetPixelData(key2);

                                    // read the sub-tree for the collision circle node
                                    List<CollisionCircle> projectedCircles = new List<CollisionCircle>();
                                    XmlReader reader3 = reader2.ReadSubtree();
                                    while (reader3.Read())
                                    {
                                        if (reader3.NodeType == XmlNodeType.Element)
                                        {
                                            String elementName3 = reader3.Name;
                                            if ((elementName3.ToLower() == "collisioncircle") && (reader3.GetAttribute("projection") != ""))
                                            {
                                                float projection = float.Parse(reader3.GetAttribute("projection"), CultureInfo.InvariantCulture);
                                                float rotation = float.Parse(reader3.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture);
                                                float radius = float.Parse(reader3.GetAttribute("radius"), CultureInfo.InvariantCulture);
                                                projectedCircles.Add(new CollisionCircle(projection, rotation, radius));
                                            }
                                        }
                                    }
                                    // close the sub-tree reader
                                    reader3.Close();

                                    // add the info part to the main texture list
                                    CompositeObjectPartInfo info = new CompositeObjectPartInfo(key2, parentIndex, projectedCircles,
                                                                                               offset, topOffset,
                                                                                               new Vector2(drawRegion.Width, drawRegion.Height), handle,
                                                                                               weaponProjection, weaponRotationOffset,
                                                                                               projectileVelocity, projectileTexture,
                                                                                               minAngle, maxAngle, shielded);
                                    // Parts are kept in the order of the file.
                                    partList.Add(info);
                                }
                            }
                        }
                        // close the sub-tree reader
                        reader2.Close();

                        // update the engines object info dictionary
                        m_Engine.SetCompositeObjectInfo(key, partList);

                        // add the texture to the full dictionary
                        m_CompositeTextures.Add(key, textureInfo);
                    }

                    // Every element the outer reader meets is counted, including the root;
                    // children read by the subtree readers are not. The 24th and 48th give two
                    // progress steps, so a shorter file gives fewer.
                    count++;
                    if ((count == 24) || (count == 48))
                    {
                        ProgressValue += 1;
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Increase the score bulb led index by one and display
        /// </summary>
        private void IncreaseBulbIndex()
        {
            // Values 1 to 10 light orange bulbs 9 to 0 and values 11 to 15 light blue bulbs 4 to
            // 0, each through the sequencer in the same slot. Example: 3 lights orange bulb 7.
            m_BulbIndex++;

            // check which sequencer
            if ((m_BulbIndex >= 1) && (m_BulbIndex <= 10))
            {
                int realIndex = 10 - m_BulbIndex;
                m_BulbSequencer[realIndex].ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulb, realIndex);
            }
            else if (m_BulbIndex > 10)
            {
                int realIndex = 15 - m_BulbIndex;
                m_BulbSequencer[realIndex].ExecuteSequence(CompositeType.HUD, SequenceKey.LightBlueBulb, realIndex);
            }
        }

        /// <summary>
        /// Decrease the score bulb led index by one and display
        /// </summary>
        private void DecreaseBulbIndex()
        {
            // store the external bulb index value
            int previousExtBulbIndex = m_ExtBulbIndex;

            // update indexs
            m_ExtBulbIndex--;
            // Both indices fall together. The sparks fire on the step from 11 to 10, when the last
            // blue bulb goes out, unless the level is ending.
            m_BulbIndex--;

            // check if we are crossing over to the blue bulb, just as its going out
            if ((previousExtBulbIndex > 10) && (m_ExtBulbIndex  <= 10) &&
                (m_Mode != GameMode.LevelEndSequence) && (m_Mode != GameMode.LevelComplete))
            {
                // trigger the fizzbang effect
                m_ParticleSystem.Trigger(ParticleEffect.BulbSparksBlue, new Vector2(20.0f, 122.0f));
            }

            // check which sequencer
            if ((m_ExtBulbIndex >= 0) && (m_ExtBulbIndex <= 9))
            {
                // Values 14 to 10 put out blue bulbs 0 to 4, and values 9 to 0 put out orange
                // bulbs 0 to 9.
                int realIndex = 9 - m_ExtBulbIndex;
                m_BulbSequencer[realIndex].ExecuteSequence(CompositeType.HUD, SequenceKey.ExtinguishOrangeBulb, realIndex);
            }
            else if (m_ExtBulbIndex > 9)
            {
                int realIndex = 14 - m_ExtBulbIndex;
                m_BulbSequencer[realIndex].ExecuteSequence(CompositeType.HUD, SequenceKey.ExtinguishBlueBulb, realIndex);
            }
        }

        /// <summary>
        /// Setup all of the sound layer sets that will be used during the game for ambient sounds
        /// </summary>
        private void SetupSoundLayers()
        {
            // The first of this method's two progress steps.
            ProgressValue += 1;

            // initial set
            SoundLayer soundLayer;

            // create the sound effects list
            SoundEffect effect1 = Content.Load<SoundEffect>("Audio/Ambient/HowlingWind");
            SoundEffect effect2 = Content.Load<SoundEffect>("Audio/Ambient/Nebulous1");
            SoundEffect effect3 = Content.Load<SoundEffect>("Audio/Ambient/Nebulous2");
            SoundEffect effect4 = Content.Load<SoundEffect>("Audio/Ambient/Rain");
            SoundEffect effect5 = Content.Load<SoundEffect>("Audio/Ambient/Wind");
            // Level ambient gets four layers and boss ambient one.
            soundLayer = new SoundLayer(true, 15.0, 45.0, 0.0, effect1, effect2, effect3, effect4, effect5);
            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, soundLayer);

            // create the sound effects list
            SoundEffect effect6 = Content.Load<SoundEffect>("Audio/Incidental1/Blower");
            SoundEffect effect7 = Content.Load<SoundEffect>("Audio/Incidental1/Machinery1");
            SoundEffect effect8 = Content.Load<SoundEffect>("Audio/Incidental1/Machinery2");
            SoundEffect effect9 = Content.Load<SoundEffect>("Audio/Incidental1/MachineWave");
            SoundEffect effect10 = Content.Load<SoundEffect>("Audio/Incidental1/Thunder1");
            SoundEffect effect11 = Content.Load<SoundEffect>("Audio/Incidental1/Thunder2");
            SoundEffect effect12 = Content.Load<SoundEffect>("Audio/Incidental1/Thunder3");
            soundLayer = new SoundLayer(false, 2, 7, 2, effect6, effect7, effect8, effect9, effect10, effect11, effect12);
            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, soundLayer);

            ProgressValue += 1;

            // create the sound effects list
            SoundEffect effect13 = Content.Load<SoundEffect>("Audio/Incidental2/Buzz1");
            SoundEffect effect14 = Content.Load<SoundEffect>("Audio/Incidental2/Buzz2");
            SoundEffect effect15 = Content.Load<SoundEffect>("Audio/Incidental2/Machine");
            SoundEffect effect16 = Content.Load<SoundEffect>("Audio/Incidental2/Train1");
            SoundEffect effect17 = Content.Load<SoundEffect>("Audio/Incidental2/Train2");
            soundLayer = new SoundLayer(false, 2, 9, 0, effect13, effect14, effect15, effect16, effect17);
            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, soundLayer);

            // create the sound effects list
            SoundEffect effect18 = Content.Load<SoundEffect>("Audio/Incidental3/Industrial1");
            SoundEffect effect19 = Content.Load<SoundEffect>("Audio/Incidental3/Industrial2");
            SoundEffect effect20 = Content.Load<SoundEffect>("Audio/Incidental3/Industrial3");
            SoundEffect effect21 = Content.Load<SoundEffect>("Audio/Incidental3/Industrial4");
            SoundEffect effect22 = Content.Load<SoundEffect>("Audio/Incidental3/Industrial5");
            soundLayer = new SoundLayer(false, 5, 12, 0, effect18, effect19, effect20, effect21, effect22);
            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, soundLayer);

            // boss level ambient sound
            SoundEffect effect23 = Content.Load<SoundEffect>("Audio/Ambient/Changing_Technologies");
            soundLayer = new SoundLayer(true, 130.0, 130.0, 0.0, effect23);
            AudioManager.AddLayerSet(SoundLayerSetType.BossAmbient, soundLayer);
        }

        /// <summary>
        /// Create a particle set for the explosion of a hazard and boss hit
        /// </summary>
        /// <param name="particles">Particle texture to use</param>
        /// <param name="effect">Effect the set will belong to</param>
        /// <param name="soundEffect">Sound the effect should play</param>
        private void CreateExplosionEmitterSet(Texture2D particles, ParticleEffect effect, SoundEffectType soundEffect)
        {
            // Hazard explosions live half as long as boss ones. The scale of 1.5 enlarges the
            // flash, burst and smoke but not the shards.
            float scale = 1.5f;
            float lifeTime = 1.0f;
            if (effect == ParticleEffect.HazardExplosion)
            {
                lifeTime = 0.5f;
            }

            // flash
            Emitter emitter1 = new Emitter(particles, 5, 3);
            emitter1.BlendMode = BlendState.Additive;
            emitter1.StartColour = new Color(255, 255, 0, 255);
            emitter1.EndColour = new Color(255, 0, 0, 0);
            emitter1.Projection = new Vector2(10, 10);
            emitter1.ParticleLifespan = 0.5f * lifeTime;
            emitter1.StartScale = 2.0f * scale;
            emitter1.EndScale = 0.05f;
            emitter1.SpawnRate = 3;

            // burst
            Emitter emitter2 = new Emitter(particles, 5, 20);
            emitter2.BlendMode = BlendState.Additive;
            emitter2.ImpulseForce = 25.0f;
            emitter2.DampingCoefficient = 1.0f;
            emitter2.StartColour = new Color(255, 255, 20, 180);
            emitter2.EndColour = new Color(255, 0, 0, 0);
            emitter2.ParticleLifespan = 1.95 * lifeTime;
            emitter2.StartScale = 0.075f * scale;
            emitter2.MiddlePosition = 0.2f;
            emitter2.MiddleScale = 0.7f * scale;
            emitter2.EndScale = 0.7f * scale;
            emitter2.RotationTime = 2.0f;
            emitter2.SpawnRate = 10;

            // smoke
            Emitter emitter3 = new Emitter(particles, 1, 15);
            emitter3.BlendMode = BlendState.NonPremultiplied;
            emitter3.ImpulseForce = 60.0f;
            emitter3.DampingCoefficient = 40.0f;
            emitter3.Projection = new Vector2(10, 10);
            emitter3.StartColour = new Color(200, 200, 200, 40);
            emitter3.EndColour = new Color(50, 50, 50, 0);
            emitter3.ParticleLifespan = 3.5 * lifeTime;
            emitter3.StartScale = 0.75f * scale;
            emitter3.MiddleScale = 1.25f * scale;
            emitter3.EndScale = 1.75f * scale;
            emitter3.RotationTime = 0.0f;
            emitter3.GravityDirectionalForce = new Vector2(0.0f, -2.8f);
            emitter3.SpawnRate = 10;

            // shards
            Emitter emitter4 = new Emitter(particles, 9, 35);
            emitter4.BlendMode = BlendState.Additive;
            emitter4.ImpulseForce = 150.0f;
            emitter4.DampingCoefficient = 62.0f;
            emitter4.Projection = new Vector2(10, 10);
            emitter4.StartColour = new Color(251, 68, 19, 180);
            emitter4.EndColour = new Color(235, 167, 95, 180);
            emitter4.ParticleLifespan = 1.8 * lifeTime;
            emitter4.StartScale = 0.01f;
            emitter4.MiddleScale = 0.15f;
            emitter4.EndScale = 0.00125f;
            emitter4.GravityDirectionalForce = new Vector2(0.0f, 50.0f);
            emitter4.SpawnRate = 35;

            m_ParticleSystem.AddEmitterSet(effect, soundEffect, new Vector2(0.8f, 0.95f), emitter1, emitter2, emitter3, emitter4);
        }

        /// <summary>
        /// Setup the particle effects that will be used in this game sequence
        /// </summary>
        private void SetupParticleEffects()
        {
            // initialise
            m_ParticleSystem = new ParticleSystem();

            // load the particle texture shared by all the emitters
            Texture2D particles = Content.Load<Texture2D>("Particles");

            // create the effect and add to the particle system
            for (int i = 0; i < 4; i++)
            {
                // Four hazard sets and twelve boss sets are added, each under its single effect.
                CreateExplosionEmitterSet(particles, ParticleEffect.HazardExplosion, SoundEffectType.HitHazard);
            }
            for (int i = 0; i < 12; i++)
            {
                CreateExplosionEmitterSet(particles, ParticleEffect.BossExplosion, SoundEffectType.BossExplosion);
            }
            m_BossEmitterTrigger = new EmitterSetTrigger(m_ParticleSystem, 0.2, 0.4, ParticleEffect.BossExplosion);

            //
            // create the effect and add to the particle system
            //

            Emitter emitter1 = new Emitter(particles, 11, 38);
            emitter1.ImpulseForce = 170.0f;
            emitter1.DampingCoefficient = 30.0f;
            emitter1.StartColour = Color.White;
            emitter1.EndColour = new Color(0, 120, 255, 0);
            emitter1.ParticleLifespan = 3.0;
            emitter1.StartScale = 0.125f;
            emitter1.MiddleScale = 0.5f;
            emitter1.EndScale = 0.1f;
            emitter1.MinDegrees = 30;
            emitter1.MaxDegrees = -30;
            emitter1.GravityDirectionalForce = new Vector2(0.0f, 120.0f);
            emitter1.RotationTime = 1.5f;
            emitter1.SpawnRate = 38;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.ExtraLife, SoundEffectType.None, emitter1);

            //
            // create the effect and add to the particle system
            //
            Emitter emitter2 = new Emitter(particles, 11, 60);
            emitter2.ImpulseForce = 150.0f;
            emitter2.DampingCoefficient = 30.0f;
            emitter2.StartColour = Color.White;
            emitter2.EndColour = new Color(255, 85, 0, 0);
            emitter2.ParticleLifespan = 3.0;
            emitter2.StartScale = 0.25f;
            emitter2.MiddleScale = 0.5f;
            emitter2.EndScale = 0.1f;
            emitter2.MinDegrees = 30;
            emitter2.MaxDegrees = -30;
            emitter2.GravityDirectionalForce = new Vector2(0.0f, 120.0f);
            emitter2.RotationTime = 1.5f;
            emitter2.SpawnRate = 60;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.SecondChance, SoundEffectType.None, emitter2);

            //
            // create the effect and add to the particle system
            //
            Emitter emitter3 = new Emitter(particles, 3, 40);
            emitter3.ImpulseForce = 100.0f;
            emitter3.DampingCoefficient = 30.0f;
            emitter3.EndColour = new Color(250, 246, 150, 200);
            emitter3.StartColour = new Color(35, 175, 5, 0);
            emitter3.ParticleLifespan = 2.8f;
            emitter3.StartScale = 2.0f;
            emitter3.MiddleScale = 0.5f;
            emitter3.EndScale = 0.05f;
            emitter3.MinDegrees = 200;
            emitter3.MaxDegrees = 340;
            emitter3.GravityDirectionalForce = new Vector2(0.0f, -10.0f);
            emitter3.RotationTime = 1.5f;
            emitter3.SpawnRate = 40;
            Emitter emitter4 = new Emitter(particles, 8, 1);
            emitter4.StartColour = new Color(255, 255, 0, 255);
            emitter4.EndColour = new Color(50, 50, 50, 0);
            emitter4.ParticleLifespan = 0.85;
            emitter4.StartScale = 5.0f;
            emitter4.MiddlePosition = 0.0f;
            emitter4.EndScale = 0.1f;
            emitter4.SpawnRate = 1;
            Emitter emitter5 = new Emitter(particles, 0, 1);
            emitter5.DampingCoefficient = 30.0f;
            emitter5.StartColour = new Color(0, 250, 250, 255);
            emitter5.EndColour = new Color(0, 0, 200, 0);
            emitter5.ParticleLifespan = 2.5;
            emitter5.StartScale = 0.05f;
            emitter5.MiddleScale = 3.25f;
            emitter5.EndScale = 7.0f;
            emitter5.MinDegrees = 210;
            emitter5.MaxDegrees = 330;
            emitter5.RotationTime = 2.5f;
            emitter5.SpawnRate = 1;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.PlatformShield, SoundEffectType.PlatformShieldHit,
                                           emitter3, emitter4, emitter5);

            //
            // create the effect and add to the particle system
            //
            for (int i = 0; i < 4; i++)
            {
                Emitter emitter6 = new Emitter(particles, 8, 50);
                emitter6.Projection = new Vector2(83, 45);
                emitter6.StartColour = new Color(222, 55, 14, 255);
                emitter6.EndColour = new Color(8, 58, 70, 30);
                emitter6.ParticleLifespan = 1.0;
                emitter6.StartScale = 0.125f;
                emitter6.MiddleScale = 0.75f;
                emitter6.EndScale = 0.1f;
                emitter6.MinDegrees = 180;
                emitter6.MaxDegrees = 360;
                emitter6.RotationTime = 0.5f;
                emitter6.GravityDirectionalForce = new Vector2(0.0f, 100.0f);
                emitter6.SpawnRate = 50;
                m_ParticleSystem.AddEmitterSet(ParticleEffect.LostBall, SoundEffectType.LostBall, emitter6);
            }

            //
            // create the effect and add to the particle system
            //
            Emitter emitter7 = new Emitter(particles, 5, 30);
            emitter7.StartColour = new Color(130, 230, 0, 255);
            emitter7.EndColour = new Color(30, 80, 12, 50);
            emitter7.ParticleLifespan = 2.5;
            emitter7.StartScale = 0.05f;
            emitter7.MiddleScale = 0.62f;
            emitter7.EndScale = 0.0125f;
            emitter7.ImpulseForce = 150.0f;
            emitter7.DampingCoefficient = 90.0f;
            emitter7.GravityDirectionalForce = new Vector2(0.0f, 120.0f);
            emitter7.RotationTime = 1.0f;
            emitter7.SpawnRate = 30;
            Emitter emitter8 = new Emitter(particles, 1, 15);
            emitter8.BlendMode = BlendState.NonPremultiplied;
            emitter8.ImpulseForce = 60.0f;
            emitter8.DampingCoefficient = 40.0f;
            emitter8.Projection = new Vector2(10, 10);
            emitter8.StartColour = new Color(250, 250, 250, 40);
            emitter8.EndColour = new Color(50, 50, 50, 0);
            emitter8.ParticleLifespan = 3.5;
            emitter8.StartScale = 0.75f;
            emitter8.MiddleScale = 1.25f;
            emitter8.EndScale = 1.75f;
            emitter8.RotationTime = 0.0f;
            emitter8.GravityDirectionalForce = new Vector2(0.0f, -2.8f);
            emitter8.SpawnRate = 10;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.BallSmashed, SoundEffectType.BallSmashed,
                                           emitter7, emitter8);

            //
            // create the effect and add to the particle system
            //
            Emitter emitter10 = new Emitter(particles, 11, 40);
            emitter10.Continuous = true;
            emitter10.Projection = new Vector2(50, 14);
            emitter10.StartColour = new Color(10, 90, 235, 255);
            emitter10.EndColour = new Color(10, 25, 40, 40);
            emitter10.ParticleLifespan = 1.0;
            emitter10.StartScale = 0.05f;
            emitter10.MiddlePosition = 0.35f;
            emitter10.MiddleScale = 0.5f;
            emitter10.EndScale = 0.025f;
            emitter10.RotationTime = 3.0f;
            emitter10.GravityDirectionalForce = new Vector2(0.0f, 5.0f);
            emitter10.SpawnRate = 40;
            Emitter emitter11 = new Emitter(particles, 6, 20);
            emitter11.Continuous = true;
            emitter11.Projection = new Vector2(40, 6);
            emitter11.StartColour = new Color(255, 255, 255, 255);
            emitter11.EndColour = new Color(60, 195, 250, 0);
            emitter11.ParticleLifespan = 0.75;
            emitter11.StartScale = 0.0125f;
            emitter11.MiddleScale = 0.095f;
            emitter11.EndScale = 0.0125f;
            emitter11.RotationTime = 1.0f;
            emitter11.GravityDirectionalForce = new Vector2(0.0f, 100.0f);
            emitter11.SpawnRate = 20;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.IonBall, SoundEffectType.None, emitter10, emitter11);

            //
            // create the effect and add to the particle system
            //
            for (int i = 0; i < 4; i++)
            {
                Emitter emitter12 = new Emitter(particles, 8, 1);
                emitter12.StartColour = new Color(40, 230, 250, 255);
                emitter12.EndColour = new Color(30, 75, 85, 0);
                emitter12.ParticleLifespan = 0.85;
                emitter12.StartScale = 5.0f;
                emitter12.MiddlePosition = 0.0f;
                emitter12.EndScale = 0.1f;
                emitter12.SpawnRate = 1;
                Emitter emitter13 = new Emitter(particles, 10, 36);
                emitter13.Projection = new Vector2(10, 10);
                emitter13.ImpulseForce = 100.0f;
                emitter13.DampingCoefficient = 50.0f;
                emitter13.StartColour = new Color(35, 255, 200, 255);
                emitter13.EndColour = new Color(75, 0, 0, 0);
                emitter13.ParticleLifespan = 1.5;
                emitter13.StartScale = 0.0125f;
                emitter13.MiddleScale = 0.25f;
                emitter13.MiddlePosition = 0.075f;
                emitter13.EndScale = 0.1f;
                emitter13.StaticRotation = true;
                emitter13.SpawnRate = 36;
                m_ParticleSystem.AddEmitterSet(ParticleEffect.ScoreBonus, SoundEffectType.ScoreBonus,
                                               emitter12, emitter13);
            }
            Emitter emitter14 = new Emitter(particles, 8, 1);
            emitter14.StartColour = new Color(150, 240, 0, 255);
            emitter14.EndColour = new Color(0, 50, 0, 0);
            emitter14.ParticleLifespan = 0.85;
            emitter14.StartScale = 5.0f;
            emitter14.MiddlePosition = 0.0f;
            emitter14.EndScale = 0.1f;
            emitter14.SpawnRate = 1;
            Emitter emitter15 = new Emitter(particles, 10, 36);
            emitter15.Projection = new Vector2(10, 10);
            emitter15.ImpulseForce = 100.0f;
            emitter15.DampingCoefficient = 50.0f;
            emitter15.StartColour = new Color(255, 205, 40, 255);
            emitter15.EndColour = new Color(110, 30, 25, 0);
            emitter15.ParticleLifespan = 1.5;
            emitter15.StartScale = 0.0125f;
            emitter15.MiddleScale = 0.25f;
            emitter15.MiddlePosition = 0.075f;
            emitter15.EndScale = 0.1f;
            emitter15.StaticRotation = true;
            emitter15.SpawnRate = 36;
            Emitter emitter16 = new Emitter(particles, 0, 1);
            emitter16.DampingCoefficient = 30.0f;
            emitter16.StartColour = new Color(20, 250, 120, 255);
            emitter16.EndColour = new Color(25, 110, 45, 0);
            emitter16.ParticleLifespan = 2.5;
            emitter16.StartScale = 0.05f;
            emitter16.MiddleScale = 3.25f;
            emitter16.EndScale = 7.0f;
            emitter16.MinDegrees = 210;
            emitter16.MaxDegrees = 330;
            emitter16.RotationTime = 2.5f;
            emitter16.SpawnRate = 1;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.ProjectileHitShield, SoundEffectType.ProjectileHitShield,
                                           emitter14, emitter16, emitter15);
            Emitter emitter17 = new Emitter(particles, 10, 45);
            emitter17.Projection = new Vector2(15, 15);
            emitter17.ImpulseForce = 160.0f;
            emitter17.DampingCoefficient = 25.0f;
            emitter17.StartColour = new Color(255, 40, 20, 255);
            emitter17.EndColour = new Color(240, 195, 100, 0);
            emitter17.ParticleLifespan = 2.5;
            emitter17.StartScale = 0.0125f;
            emitter17.MiddleScale = 0.45f;
            emitter17.MiddlePosition = 0.175f;
            emitter17.EndScale = 0.1f;
            emitter17.StaticRotation = true;
            emitter17.SpawnRate = 45;
            Emitter emitter18 = new Emitter(particles, 9, 45);
            emitter18.Projection = new Vector2(15, 15);
            emitter18.ImpulseForce = 200.0f;
            emitter18.DampingCoefficient = 35.0f;
            emitter18.StartColour = new Color(40, 95, 240, 255);
            emitter18.EndColour = new Color(10, 155, 25, 0);
            emitter18.ParticleLifespan = 2.0;
            emitter18.StartScale = 0.0125f;
            emitter18.MiddleScale = 0.545f;
            emitter18.MiddlePosition = 0.175f;
            emitter18.EndScale = 0.1f;
            emitter18.StaticRotation = true;
            emitter18.SpawnRate = 45;
            m_ParticleSystem.AddEmitterSet(ParticleEffect.HazardCollide, SoundEffectType.HazardCollide,
                                           emitter17, emitter18);

            //
            // create the effect and add to the particle system
            //
            for (int i = 0; i < 3; i++)
            {
                // Update passes each projectile's list index as the set index, so sets exist for
                // indices 0 to 2.
                Emitter emitter19 = new Emitter(particles, 4, 300);
                emitter19.BlendMode = BlendState.Additive;
                emitter19.Continuous = true;
                emitter19.ImpulseForce = 10.0f;
                emitter19.Projection = new Vector2(2, 2);
                emitter19.StartColour = m_BallTrailNormalStartColor;
                emitter19.EndColour = m_BallTrailNormalEndColor;
                emitter19.ParticleLifespan = 0.6;
                emitter19.StartScale = 0.0125f;
                emitter19.MiddleScale = 0.15f;
                emitter19.MiddlePosition = 0.2f;
                emitter19.EndScale = 0.0125f;
                emitter19.StaticRotation = false;
                emitter19.RotationTime = 1.25f;
                emitter19.SpawnTime = 0.015f;
                emitter19.SpawnRate = 5;
                m_ParticleSystem.AddEmitterSet(ParticleEffect.ProjectileTrail, SoundEffectType.None, emitter19);
            }

            //
            // create the effect and add to the particle system
            //
            for (int i = 0; i < 20; i++)
            {
                // One BallTrail set for each ball index from 0 to 19. Update recolours them as
                // balls change state.
                Emitter emitter20 = new Emitter(particles, 4, 300);
                emitter20.BlendMode = BlendState.Additive;
                emitter20.Continuous = true;
                emitter20.ImpulseForce = 10.0f;
                emitter20.Projection = new Vector2(2, 2);
                emitter20.StartColour = m_BallTrailNormalStartColor;
                emitter20.EndColour = m_BallTrailNormalEndColor;
                emitter20.ParticleLifespan = 0.6;
                emitter20.StartScale = 0.0125f;
                emitter20.MiddleScale = 0.15f;
                emitter20.MiddlePosition = 0.2f;
                emitter20.EndScale = 0.0125f;
                emitter20.StaticRotation = false;
                emitter20.RotationTime = 1.25f;
                emitter20.SpawnTime = 0.015f;
                emitter20.SpawnRate = 5;
                m_ParticleSystem.AddEmitterSet(ParticleEffect.BallTrail, SoundEffectType.None, emitter20);
            }
        }

        /// <summary>
        /// Show all the available hints for the current game sequence
        /// </summary>
        private void ShowHints()
        {
            // Hints show only on the first three levels.
            if ((Global.ControllerHintsOn == true) && (m_Engine.Level <= 3))
            {
                for (int i = 0; i < m_Hints.Length; i++)
                {
                    m_Hints[i].Update(0);
                    m_Hints[i].Show();
                }
            }
        }

        /// <summary>
        /// Hide all the available hints for the current game sequence
        /// </summary>
        private void HideHints()
        {
            // m_Hints exists only when hints were on at LoadContent; both methods check the same
            // setting.
            if (Global.ControllerHintsOn == true)
            {
                for (int i = 0; i < m_Hints.Length; i++)
                {
                    m_Hints[i].Hide();
                }
            }
        }

        /// <summary>
        /// Initialise the scene
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // subscribe to the scene manager event
            Manager.BackgroundFinishedScrolling += Manager_BackgroundFinishedScrolling;
            Manager.SequenceFinished += Manager_SequenceFinished;
            Manager.SceneExited += Manager_SceneExited;

            // initialise the game engine object
            m_Engine = new IBEngine(Guide.IsTrialMode, Global.GameDifficulty, Global.GameAssistLevel);

            // GenerateTextureInfos writes object info into m_Engine, so the engine must exist
            // first.
            this.GenerateTextureInfos();
            m_Engine.InitialiseEngine("Data\\Levels.xml");

            ProgressValue += 1;

            // Trial games never continue. Continuing gives 120 XP per level: last level 12 gives
            // 1440. Below BaseBossLevel there is no XP and Continuing is cleared, so the shop is
            // skipped.
            if ((Global.Continuing == true) && (Guide.IsTrialMode == false))
            {
                // set the level
                int xp = Global.GameData.LastLevel * 120;
                if (Global.GameData.LastLevel < IBEngine.BaseBossLevel)
                {
                    xp = 0;
                    Global.Continuing = false;
                }

                m_Engine.SetStartLevel(Global.GameData.LastLevel, xp);
            }

            // initialise the FRs
            m_ScoreFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigits],
                                         new Vector2(1088, 491), m_Engine.Score.ToString("000000"), -22, -4,
                                         new Rectangle(1002, 472, 170, 37));
            // Only the score counter has bounds, so only its digits roll; lives, level and shields
            // change at once.
            m_LivesFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigitsLarge],
                                         new Vector2(1091, 596), m_Engine.Lives.ToString("0"), -25, 0);
            m_LevelFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudTVDigits],
                                         new Vector2(1090, 117), m_Engine.Level.ToString("00"), -15, -1);

            m_ShieldFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigits],
                                          new Vector2(1132, 583), m_Engine.Platform.Shields.ToString("0"), 0, 0);

            // initialise the sequencer
            Sequencer.Initialise("Data\\Sequencer_Info.xml");

            // hook up the engine events that are needed in the scene
            EventManager.LevelStarted += EventManager_LevelStarted;
            // Every subscription here has a matching removal in UnhookEvents; add new ones to
            // both.
            EventManager.LevelSequenceStarted += EventManager_LevelSequenceStarted;
            EventManager.LevelFinished += EventManager_LevelFinished;
            EventManager.LevelEndSequence += EventManager_LevelEndSequence;
            EventManager.LifeStatusChange += EventManager_LifeStatusChange;
            EventManager.ScoreAdded += EventManager_ScoreAdded;
            EventManager.BallCollided += EventManager_BallCollided;
            EventManager.BrickHit += EventManager_BrickHit;
            EventManager.XPGained += EventManager_XPGained;
            EventManager.MutatorCaught += EventManager_MutatorCaught;
            EventManager.MutatorLost += EventManager_MutatorLost;
            EventManager.MutatorReset += EventManager_MutatorReset;
            EventManager.PlaySound += EventManager_PlaySound;
            EventManager.BossLevelStart += EventManager_BossLevelStart;
            EventManager.BossDestructionSequence += EventManager_BossDestructionSequence;
            EventManager.BossHit += EventManager_BossHit;
            EventManager.BossLevelCompleted += EventManager_BossLevelCompleted;
            EventManager.ProjectileHitPlatformShield += EventManager_ProjectileHitPlatformShield;
            EventManager.ProjectileHitWall += EventManager_ProjectileHitWall;
            EventManager.PlatformReset += EventManager_PlatformReset;
            EventManager.BallSmashed += EventManager_BallSmashed;
            EventManager.PlatformStateChanged += EventManager_PlatformStateChanged;
            EventManager.HazardDestroyed += EventManager_HazardDestroyed;
            EventManager.IonBall += EventManager_IonBall;
            EventManager.SecondChance += EventManager_SecondChance;
            EventManager.DemoFinished += EventManager_DemoFinished;

            // set the bloom character preset
            Manager.Bloom.Settings = BloomSettings.PresetSettings[10];
        }

        /// <summary>
        /// Unhook event listners from the events to avoid resume issues
        /// </summary>
        public override void UnhookEvents()
        {
            // unsubscribe to the scene manager event
            Manager.BackgroundFinishedScrolling -= Manager_BackgroundFinishedScrolling;
            // Must remove exactly the handlers added in Initialise.
            Manager.SequenceFinished -= Manager_SequenceFinished;
            Manager.SceneExited -= Manager_SceneExited;

            // unhook the engine events that are needed in the scene
            EventManager.LevelStarted -= EventManager_LevelStarted;
            EventManager.LevelSequenceStarted -= EventManager_LevelSequenceStarted;
            EventManager.LevelFinished -= EventManager_LevelFinished;
            EventManager.LevelEndSequence -= EventManager_LevelEndSequence;
            EventManager.LifeStatusChange -= EventManager_LifeStatusChange;
            EventManager.ScoreAdded -= EventManager_ScoreAdded;
            EventManager.BallCollided -= EventManager_BallCollided;
            EventManager.BrickHit -= EventManager_BrickHit;
            EventManager.XPGained -= EventManager_XPGained;
            EventManager.MutatorCaught -= EventManager_MutatorCaught;
            EventManager.MutatorLost -= EventManager_MutatorLost;
            EventManager.MutatorReset -= EventManager_MutatorReset;
            EventManager.PlaySound -= EventManager_PlaySound;
            EventManager.BossHit -= EventManager_BossHit;
            EventManager.BossLevelStart -= EventManager_BossLevelStart;
            EventManager.BossDestructionSequence -= EventManager_BossDestructionSequence;
            EventManager.BossLevelCompleted -= EventManager_BossLevelCompleted;
            EventManager.ProjectileHitPlatformShield -= EventManager_ProjectileHitPlatformShield;
            EventManager.ProjectileHitWall -= EventManager_ProjectileHitWall;
            EventManager.PlatformReset -= EventManager_PlatformReset;
            EventManager.BallSmashed -= EventManager_BallSmashed;
            EventManager.PlatformStateChanged -= EventManager_PlatformStateChanged;
            EventManager.HazardDestroyed -= EventManager_HazardDestroyed;
            EventManager.IonBall -= EventManager_IonBall;
            EventManager.SecondChance -= EventManager_SecondChance;
            EventManager.DemoFinished -= EventManager_DemoFinished;
        }

        /// <summary>
        /// Load the content for the scene
        /// </summary>
        public override void LoadContent()
        {
            m_HudTexture = Content.Load<Texture2D>("HUD");
            m_HudTexture.Name = "HUD";

            // create the texture rendering information
            m_CompositeRenderer = new CompositeTextureRenderer(this, "Data\\UICompositeTexture_Info.xml");

            // create the sequencer and associated lights
            m_GeneralSequencer = new Sequencer(Manager, m_CompositeRenderer);
            for (int i = 0; i < m_BulbSequencer.Length; i++)
            {
                m_BulbSequencer[i] = new Sequencer(Manager, m_CompositeRenderer);
            }
            m_InfoPlateSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_LeftWallSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_RightWallSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_EnergyBarSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_FloorSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_GameTextSequencer = new Sequencer(Manager, m_CompositeRenderer);

            // calculate some positions
            m_LevelNameStandardPos = new Vector2(IBGlobal.PlayArea.Left + IBGlobal.PlayArea.Width / 2,
                                                 IBGlobal.PlayArea.Top + Manager.Fonts[SceneFont.MenuFont_Main].MeasureString("A").Y / 2.0f);
            // The standard position is half a text line below the top of the play area; the boss
            // position is one line above its middle.
            m_LevelNameBossPos = new Vector2(IBGlobal.PlayArea.Left + IBGlobal.PlayArea.Width / 2,
                                             IBGlobal.PlayArea.Top + IBGlobal.PlayArea.Height / 2 - Manager.Fonts[SceneFont.MenuFont_Main].MeasureString("A").Y);

            // create scene objects for level name
            m_LevelName = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "", true,
                                         m_LevelNameStandardPos, -16);
            // The level name starts hidden; Update fades it only while m_LevelNameDir is nonzero.
            m_LevelName.MaxAlpha = 0.0f;
            m_LevelName.Alpha = 0.0f;
            m_LevelName.ComponentColor = Vector3.Zero;
            AddSceneItem(m_LevelName, DrawOrder_Hints);

            // platform shield
            m_PlatformShield = Content.Load<Texture2D>("Platform\\PlatformShield");
            // Centres the shield on the platform position.
            m_PlatformShieldOrigin = new Vector2(m_PlatformShield.Width / 2, m_PlatformShield.Height / 2);

            ProgressValue += 1;

            // setup the particle system
            this.SetupParticleEffects();

            // spider web
            m_SpiderWeb = new Sprite(this, Content.Load<Texture2D>("Projectiles\\SpiderWeb"), 168, 60, 16, 4,
                                     new Vector2(0.5f, 0.5f));
            m_SpiderWeb.SetAnimationProperties(32, true);
            // Draw switches the web on while the platform is frozen and active.
            m_SpiderWeb.Active = false;
            AddSceneItem(m_SpiderWeb, DrawOrder_Hints);

            // create the Controller Hints
            if (Global.ControllerHintsOn == true)
            {
                // Hints are created only when hints are on, and ShowHints and HideHints check the
                // same flag.
                m_Hints = new ControllerHint[4];
                float alpha = 0.8f;
                m_Hints[0] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.CurveArrowLeft, alpha);
                m_Hints[1] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.LT, alpha);
                m_Hints[2] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.CurveArrowRight, alpha);
                m_Hints[3] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.RT, alpha);

                m_Hints[0].SetTrackObject(m_Engine.Platform, new Vector2(-108.0f, -75.0f));
                m_Hints[1].SetTrackObject(m_Engine.Platform, new Vector2(-65.0f, -65.0f));
                m_Hints[2].SetTrackObject(m_Engine.Platform, new Vector2(108.0f, -75.0f));
                m_Hints[3].SetTrackObject(m_Engine.Platform, new Vector2(65.0f, -65.0f));
                foreach (ControllerHint item in m_Hints)
                {
                    // Overrides the 0.8 alpha passed to the constructors.
                    item.Alpha = 0.75f;
                    this.AddSceneItem(item, DrawOrder_Hints);
                }
                this.HideHints();
            }

            // A to exit tip
            m_AHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A, 1f, "Continue");
            m_AHint.Position = new Vector2(527, 440);
            // Shown when the game over sequence finishes.
            m_AHint.Hide();
            this.AddSceneItem(m_AHint, DrawOrder_Hints);

            ProgressValue += 1;

            // setup sound layers
            SetupSoundLayers();
            AudioManager.PlayLayerSet(SoundLayerSetType.LevelAmbient);
        }

        /// <summary>
        /// Unload the scene data that has been loaded
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();

            // clear the engine
            m_Engine.ClearEngine();
            // Sequence data loaded statically in Initialise is cleared after the engine.
            m_Engine = null;

            // clear the statics
            Sequencer.ClearSequences();
        }

        /// <summary>
        /// Handle all input for the scene
        /// </summary>
        /// <param name="input">Input state for this frame</param>
        public override void HandleInput(InputState input)
        {
            // check for exit from the game over screen
            if ((m_Mode == GameMode.GameOver) && (m_GameTextSequencer.Executing == false) && (input.APressed == true))
            {
                // return to title screen
                LoadingScene.Load(Manager, true, new TitleScene(Manager));
                // The return keeps the game over press from reaching the play controls below.
                return;
            }

            // user pressed the back button, screenshot for the website
            if (input.BackPressed == true)
            {
                // Back stops only the engine update; everything else keeps animating.
                m_PauseForScreenshot = !m_PauseForScreenshot;
            }

            // check for pause
            if (input.StartPressed == true)
            {
                // jump to pause scene
                Manager.AddScene(new PauseScene(Manager));
            }

            // check the mode
            if ((m_Mode != GameMode.Playing) || (m_Engine.Platform.Frozen == true))
            {
                // Pause does not return, so the rest of this frame's input is still checked.
                // Movement and firing happen only while Playing and not frozen.
                return;
            }

            // move the platform
            EventManager.MovePlatformToTarget(input.MoveVelocity * 11.0f, PlatformMoveType.Rate);

            // update the scroll position
            Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.Platform.NormalPosition, Axis.XAxis, false));

            // fire variable balls and hide the hints
            if (input.LeftTriggerPressure > 0.05)
            {
                // The left trigger releases with negative pressure and the right with positive.
                // 0.05 is a dead zone, and the left wins when both are pulled.
                EventManager.ReleaseBallsFromPlatform(-input.LeftTriggerPressure);
                this.HideHints();
            }
            else if (input.RightTriggerPressure > 0.05)
            {
                EventManager.ReleaseBallsFromPlatform(input.RightTriggerPressure);
                this.HideHints();
            }
        }

        /// <summary>
        /// Update the scene for this frame. Don't let it get any lower than 13 frames per second = 0.076923076923077
        /// </summary>
        /// <param name="gameTime">Game timing information for this frame</param>
        /// <param name="coveredByOtherScene">Is this scene covered by another</param>
        public override void Update(GameTime gameTime, Boolean coveredByOtherScene)
        {
            // update the base
            base.Update(gameTime, coveredByOtherScene);

            // check if being covered up
            if (coveredByOtherScene == true)
            {
                return;
            }

            // check the application has focus
            if (Manager.Game.IsActive == false)
            {
                // Without focus, nothing advances.
                return;
            }

            // handle the initial screen
            if (m_Mode == GameMode.StartGame)
            {
                // start scrolling the background
                Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.LevelUnitValue, Axis.YAxis, true));

                // change the mode
                m_Mode = GameMode.StartingSequence;
            }

            // update the engine
            double elapsed = Math.Min(gameTime.ElapsedGameTime.TotalSeconds, 0.075);
            // Elapsed time is capped at 0.075 s, so a 0.2 s hitch moves everything only 0.075 s.
            // The engine and trails stop in NewPlatform and GameOver.
            if ((m_Mode != GameMode.NewPlatform) && (m_Mode != GameMode.GameOver))
            {
                if (m_PauseForScreenshot == false)
                {
                    m_Engine.Update(elapsed);
                }

                // particle effects
                for (int i = 0; i < m_Engine.Balls.Count; i++)
                {
                    // Ball index i is also the BallTrail set index.
                    IBBall ball = m_Engine.Balls[i] as IBBall;
                    if ((ball.Active == true) && (ball.Enabled == true))
                    {
                        // work out which colours to use
                        if (ball.State == BallState.Explode)
                        {
                            m_ParticleSystem.SetColours(ParticleEffect.BallTrail, i,
                                                        m_BallTrailExplodeStartColor, m_BallTrailExplodeEndColor);
                        }
                        else
                        {
                            m_ParticleSystem.SetColours(ParticleEffect.BallTrail, i,
                                                        m_BallTrailNormalStartColor, m_BallTrailNormalEndColor);
                        }
                        m_ParticleSystem.Trigger(ParticleEffect.BallTrail, ball.Position, i);
                    }
                    else
                    {
                        // stop the trail effect
                        m_ParticleSystem.Stop(ParticleEffect.BallTrail, i);
                    }
                }

                // particle effects
                for (int i = 0; i < m_Engine.Projectiles.Count; i++)
                {
                    IBProjectile projectile = m_Engine.Projectiles[i] as IBProjectile;
                    // Projectiles without trails are neither triggered nor stopped.
                    if (projectile.HasTrail == true)
                    {
                        if ((projectile.Active == true) && (projectile.Enabled == true))
                        {
                            // work out which colours to use
                            if (projectile.ProjectileType == ProjectileType.Laser)
                            {
                                m_ParticleSystem.SetColours(ParticleEffect.ProjectileTrail, i,
                                                            m_BallTrailBadStartColor, m_BallTrailBadEndColor);
                            }
                            else
                            {
                                m_ParticleSystem.SetColours(ParticleEffect.ProjectileTrail, i,
                                                            m_BallTrailNormalStartColor, m_BallTrailNormalEndColor);
                            }

                            m_ParticleSystem.Trigger(ParticleEffect.ProjectileTrail, projectile.Position, i);
                        }
                        else
                        {
                            // stop the trail effect
                            m_ParticleSystem.Stop(ParticleEffect.ProjectileTrail, i);
                        }
                    }
                }
            }

            // check if a mutator is active
            if (m_Engine.MutatorActive == true)
            {
                // Example: a unit time of 0.25 turns the hand 90 degrees.
                m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0,
                                                MathHelper.ToRadians(360 * (float)m_Engine.ActiveMutatorUnitTime));
            }

            // update the sequencers
            m_GeneralSequencer.Update(elapsed);
            m_InfoPlateSequencer.Update(elapsed);
            m_LeftWallSequencer.Update(elapsed);
            m_RightWallSequencer.Update(elapsed);
            m_EnergyBarSequencer.Update(elapsed);
            m_FloorSequencer.Update(elapsed);
            m_GameTextSequencer.Update(elapsed);

            // level in/out
            if (m_LevelNameDir != 0)
            {
                // Fading in, alpha rises from 0 to 1 over LevelNameTime; fading out, it falls over
                // the same time and stops at direction 0. Math.Min clamps dist to exactly 1, so
                // the equality tests hold.
                m_LevelNameTimer += elapsed;

                // get the movement
                float dist = (float)Math.Min(1.0, (m_LevelNameTimer / LevelNameTime));
                float alpha = dist;

                // 1 = in
                if (m_LevelNameDir < 0)
                {
                    alpha = 1 - dist;

                    // switch direction
                    if (dist == 1.0f)
                    {
                        m_LevelNameDir = 0;
                        m_LevelNameTimer = 0.0;
                    }
                }
                else
                {
                    // switch direction
                    if (dist == 1.0f)
                    {
                        m_LevelNameDir = -1;
                        m_LevelNameTimer = 0.0;
                    }
                }

                m_LevelName.MaxAlpha = alpha;
                m_LevelName.Alpha = alpha;
                m_LevelName.ComponentColor = new Vector3(alpha, alpha, alpha);
            }

            // update FRs
            m_ScoreFR.Update(elapsed);
            m_LivesFR.Update(elapsed);
            m_LevelFR.Update(elapsed);
            m_ShieldFR.Update(elapsed);

            // update the bulb sequencers
            Boolean lightBulb = false;
            // At most one bulb changes per frame, and only when no bulb sequencer is running;
            // lighting comes before putting out.
            for (int i = 0; i < m_BulbSequencer.Length; i++)
            {
                m_BulbSequencer[i].Update(elapsed);
                if (m_BulbSequencer[i].Executing == true)
                {
                    lightBulb = true;
                }
            }

            // update the bulb
            if ((lightBulb == false) && (m_BulbIndex < m_TargetBulbIndex))
            {
                this.IncreaseBulbIndex();
                lightBulb = true;
            }

            // update the external bulb
            if ((lightBulb == false) && (m_ExtBulbIndex > m_TargetExtBulbIndex))
            {
                this.DecreaseBulbIndex();
                lightBulb = true;
            }

            // update the level info
            if ((lightBulb == false) && (m_ExtBulbIndex == 0) && (m_Mode == GameMode.LevelComplete))
            {
                // Reached only in LevelComplete once all progress bulbs are out. A level past
                // TotalLevels ends the game.
                if (m_Engine.Level > IBEngine.TotalLevels)
                {
                    // value to prevent resume bugs
                    Global.GameData.GameHasBeenCompleted = true;
                    // The flag is saved before the end sequence loads.
                    Global.GameData.SaveToFile();

                    // game is complete so do it
                    LoadingScene.Load(Manager, true, new EndSequenceScene(Manager));
                }
                else
                {
                    // hide the hints
                    this.HideHints();

                    // show the XP breakdown scene
                    XPStatScene xpStat = new XPStatScene(Manager);
                    xpStat.SetValues(m_Engine.LevelXP, m_Engine.PerfectRoundXP, m_Engine.SkillXP,
                                     IBEngine.ShopUpgrades[UpgradeType.XPBonus].Modifier);

                    // show the XP Stat scene
                    Manager.AddScene(xpStat);
                }

                // flip the mode over
                if (m_Mode == GameMode.LevelComplete)
                {
                    // Transitioning keeps this block from running again while the next scene
                    // shows.
                    m_Mode = GameMode.Transitioning;
                }
            }

            // update the particle system
            m_ParticleSystem.Update(elapsed);
            m_BossEmitterTrigger.Update(elapsed);

            // update the platform hit counts
            if (m_PlatformHitFrameCount > 0)
            {
                m_PlatformHitFrameCount--;
            }
        }

        /// <summary>
        /// Draw the scene
        /// </summary>
        /// <param name="gameTime">Game timing information for this frame</param>
        public override void Draw(GameTime gameTime)
        {
            // draw the back most particle effect
            m_ParticleSystem.DrawBackgroundEmitter(Batch, ParticleEffect.BallTrail);

            // Background trail particles are drawn before the batch, under the objects; the front
            // ones are drawn last.
            Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // draw the game objects
            foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_Engine.GameObjects)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    IBObject obj = pair.Value[j];

                    // check if the object will be drawn
                    if (obj.Enabled == false)
                        continue;

                    // check if the object is a composite
                    if (obj is IComposite)
                    {
                        // A texture key missing from the dictionary throws KeyNotFoundException.
                        GameObjectCompositeTextureInfo textureInfo = m_CompositeTextures[obj.TextureKey];

                        // loop through all the body parts
                        for (int i = 0; i < (obj as IComposite).PartDatasList.Count; i++)
                        {
                            CompositeObjectPartData part = (obj as IComposite).PartDatasList[i];

                            // get the texture info data
                            GameObjectCompositeTexturePartInfo partInfo = textureInfo.PartInfos[part.PartKey];

                            // check if the alt texture needs to be used
                            if ((obj as IComposite).UseAltTexture == true)
                            {
                                // draw the object
                                Batch.Draw(textureInfo.AltTexture, part.Position, partInfo.DrawRegion, obj.ComponentColor,
                                           part.Rotation, partInfo.Handle, obj.Scale, SpriteEffects.None, obj.DrawOrder);
                            }
                            else
                            {
                                // draw the object
                                Batch.Draw(textureInfo.Texture, part.Position, partInfo.DrawRegion, obj.ComponentColor,
                                           part.Rotation, partInfo.Handle, obj.Scale, SpriteEffects.None, obj.DrawOrder);
                            }
                        }
                    }
                    else
                    {
                        // calculate the color value
                        Color color = new Color(obj.Alpha, obj.Alpha, obj.Alpha, obj.Alpha);

                        // set the draw rect and origin
                        GameObjectTextureInfo texInfo = m_Textures[obj.TextureKey];
                        // SetDrawRect changes the shared texture info, so it must come right
                        // before this object's draw.
                        texInfo.SetDrawRect(obj.AnimFrame);

                        // Positions are truncated to whole pixels after the offset is added.
                        Vector2 pos = new Vector2((int)(obj.Position.X + texInfo.Offset.X),
                                                  (int)(obj.Position.Y + texInfo.Offset.Y));

                        // draw the object
                        Batch.Draw(texInfo.Texture, pos, texInfo.DrawRect, color,
                                   obj.Rotation, texInfo.Origin, obj.Scale, SpriteEffects.None, obj.DrawOrder);

                        // check the platform for hits
                        if (obj is IBPlatform)
                        {
                            IBPlatform platform = obj as IBPlatform;
                            if (platform.IsHit == true)
                            {
                                // calculate the color value
                                float shieldAlpha = 1.0f - platform.UnitHitTime;
                                Color shieldColor = new Color(shieldAlpha, shieldAlpha, shieldAlpha, shieldAlpha);

                                // draw the object
                                Batch.Draw(m_PlatformShield, platform.Position, null, shieldColor,
                                           0.0f, m_PlatformShieldOrigin, 1.0f, SpriteEffects.None, 1.0f);
                            }
                        }
                    }
                }
            }

            // draw the composite texture sequences
            m_CompositeRenderer.DrawComposite(Batch, CompositeType.HUD);
            if (m_Mode == GameMode.GameOver)
            {
                m_CompositeRenderer.DrawComposite(Batch, CompositeType.GameOver);
            }

            // draw the mutator indicator
            if (m_Engine.Platform.CurrentMutator != Mutator.None)
            {
                // The icon key is the mutator's name plus "Icon", so BulkUp needs a "BulkUpIcon"
                // texture; a missing one throws.
                GameObjectTextureInfo texInfo = m_Textures[FunctionHelper.GetName(typeof(Mutator), (int)m_Engine.Platform.CurrentMutator) + "Icon"];
                Batch.Draw(texInfo.Texture, new Vector2(1089, 300), null, Color.White,
                           0.0f, texInfo.Origin, 1.0f, SpriteEffects.None, 1.0f);
            }

            // update the web
            m_SpiderWeb.Position = m_Engine.Platform.Position;
            // Set before base.Draw, so the web is drawn where the platform is this frame.
            m_SpiderWeb.Active = (m_Engine.Platform.Frozen && m_Engine.Platform.Active);

            // end the sprite batch
            Batch.End();
            // The counters begin and end their own batch, so they are drawn after Batch.End.
            base.Draw(gameTime);

            m_ScoreFR.Draw(Batch);
            m_LivesFR.Draw(Batch);
            m_LevelFR.Draw(Batch);
            m_ShieldFR.Draw(Batch);

            // draw the front most particle effect
            m_ParticleSystem.Draw(Batch, ParticleEffect.BallTrail);
        }
        #endregion
    }
}

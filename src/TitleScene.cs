/*
 * Runs the title screen. While Global.GettingActiveController is set, each frame checks all four
 * pads and waits for one to press A; that pad becomes the controlling player, and the hidden menu,
 * menu ball and trial unlock hint are then shown. The menu items sit on a wheel. Up and Down start
 * a timed rotation that Update animates, and only when the rotation finishes does m_MenuIndex
 * move. Left and Right change an item's sub-option and copy its index into
 * Global.GameData.MenuSubIndexes. A applies every sub-option to globals and audio, then runs the
 * selected command, which may hand off to LoadingScene.Load. LoadContent triggers particles on
 * m_ParticleSystem, so Initialise must have created it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using IonBall.Engine;

namespace IonBall
{
    public class TitleScene : Scene
    {
        #region Constants & Fields

        /// <summary>
        /// Length of one wheel step in seconds (0.45). Update divides the step timer by it to get a
        /// 0..1 progress value.
        /// </summary>
        private const double RotationTime = 450.0 / 1000.0;
        private const int SweepFilter = 24;

        // Private Consts
        private Vector2 m_MenuCentre = new Vector2(735.0f, 390.0f);

        // Private Sprites
        Sprite m_Ball;
        /// <summary>
        /// Hidden while waiting for a controlling pad and shown by PadActive, which also fires the
        /// menu-button particles at its position.
        /// </summary>
        Sprite m_MenuBall;

        // Private Animation values
        double m_HoverTime;
        /// <summary>
        /// Counts up to m_HoverTime (0.7 s from Initialise). When it reaches that, Update resets it
        /// to zero and flips the sign of m_HoverDir.
        /// </summary>
        double m_HoverTimer;
        int m_HoverDir;
        /// <summary>
        /// Set to the ball's position in LoadContent and set to Vector2.Zero on every hover flip in
        /// Update.
        /// </summary>
        Vector2 m_StartPosition;

        // Private variables for circular list
        float m_MenuWheelRotation;
        /// <summary>
        /// Progress of the current wheel step, from 0 to 1. It is only written while a step runs,
        /// so it stays at 1 after a step ends until the next step starts.
        /// </summary>
        float m_MenuRotationUnit;
        /// <summary>
        /// Angle between adjacent menu items, set to 28 in CreateMenuItems. One wheel step turns
        /// the wheel by exactly this amount.
        /// </summary>
        float m_AngleSpacing;
        /// <summary>
        /// Wheel rotation when the current step began; it is the start point of the Lerp in Update.
        /// </summary>
        float m_StartWheelRotation;

        // Private controls for circular lists
        int m_RotateWheelDir;
        /// <summary>
        /// 0 when the wheel is idle, otherwise +1 or -1 for the running step. Up and Down input is
        /// ignored while it is non-zero, so steps never overlap.
        /// </summary>
        double m_RotateWheelTimer;
        /// <summary>
        /// Indexed directly by TitleMenu values, both with (int)TitleMenu.X and with
        /// (TitleMenu)m_MenuIndex. The order of the names from GetNames must therefore match the
        /// enum's numeric order.
        /// </summary>
        MenuItem[] m_Menus;
        /// <summary>
        /// Index of the item at the front of the wheel. It only changes when a rotation step
        /// completes.
        /// </summary>
        int m_MenuIndex;

        // Private ParticleSystem
        ParticleSystem m_ParticleSystem;

        // Private hints
        ControllerHint m_PressAHint;
        /// <summary>
        /// Shown only in trial mode after a controller is chosen. Update hides it once trial mode
        /// ends, and X only opens the purchase flow while it is visible.
        /// </summary>
        ControllerHint m_UnlockHint;

        // Private purchase flag
        bool m_GameBought = false;

        #endregion // Constants & Fields

        #region Construction

        public TitleScene(SceneManager manager)
            : base(manager, 0, 2, SceneTransitionStyle.ItemFade)
        {
            // Marks this scene as using the Titles sound layer set, which LoadContent fills and
            // starts playing.
            SetSoundLayerSetTypes(SoundLayerSetType.Titles);
        }

        #endregion // Construction

        #region Properties

        /// <summary>
        /// Menu Wheel Rotation
        /// </summary>
        public float MenuWheelRotation
        {
            get { return m_MenuWheelRotation; }
        }

        /// <summary>
        /// Menu Rotation Unit
        /// </summary>
        public float MenuRotationUnit
        {
            // Linear 0..1 progress of the current wheel step, taken straight from the step timer.
            get { return m_MenuRotationUnit; }
        }

        /// <summary>
        /// Smooth angle between each elem,t
        /// </summary>
        public float AngleSpacing
        {
            // Angle between neighbouring items on the wheel.
            get { return m_AngleSpacing; }
        }

        #endregion // Properties

        #region Circular List Methods

        /// <summary>
        /// Rotate Wheel
        /// </summary>
        /// <param name="dir">direction to go, if dir = 1 then anti clockwise if -1 then clockwise</param>
        private void RotateWheel(int dir)
        {
            // Only records the step's start state; Update does the animation and moves m_MenuIndex
            // once the timer reaches RotationTime.
            m_StartWheelRotation = m_MenuWheelRotation;
            m_RotateWheelDir = dir;
            m_RotateWheelTimer = 0.0;
        }

        #endregion // Circular List Methods

        #region Scene starting methods

        /// <summary>
        /// Load Game Scene
        /// </summary>
        void LoadGame()
        {
            // stop particlesystems
            m_ParticleSystem.Stop(ParticleEffect.TitleBallSparks);
            // Both title particle effects are stopped before the scene change. LoadingScene.Load
            // then exits every current scene, this one included.
            m_ParticleSystem.Stop(ParticleEffect.TitleMenuButton);

            // Load game
            LoadingScene.Load(Manager, true, new GameBackgroundScene(Manager), new GameScene(Manager));
        }

        /// <summary>
        /// Load Credit Sequence Scene
        /// </summary>
        void LoadEndSequence()
        {
            // stop particlesystems
            m_ParticleSystem.Stop(ParticleEffect.TitleBallSparks);
            // Same shutdown as LoadGame, but only the end-sequence scene is queued for loading.
            m_ParticleSystem.Stop(ParticleEffect.TitleMenuButton);

            // Passes true for loadingIsSlow, so the loading scene draws its animation on a
            // background thread while the scene is added.
            LoadingScene.Load(Manager, true, new EndSequenceScene(Manager));
        }

        #endregion // Scene starting methods

        #region Private methods

        /// <summary>
        /// Create menu Items
        /// </summary>
        void CreateMenuItems()
        {
            // Item i is placed at angle 28 * i, so the fourth item (i = 3) starts at 84.
            m_AngleSpacing = 28.0f;

            float angle = 0.0f;

            // create all the menu items
            List<string> commands = FunctionHelper.GetNames(typeof(TitleMenu), true);
            // One MenuItem per TitleMenu name, in the same order as the enum.
            m_Menus = new MenuItem[commands.Count];

            // Display names may contain spaces. These are removed before Enum.Parse so the text
            // maps back to its TitleMenu member, ignoring case.
            for (int i = 0; i < commands.Count; i++)
            {
                // create this item
                TitleMenu menu = (TitleMenu)Enum.Parse(typeof(TitleMenu), commands[i].Replace(" ", ""), true);

                // Create and add submenus
                string[] submenus = null;
                // Items without a case keep null submenus and have no sub-options to cycle
                // through.
                switch (menu)
                {
                    case TitleMenu.Difficulty:
                        // The sub-option index is later cast straight back to Difficulty, so
                        // position in this list must equal the enum value.
                        submenus = FunctionHelper.GetNames(typeof(IonBall.Engine.Difficulty), true).ToArray();
                        break;

                    case TitleMenu.ControllerHints:
                        // Index 0 means on. The A handler sets ControllerHintsOn only when the
                        // index is 0.
                        submenus = new string[] { "on", "off" };
                        break;

                    case TitleMenu.AmbienceVolume:
                    case TitleMenu.EffectsVolume:
                        // The A handler maps index 0 to volume 1.0, index 1 to 0.45 and index 2 to
                        // 0.0.
                        submenus = new string[] { "normal", "low", "off" };
                        break;

                    case TitleMenu.AutoAssist:
                        // As with Difficulty, the index is cast back to AutoAssistLevel, so the
                        // list order must match the enum values.
                        submenus = FunctionHelper.GetNames(typeof(IonBall.Engine.AutoAssistLevel), true).ToArray();
                        break;
                }

                // create menu
                m_Menus[i] = new MenuItem(this, Manager.Fonts[SceneFont.MenuFont_Main], commands[i], angle, m_MenuCentre, -16, submenus);
                // Origin at the left edge, half way down, so each label extends outward from its
                // wheel position and is centred vertically.
                m_Menus[i].Origin = new Vector2(0.0f, 0.5f);
                if (Global.GettingActiveController)
                {
                    // Items stay hidden until PadActive shows them after a pad presses A.
                    m_Menus[i].Hide();
                }
                // Draw order rises a little with each item: item 0 is at 0.94 and item 5 at 0.945,
                // so later items layer above earlier ones.
                AddSceneItem(m_Menus[i], 0.94f + i * 0.001f);

                // set angle for next item
                angle += m_AngleSpacing;
            }

            // load starting index
            m_MenuIndex = 0;
        }

        /// <summary>
        /// Make the pad that presses A the controlling one
        /// </summary>
        void PadActive(PlayerIndex index)
        {
            // HandleInput calls this for all four pads in the same frame. If more than one holds
            // A, the last one checked in the order One to Four ends up as ControllingPlayer.
            if (GamePad.GetState(index).Buttons.A == ButtonState.Pressed)
            {
                Global.ControllingPlayer = index;
                Global.GettingActiveController = false;
                m_PressAHint.Hide();
                // The unlock hint only appears once a controller exists and the game is still a
                // trial.
                if (Guide.IsTrialMode)
                {
                    m_UnlockHint.Show();
                }
                // Null when no profile is signed in on that pad.
                Global.SignedGamer = Gamer.SignedInGamers[Global.ControllingPlayer];
                // The sign-in guide is only opened when no profile is present and the guide is not
                // already on screen. Any exception from ShowSignIn is ignored.
                if (Global.SignedGamer == null && !Guide.IsVisible)
                {
                    try
                    {
                        Guide.ShowSignIn(1, false);
                    }
                    catch { /* have already shown sign in gui probably */ }
                }
                m_MenuBall.Show();
                // Menu-button sparks start once the menu becomes usable, matching what LoadContent
                // does when no controller choice is needed.
                m_ParticleSystem.Trigger(ParticleEffect.TitleMenuButton, m_MenuBall.Position);
                // show menu items
                for (int i = 0; i < m_Menus.Length; i++)
                {
                    m_Menus[i].Show();
                }
            }
        }

        #endregion // Private methods

        #region Scene Methods

        /// <summary>
        /// Unhook events
        /// </summary>
        public override void UnhookEvents()
        {
        }

        /// <summary>
        /// Initialise
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // Create menu options
            CreateMenuItems();

            // Get the saved data
            if (Global.GameData == null)
            {
                // Global.GameData is loaded from file only once and then shared by later scene
                // instances.
                Global.GameData = SystemData.FromFile();
            }
            // load the saved submenu preferences
            for (int i = 2; i < 7; i++)
            {
                // Restores the saved sub-option of menu items 2 to 6 only. This needs at least
                // seven menu items and seven entries in MenuSubIndexes.
                m_Menus[i].SubMenuIndex = Global.GameData.MenuSubIndexes[i];
            }

            // Starting animation values
            m_HoverTime = 0.7;
            // The hover cycle starts from zero and moves in the positive direction.
            m_HoverTimer = 0.0;
            m_HoverDir = 1;

            // Particle System
            m_ParticleSystem = new ParticleSystem();
            // The same particle texture is shared by all emitters created below.
            Texture2D particleTexture = Content.Load<Texture2D>("Particles");
            // Ball particle effect emitters
            Emitter coreSparks = new Emitter(particleTexture, 10, 100)
            {
                Projection = new Vector2(25.0f, 25.0f),
                ImpulseForce = 50.0f,
                DampingCoefficient = 10.0f,
                StartColour = new Color(30, 220, 150, 100),
                EndColour = new Color(10, 100, 70, 0),
                ParticleLifespan = 1.00,
                StartScale = 0.025f,
                MiddleScale = 0.50f,
                EndScale = 0.025f,
                RotationTime = 1.50f,
                StaticRotation = true,
                SpawnRate = 50,
                Continuous = true
            };
            // A slow, large glow layered under the core sparks. Both are registered together as
            // one TitleBallSparks set.
            Emitter mainGlow = new Emitter(particleTexture, 0, 20)
            {
                DampingCoefficient = 30.0f,
                StartColour = new Color(20, 250, 20, 155),
                EndColour = new Color(25, 110, 25, 0),
                ParticleLifespan = 3.75,
                StartScale = 0.75f,
                MiddleScale = 1.0f,
                MiddlePosition = 0.35f,
                EndScale = 3.75f,
                RotationTime = 2.50f,
                SpawnTime = 0.525,
                SpawnRate = 1,
                Continuous = true
            };

            // add emitter set
            m_ParticleSystem.AddEmitterSet(ParticleEffect.TitleBallSparks, SoundEffectType.None, coreSparks, mainGlow);

            // menu buton particle effect emitters
            for (int i = 0; i < 2; i++)
            {
                // Two identical spark sets are registered under the TitleMenuButton key, one on
                // each loop pass.
                Emitter sparks = new Emitter(particleTexture, 11, 150)
                {
                    StartColour = new Color(200, 255, 200, 255),
                    EndColour = new Color(0, 60, 0, 70),
                    Projection = new Vector2(10.0f, 10.0f),
                    ImpulseForce = 65.0f,
                    ParticleLifespan = 1.50,
                    StartScale = 0.1f,
                    MiddlePosition = 0.30f,
                    MiddleScale = 0.50f,
                    EndScale = 0.025f,
                    RotationTime = 0.75f,
                    GravityDirectionalForce = new Vector2(0.0f, 150.0f),
                    SpawnRate = 3,
                    SpawnTime = 0.05,
                    Continuous = true
                };

                // add emitter set
                m_ParticleSystem.AddEmitterSet(ParticleEffect.TitleMenuButton, SoundEffectType.None, sparks);
            }

            // Set bloom settings
            Manager.Bloom.Settings = BloomSettings.PresetSettings[10];
        }

        /// <summary>
        /// Load graphics content for the scene.
        /// </summary>
        public override void LoadContent()
        {
            // Setup audio
            Song titleSong = Content.Load<Song>("Audio/TitleMusic");
            // Single-song layer holding the title music. It is registered and started at once on
            // the Titles layer set that the constructor declared.
            SoundLayer song = new SoundLayer(true, 99, 99, 0.0, new Song[] { titleSong });
            AudioManager.AddLayerSet(SoundLayerSetType.Titles, song);
            AudioManager.PlayLayerSet(SoundLayerSetType.Titles);

            // BG
            Sprite sBg = new Sprite(this, Content.Load<Texture2D>(@"Titles\BG"), Vector2.Zero);
            // The background is added at draw order 0.90, the lowest layer on this screen.
            sBg.Position = Vector2.Zero;
            AddSceneItem(sBg, 0.90f);

            // calibration
            int calibration = 12;
            // Scale applied to every hand-placed position below. For example, the ball goes to
            // (244 * 1.5, (270 + 12) * 1.5) = (366, 423).
            float calibrated = 1.5f;
            // Ball
            m_Ball = new Sprite(this, Content.Load<Texture2D>(@"Titles\Ball"), 384, 384, 32, 8, new Vector2(0.5f, 0.5f));
            m_Ball.Position = new Vector2(244.0f * calibrated, (270 + calibration) * calibrated);
            m_Ball.SetAnimationProperties(16, false);
            // Records the ball's placed position as the hover start point.
            m_StartPosition = m_Ball.Position;
            AddSceneItem(m_Ball, 0.91f);
            // Left lightning
            Sprite sLightningL = new Sprite(this, Content.Load<Texture2D>(@"Titles\lightning_L"), 192, 150, 32, 8, new Vector2(0, 0.42f));
            sLightningL.Position = new Vector2(72.0f * calibrated, (338 + calibration) * calibrated);
            sLightningL.SetAnimationProperties(60, false);
            AddSceneItem(sLightningL, 0.92f);
            // Right lightning
            Sprite sLightningR = new Sprite(this, Content.Load<Texture2D>(@"Titles\lightning_R"), 192, 150, 32, 8, new Vector2(1, 0.53f));
            sLightningR.Position = new Vector2(412.0f * calibrated, (338 + calibration) * calibrated);
            sLightningR.SetAnimationProperties(60, false);
            AddSceneItem(sLightningR, 0.92f);
            // left glow
            Sprite sLGlow = new Sprite(this, Content.Load<Texture2D>(@"Titles\Glow"), new Vector2(0.5f, 0.5f));
            sLGlow.Position = new Vector2(74.0f * calibrated, (338 + calibration) * calibrated);
            AddSceneItem(sLGlow, 0.93f);
            // right glow
            Sprite sRGlow = new Sprite(this, Content.Load<Texture2D>(@"Titles\Glow"), new Vector2(0.5f, 0.5f));
            sRGlow.Position = new Vector2(402.0f * calibrated, (338 + calibration) * calibrated);
            AddSceneItem(sRGlow, 0.93f);

            // Menu ball image
            m_MenuBall = new Sprite(this, Content.Load<Texture2D>(@"Titles\MenuBall"), new Vector2(0.5f, 0.5f));
            // Sits just off the menu centre, at (745, 382), behind the menu items (0.935 against
            // 0.94 and up).
            m_MenuBall.Position = new Vector2(m_MenuCentre.X + 10, m_MenuCentre.Y - 8);
            m_MenuBall.MaxAlpha = 0.85f;
            m_MenuBall.Alpha = 0.85f;
            AddSceneItem(m_MenuBall, 0.935f);

            // hint to unlock
            m_UnlockHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.X, 1.0f, "Unlock Full Game");
            // Placed before the check below, which decides whether it starts hidden.
            m_UnlockHint.Position = new Vector2(Global.Resolution.X / 2 - 40, 265);
            AddSceneItem(m_UnlockHint, 0.94f);

            // create hints
            if (Global.GettingActiveController)
            {
                // hints
                m_PressAHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A, 1.0f, "Continue");
                m_PressAHint.Position = new Vector2(Global.Resolution.X / 2 - 40, Global.Resolution.Y / 2);
                AddSceneItem(m_PressAHint, 0.94f);

                // The menu ball stays hidden until PadActive shows it.
                m_MenuBall.Hide();
            }
            else
            {
                // A controller is already chosen, so the menu-button sparks start straight away.
                m_ParticleSystem.Trigger(ParticleEffect.TitleMenuButton, m_MenuBall.Position);
            }

            // The two spark sources sit beside the ball, at (270, 552) and (490.5, 540) after
            // scaling.
            m_ParticleSystem.Trigger(ParticleEffect.TitleBallSparks, new Vector2(180.0f * calibrated, 368.0f * calibrated));
            m_ParticleSystem.Trigger(ParticleEffect.TitleBallSparks, new Vector2(327.0f * calibrated, 360.0f * calibrated));

            // disable unlock hint if full version is unlocked already
            if (Global.GettingActiveController || !Guide.IsTrialMode)
            {
                // Hidden while waiting for a pad, because PadActive shows it in trial mode, and
                // also hidden for the full game.
                m_UnlockHint.Hide();
            }
            // using a full screen viewport gives the best bloom
            Manager.NoSquashBloomViewport = false;
        }

        /// <summary>
        /// Unload graphics content used by the scene.
        /// </summary>
        public override void UnloadContent()
        {
            // The base class handles content unloading; the scene adds nothing of its own.
            base.UnloadContent();
        }

        /// <summary>
        /// Accept input from user.
        /// </summary>
        /// <param name="input">Player input.</param>
        public override void HandleInput(InputState input)
        {
            // Base input handling runs first, whichever mode the screen is in.
            base.HandleInput(input);

            // wait for a pad to become the controlling one
            if (Global.GettingActiveController)
            {
                PadActive(PlayerIndex.One);
                PadActive(PlayerIndex.Two);
                PadActive(PlayerIndex.Three);
                PadActive(PlayerIndex.Four);
                // Returns before any menu input until a pad has claimed control.
                return;
            }

            if (input.XPressed)
            {
                // The purchase flow only runs in trial mode, with the guide closed and the unlock
                // hint visible.
                if (Guide.IsTrialMode && !Guide.IsVisible && !m_UnlockHint.Hidden)
                {
                    try
                    {
                        // Reads the profile again each time, since the player may have signed in
                        // or out since PadActive.
                        Global.SignedGamer = Gamer.SignedInGamers[Global.ControllingPlayer];
                        if (Global.SignedGamer == null)
                        {
                            Guide.ShowSignIn(1, false);
                        }
                        else if (!Global.SignedGamer.IsSignedInToLive)
                        {
                            // A signed-in profile without a Live connection cannot open the
                            // marketplace.
                            Manager.AddScene(new MessageBoxScene(Manager, "Live account required to purchase game", new string[] { "Ok" }));
                        }
                        // if whoever is logged in can buy stuff then open the store...
                        else if (Global.SignedGamer.Privileges.AllowPurchaseContent)
                        {
                            // Opens the store for the controlling pad. Update notices the end of
                            // trial mode afterwards.
                            Guide.ShowMarketplace(Global.ControllingPlayer);
                        }
                        else
                        {
                            Manager.AddScene(new MessageBoxScene(Manager, "Profile not allowed to purchase content", new string[] { "Ok" }));
                        }
                    }
                    catch
                    {
                        // Any exception from the sign-in or store calls ends up as this single
                        // message.
                        Manager.AddScene(new MessageBoxScene(Manager, "Sign in to buy the game!", new string[] { "Ok" }));
                    }
                }
            }

            // Back button exits
            if (GamePad.GetState(Global.ControllingPlayer).Buttons.Back == ButtonState.Pressed)
            {
                // save data
                Global.GameData.SaveToFile();
                // exit game
                Manager.ExitGame();
            }
            // Change index
            if (input.DownPressed && m_RotateWheelDir == 0 && (m_MenuIndex + 1) >= 0 && (m_MenuIndex + 1) < m_Menus.Length)
            {
                // Down turns the wheel by -1, and at the end of the step Update adds 1 to
                // m_MenuIndex. From index 2 the wheel turns 28 lower and the index becomes 3. Down
                // is refused on the last item.
                AudioManager.PlaySound(SoundEffectType.SwitchClick, -0.50f, 0.7f);
                RotateWheel(-1);
            }
            if (input.UpPressed && m_RotateWheelDir == 0 && (m_MenuIndex - 1) >= 0 && (m_MenuIndex - 1) < m_Menus.Length)
            {
                AudioManager.PlaySound(SoundEffectType.SwitchClick, -0.50f, 0.7f);
                // Up is the mirror case: the wheel turns by +1 and the index drops by one when the
                // step ends. Up is refused on item 0.
                RotateWheel(1);
            }

            // Change submenu if most active menuitem can
            if (input.LeftPressed && m_Menus[m_MenuIndex].ChangeSubMenu(-1))
            {
                // ChangeSubMenu returns true only when the item accepted the change. The new index
                // is saved into the slot for the current menu position, which Initialise reads
                // back for items 2 to 6.
                Global.GameData.MenuSubIndexes[m_MenuIndex] = m_Menus[m_MenuIndex].SubMenuIndex;
                AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.7f);
            }
            if (input.RightPressed && m_Menus[m_MenuIndex].ChangeSubMenu(1))
            {
                Global.GameData.MenuSubIndexes[m_MenuIndex] = m_Menus[m_MenuIndex].SubMenuIndex;
                AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.7f);
            }

            // A button presssed
            if (input.APressed)
            {
                // set global vars for submenu options...
                float ambVol = 1.0f;
                // Sub-option volumes are worked out again on every A press, whichever item is
                // selected.
                float fxVol = 1.0f;
                if (m_Menus[(int)TitleMenu.AmbienceVolume].SubMenuIndex == 1)
                {
                    ambVol = 0.45f;
                }
                else if (m_Menus[(int)TitleMenu.AmbienceVolume].SubMenuIndex == 2)
                {
                    ambVol = 0.0f;
                }
                if (m_Menus[(int)TitleMenu.EffectsVolume].SubMenuIndex == 1)
                {
                    fxVol = 0.45f;
                }
                else if (m_Menus[(int)TitleMenu.EffectsVolume].SubMenuIndex == 2)
                {
                    fxVol = 0.0f;
                }
                // The sub-option index is cast straight to the enum, which relies on the name
                // order used in CreateMenuItems.
                Global.GameDifficulty = (Difficulty)m_Menus[(int)TitleMenu.Difficulty].SubMenuIndex;
                Global.GameAssistLevel = (AutoAssistLevel)m_Menus[(int)TitleMenu.AutoAssist].SubMenuIndex;
                // Index 0 is "on", so any other index turns the hints off.
                Global.ControllerHintsOn = (m_Menus[(int)TitleMenu.ControllerHints].SubMenuIndex == 0);

                // set volumes for the new volume options
                AudioManager.SetMasterVolumes(ambVol, fxVol);

                // continue with menu code
                TitleMenu item = (TitleMenu)m_MenuIndex;
                // Option items have no case here, so pressing A on them only applies the settings
                // above.
                switch (item)
                {
                    // Save data is written before the load, because the load exits this scene.
                    case TitleMenu.NewGame:
                        // load and start game
                        Global.Continuing = false;
                        Global.GameData.SaveToFile();
                        AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.50f);
                        LoadGame();
                        break;

                    // Same path as NewGame, except that Global.Continuing is set to true.
                    case TitleMenu.ContinueGame:
                        // load and start game
                        Global.Continuing = true;
                        Global.GameData.SaveToFile();
                        AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.50f);
                        LoadGame();
                        break;

                    // View only version of completed game, shows credits etc
                    case TitleMenu.CreditSequence:
                        // check game has been completed before allowing viewing
                        if (Global.GameData.GameHasBeenCompleted)
                        {
                            // Load seperate scene...
                            LoadEndSequence();
                        }
                        else
                        {
                            // The credit sequence stays locked until GameHasBeenCompleted is true
                            // in the save data.
                            Manager.AddScene(new MessageBoxScene(Manager, "Complete the game to unlock credit sequence", new string[] { "Ok" }));
                        }
                        break;

                    // Saves before exiting, the same way the Back button does.
                    case TitleMenu.Quit:
                        // save data
                        Global.GameData.SaveToFile();
                        // exit game
                        Manager.ExitGame();
                        break;
                }
            }
        }

        /// <summary>
        /// Update state.
        /// </summary>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            // The hint is still visible but trial mode has ended, which means a purchase just
            // happened. The thank-you box appears once, guarded by m_GameBought, and hiding the
            // hint stops the check matching again.
            if (!m_UnlockHint.Hidden && !Guide.IsTrialMode)
            {
                if (!m_GameBought)
                {
                    m_GameBought = true;
                    Manager.AddScene(new MessageBoxScene(Manager, "Thanks for buying IonBall!", new string[] { "Ok" }));
                }
                m_UnlockHint.Hide();
            }

            // Hover timing
            m_HoverTimer += elapsed;
            // Clamped to 1, so a long frame cannot push the hover progress past the end of the
            // cycle.
            double timing = Math.Min(1.0, m_HoverTimer / m_HoverTime);
            if (timing == 1.0)
            {
                m_HoverDir = -m_HoverDir;
                m_HoverTimer = 0;
                // Each hover flip also sets the start position to Vector2.Zero.
                m_StartPosition = Vector2.Zero;
            }

            // Menu list
            // check if there has been a circular input
            if (m_RotateWheelDir != 0)
            {
                m_RotateWheelTimer += elapsed;
                // Progress through the current step. For example, after 0.225 s it is 0.5, which
                // puts the wheel 14 along from its start.
                timing = Math.Min(1.0, m_RotateWheelTimer / RotationTime);

                // set menu rotateunit as a linear transition (for sound variation)
                m_MenuRotationUnit = (float)timing;

                // Because timing is clamped, the final frame lands exactly on start + 28 * dir,
                // with no build-up of drift between steps.
                m_MenuWheelRotation = MathHelper.Lerp(m_StartWheelRotation, m_StartWheelRotation + m_AngleSpacing * m_RotateWheelDir, (float)timing);
                if (timing == 1.0)
                {
                    // The index moves opposite to the direction: a dir of -1 (Down) adds one.
                    // Clearing the direction afterwards allows the next Up or Down press.
                    m_MenuIndex += -m_RotateWheelDir;
                    m_RotateWheelDir = 0;
                }
            }

            // particles
            m_ParticleSystem.Update(elapsed);
        }

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draw scene items
            base.Draw(gameTime);

            // draw particles in front of menu items etc
            m_ParticleSystem.Draw(Batch);
        }
        #endregion // Scene Methods
    }
}

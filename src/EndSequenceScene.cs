/*
 * Plays the closing sequence: a landscape and sun backdrop scroll vertically while windmills,
 * drifting clouds and scrolling credits are laid over it, with its own music. LoadContent builds
 * every layer, sprite and credit line, and must run before Update, which reads them all. Update
 * moves the windmills and clouds against the landscape's current draw region, so they stay pinned
 * to it as it scrolls. Draw paints the first two layers, then the scene items, then the remaining
 * layers and the credits on top. Once the landscape reaches its scroll target, pressing A, or Back
 * at any time, loads the title scene once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
    /// <summary>
    /// Scene that owns the backdrop layers, the sprites and the credits, and drives all of them
    /// from its own Update and Draw.
    /// </summary>
    public class EndSequenceScene : Scene
    {
        /// <summary>
        /// Seconds for the clouds to drift from their start points to their targets; it is also the
        /// duration given to the front wall layer's static scroll.
        /// </summary>
        const double CloudMoveTime = 28;
        /// <summary>
        /// Seconds the landscape must rest at its scroll target before the Continue hint appears.
        /// </summary>
        const double HintTime = 5.0;

        /// <summary>
        /// Six slots, but only indices 0 to 3 are filled in LoadContent; the Update and Draw loops
        /// skip the null ones.
        /// </summary>
        BGLayer[] m_Layers;
        Sprite[] m_Windmills;
        Sprite[] m_Arms;
        Sprite[] m_Clouds;
        /// <summary>
        /// Counts up in seconds until it reaches CloudMoveTime, then stops, which freezes the
        /// clouds.
        /// </summary>
        double m_CloudMoveTimer;
        Vector2[] m_CloudStartPositions;
        Vector2[] m_CloudTargetPositions;
        TextSequence m_Credits;
        ControllerHint m_PressAHint;
        /// <summary>
        /// Only counts while the landscape sits at its scroll target, so the hint appears HintTime
        /// seconds after that point.
        /// </summary>
        double m_HintTimer;
        /// <summary>
        /// Set once a title load has started, so further presses can't queue another load.
        /// </summary>
        bool m_Loading;


        public EndSequenceScene(SceneManager manager) : base(manager, 1.0f, 1.0f, SceneTransitionStyle.ItemFade)
        {
            SetSoundLayerSetTypes(new SoundLayerSetType[] { SoundLayerSetType.EndSequence });
        }

        public override void UnhookEvents()
        {
        }

        public override void Initialise()
        {
            base.Initialise();

            // LoadContent fills these slots, so it must run after Initialise.
            m_Layers = new BGLayer[6];

            Manager.Bloom.Settings = BloomSettings.PresetSettings[11];
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            if (!m_Loading)
            {
                // && binds tighter than ||, so A needs the landscape to be exactly at the 0.9
                // target given to ScrollLayer, while Back works at any time.
                if (input.APressed && m_Layers[0].NormalY == 0.9f ||
                        GamePad.GetState(Global.ControllingPlayer).Buttons.Back == ButtonState.Pressed)
                {
                    m_Loading = true;
                    LoadingScene.Load(Manager,
                        true,
                        new TitleScene(Manager));
                }
            }
        }

        public override void LoadContent()
        {
            Song endMusic = Content.Load<Song>("Audio/EndSequenceMusic");
            // Wraps the single end track in one layer and registers it under the EndSequence layer
            // set type, the one the constructor declared for this scene.
            SoundLayer sl = new SoundLayer(false, 99, 99, 0, new Song[] { endMusic });
            AudioManager.AddLayerSet(SoundLayerSetType.EndSequence, sl);

            //  Kick off our music.
            AudioManager.PlayLayerSet(SoundLayerSetType.EndSequence);

            //  Load images.
            Texture2D backLayer = Content.Load<Texture2D>("EndSequence/Landscape");
            Texture2D factory = Content.Load<Texture2D>("EndSequence/FactoryWall");
            Texture2D secondBuild = Content.Load<Texture2D>("EndSequence/SecondBuild");
            Texture2D sunHighlight = Content.Load<Texture2D>("EndSequence/Sun");

            // Fixed layer width; the height follows the current resolution.
            int width = 1200;
            int height = Global.Resolution.Y;

            m_Layers[0] = new BGLayer(Manager,
                Vector2.Zero, width, height, false, false,
                new Texture2D[] { backLayer });
            m_Layers[1] = new BGLayer(Manager,
                Vector2.Zero, width, height, false, false,
                new Texture2D[] { sunHighlight });
            // Layers 2 and 3 start with their bottom edges on the screen's bottom edge: y = height
            // minus texture height.
            m_Layers[2] = new BGLayer(Manager,
                new Vector2(0, height - secondBuild.Height), width, height, true, false,
                new Texture2D[] { secondBuild });
            m_Layers[3] = new BGLayer(Manager,
                new Vector2(0, height - factory.Height), width, height, true, false,
                new Texture2D[] { factory });

            // The landscape and the sun use the same target and duration, so they scroll in step
            // and the sun stays aligned with the landscape.
            m_Layers[0].ScrollLayer(Axis.YAxis, 0.9f, 54);
            m_Layers[1].ScrollLayer(Axis.YAxis, 0.9f, 54);

            m_Layers[2].SetStaticScroll(new Vector2(0, height - 200), 42);
            // The front wall reuses CloudMoveTime as its duration, so it settles when the clouds
            // finish drifting.
            m_Layers[3].SetStaticScroll(new Vector2(0, height - 120), CloudMoveTime);


            // The origins differ: the mill bodies use Vector2(), while the arms use (0.5, 0.5) so
            // they can spin about a point.
            m_Windmills = new Sprite[]{
                new Sprite(this, Content.Load<Texture2D>("EndSequence/MillBig"), new Vector2()),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/MillSmall"), new Vector2()),
            };
            m_Arms = new Sprite[]{
                new Sprite(this, Content.Load<Texture2D>("EndSequence/MillBigWinds"), new Vector2(0.5f, 0.5f)),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/MillSmallWinds"), new Vector2(0.5f, 0.5f)),
            };

            // The two arm sets spin at slightly different rates, so they don't turn in lockstep.
            m_Arms[0].SetAutoRotation(6.0f, 1);
            m_Arms[1].SetAutoRotation(6.75f, 1);

            // Arms, mills and then clouds get consecutive order values, which fixes how they stack
            // against each other.
            AddSceneItem(m_Arms[0], 0.2f);
            AddSceneItem(m_Arms[1], 0.201f);
            AddSceneItem(m_Windmills[0], 0.202f);
            AddSceneItem(m_Windmills[1], 0.203f);

            m_Clouds = new Sprite[]{
                new Sprite(this, Content.Load<Texture2D>("EndSequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                new Sprite(this, Content.Load<Texture2D>("EndSequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
            };

            for (int i = 0; i < m_Clouds.Length; i++)
            {
                AddSceneItem(m_Clouds[i], 0.203f + i * 0.001f);
            }

            float cloudScale = 1.5f;
            // The positions are scaled by 1.5, so the first cloud starts at (236,100)×1.5 =
            // (354,150) and heads for (-384,0), leaving the screen to the left.
            m_CloudStartPositions = new Vector2[]{
                new Vector2(236, 100) * cloudScale,
                new Vector2(233, 241) * cloudScale,
                new Vector2(584, 113) * cloudScale,
                new Vector2(560, 308) * cloudScale,
                new Vector2(550, 145) * cloudScale,
                };
            // Target Y values are in unscrolled landscape space, like the start points; Update
            // subtracts the landscape's draw-region top.
            m_CloudTargetPositions = new Vector2[]{
                new Vector2(-256, 0) * cloudScale,
                new Vector2(-500, 0) * cloudScale,
                new Vector2(Global.Resolution.X + 256, 0) * cloudScale,
                new Vector2(Global.Resolution.X + 500, 0) * cloudScale,
                new Vector2(Global.Resolution.X + 128, -256) * cloudScale,
            };

            // Credits take 75% of the screen width, centred and then shifted left by 40×ResFactor.
            // At 1280 wide that is 960 wide, with left = 160 − 40×ResFactor.
            int creditsWidth = (int)(Global.Resolution.X * 0.75f);
            int left = (Global.Resolution.X - creditsWidth) / 2 - (int)(40 * Global.ResFactor);
            // The sequence starts at the bottom edge of the screen and is clipped to a full-height
            // rectangle at the computed left and width.
            m_Credits = new TextSequence(new Vector2(0, Global.Resolution.Y),
                58,
                new Rectangle(left,
                    0,
                    creditsWidth,
                    Global.Resolution.Y));
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "The harsh grip of the mechanoids has been broken and the land is once again at peace...",
                Vector2.Zero, false, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "CREDITS", new Vector2(0, 200), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Programming", new Vector2(0, 55), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Alan Marsh", new Vector2(0, -25), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Artwork", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Boris Ivanov", new Vector2(0, -25), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Design", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Alan Marsh", new Vector2(0, -25), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Boris Ivanov", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Colin Drake", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Derek Marsh", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Evan Stone", new Vector2(0, -10), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Playtesting", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Evan Stone", new Vector2(0, -25), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Colin Drake", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "Frank and George Drake", new Vector2(0, -10), true, false);

            // The last line gets a large offset, which leaves a long gap after the playtesting
            // names.
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence],
                "(c)2010 - TelvaRia Studios Ltd", new Vector2(0, 315), true, false);

            m_PressAHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A,
                1.0f, "Continue");
            // The hint sits near the bottom centre, offset by resolution-scaled amounts, and stays
            // hidden until Update shows it.
            m_PressAHint.Position = new Vector2(Global.Resolution.X / 2 - (40 * Global.ResFactor),
                Global.Resolution.Y - (180 * Global.ResFactor));
            m_PressAHint.Hide();
            AddSceneItem(m_PressAHint, Global.SceneItemOrder_GameText);
        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            // The exact comparison with 0.9 matches the check in HandleInput, so the hint timer
            // and the A press unlock at the same moment.
            if (m_Layers[0].NormalY == 0.9f && m_HintTimer < HintTime)
            {
                m_HintTimer += elapsed;
            }
            for (int i = 0; i < m_Layers.Length; i++)
            {
                if (m_Layers[i] != null)
                {
                    m_Layers[i].Update(gameTime.ElapsedGameTime.TotalSeconds);
                    // Every layer first takes the transition alpha; the sun's alpha is overwritten
                    // just below, after this loop.
                    m_Layers[i].Alpha = transitionPosition;
                }
            }

            // The sun fades in with the landscape's scroll progress, capped at 1, and is forced to
            // 0 while the scene transitions off.
            float alpha = Math.Min(1.0f, m_Layers[0].NormalY);

            if (State == SceneState.TransitionOff)
            {
                alpha = 0.0f;
            }

            m_Layers[1].Alpha = alpha;

            // Mills and arms have fixed screen X and landscape-space Y. Subtracting DrawRegion.Top
            // makes them scroll with the landscape; with Top = 300, the big mill sits at y 504.
            m_Windmills[0].Position = new Vector2(620,
                804 - m_Layers[0].DrawRegion.Top);
            m_Arms[0].Position = new Vector2(719, 816 - m_Layers[0].DrawRegion.Top);

            m_Windmills[1].Position = new Vector2(882,
                816 - m_Layers[0].DrawRegion.Top);
            m_Arms[1].Position = new Vector2(957, 825 - m_Layers[0].DrawRegion.Top);

            // Once the timer passes CloudMoveTime this block stops, and the clouds keep their last
            // positions.
            if (m_CloudMoveTimer < CloudMoveTime)
            {
                m_CloudMoveTimer += elapsed;

                // Clamped to 1 so the final frame lands exactly on the targets even if the timer
                // overshoots.
                float amount = (float)Math.Min(1.0f, m_CloudMoveTimer / CloudMoveTime);
                for (int i = 0; i < m_Clouds.Length; i++)
                {
                    Vector2 position = Vector2.Lerp(m_CloudStartPositions[i],
                        m_CloudTargetPositions[i],
                        amount);
                    position.Y -= m_Layers[0].DrawRegion.Top;
                    m_Clouds[i].Position = position;
                }
            }

            m_Credits.Update(elapsed);

            // Show is called only while the hint is hidden, so it runs once.
            if (m_HintTimer >= HintTime && m_PressAHint.Hidden)
            {
                m_PressAHint.Show();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Skips drawing until the first update, because Update sets the layer alphas and
            // sprite positions.
            if (!hasUpdated)
            {
                return;
            }

            // Layers 0 and 1, the landscape and sun, go in their own batch so that base.Draw can
            // paint the scene items over them.
            Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            for (int i = 0; i < 2; i++)
            {
                if (m_Layers[i] != null)
                {
                    // All four channels carry the alpha. With non-premultiplied blending this
                    // fades the layer toward both black and transparent.
                    Color c = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha);
                    // Static layers draw the whole texture; scrolling layers draw only their
                    // current DrawRegion as the source rectangle.
                    if (m_Layers[i].StaticImage)

                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, c);

                    else
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, c);
                }
            }

            Batch.End();
            // base.Draw paints the scene items (mills, arms, clouds, hint) between the two
            // batches, so they sit behind layers 2+ and the credits.
            base.Draw(gameTime);
            Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            for (int i = 2; i < m_Layers.Length; i++)
            {
                if (m_Layers[i] != null)
                {
                    Color c = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha);
                    if (m_Layers[i].StaticImage)

                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, c);

                    else
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, c);
                }
            }

            // The credits are drawn last with the transition position, so they fade along with the
            // scene.
            m_Credits.Draw(gameTime.ElapsedGameTime.TotalSeconds,
                Batch, transitionPosition);

            Batch.End();
        }

    }
}

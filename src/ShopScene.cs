/*
 * Runs the upgrade shop screen: a framed window of upgrade items, the player's XP, the running
 * cost of the selected upgrades, controller hints and a scroll indicator. Initialise subscribes to
 * the scene manager's upgrade events, and UnhookEvents removes the same handlers, so the pair must
 * stay in step. Selection changes arrive through those events, adjust upgrade levels, and refresh
 * the cost and remaining-XP readouts. HandleInput either cancels (resetting selections) or buys
 * when the XP covers the total, and both paths leave the scene. Draw renders the window contents
 * in a separate scissor-clipped pass so scrolled items are cut off at the window frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;

namespace IonBall
{
    public class ShopScene : Scene
    {
        IBEngine m_Engine;
        Rectangle[] m_Buttons;
        ShopWindow m_ItemsWindow;
        Rectangle m_ScissorBounds;
        Vector2 m_ShopPosition;
        FontRenderer m_XPFR;
        FontRenderer m_TotalFR;
        ControllerHint[] m_Hints;
        Sprite m_Scroller;
        /// <summary>
        /// These values sit just above the shop frame's 0.2 and the window's 0.3, and Draw uses
        /// them as the upper bounds of its two passes.
        /// </summary>
        const float DrawOrder_Scroller = 0.201f;
        const float DrawOrder_Hints = 0.202f;
        const float DrawOrder_WindowHints = 0.301f;

        public ShopScene(SceneManager manager, IBEngine engine) : base (manager, 1.35, 1.0, SceneTransitionStyle.SlideBottomToTop)
        {
            m_Engine = engine;
        }

        private void Manager_ShopUpgradeAction(object sender, SceneManager.ShopUpgradeEventArgs e)
        {
            // Added raises the upgrade's level by one, and otherwise lowers it by one, so every
            // selection step changes the upgrade itself until ResetUpgrades or PurchaseUpgrades
            // runs.
            if (e.Added)
            {
                e.Upgrade.AddLevel();
            }
            else
            {
                e.Upgrade.RemoveLevel();
            }
        }

        private void Manager_ShopUpgradeTotalChanged(object sender, EventArgs e)
        {
            // When the total exceeds the XP, the red digit font marks the total as unaffordable;
            // e.g. XP 1200 and total 1500 shows "01500" in red and the remaining XP as dashes.
            if (m_ItemsWindow.TotalCost > m_Engine.XP)
            {
                m_TotalFR.Font = Manager.Fonts[SceneFont.ShopDigitsRed];
            }
            else
            {
                m_TotalFR.Font = Manager.Fonts[SceneFont.ShopDigits];
            }

            m_TotalFR.SetText(m_ItemsWindow.TotalCost.ToString("00000"));

            // The remaining XP is a preview; m_Engine.XP itself is not changed here.
            int tmpXP = m_Engine.XP - m_ItemsWindow.TotalCost;

            if (tmpXP < 0)
            {
                m_XPFR.SetText("------");
            }
            else
            {
                m_XPFR.SetText(tmpXP.ToString("000000"));
            }
        }

        #region Properties

        public Vector2 ShopPosition
        {
            get { return m_ShopPosition; }
        }

        #endregion

        #region Functions

        public override void Initialise()
        {
            base.Initialise();
            Manager.ShopUpgradeAction += new EventHandler<SceneManager.ShopUpgradeEventArgs>(Manager_ShopUpgradeAction);
            Manager.ShopUpgradeTotalChanged += new EventHandler<EventArgs>(Manager_ShopUpgradeTotalChanged);
        }

        public override void UnhookEvents()
        {
            // Removal works with fresh delegate instances because delegates compare equal when
            // they share target and method.
            Manager.ShopUpgradeAction -= new EventHandler<SceneManager.ShopUpgradeEventArgs>(Manager_ShopUpgradeAction);
            Manager.ShopUpgradeTotalChanged -= new EventHandler<EventArgs>(Manager_ShopUpgradeTotalChanged);
        }

        public override void LoadContent()
        {
            LoadBorderFade(34, .68f);

            Sprite shopSprite = new Sprite(this, Content.Load<Texture2D>("Shop\\ShopScreen"), Vector2.Zero);
            // Centres the shop frame horizontally at 31 pixels from the top; every other element
            // is positioned relative to this point, so it must be set first.
            m_ShopPosition = new Vector2((Global.Resolution.X - shopSprite.Texture.Width) / 2, 31);
            // The window's content area starts 23 and 54 pixels inside the frame, and this
            // rectangle is handed to ShopWindow as its clipping area.
            m_ScissorBounds = new Rectangle((int)m_ShopPosition.X + 23, (int)m_ShopPosition.Y + 54, 778, 512);

            m_ItemsWindow = new ShopWindow(this, m_ScissorBounds, Manager.Fonts[SceneFont.ShopTitle], Manager.Fonts[SceneFont.ShopDescription]);
            AddSceneItem(m_ItemsWindow, 0.3f);

            shopSprite.Position = m_ShopPosition;
            AddSceneItem(shopSprite, .2f);

            Texture2D product = Content.Load<Texture2D>("Shop\\ProductTemplate");
            Texture2D productLevel = Content.Load<Texture2D>("Shop\\UpgradeLevel");

            //Create buttons.
            foreach (KeyValuePair<UpgradeType, IBUpgrade> kvp in IBEngine.ShopUpgrades)
            {
                ShopWindowItem wItem = new ShopWindowItem(
                    product,
                    Content.Load<Texture2D>("Shop\\Product Icons\\" + kvp.Key),
                    productLevel,
                    kvp.Value,
                    m_ItemsWindow,
                    new Rectangle[]
                    {
                        new Rectangle(0,0,128,46),
                        new Rectangle(0,67,128,46)
                    });

                m_ItemsWindow.AddWindowItem(wItem);
            }            

            m_Buttons = new Rectangle[] {
                new Rectangle((int)m_ShopPosition.X + 45, 380 + (int)m_ShopPosition.Y, 97, 46),
                new Rectangle((int)m_ShopPosition.X + 145, 380 + (int)m_ShopPosition.Y, 97, 46) };

            m_XPFR = new FontRenderer(this, Manager.Fonts[SceneFont.ShopDigits], m_ShopPosition + new Vector2(258, 22), m_Engine.XP.ToString("000000"), -20, -4);
            m_TotalFR = new FontRenderer(this, Manager.Fonts[SceneFont.ShopDigits], m_ShopPosition + new Vector2(742, 602), "00000", -20, -4, new Rectangle((int)m_ShopPosition.X + 640, (int)m_ShopPosition.Y + 585, 171, 33));

            // The Y and X hints start hidden and are placed over the current item each Update; the
            // A and B hints stay at fixed spots under the frame.
            m_Hints = new ControllerHint[4];
            m_Hints[0] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.Y, 0.65f);
            m_Hints[0].Hide();
            AddSceneItem(m_Hints[0], DrawOrder_WindowHints);
            m_Hints[1] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.X, 0.65f);
            m_Hints[1].Hide();
            AddSceneItem(m_Hints[1], DrawOrder_WindowHints);
            m_Hints[2] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A, 0.65f);
            m_Hints[2].Position = m_ShopPosition + new Vector2(346, 618);
            AddSceneItem(m_Hints[2], DrawOrder_Hints);
            m_Hints[3] = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.B, 0.65f);
            m_Hints[3].Position = m_ShopPosition + new Vector2(200, 618);
            AddSceneItem(m_Hints[3], DrawOrder_Hints);

            m_Scroller = new Sprite(this, Content.Load<Texture2D>("Shop\\Scroller"), new Vector2(.5f, .5f));
            // Kept inactive until the first Update has given it a real position.
            m_Scroller.Active = false;
            AddSceneItem(m_Scroller, DrawOrder_Scroller);
        }

        public override void HandleInput(InputState input)
        {
            #region Enter Pause Menu

            // Reads the gamepad directly rather than through InputState, so a PauseScene is added
            // on every call while Back is held down.
            if (GamePad.GetState(Global.ControllingPlayer).Buttons.Back == ButtonState.Pressed)
            {
                Manager.AddScene(new PauseScene(Manager));
            }

            #endregion

            if (input.BPressed)
            {
                AudioManager.PlaySound(SoundEffectType.SwitchClick);
                m_ItemsWindow.ResetUpgrades();
                ExitScene();
            }
            if (input.APressed)
            {
                // A purchase needs a nonzero total within the XP; e.g. XP 800 with total 0 or
                // total 900 only plays the buzz.
                if (m_ItemsWindow.TotalCost <= m_Engine.XP && m_ItemsWindow.TotalCost != 0)
                {
                    AudioManager.PlaySound(SoundEffectType.Upgrade);
                    m_ItemsWindow.PurchaseUpgrades();
                    m_XPFR.SetText(m_Engine.XP.ToString("000000"));
                    ExitScene();
                }
                else
                {
                    AudioManager.PlaySound(SoundEffectType.Buzz);
                }
            }

            // The window still gets input on the same call even after ExitScene was requested
            // above.
            m_ItemsWindow.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            if (State == SceneState.Active)
            {
                #region Controller Hint Graphics
                // The Y and X hints follow the selected item only while the scene is Active, which
                // freezes them during transitions.
                m_Hints[0].Position = m_ItemsWindow.TemplatePosition + new Vector2(170, 20);
                m_Hints[1].Position = m_ItemsWindow.TemplatePosition + new Vector2(170, 148);
                #endregion
            }

            #region Update Scroller
            // Maps the scroll offset onto a 440-pixel track: an offset of -128 with ScrollMin -512
            // gives 440 * 0.25 = 110 pixels down.
            float scrollerOffset = 440 * (Math.Abs(m_ItemsWindow.ScrollOffsetY) / Math.Abs(m_ItemsWindow.ScrollMin));
            m_Scroller.Position = m_ShopPosition + new Vector2(position.X + 825, 95 + scrollerOffset);
            #endregion

            // Showing the hints here, after their first positioning, keeps them from appearing at
            // a stale spot.
            if (m_Hints[0].Hidden)
            {
                m_Hints[0].Show();
            }
            if (m_Hints[1].Hidden)
            {
                m_Hints[1].Show();
            }
            if (!m_Scroller.Active)
            {
                m_Scroller.Active = true;
            }

            m_XPFR.Update(elapsed);
            m_TotalFR.Update(elapsed);
        }

        public override void Draw(GameTime gameTime)
        {
            // The first pass covers draw orders 0.0 to DrawOrder_Hints (frame, scroller and fixed
            // hints), drawn unclipped.
            base.Draw(gameTime, 0.0f, DrawOrder_Hints);
            Batch.GraphicsDevice.ScissorRectangle = m_ItemsWindow.ScissorBounds;
            // The second pass, draw orders 0.3 to DrawOrder_WindowHints, holds the item window and
            // its hints, which the scissor test clips to the window bounds.
            Batch.GraphicsDevice.RasterizerState = new RasterizerState { ScissorTestEnable = true };
            base.Draw(gameTime, 0.3f, DrawOrder_WindowHints);
            // Restoring the default rasterizer state switches clipping off again before the XP and
            // total readouts are drawn over the frame.
            Batch.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            m_XPFR.Draw(Batch);
            m_TotalFR.Draw(Batch);
        }

        #endregion
    }
}

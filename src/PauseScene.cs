/*
 * A pause menu with four options, Resume, Mute Music, Mute Effects and Quit, plus a high-score
 * line. Up and down move a ball marker between the options, and A acts on the marked one. Quit
 * opens a MessageBoxScene. This scene listens for its answer on the manager's
 * ExitMessageBoxConfirmed and ExitMessageBoxCancelled events, subscribed in Initialise and removed
 * in UnhookEvents. A confirmed quit loads the title scene through LoadingScene. B or Back closes
 * the menu while the scene is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall
{
    public class PauseScene : Scene
    {
        /// <summary>
        /// Number of menu entries. It must match the four entries laid out in Initialise and the
        /// cases handled in HandleInput.
        /// </summary>
        const int Menus = 4;

        SpriteText m_Resume;
        SpriteText m_Quit;
        SpriteText m_MuteAmbient;
        SpriteText m_MuteEffects;

        Sprite m_MenuBall;

        /// <summary>
        /// Y of the first entry and the spacing between entries, shared by Initialise's layout and
        /// ChangeMenu's ball placement.
        /// </summary>
        float m_MenuTop;
        float m_MenuSpace;

        /// <summary>
        /// Selected entry, kept between 0 and Menus - 1; it starts at 0, matching the ball's
        /// initial position.
        /// </summary>
        int m_MenuIndex;

        public PauseScene(SceneManager manager)
            : base(manager, 0.5, 0.5, SceneTransitionStyle.SlideTopToBottom)
        {
        }

        /// <summary>
        /// Nothing is needed here: the message box closes itself and this menu stays in place.
        /// </summary>
        void Manager_ExitMessageBoxCancelled(object sender, EventArgs e)
        {
            
        }

        void Manager_ExitMessageBoxConfirmed(object sender, EventArgs e)
        {
            // Pop back to the title screen.
            LoadingScene.Load(Manager, true,
                              new TitleScene(Manager));
        }

        void ChangeMenu(int dir)
        {
            // Clamps rather than wraps, so pressing down on Quit (index 3) keeps index 3.
            m_MenuIndex += dir;
            if (m_MenuIndex >= Menus)
                m_MenuIndex = Menus - 1;
            else if (m_MenuIndex < 0)
                m_MenuIndex = 0;

            // The +25 matches the ball's initial offset in Initialise; for example, index 2 gives
            // 295 + 2 * 60 + 25 = 440.
            m_MenuBall.Position = new Vector2(m_MenuBall.Position.X, m_MenuTop + (m_MenuIndex * m_MenuSpace) + 25);
        }

        public override void Initialise()
        {
 	        base.Initialise();

            // These subscriptions must stay paired with the removals in UnhookEvents.
            Manager.ExitMessageBoxConfirmed += Manager_ExitMessageBoxConfirmed;
            Manager.ExitMessageBoxCancelled += Manager_ExitMessageBoxCancelled;

            CogsSprite cogs = new CogsSprite(this, new Vector2(250, 150),
                Manager.Fonts[SceneFont.Scene_HeaderFont], "Game Paused",
                new Vector2(620, 150), -30);
            cogs.SpeedModifier = 0.25f;
            AddSceneItem(cogs, Global.SceneItemOrder_FG);

            // Menu options
            int xpos = 380;
            m_MenuTop = 295;
            m_MenuSpace = 60;

            // The player name is appended only when one is stored, giving for example "High Score:
            // 1200 - name" or just "High Score: 1200".
            string message = "High Score: " + Global.GameData.HighScore;
            if (!string.IsNullOrEmpty(Global.GameData.HighScorePlayerName))
                message += " - " + Global.GameData.HighScorePlayerName;

            // Score text
            SpriteText text = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main],
                message, true,
                new Vector2(Global.Resolution.X / 2 - 40, 620));
            text.ComponentColor = new Vector3(1.0f, 0.9f, 0.7f);
            // Placed a tiny step above the other foreground items.
            AddSceneItem(text, Global.SceneItemOrder_FG + 0.001f);

            m_Resume = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main],
                "Resume Game", false, new Vector2(xpos, m_MenuTop), -12);
            AddSceneItem(m_Resume, Global.SceneItemOrder_FG);

            // The label shows the mute state at the time it is built; HandleInput rebuilds it
            // after each change.
            m_MuteAmbient = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main],
                "Mute Music: (" + (AudioManager.MasterAmbientMuted ? "On" : "Off") + ")", false, new Vector2(xpos, m_MenuTop + m_MenuSpace * 1), -12);
            AddSceneItem(m_MuteAmbient, Global.SceneItemOrder_FG);

            m_MuteEffects = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main],
                "Mute Effects: (" + (AudioManager.MasterEffectsMuted ? "On" : "Off") + ")", false, new Vector2(xpos, m_MenuTop + m_MenuSpace * 2), -12);
            AddSceneItem(m_MuteEffects, Global.SceneItemOrder_FG);

            m_Quit = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main],
                "Quit Game", false, new Vector2(xpos, m_MenuTop + m_MenuSpace * 3), -12);
            AddSceneItem(m_Quit, Global.SceneItemOrder_FG);

            // Ball by menu option
            m_MenuBall = new Sprite(this, Content.Load<Texture2D>("Titles\\MenuBall"), new Vector2(0.5f, 0.5f));
            m_MenuBall.Scale = new Vector2(0.75f, 0.75f);
            m_MenuBall.Position = new Vector2(xpos-50, m_MenuTop + 25);
            m_MenuBall.MaxAlpha = 0.85f;
            m_MenuBall.Alpha = 0.85f;
            AddSceneItem(m_MenuBall, 0.935f);
        }

        public override void UnhookEvents()
        {
            Manager.ExitMessageBoxConfirmed -= Manager_ExitMessageBoxConfirmed;
            Manager.ExitMessageBoxCancelled -= Manager_ExitMessageBoxCancelled;
        }

        public override void LoadContent()
        {
            LoadBorderFade(34);
        }

        public override void HandleInput(InputState input)
        {
            // Exits only in the Active state, so presses during a transition are ignored. This is
            // not part of the if/else chain below, so arrow or A input in the same frame is still
            // handled.
            if (input.BackPressed || input.BPressed)
            {
                if (State == SceneState.Active)
                    ExitScene();
            }

            if (input.UpPressed)
            {
                ChangeMenu(-1);
            }
            else if (input.DownPressed)
            {
                ChangeMenu(1);
            }
            else if (input.APressed)
            {
                // Case numbers follow the on-screen order from top to bottom, matching the Y
                // positions set in Initialise.
                switch (m_MenuIndex)
                {
                    // Resume Game
                    case 0:
                        ExitScene();
                        break;

                    // Mute Music
                    case 1:
                        // The label is rebuilt from MasterAmbientMuted after the call, so it shows
                        // whatever state the call leaves.
                        AudioManager.MuteMusic();
                        m_MuteAmbient.Text = "Mute Music: (" + (AudioManager.MasterAmbientMuted ? "On" : "Off") + ")";
                        break;

                    // Mute Effects
                    case 2:
                        AudioManager.MuteSoundEffects();
                        m_MuteEffects.Text = "Mute Effects: (" + (AudioManager.MasterEffectsMuted ? "On" : "Off") + ")";
                        break;

                    // Quit Game
                    case 3:
                        // Opens the confirmation box on top of this menu; the answer comes back
                        // through the manager events subscribed in Initialise.
                        Manager.AddScene(
                            new MessageBoxScene(Manager, "Are you sure you want to quit?",
                            new string[] { "Yes", "No" }));
                        break;
                }
            }
        }
    }
}

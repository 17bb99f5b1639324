/*
 * Shows a centred message with one or two button hints (A, and optionally B), then closes on input
 * after raising the scene manager's confirmed or cancelled event. Other scenes learn the answer by
 * subscribing to those manager events, as PauseScene does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall
{
    public class MessageBoxScene : Scene
    {
        private const int BorderSize = 200;

        ControllerHint m_AHint;
        ControllerHint m_BHint;

        SpriteText m_Text;
        string m_Message;

        public MessageBoxScene(SceneManager manager, string message, string[] buttonTexts)
            : base(manager, 0.0, 0.0, SceneTransitionStyle.None)
        {
            // Only one or two button labels are accepted; label 0 goes with A and label 1 with B.
            if (buttonTexts.Length > 2 || buttonTexts.Length == 0)
                throw new Exception("MessageBoxScene 'buttonTexts' should be a value between 1 and 2");

            m_Message = message;

            m_AHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A,
                1.0f, buttonTexts[0]);

            // With a single button, A sits at X 600 (Resolution.X / 2 - 40).
            m_AHint.Position =
                new Vector2(Global.Resolution.X / 2 - 40, 400);
            // NoFade keeps the button hints fully visible for as long as the box is shown.
            m_AHint.NoFade = true;
            AddSceneItem(m_AHint, Global.SceneItemOrder_GameText);

            if (buttonTexts.Length == 2)
            {
                // With two buttons, A moves 250 left to X 350 and B goes 250 right to X 850,
                // symmetric about the same X 600 centre.
                m_AHint.Position =
                    new Vector2(Global.Resolution.X / 2 -250 - 40, 400);

                m_BHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.B,
                    1.0f, buttonTexts[1]);

                m_BHint.Position =
                    new Vector2(Global.Resolution.X / 2 + 250 - 40, 400);
                m_BHint.NoFade = true;
                AddSceneItem(m_BHint, Global.SceneItemOrder_GameText);
            }
        }

        /// <summary>
        /// Left empty because this scene subscribes to no events.
        /// </summary>
        public override void UnhookEvents()
        {
            
        }
        public override void Initialise()
        {
 	        base.Initialise();

            SpriteFont font = Manager.Fonts[SceneFont.MenuFont_Main];
            // The message text is created here rather than in the constructor, at Y 250 above the
            // hints at Y 400.
            m_Text = new SpriteText(this, font, m_Message, true,
                new Vector2(Global.Resolution.X / 2 - 40, 250));

            AddSceneItem(m_Text, Global.SceneItemOrder_FG);
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // B or Back cancels even when only the A hint is shown, and it is checked first, so it
            // wins if A is pressed in the same frame. The event is raised before the scene exits.
            if (input.BPressed || input.BackPressed)
            {
                Manager.OnExitMessageBoxCancelled(EventArgs.Empty);
                ExitScene();
            }
            else if (input.APressed)
            {
                Manager.OnExitMessageBoxConfirmed(EventArgs.Empty);
                ExitScene();
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Uses BorderSize (200) as the border fade size.
            LoadBorderFade(MessageBoxScene.BorderSize, 1.0f);
        }
    }
}

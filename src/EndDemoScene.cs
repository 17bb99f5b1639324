/*
 * Shows a closing message and a Continue hint at half the screen width, and loads a new title
 * scene through LoadingScene when A is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class EndDemoScene : Scene
    {
        ControllerHint m_AHint;

        public EndDemoScene(SceneManager manager)
            : base(manager, 1.0, 1.0, SceneTransitionStyle.None)
        {
        }

        /// <summary>
        /// The scene subscribes to no events in its code, so there is nothing to unhook.
        /// </summary>
        public override void UnhookEvents()
        {
        }

        public override void Initialise()
        {
            base.Initialise();

            SpriteFont font = Manager.Fonts[SceneFont.MenuFont_Main];
            SpriteText text = new SpriteText(this, font, "The demo is over. Thank you for playing IonBall!", true,
                new Vector2(Global.Resolution.X / 2, 250));
            AddSceneItem(text, Global.SceneItemOrder_FG);

            m_AHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A, 1.0f, "Continue");
            // The hint uses the message's x, half of Global.Resolution.X, and sits 150 units lower
            // (400 against 250).
            m_AHint.Position = new Vector2(Global.Resolution.X / 2, 400);
            m_AHint.NoFade = true;
            AddSceneItem(m_AHint, Global.SceneItemOrder_GameText);
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            if (input.APressed)
            {
                // A fresh TitleScene is constructed on each A press.
                LoadingScene.Load(Manager, true, new TitleScene(Manager));
            }
        }
    }
}

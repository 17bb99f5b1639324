using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    /// <summary>
    /// Draws a counter's text centred near a position, character by character. Within bounds, the characters
    /// that change roll: the old one moves up out of the bounds while the new one comes up from below.
    /// The text can flash to show that it has changed.
    /// </summary>
    public class FontRenderer
    {
        /// <summary>
        /// Seconds a changed character takes to roll fully into place.
        /// </summary>
        private const double RollTime = 0.25;
        private const double FlashTime = 1.0;
        /// <summary>
        /// Each interval of this length switches the text between shown and hidden while the flash
        /// runs.
        /// </summary>
        private const double FlashInterval = 0.125;

        /// <summary>
        /// One scissor-enabled state is shared by all counters and is used only for counters with
        /// bounds.
        /// </summary>
        private static RasterizerState m_ScissorState = new RasterizerState { ScissorTestEnable = true };

        private Scene m_Scene;
        private SpriteFont m_Font;
        private Vector2 m_Position;
        private string m_Text;
        private string m_OldText;
        private bool m_HasBounds;
        /// <summary>
        /// Bounds are in scene space; Draw shifts them by the scene position.
        /// </summary>
        private Rectangle m_Bounds;

        private double m_RollTimer;
        private double m_FlashTimer;

        #region Properties
        /// <summary>
        /// Sets the font the text is drawn with.
        /// </summary>
        public SpriteFont Font
        {
            set { m_Font = value; }
        }
        #endregion

        /// <summary>
        /// Creates a counter drawn without bounds: its text changes at once.
        /// </summary>
        /// <param name="scene">The scene the counter is drawn in; it moves with the scene</param>
        /// <param name="font">The font</param>
        /// <param name="position">Position of the counter</param>
        /// <param name="text">The first text</param>
        /// <param name="offsetX">Pixels the centre of the text lies right of the position</param>
        /// <param name="offsetY">Pixels the centre of the text lies below the position</param>
        public FontRenderer(Scene scene, SpriteFont font, Vector2 position, string text, int offsetX, int offsetY)
        {
            m_Scene = scene;
            m_Font = font;
            // The offset is added once here, so m_Position is the centre of the text.
            m_Position = position + new Vector2(offsetX, offsetY);
            m_Text = text;
        }

        /// <summary>
        /// Creates a counter whose changing characters roll within the bounds, and are only drawn there.
        /// </summary>
        public FontRenderer(Scene scene, SpriteFont font, Vector2 position, string text, int offsetX, int offsetY, Rectangle bounds)
            : this(scene, font, position, text, offsetX, offsetY)
        {
            m_HasBounds = true;
            m_Bounds = bounds;
        }

        #region Functions
        /// <summary>
        /// Changes the text.
        /// </summary>
        public void SetText(string text)
        {
            SetText(text, false);
        }

        /// <summary>
        /// Changes the text.
        /// </summary>
        /// <param name="text">The new text</param>
        /// <param name="flash">True to flash the text for a moment</param>
        public void SetText(string text, bool flash)
        {
            // Only counters with bounds roll. Setting the same text again keeps a running roll
            // without restarting it.
            if (m_HasBounds && (text != m_Text))
            {
                m_OldText = m_Text;
                m_RollTimer = RollTime;
            }
            m_Text = text;

            if (flash)
            {
                m_FlashTimer = FlashTime;
            }
        }

        /// <summary>
        /// Both timers count down to 0 and stay there, which ends the roll and the flash.
        /// </summary>
        public void Update(double elapsed)
        {
            m_RollTimer = Math.Max(0.0, m_RollTimer - elapsed);
            m_FlashTimer = Math.Max(0.0, m_FlashTimer - elapsed);
        }

        public void Draw(SpriteBatch batch)
        {
            // flashing: the text is hidden every other interval
            if (((int)(m_FlashTimer / FlashInterval) % 2) == 1)
            {
                // Example: 0.9 s left gives interval 7, which is odd, so this frame draws nothing.
                // At 0 the interval is 0, so the text is always shown once the flash ends.
                return;
            }

            Vector2 position = m_Position + m_Scene.Position;

            if (m_HasBounds)
            {
                Rectangle clip = m_Bounds;
                // The clip follows the scene so that it stays over the text.
                clip.Offset((int)m_Scene.Position.X, (int)m_Scene.Position.Y);
                batch.GraphicsDevice.ScissorRectangle = clip;
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, m_ScissorState);
            }
            else
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            }

            // the characters are drawn one by one, around the centre of the whole text
            Vector2 size = m_Font.MeasureString(m_Text);
            float rollHeight = m_HasBounds ? m_Bounds.Height : 0;
            // roll falls from 1 to 0 over RollTime. Without bounds the timer is never set, so roll
            // stays 0 and characters draw in place.
            float roll = (float)(m_RollTimer / RollTime);
            // A changed length, or no old text, rolls every character; otherwise only the
            // differing ones roll. That is why m_OldText[i] below is in range.
            bool rollAll = (m_OldText == null) || (m_OldText.Length != m_Text.Length);

            // Starts at the left edge of the whole string's measured size, so the text is centred;
            // whole pixels are kept.
            Vector2 charPosition = new Vector2((int)(position.X - size.X / 2), (int)(position.Y - size.Y / 2));
            for (int i = 0; i < m_Text.Length; i++)
            {
                string character = m_Text[i].ToString();
                if ((roll > 0) && (rollAll || (m_OldText[i] != m_Text[i])))
                {
                    // The new character starts one bounds height below its place and rises into it
                    // as roll falls to 0.
                    batch.DrawString(m_Font, character, charPosition + new Vector2(0, roll * rollHeight), Color.White);
                    // The old text may be shorter; characters beyond its end have nothing to roll
                    // out.
                    if ((m_OldText != null) && (i < m_OldText.Length))
                    {
                        // The old character starts in place and rises out of the bounds, where the
                        // scissor cuts it off.
                        batch.DrawString(m_Font, m_OldText[i].ToString(), charPosition - new Vector2(0, (1 - roll) * rollHeight), Color.White);
                    }
                }
                else
                {
                    batch.DrawString(m_Font, character, charPosition, Color.White);
                }
                // Each character advances by its own width plus the font spacing.
                charPosition.X += m_Font.MeasureString(character).X + m_Font.Spacing;
            }

            batch.End();
        }
        #endregion
    }
}

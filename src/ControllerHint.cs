/*
 * Draws one controller button glyph cut from a shared sprite sheet, optionally followed by a text
 * caption to its right, and can follow a moving game object. The glyph value picks its source
 * rectangle from GlyphRegions. Setting Position shifts the item so the glyph-plus-caption group is
 * centred on the given point, using the text and font stored by the constructor. Each Update first
 * follows the tracked object. Unless the hint is hidden or NoFade is set, it then loops: held for
 * OnTime, faded out over FadeTime, faded back in over FadeTime, then held again.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class ControllerHint : SceneItem
    {
        // Controller glyph positions
        static Rectangle[] GlyphRegions = new Rectangle[]
        {
            new Rectangle(1, 1, 64, 64),		// A
            new Rectangle(67, 1, 64, 64),       // B
            new Rectangle(133, 1, 64, 64),      // X	
            new Rectangle(199, 1, 64, 64),      // Y
            new Rectangle(270, 1, 48, 64),      // DpadLeft
            new Rectangle(322, 1, 48, 64),      // DpadRight
            new Rectangle(3, 81, 84, 42),       // DpadUp
            new Rectangle(92, 81, 84, 42),      // DpadDown
            new Rectangle(4, 130, 72, 72),      // DpadLeftRight
            new Rectangle(83, 130, 72, 72),     // DpadUpDown
            new Rectangle(164, 130, 72, 72),    // DpadNone

            new Rectangle(248, 70, 64, 64),     // LeftTrigger
            new Rectangle(248, 141, 64, 64),    // RightTrigger

            new Rectangle(189, 76, 20, 20),     // LeftShoulderTop
            new Rectangle(216, 76, 20, 20),     // RightShoulderTop
            new Rectangle(189, 100, 20, 20),    // LeftShoulderBottom
            new Rectangle(216, 100, 20, 20),    // RightShoulderBottom

            new Rectangle(377, 1, 52, 70),      // LeftStickFree
            new Rectangle(377, 76, 52, 70),     // RightStickFree

            new Rectangle(0, 209, 429, 79),     // Back

        };

        /// <summary>
        /// Length of one fade out or one fade in, in the same units as the elapsed value passed to
        /// Update.
        /// </summary>
        const double FadeTime = 0.4;
        /// <summary>
        /// How long the hint stays at its current alpha before a fade out begins.
        /// </summary>
        const double OnTime   = 1.5;

        /// <summary>
        /// Gap between the glyph's unscaled right edge and the start of the caption, used both for
        /// centring in the Position setter and for placing the text in Draw.
        /// </summary>
        const float TextSpace = 12.0f;

        Texture2D m_Texture;
        ControllerGlyph m_Glyph;
        string m_Text;
        SpriteFont m_Font;
        /// <summary>
        /// Half the caption's measured height, so the caption is vertically centred on its draw
        /// point; it stays zero when there is no text.
        /// </summary>
        Vector2 m_TextOrigin;

        float m_Scale;

        /// <summary>
        /// Centre of the glyph's source rectangle, so the draw position marks the glyph's centre
        /// rather than its top-left corner.
        /// </summary>
        Vector2 m_Origin;

        IBObject m_TrackObject;
        Vector2 m_TrackOffset;

        /// <summary>
        /// Time spent in the hold phase; Update treats values below OnTime as holding and anything
        /// else as fading.
        /// </summary>
        double m_OnTimer;
        double m_FadeTimer;
        /// <summary>
        /// -1 while fading out, +1 while fading in, and 0 until the first hold ends.
        /// </summary>
        int m_FadeDir;

        /// <summary>
        /// When set, Update skips the fade cycle and leaves Alpha unchanged, though tracking still
        /// runs.
        /// </summary>
        bool m_NoFade;

        public ControllerHint(Scene parent, Texture2D texture, ControllerGlyph glyph,
            float scale) : this (parent, texture, glyph, scale, string.Empty)
        {
        }

        public ControllerHint(Scene parent, Texture2D texture, ControllerGlyph glyph,
            float scale, string text)
            : base(parent)
        {
            m_Texture = texture;
            m_Glyph = glyph;
            m_Scale = scale;
            m_Text = text;

            // Integer division, so a 48 x 64 region such as DpadLeft gives an origin of (24, 32).
            m_Origin = new Vector2(
                GlyphRegions[(int)m_Glyph].Width / 2,
                GlyphRegions[(int)m_Glyph].Height / 2);

            m_Font = ParentScene.Manager.Fonts[SceneFont.MenuFont_Main];
            // Compared with string.Empty, so only a non-empty caption gets a measured text origin.
            if (m_Text != string.Empty)
                m_TextOrigin = new Vector2(0.0f, m_Font.MeasureString(m_Text).Y / 2.0f);
        }

        public bool NoFade
        {
            get { return m_NoFade; }
            set { m_NoFade = value; }
        }

        /// <summary>
        /// Snaps to the object straight away. It writes the position field directly, so the offset
        /// is applied to the glyph centre without the caption-centring shift done by the Position
        /// setter.
        /// </summary>
        public void SetTrackObject(IBObject trackObject, Vector2 offset)
        {
            m_TrackObject = trackObject;
            m_TrackOffset = offset;
            position = m_TrackObject.Position + m_TrackOffset;
        }

        // Call before initialise in order to take effect
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;

                // Example: glyph A is 64 wide and the caption is 100 wide, so totalWidth is 64 +
                // 100 + 12 = 176, and X moves by -88 + 32 = -56. The glyph then spans x-88 to x-24
                // and the caption ends at x+88.
                float totalWidth = GlyphRegions[(int)m_Glyph].Width;
                
                if (m_Text != string.Empty)
                {
                    totalWidth += m_Font.MeasureString(m_Text).X + ControllerHint.TextSpace;
                    position = new Vector2(position.X - (totalWidth / 2) + 
                        (GlyphRegions[(int)m_Glyph].Width / 2),
                        position.Y);
                }
            }
        }

        public override void Show()
        {
            base.Show();

            // Restarts the hold phase so a freshly shown hint stays visible for a full OnTime
            // before fading.
            m_OnTimer = 0.0;
        }

        public override void Initialise()
        {
 	         base.Initialise();
        }

        public override void Update(double elapsed)
        {
            base.Update(elapsed);

            // Follows the tracked object only on frames where it reports HasUpdated. This runs
            // before the Hidden and NoFade check, so hidden or non-fading hints still keep their
            // place.
            if (m_TrackObject != null && m_TrackObject.HasUpdated)
                position = m_TrackObject.Position + m_TrackOffset;

            if (Hidden || m_NoFade)
                return;

            // Hold phase: once the timer reaches OnTime, a fade out is armed and the else branch
            // runs from the next Update on.
            if (m_OnTimer < OnTime)
            {
                m_OnTimer += elapsed;
                if (m_OnTimer >= OnTime)
                {
                    m_FadeTimer = 0.0;
                    m_FadeDir = -1;
                }
            }
            else
            {
                m_FadeTimer += elapsed;

                // Math.Min caps progress at exactly 1.0, so the equality test below reliably
                // detects the end of a fade.
                float progress = (float)Math.Min(1.0, m_FadeTimer / FadeTime);
                Alpha = m_FadeDir < 0 ? 1.0f - progress : progress;

                if (progress == 1)
                {
                    // Reverses the fade direction at the end of each fade, so a fade out is always
                    // followed by a fade in.
                    m_FadeDir = -m_FadeDir;
                    m_FadeTimer = 0.0;

                    // Only the end of a fade in restarts the hold timer, so the cycle is hold,
                    // out, in, hold.
                    if (m_FadeDir < 0)
                        m_OnTimer = 0.0;
                }
            }
        }

        public override void Draw(double elapsed, SpriteBatch batch)
        {
            if (!Hidden)
            {
                // position is relative to the scene, so adding the scene's position makes the hint
                // move with scene transitions.
                Vector2 drawPos = position + ParentScene.Position;
                // Keeps the item's RGB from ComponentColor and applies the current fade Alpha.
                Color drawColor = new Color(ComponentColor.X, ComponentColor.Y, ComponentColor.Z, Alpha);

                batch.Draw(m_Texture, drawPos, GlyphRegions[(int)m_Glyph],
                     drawColor, 0.0f, m_Origin, m_Scale, SpriteEffects.None, DrawOrder);

                if (m_Text != string.Empty)
                {
                    // The caption starts TextSpace past the glyph's right edge, 5 pixels lower,
                    // and is always drawn at scale 1 whatever m_Scale is.
                    batch.DrawString(m_Font, m_Text, drawPos + new Vector2(
                         (GlyphRegions[(int)m_Glyph].Width / 2) + ControllerHint.TextSpace, 5.0f),
                         drawColor, 0.0f, m_TextOrigin, 1.0f, SpriteEffects.None, DrawOrder);
                }
            }
        }
    }
}

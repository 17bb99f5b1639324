using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    /// <summary>
    /// An SceneItem that draws 2D Text.
    /// </summary>
    public class SpriteText : SceneItem
    {
        private SpriteFont m_Font;
        private String m_Text;
        private float m_Spacing;
        private bool m_MidHandle;
        private Vector2 m_Origin;
        private Vector2 m_Scale;
        private Rectangle m_Bounds;

        private float m_Rotation = 0;

        #region Properties

        /// <summary>
        /// Current Font being used for this item's text.
        /// </summary>
        protected SpriteFont Font
        {
            get { return m_Font; }
        }

        /// <summary>
        /// Text string will be the text to be displayed when drawn.
        /// </summary>
        internal String Text
        {
            get { return m_Text; }
            set
            {
                m_Text = value;
                // Only a mid-handled origin follows the new text. An origin set through Origin
                // stays in pixels measured from the old text.
                Vector2 dimensions = m_Font.MeasureString(m_Text);
                if (m_MidHandle)
                {
                    m_Origin = new Vector2(dimensions.X / 2, dimensions.Y / 2);
                }
                // The bounds are offset by the origin scaled by m_Scale, and their size is the
                // measured text size scaled.
                m_Bounds = new Rectangle((int)(position.X - m_Origin.X * m_Scale.X), (int)(position.Y - m_Origin.Y * m_Scale.Y), (int)(dimensions.X * m_Scale.X), (int)(dimensions.Y * m_Scale.Y));
            }
        }

        /// <summary>
        /// Position of this item on the screen.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;

                // Only the bounds move here. The origin is unchanged.
                Vector2 size = m_Font.MeasureString(m_Text);

                m_Bounds = new Rectangle((int)(position.X - m_Origin.X * m_Scale.X), (int)(position.Y - m_Origin.Y * m_Scale.Y), (int)(size.X * m_Scale.X), (int)(size.Y * m_Scale.Y));
            }
        }

        /// <summary>
        /// Specify the pivot point to position the centre of the object instead of the upper left.
        /// </summary>
        public Vector2 Origin
        {
            set
            {
                Vector2 dimensions = m_Font.MeasureString(m_Text);
                // Takes fractions of the measured size, so (0.5, 1) is the bottom centre, and
                // stores pixels. A later Text change on a mid-handled item overwrites it.
                m_Origin = new Vector2(value.X * dimensions.X, value.Y * dimensions.Y);
            }
        }

        /// <summary>
        /// Gets/Sets the scale of the text rendering effect.
        /// </summary>
        public Vector2 Scale
        {
            get { return m_Scale; }
            set
            {
                m_Scale = value;
                // the bounds at the new scale
                Text = m_Text;
            }
        }

        public Rectangle Bounds
        {
            get { return m_Bounds; }
        }

        public float Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        #endregion

        public SpriteText(Scene parent, SpriteFont font, String text, Boolean midHandle, Vector2 position)
            : this(parent, font, text, midHandle, position, 0)
        { }

        public SpriteText(Scene parent, SpriteFont font, String text, Boolean midHandle, Vector2 position, int spacing)
            : this(parent, font, text, midHandle, position, spacing, Vector2.One)
        { }

        public SpriteText(Scene parent, SpriteFont font, String text, Boolean midHandle, Vector2 position, int spacing, Vector2 textScale)
            : base(parent)
        {
            m_Font = font;
            m_Text = text;
            m_Spacing = spacing;

            this.position = position;

            m_Origin = Vector2.Zero;

            Vector2 dimensions = font.MeasureString(text);

            if (midHandle)
            {
                m_Origin = new Vector2(dimensions.X / 2, dimensions.Y / 2);
            }

            m_MidHandle = midHandle;

            // Uses textScale directly because m_Scale is only assigned on the next line.
            m_Bounds = new Rectangle((int)(position.X - m_Origin.X * textScale.X), (int)(position.Y - m_Origin.Y * textScale.Y), (int)(dimensions.X * textScale.X), (int)(dimensions.Y * textScale.Y));

            m_Scale = textScale;
        }

        #region Functions

        /// <summary>
        /// Draw function. 
        /// </summary>
        /// <param name="elapsed">Seconds elapsed since last update.</param>
        /// <param name="batch">Current SpriteBatch used for drawing.</param>
        public override void Draw(double elapsed, SpriteBatch batch)
        {
            Vector2 truePosition = position + ParentScene.Position;
            Color tempColour = new Color(ComponentColor.X, ComponentColor.Y, ComponentColor.Z, Alpha);
            // Rotation is passed straight through as radians, unlike Sprite, which stores degrees.
            // Bounds do not account for rotation.
            batch.DrawString(m_Font, m_Text, truePosition, tempColour, m_Rotation, m_Origin, m_Scale, SpriteEffects.None, DrawOrder);
        }
        #endregion
    }
}

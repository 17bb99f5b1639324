/*
 * Draws one entry on a rotating menu wheel and, when it has sub-options, a smaller cycling label
 * beside it. Each active-scene Update recomputes position, fade, scale and rotation from the
 * parent TitleScene's wheel rotation plus this item's fixed angle offset. ChangeSubMenu starts a
 * sub-option switch, and Draw advances that switch's timer, sliding the previous label out while
 * the new one fades in. ChangeSubMenu also refuses to start while a switch is running or the wheel
 * sits between slots, so m_SubMenuDir and m_Moving act as locks shared between the two paths.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class MenuItem : SpriteText
    {
        #region Constants

        const double SubMenuTime = 0.35;

        #endregion

        #region Private Variables

        string m_Text;
        float m_AngleOffset;
        Vector2 m_WheelCentre;
        bool m_Moving;
        string[] m_SubMenus;
        int m_SubIndex;
        Vector2 m_SubPosition;
        float m_SubRotation;
        float m_SubAlpha;
        Vector2 m_SubStartPosition;
        /// <summary>
        /// Zero means no sub-option switch is animating; otherwise it holds the direction (+1 or
        /// -1) of the running switch until Draw resets it.
        /// </summary>
        int m_SubMenuDir = 0;
        double m_SubMenuTimer;
        Vector2 m_OldSubPosition;
        string m_OldSubText;

        #endregion

        #region Properties

        public int SubMenuIndex
        {
            get { return m_SubIndex; }
            set { m_SubIndex = value; }
        }

        public int SubMenuDir
        {
            get { return m_SubMenuDir; }
        }

        #endregion

        public MenuItem(TitleScene parent, SpriteFont font, String text, float angleOffset, Vector2 wheelCentre, int spacing, String[] subMenus)
            : base(parent, font, text, false, new Vector2(-10000, -10000), spacing)
        {
            m_Text = text;
            m_AngleOffset = angleOffset;
            m_WheelCentre = wheelCentre;
            m_SubMenus = subMenus;
        }

        #region Functions

        /// <summary>
        /// Sets position, alpha and scales based on its position on the menu wheel.
        /// </summary>
        private void SetProperties()
        {
            TitleScene parent = this.ParentScene as TitleScene;
            Vector2 tempPosition = Vector2.Zero;
            float angle = parent.MenuWheelRotation + m_AngleOffset;
            
            float offsetAmount = 0f;
            // Only positive angles get the extra spread: with AngleSpacing 30 and angle 60,
            // offsetAmount is 15*2 = 30, so the item is placed at 90 degrees.
            if (angle > 0)
            {
                offsetAmount = 15*(angle / parent.AngleSpacing);
            }

            // True whenever the wheel angle is not an exact multiple of the spacing, which blocks
            // ChangeSubMenu while the wheel is turning.
            m_Moving = (angle % parent.AngleSpacing == 0f) ? false : true;

            angle = MathHelper.ToRadians(angle + offsetAmount);
            tempPosition.X = (float)(Math.Cos(angle) * Global.MenuWheelProjection.X);
            tempPosition.Y = (float)(Math.Sin(angle) * Global.MenuWheelProjection.Y);
            
            Position = tempPosition + m_WheelCentre;

            // Fades linearly from 1 at the wheel's front to 0 at 3.5 spacings either way; with
            // spacing 30 and angle 60, value is 1 - 60/105 ≈ 0.43.
            float value = Math.Max(0f, 1f - Math.Abs(parent.MenuWheelRotation + m_AngleOffset) / (parent.AngleSpacing * 3.5f));
            MaxAlpha = value;
            Alpha = value;
            ComponentColor = new Vector3(value, value, value);
            angle = MathHelper.ToRadians((parent.MenuWheelRotation + m_AngleOffset + offsetAmount) * .2f);
            Rotation = angle;
            // At value 1 the vertical scale is 1.35 and the horizontal scale is 1, so the front
            // item is stretched taller than its neighbours.
            Scale = new Vector2(Alpha, value * (1 + 0.35f * value));

            if (m_SubMenus != null)
            {
                offsetAmount += 10;
                // m_SubRotation first serves as the angle that places the label on a wider ellipse
                // (radii grown by 120 and 22), then is overwritten with the label's drawing tilt.
                m_SubRotation = MathHelper.ToRadians(parent.MenuWheelRotation + m_AngleOffset + offsetAmount);
                m_SubPosition = m_WheelCentre;
                m_SubPosition.X += (float)(Math.Cos(m_SubRotation) * (Global.MenuWheelProjection.X + 120));
                m_SubPosition.Y += (float)(Math.Sin(m_SubRotation) * (Global.MenuWheelProjection.Y + 22));
                m_SubRotation = MathHelper.ToRadians((parent.MenuWheelRotation + m_AngleOffset) * .2f);
                m_SubAlpha = Alpha;
            }
        }

        public bool ChangeSubMenu(int direction)
        {
            // Returns false without changing anything when there are no sub-options, a switch is
            // still animating, or the wheel is mid-turn.
            if (m_SubMenus == null || m_SubMenuDir != 0 || m_Moving == true)
            {
                return false;
            }
            m_SubMenuDir = direction;
            m_SubMenuTimer = 0;
            m_SubStartPosition = m_SubPosition;
            m_OldSubText = m_SubMenus[m_SubIndex];
            // The index wraps both ways: with 3 options, index 2 plus 1 becomes 0, and index 0
            // minus 1 becomes 2.
            m_SubIndex += direction;
            if (m_SubIndex >= m_SubMenus.Length)
            {
                m_SubIndex = 0;
            }
            else if (m_SubIndex < 0)
            {
                m_SubIndex = m_SubMenus.Length - 1;
            }
            return true;
        }

        /// <summary>
        /// Inherited from the base.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
        }

        /// <summary>
        /// Update and set properties during the active scene.
        /// </summary>
        /// <param name="elapsed">Seconds elapsed since last update.</param>
        public override void Update(double elapsed)
        {
            base.Update(elapsed);    	   
            // Layout is recomputed only while the scene is Active, so during scene transitions the
            // item keeps its last position and fade.
            if (ParentScene.State == SceneState.Active)
            {
                SetProperties();
            }
        }

        /// <summary>
        /// Draw function.
        /// </summary>
        /// <param name="elapsed">Seconds elapsed since last update.</param>
        /// <param name="batch">Current SpriteBatch used for drawing.</param>
        public override void Draw(double elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);
            if (m_SubMenus != null)
            {
                if (m_SubMenuDir != 0)
                {
                    // The switch timer advances in Draw rather than Update; after SubMenuTime
                    // (0.35 s) time clamps at 1 and clearing m_SubMenuDir lets ChangeSubMenu run
                    // again.
                    m_SubMenuTimer += elapsed;
                    float time = (float)Math.Min(1, m_SubMenuTimer / SubMenuTime);
                    // The old label slides 100 pixels in the switch direction from where the label
                    // stood when the switch began, while m_SubAlpha rises with time.
                    m_OldSubPosition = Vector2.Lerp(m_SubStartPosition, new Vector2(m_SubStartPosition.X + (100 * m_SubMenuDir), m_SubStartPosition.Y), time);
                    m_SubAlpha = time;
                    if (time == 1)
                    {
                        m_SubMenuDir = 0;
                    }
                }
                Vector2 textScale = Scale * 0.65f;
                if (m_SubMenuDir != 0)
                {
                    Vector2 dimensions = Font.MeasureString(m_OldSubText);
                    // The outgoing label uses the inverse of m_SubAlpha, so it fades out exactly
                    // as the new label fades in, with blue kept at a quarter of the other
                    // channels.
                    Color colour = new Color(1 - m_SubAlpha, 1 - m_SubAlpha, (1 - m_SubAlpha) * 0.25f, 1 - m_SubAlpha);
                    batch.DrawString(Font, m_OldSubText, m_OldSubPosition, colour, m_SubRotation, dimensions * .5f, textScale, SpriteEffects.None, 1f);
                }

                // Outside the Active state SetProperties does not run, so the label's fade is tied
                // to the item's own Alpha here to follow scene transitions.
                if (ParentScene.State != SceneState.Active)
                {
                    m_SubAlpha = Alpha;
                }
                {
                    Vector2 dimensions = Font.MeasureString(m_SubMenus[m_SubIndex]);
                    Color colour = new Color(m_SubAlpha, m_SubAlpha, m_SubAlpha * 0.25f, m_SubAlpha);
                    batch.DrawString(Font, m_SubMenus[m_SubIndex], m_SubPosition, colour, m_SubRotation, dimensions * .5f, textScale, SpriteEffects.None, 1f);
                }
            }
        }

        #endregion
    }
}

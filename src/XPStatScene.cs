/*
 * Shows the experience earned at the end of a level: four labelled values in two columns, then a
 * total that zooms in from a large scale. SetValues must be called before Initialise, because
 * Initialise reads the values once to build fixed text items. Update runs the zoom for the total
 * over TotalTime seconds, then plays a sound and shows the Continue hint. A press exits the scene
 * only after that animation has finished.
 */
using System;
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
    public class XPStatScene : Scene
    {
        /// <summary>
        /// Seconds for the total to fade in and shrink from TotalScale to normal size.
        /// </summary>
        private const double TotalTime = 2.5f;
        private const float TotalScale = 4f;

        private int m_LevelXP;
        private int m_PerfectRoundXP;
        private int m_SkillXP;
        private float m_XPModifier;

        //  Total XP Decelerate-zooms onto the screen.
        private SpriteText m_TotalXP;
        private double m_TotalXPTimer;
        ControllerHint m_PressAHint;

        /// <summary>
        /// Slides in from the bottom; the two numbers are the transition times handed to the base
        /// scene.
        /// </summary>
        public XPStatScene(SceneManager manager)
            : base(manager, 2.0f, 1.0f, SceneTransitionStyle.SlideBottomToTop)
        {

        }

        /// <summary>
        /// Only stores the values; they take effect when Initialise builds the texts.
        /// </summary>
        public void SetValues(int levelXP,
                              int perfectRoundXP,
                              int skillXP,
                              float xpModifier)
        {
            m_LevelXP = levelXP;
            m_PerfectRoundXP = perfectRoundXP;
            m_SkillXP = skillXP;
            m_XPModifier = xpModifier;
        }

        public override void UnhookEvents()
        {
        }

        //  Called by the Scene base's Update method.
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            if (GamePad.GetState(Global.ControllingPlayer).Buttons.Back == ButtonState.Pressed)
            {
                Manager.AddScene(new PauseScene(Manager));
            }

            if(input.APressed)
            {
                // A is ignored until the total's animation has finished.
                if (m_TotalXPTimer >= TotalTime)
                {
                    ExitScene();
                }
            }
        }

        public override void Initialise()
        {
            base.Initialise();            

            //  Total Scale - total bonus is normal size.
            Vector2 totalScale = new Vector2(0.85f, 0.85f);
            SpriteFont statFont = Manager.Fonts[SceneFont.EndSequence];
            // Height of one scaled text line, used as the row step.
            Vector2 charSize = statFont.MeasureString("A") * totalScale;

            //  Spacing on Y axis.
            const float y_Space = 0.0f;
            const int lineSpace = -16;

            // Reserved space for five lines; y is then set to half of it. For example, a line of
            // 40 px gives 200, so the first row is at 100.
            float allocatedHeight = charSize.Y * 5;

            //  Where do the texts start?
            float textAreaWidth = IBGlobal.PlayArea.Width - IBGlobal.PlayArea.Width / 5;
            // The text area is four fifths of the play area width, centred in it. With a width of
            // 1000 the area is 800 wide, starting at Left + 100.
            float leftXP = IBGlobal.PlayArea.Left +
                ((IBGlobal.PlayArea.Width - textAreaWidth)/ 2);

            // The right column starts so that a three-digit value, measured at unscaled size, ends
            // at the area's right edge.
            float rightXP = leftXP + textAreaWidth -
                            statFont.MeasureString("000").X;

            //  Draw the texts as needed.
            float y = Global.Resolution.Y - allocatedHeight;
            y = (Global.Resolution.Y - y) / 2;
            SpriteText newSpriteText = new SpriteText(this, statFont, "Level Experience:", false,
                new Vector2(leftXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);

            // Values are zero-padded to three digits, so 7 shows as "007".
            newSpriteText = new SpriteText(this, statFont, m_LevelXP.ToString("000"), false,
                new Vector2(rightXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);

            y += charSize.Y + y_Space;
            newSpriteText = new SpriteText(this, statFont, "Perfect Round Bonus:", false,
                new Vector2(leftXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);
            newSpriteText = new SpriteText(this, statFont, m_PerfectRoundXP.ToString("000"), false,
                new Vector2(rightXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);

            y += charSize.Y + y_Space;
            newSpriteText = new SpriteText(this, statFont, "Skill Bonus:", false,
                new Vector2(leftXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);
            newSpriteText = new SpriteText(this, statFont, m_SkillXP.ToString("000"), false,
                new Vector2(rightXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);

            y += charSize.Y + y_Space;
            newSpriteText = new SpriteText(this, statFont, "XP Modifier:", false,
                new Vector2(leftXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);
            // Shows the modifier as a percentage above 1: 1.25 shows "25%" and 1.0 shows "0%".
            newSpriteText = new SpriteText(this, statFont, ((m_XPModifier - 1.0f) * 100.0f).ToString("0") + "%", false,
                new Vector2(rightXP, y), lineSpace, totalScale);
            AddSceneItem(newSpriteText, 0.2f);

            //  End! Yaaay!
            y += charSize.Y * 3.2f;
            // The sum of the three values times the modifier, rounded to an int: (100+50+30)×1.25
            // = 225.
            int totalXP = Convert.ToInt32((m_LevelXP + m_PerfectRoundXP + m_SkillXP) * m_XPModifier);
            // Built at full TotalScale and fully transparent; Update animates both.
            m_TotalXP = new SpriteText(this, statFont,
                String.Format("Total Experience Gained: {0}", totalXP), true,
                    new Vector2(IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width / 2),
                        y),
                    lineSpace, new Vector2(TotalScale, TotalScale));
            AddSceneItem(m_TotalXP, 0.3f);
            m_TotalXP.Alpha = 0.0f;

            m_PressAHint = new ControllerHint(this, Manager.ControlsTexture, ControllerGlyph.A,
                1.0f, "Continue");
            m_PressAHint.Position = new Vector2(IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width / 2),
                y + 140);
            m_PressAHint.Hide();
            AddSceneItem(m_PressAHint, Global.SceneItemOrder_GameText);

        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // Once the timer reaches TotalTime this block no longer runs, so the sound and the
            // Show call below happen once.
            if (m_TotalXPTimer < TotalTime)
            {
                m_TotalXPTimer += gameTime.ElapsedGameTime.TotalSeconds;

                // Alpha rises and scale falls from 4 to 1 linearly. At 1.25 s the amount is 0.5,
                // alpha 0.5 and scale 2.5.
                float amount = (float)Math.Min(1.0f, m_TotalXPTimer / TotalTime);
                m_TotalXP.Alpha = amount;
                m_TotalXP.Scale = Vector2.Lerp(new Vector2(TotalScale, TotalScale),
                    Vector2.One, amount);

                if (amount == 1.0f)
                {
                    AudioManager.PlaySound(SoundEffectType.Clang);
                    m_PressAHint.Show();
                }
            }
        }

    }
}

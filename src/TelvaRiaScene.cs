/*
 * Plays the intro logo: over 3.5 seconds the cog and text fade in from no colour and shrink from
 * 4.5 times their size to normal, while the cog's rotation rises to 360. After a 2.5 second hold
 * the scene hands off to the title screen through the loading scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    public class TelvaRiaScene : Scene
    {
        const double ScaleTime = 3.5;
        const float StartScale = 4.5f;

        double m_ScaleTimer;

        Sprite m_Cog;
        Sprite m_Text;

        double m_PauseTimer;

        public TelvaRiaScene(SceneManager manager)
            : base(manager, 0, 1.5, SceneTransitionStyle.ItemFade)
        {

        }

        public override void UnhookEvents()
        {
            
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_Cog = new Sprite(this, Content.Load<Texture2D>("Titles\\TelvaRia_LogoCog"), new Vector2(0.5f, 0.5f));
            m_Cog.Scale = new Vector2(StartScale, StartScale);
            m_Cog.SetFullCompositeColor(0);
            m_Cog.Position = new Vector2((Global.Resolution.X / 2) - 40, Global.Resolution.Y / 2);
            AddSceneItem(m_Cog, 0.2f);

            m_Text = new Sprite(this, Content.Load<Texture2D>("Titles\\TelvaRia_LogoText"), new Vector2(0.5f, 0.5f));
            m_Text.Scale = new Vector2(StartScale, StartScale);
            m_Text.SetFullCompositeColor(0);
            m_Text.Position = new Vector2((Global.Resolution.X / 2) - 40, Global.Resolution.Y / 2);
            AddSceneItem(m_Text, 0.3f);

            AudioManager.PlaySound(SoundEffectType.Intro);
        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // The timers only advance while the scene is Active, so the animation does not run
            // during its transitions.
            if (State != SceneState.Active)
                return;

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            m_ScaleTimer += elapsed;
            // Progress from 0 to 1: at 1.75 seconds it is 0.5, giving a scale of 2.75 and a
            // rotation of 180.
            float amount = (float)Math.Min(1.0, m_ScaleTimer / ScaleTime);

            m_Cog.SetFullCompositeColor(amount);
            m_Text.SetFullCompositeColor(amount);

            m_Cog.Scale = Vector2.Lerp(new Vector2(StartScale, StartScale), Vector2.One, amount);
            m_Text.Scale = Vector2.Lerp(new Vector2(StartScale, StartScale), Vector2.One, amount);

            m_Cog.Rotation = 360.0f * amount;

            // The hold timer starts only once the animation has finished, since the clamp keeps
            // amount at exactly 1 from then on.
            if (amount == 1)
            {
                m_PauseTimer += elapsed;

                if (m_PauseTimer >= 2.5)
                {
                    LoadingScene.Load(Manager, true, new TitleScene(Manager));
                }
            }
        }
    }
}

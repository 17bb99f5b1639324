/*
 * Provides the base for screens that SceneManager stacks. Each scene owns a ContentManager, a
 * SpriteBatch and a list of SceneItems, and runs a timed transition in and a timed transition out.
 * Initialise must run before LoadContent, LoadBorderFade or Draw, because it creates the content
 * manager and the batch; SceneManager.AddScene calls Initialise and LoadContent once the manager
 * is itself initialised. Update advances the transition, slides the scene or fades its items, and
 * then updates the active items. ExitScene starts the fade out, and the scene asks its manager to
 * remove it when that finishes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public abstract class Scene
    {
        private SceneManager m_Manager;
        private ContentManager m_Content;

        /// <summary>
        /// AddSceneItem keeps this list free of duplicates, and Draw re-sorts it every frame.
        /// </summary>
        private List<SceneItem> m_SceneItems = new List<SceneItem>(Global.MaxSceneItems);

        private SceneState m_State;
        private SceneTransitionStyle m_TransitionStyle;
        private bool m_IsPopup;
        private float m_DrawOrder;

        private double m_TransitionOnTime;
        private double m_TransitionOffTime;
        private double m_TransitionTimer;

        protected float transitionPosition;
        /// <summary>
        /// Stays false until the first Update, so Draw skips a scene whose items have never been
        /// updated.
        /// </summary>
        protected bool hasUpdated;

        /// <summary>
        /// startPosition is one screen beyond the edge the slide style names, endPosition is the
        /// origin, and position is the current lerp between them.
        /// </summary>
        protected Vector2 startPosition;
        protected Vector2 endPosition;
        protected Vector2 position;

        private SpriteBatch m_Batch;

        private int m_ProgressTotal;
        private int m_ProgressValue;

        /// <summary>
        /// Null unless a subclass sets them. When set, they are stopped on exit, faded out with the
        /// off transition and disposed on unload.
        /// </summary>
        private SoundLayerSetType[] m_SoundLayerTypes;

        public abstract void UnhookEvents();

        public Scene(SceneManager manager, double transitionOnTime, double transitionOffTime, SceneTransitionStyle transitionStyle) : this(manager, transitionOnTime, transitionOffTime, transitionStyle, false)
        {
        }

        public Scene(SceneManager manager, double transitionOnTime, double transitionOffTime, SceneTransitionStyle transitionStyle, bool isPopup)
        {
            m_Manager = manager;

            m_TransitionOnTime = transitionOnTime;
            m_TransitionOffTime = transitionOffTime;
            m_TransitionStyle = transitionStyle;
            m_IsPopup = isPopup;

            // Only the slide styles get an offscreen start. For other styles startPosition stays
            // zero, so position never moves. SlideBottomToTop at a height of 720 starts at (0,
            // 720).
            if (transitionStyle == SceneTransitionStyle.SlideTopToBottom)
            {
                startPosition = new Vector2(0, -Global.Resolution.Y);
            }
            else if (transitionStyle == SceneTransitionStyle.SlideBottomToTop)
            {
                startPosition = new Vector2(0, Global.Resolution.Y);
            }
            else if (transitionStyle == SceneTransitionStyle.SlideLeftToRight)
            {
                startPosition = new Vector2(-Global.Resolution.X, 0);
            }
            else if (transitionStyle == SceneTransitionStyle.SlideRightToLeft)
            {
                startPosition = new Vector2(Global.Resolution.X, 0);
            }

            position = startPosition;
            endPosition = new Vector2(0, 0);
        }

        public SceneManager Manager
        {
            get { return m_Manager; }
        }

        public ContentManager Content
        {
            get { return m_Content; }
        }

        public SceneState State
        {
            get { return m_State; }
        }

        public bool IsPopup
        {
            get { return m_IsPopup; }
        }

        public float DrawOrder
        {
            get { return m_DrawOrder; }
            protected set { m_DrawOrder = value; }
        }

        protected double TransitionOnTime
        {
            get { return m_TransitionOnTime; }
        }

        protected double TransitionOffTime
        {
            get { return m_TransitionOffTime; }
        }

        public Vector2 Position
        {
            get { return position; }
        }

        public SpriteBatch Batch
        {
            get { return m_Batch; }
        }

        public int ProgressTotal
        {
            get { return m_ProgressTotal; }
            protected set { m_ProgressTotal = value; }
        }

        public int ProgressValue
        {
            get { return m_ProgressValue; }
            protected set { m_ProgressValue = value; }
        }

        protected void SetSoundLayerSetTypes(params SoundLayerSetType[] layerSetTypes)
        {
            m_SoundLayerTypes = layerSetTypes;
        }

        /// <summary>
        /// Adding an item that is already listed does nothing, so its draw order is kept and
        /// Initialise does not run a second time. An item's Initialise may load through Content,
        /// which exists only after this scene's Initialise has run.
        /// </summary>
        public void AddSceneItem(SceneItem item, float drawOrder)
        {
            if (m_SceneItems.Contains(item) == false)
            {
                item.DrawOrder = drawOrder;
                item.Initialise();
                m_SceneItems.Add(item);
            }
        }

        /// <summary>
        /// With a zero off time the scene is removed at once through the manager, which unloads it.
        /// Otherwise Update fades it out and removes it later.
        /// </summary>
        public void ExitScene()
        {
            if (m_TransitionOffTime == 0)
                m_Manager.RemoveScene(this);
            else
                m_State = SceneState.TransitionOff;

            if (m_SoundLayerTypes != null)
            {
                for (int i = 0; i < m_SoundLayerTypes.Length; i++)
                {
                    AudioManager.StopLayerSetType(m_SoundLayerTypes[i]);
                }
            }
        }

        /// <summary>
        /// Content and Batch stay null until this runs, so it must come before LoadContent, before
        /// any item loads content, and before Draw.
        /// </summary>
        public virtual void Initialise()
        {
            m_Content = new ContentManager(Manager.Game.Services);
            m_Content.RootDirectory = "Content";
            m_Batch = new SpriteBatch(Manager.GraphicsDevice);
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
            if (m_SoundLayerTypes != null)
            {
                for (int i = 0; i < m_SoundLayerTypes.Length; i++)
                {
                    AudioManager.DisposeLayerSet(m_SoundLayerTypes[i]);
                }
            }

            m_Content.Unload();
        }

        public void LoadBorderFade(int borderSize)
        {
            LoadBorderFade(borderSize, 0.88f);
        }

        /// <summary>
        /// Covers the screen with a band at the given alpha (0.88 by default) between two border
        /// strips, all at draw order 0.1. Horizontal scales are half the screen width, matching the
        /// source width of 2 passed to each Sprite. At 1280 by 720 with borderSize 100, the middle
        /// block is scaled to (640, 260) and placed at y 100, the top strip sits at y 0, and the
        /// bottom strip at y 620.
        /// </summary>
        public void LoadBorderFade(int borderSize, float alpha)
        {
            Sprite borderFadeSprite = new Sprite(this, Content.Load<Texture2D>("FadeBlock2x2"), 2, 2, 1, 1, Vector2.Zero);
            borderFadeSprite.Scale = new Vector2(Global.Resolution.X / 2, (Global.Resolution.Y - borderSize * 2) / 2);
            borderFadeSprite.Alpha = alpha;
            borderFadeSprite.Position = new Vector2(0, borderSize);

            Sprite topBorderSprite = new Sprite(this, Content.Load<Texture2D>("FadeBorder"), 2, borderSize, 1, 1, Vector2.Zero);
            topBorderSprite.Alpha = alpha;
            topBorderSprite.Scale = new Vector2(Global.Resolution.X / 2, 1);
            topBorderSprite.Position = new Vector2(0, 0);

            Sprite bottomBorderSprite = new Sprite(this, Content.Load<Texture2D>("FadeBorder"), 2, borderSize, 1, 1, Vector2.Zero, false, true);
            bottomBorderSprite.Alpha = alpha;
            bottomBorderSprite.Scale = new Vector2(Global.Resolution.X / 2, 1);
            bottomBorderSprite.Position = new Vector2(0, Global.Resolution.Y - borderSize);

            AddSceneItem(borderFadeSprite, 0.1f);
            AddSceneItem(topBorderSprite, 0.1f);
            AddSceneItem(bottomBorderSprite, 0.1f);
        }

        public virtual void HandleInput(InputState input)
        {
        }

        public virtual void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            // Caps the step at 0.03 s, so after a long stall a transition advances at most that
            // much per frame.
            double elapsed = Math.Min(.03, gameTime.ElapsedGameTime.TotalSeconds);

            if (State != SceneState.Active)
            {
                m_TransitionTimer += elapsed;
                // For example, 0.2 s into a 0.5 s transition gives 0.4. A zero duration with a
                // nonzero step divides to infinity and clamps to 1, so the transition ends on that
                // update.
                double progress = Math.Min(1.0f, m_TransitionTimer / (State == SceneState.TransitionOn ? m_TransitionOnTime : m_TransitionOffTime));
                bool finished = progress == 1.0f;

                if (State == SceneState.TransitionOff)
                {
                    // Off transitions run from 1 back to 0, so the same lerp slides the scene back
                    // toward its start and items fade out. A progress of 0.4 becomes 0.6, and
                    // sound layer volume follows it.
                    progress = 1.0 - progress;

                    if (m_SoundLayerTypes != null)
                    {
                        for (int i = 0; i < m_SoundLayerTypes.Length; i++)
                        {
                            AudioManager.SetLayerVolume(m_SoundLayerTypes[i], (float)progress, true);
                        }
                    }
                }

                transitionPosition = (float)progress;

                switch (m_TransitionStyle)
                {
                    case SceneTransitionStyle.SlideTopToBottom:
                        position = Vector2.Lerp(startPosition, endPosition, (float)progress);
                        break;

                    case SceneTransitionStyle.SlideBottomToTop:
                        position = Vector2.Lerp(startPosition, endPosition, (float)progress);
                        break;

                    case SceneTransitionStyle.SlideRightToLeft:
                        position = Vector2.Lerp(startPosition, endPosition, (float)progress);
                        break;

                    case SceneTransitionStyle.SlideLeftToRight:
                        position = Vector2.Lerp(startPosition, endPosition, (float)progress);
                        break;

                    // Each item's Alpha and ComponentColor setters cap these values at that item's
                    // MaxAlpha.
                    case SceneTransitionStyle.ItemFade:
                        for (int i = 0; i < m_SceneItems.Count; i++)
                        {
                            m_SceneItems[i].Alpha = (float)progress;
                            m_SceneItems[i].ComponentColor = new Vector3((float)progress, (float)progress, (float)progress);
                        }
                        break;
                }

                // An incoming scene becomes Active, and an outgoing one is removed by the manager.
                // The timer resets so the next transition starts from zero.
                if (finished == true)
                {
                    if (State == SceneState.TransitionOn)
                        m_State = SceneState.Active;
                    else
                        m_Manager.RemoveScene(this);

                    m_TransitionTimer = 0;
                }
            }

            // Items update during transitions too, with the capped step, even in the frame in
            // which the scene removed itself.
            for (int i = 0; i < m_SceneItems.Count; i++)
            {
                if (m_SceneItems[i].Active == true)
                    m_SceneItems[i].Update(elapsed);
            }

            hasUpdated = true;
        }

        public virtual void Draw(GameTime gameTime)
        {
            Draw(gameTime, 0.0f, 1.0f);
        }

        /// <summary>
        /// Only active items whose DrawOrder lies in the closed range from minOrder to maxOrder are
        /// drawn; the one-argument overload uses 0 to 1. The list is sorted with
        /// SceneItemDrawOrderCompare and the batch is deferred, so the sorted list order is the
        /// layering order. Items receive the uncapped frame time, unlike in Update.
        /// </summary>
        public virtual void Draw(GameTime gameTime, float minOrder, float maxOrder)
        {
            if (!hasUpdated) return;

            m_SceneItems.Sort(new SceneItemDrawOrderCompare());
            m_Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, m_Batch.GraphicsDevice.RasterizerState);
            for (int i = 0; i < m_SceneItems.Count; i++)
            {
                if(m_SceneItems[i].Active && m_SceneItems[i].DrawOrder >= minOrder && m_SceneItems[i].DrawOrder <= maxOrder)
                    m_SceneItems[i].Draw(gameTime.ElapsedGameTime.TotalSeconds, m_Batch);
            }

            m_Batch.End();
        }
    }
}

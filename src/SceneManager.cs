/*
 * Game component that owns the list of scenes, shared fonts, a controls texture and the bloom
 * pass, and relays game-wide notifications as events. Initialize loads the fonts and bloom, and
 * from then on AddScene initialises and loads each scene it adds. Each Update walks a snapshot of
 * the scenes from last to first, giving input to the topmost covering scene and telling the scenes
 * below it that they are covered. Draw renders every scene from first to last inside the bloom
 * pass. RemoveScene raises SceneExited, unloads the scene and drops it from both lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    public class SceneManager : DrawableGameComponent
    {
        private bool m_IsInitialised;

        private InputState m_Input;

        private List<Scene> m_Scenes = new List<Scene>(Global.MaxScenes);
        /// <summary>
        /// Per-frame snapshot of m_Scenes that Update consumes from the end. RemoveScene also
        /// removes from it, so a scene removed mid-frame is not updated afterwards.
        /// </summary>
        private List<Scene> m_ScenesToUpdate = new List<Scene>(Global.MaxScenes);

        private SpriteBatch m_Batch;
        private Dictionary<SceneFont, SpriteFont> m_Fonts;

        private BloomComponent m_Bloom;
        /// <summary>
        /// When this is false, Draw passes true as the second argument to Bloom.Draw.
        /// </summary>
        private bool m_NoSquashBloomViewport;

        private Texture2D m_ControlsTexture;

        public SceneManager(Game game) : base(game)
        {
        }

        public class BGScrollEventArgs : EventArgs
        {
            private bool m_LargeScroll;
            private Axis m_Axis;
            private float m_Target;

            public BGScrollEventArgs(float target, Axis axis, bool largeScroll)
            {
                m_Target = target;
                m_LargeScroll = largeScroll;
                m_Axis = axis;
            }

            public Axis TargetAxis
            {
                get { return m_Axis; }
            }
            public float Target
            {
                get { return m_Target; }
            }
            public bool LargeScroll
            {
                get { return m_LargeScroll; }
            }
        }
        /// <summary>
        /// Each event in this class keeps its subscribers in a protected field, and its On method
        /// invokes them synchronously only when at least one is attached.
        /// </summary>
        protected EventHandler<BGScrollEventArgs> ScrollGameBackgroundHandler;
        public event EventHandler<BGScrollEventArgs> ScrollGameBackground
        {
            add { ScrollGameBackgroundHandler+= value; }
            remove { ScrollGameBackgroundHandler -= value; }
        }
        public void OnScrollGameBackground(BGScrollEventArgs e)
        {
            if(ScrollGameBackgroundHandler != null)
                ScrollGameBackgroundHandler(this, e);
        }

        protected EventHandler<EventArgs> BackgroundFinishedScrollingHandler;
        public event EventHandler<EventArgs> BackgroundFinishedScrolling
        {
            add { BackgroundFinishedScrollingHandler += value; }
            remove { BackgroundFinishedScrollingHandler -= value; }
        }
        public void OnBackgroundFinishedScrolling(EventArgs e)
        {
            if (BackgroundFinishedScrollingHandler != null)
                BackgroundFinishedScrollingHandler(this, e);
        }

        public class SequenceFinishedEventArgs : EventArgs
        {
            private SequenceKey m_SequenceKey;

            public SequenceFinishedEventArgs(SequenceKey sequenceKey)
            {
                m_SequenceKey = sequenceKey;
            }

            public SequenceKey SequenceKey
            {
                get { return m_SequenceKey; }
            }
        }
        protected EventHandler<SequenceFinishedEventArgs> SequenceFinishedHandler;
        public event EventHandler<SequenceFinishedEventArgs> SequenceFinished
        {
            add { SequenceFinishedHandler += value; }
            remove { SequenceFinishedHandler -= value; }
        }
        public void OnSequenceFinished(SequenceFinishedEventArgs e)
        {
            if (SequenceFinishedHandler != null)
                SequenceFinishedHandler(this, e);
        }

        public class SceneExitedEventArgs : EventArgs
        {
            private Type m_SceneType;

            public SceneExitedEventArgs(Type sceneType)
            {
                m_SceneType = sceneType;
            }

            public Type SceneType
            {
                get { return m_SceneType; }
            }
        }
        protected EventHandler<SceneExitedEventArgs> SceneExitedHandler;
        public event EventHandler<SceneExitedEventArgs> SceneExited
        {
            add { SceneExitedHandler += value; }
            remove { SceneExitedHandler -= value; }
        }
        public void OnSceneExited(SceneExitedEventArgs e)
        {
            if (SceneExitedHandler != null)
                SceneExitedHandler(this, e);
        }

        public class ShopUpgradeEventArgs : EventArgs
        {
            private IBUpgrade m_Upgrade;
            private bool m_Added;

            public ShopUpgradeEventArgs(IBUpgrade upgrade, bool added)
            {
                m_Upgrade = upgrade;
                m_Added = added;
            }

            public IBUpgrade Upgrade
            {
                get { return m_Upgrade; }
            }

            public bool Added
            {
                get { return m_Added; }
            }
        }
        protected EventHandler<ShopUpgradeEventArgs> ShopUpgradeActionHandler;
        public event EventHandler<ShopUpgradeEventArgs> ShopUpgradeAction
        {
            add { ShopUpgradeActionHandler += value; }
            remove { ShopUpgradeActionHandler -= value; }
        }
        public void OnShopUpgradeAction(ShopUpgradeEventArgs e)
        {
            if (ShopUpgradeActionHandler != null)
                ShopUpgradeActionHandler(this, e);
        }

        protected EventHandler<EventArgs> ShopUpgradeTotalChangedHandler;
        public event EventHandler<EventArgs> ShopUpgradeTotalChanged
        {
            add { ShopUpgradeTotalChangedHandler += value; }
            remove { ShopUpgradeTotalChangedHandler -= value; }
        }
        public void OnShopUpgradeTotalChanged(EventArgs e)
        {
            if (ShopUpgradeTotalChangedHandler != null)
                ShopUpgradeTotalChangedHandler(this, e);
        }

        protected EventHandler<EventArgs> ExitMessageBoxConfirmedHandler;
        public event EventHandler<EventArgs> ExitMessageBoxConfirmed
        {
            add { ExitMessageBoxConfirmedHandler += value; }
            remove { ExitMessageBoxConfirmedHandler -= value; }
        }
        public void OnExitMessageBoxConfirmed(EventArgs e)
        {
            if (ExitMessageBoxConfirmedHandler != null)
                ExitMessageBoxConfirmedHandler(this, e);
        }

        protected EventHandler<EventArgs> ExitMessageBoxCancelledHandler;
        public event EventHandler<EventArgs> ExitMessageBoxCancelled
        {
            add { ExitMessageBoxCancelledHandler += value; }
            remove { ExitMessageBoxCancelledHandler -= value; }
        }
        public void OnExitMessageBoxCancelled(EventArgs e)
        {
            if (ExitMessageBoxCancelledHandler != null)
                ExitMessageBoxCancelledHandler(this, e);
        }

        public List<Scene> Scenes
        {
            get { return m_Scenes; }
        }

        public SpriteBatch Batch
        {
            get { return m_Batch; }
        }

        public Dictionary<SceneFont, SpriteFont> Fonts
        {
            get { return m_Fonts; }
        }

        public BloomComponent Bloom
        {
            get { return m_Bloom; }
        }

        public bool NoSquashBloomViewport
        {
            get { return m_NoSquashBloomViewport; }
            set { m_NoSquashBloomViewport = value; }
        }

        public Texture2D ControlsTexture
        {
            get { return m_ControlsTexture; }
        }

        /// <summary>
        /// Bloom resources are unloaded before the game is asked to exit.
        /// </summary>
        public void ExitGame()
        {
            m_Bloom.Unload();
            Game.Exit();
        }

        public override void Initialize()
        {
            base.Initialize();

            m_Batch = new SpriteBatch(GraphicsDevice);
            m_Input = new InputState();

            m_Fonts = new Dictionary<SceneFont, SpriteFont>();
            // Names from FunctionHelper.GetNames for SceneFont are paired with the enum value
            // equal to their index, so the enum's values must run from 0 in name order. Each name
            // loads Fonts/ plus that name through the game's content manager, and Dictionary.Add
            // throws if two indices give the same key.
            List<string> fontNames = IonBall.FunctionHelper.GetNames(typeof(SceneFont));
            for (int i = 0; i < fontNames.Count; i++)
            {
                SceneFont fontType = (SceneFont)Enum.ToObject(typeof(SceneFont), i);
                SpriteFont loadedFont = Game.Content.Load<SpriteFont>("Fonts/" + fontNames[i]);
                // Spacing is adjusted once here on SpriteFont objects that all scenes share
                // through Fonts, so the change applies everywhere those fonts are used. Fonts not
                // listed keep their loaded spacing.
                switch (fontType)
                {
                    case SceneFont.Scene_HeaderFont:
                        loadedFont.Spacing = -12f;
                        break;
                    case SceneFont.Game_HudDigits:
                        loadedFont.Spacing = 2f;
                        break;
                    case SceneFont.Game_HudTVDigits:
                        loadedFont.Spacing = -1f;
                        break;
                    case SceneFont.ShopDigits:
                    case SceneFont.ShopDigitsRed:                      
                        loadedFont.Spacing = -4f;
                        break;
                    case SceneFont.EndSequence:
                        loadedFont.Spacing = -18f;
                        break;
                    case SceneFont.MenuFont_Main:
                        loadedFont.Spacing = -15f;
                        break;
                    case SceneFont.ShopTitle:
                    case SceneFont.ShopDescription:
                        loadedFont.Spacing = -6f;
                        break;
                }
                m_Fonts.Add(fontType, loadedFont);
            }

            m_ControlsTexture = Game.Content.Load<Texture2D>("ControllerButtons");

            m_Bloom = new BloomComponent(this);
            m_Bloom.Initialise();
         
            // From here on, AddScene initialises and loads scenes immediately, and RemoveScene
            // unloads them.
            m_IsInitialised = true;
        }

        /// <summary>
        /// Before Initialize, a scene is only listed, with no Initialise or LoadContent call. List
        /// order is the stacking order: the last scene added is drawn last and updated first.
        /// </summary>
        public void AddScene(Scene scene)
        {
            if (m_IsInitialised)
            {
                scene.Initialise();
                scene.LoadContent();
            }

            m_Scenes.Add(scene);
        }

        /// <summary>
        /// SceneExited is raised before the scene unloads and unhooks its events, so handlers still
        /// see it loaded. Removing it from both lists lets this run during Update without the scene
        /// being updated again in that frame.
        /// </summary>
        public void RemoveScene(Scene scene)
        {
            OnSceneExited(new SceneExitedEventArgs(scene.GetType()));
            if (m_IsInitialised)
            {
                scene.UnloadContent();
                scene.UnhookEvents();
            }

            m_Scenes.Remove(scene);
            m_ScenesToUpdate.Remove(scene);

            scene = null;
        }

        public override void Update(GameTime gameTime)
        {
            // While the game is inactive, no scene updates and no input is read. Draw is not gated
            // by this check.
            if (Game.IsActive == false)
                return;

            m_Input.Update(gameTime.ElapsedGameTime.TotalSeconds);

            // The snapshot lets scenes add or remove scenes while updating without disturbing this
            // loop. A scene added now waits until the next frame.
            m_ScenesToUpdate.Clear();
            foreach (Scene scene in m_Scenes)
            {
                m_ScenesToUpdate.Add(scene);
            }

            bool coveredByOtherScene = false;
            // Scenes are taken from the top down. The first non-popup scene that is Active or
            // still transitioning on covers every scene below it, and only that scene gets
            // HandleInput, and only once it is Active. Popups never receive input here and never
            // cover other scenes. With [Game, Pause] both active and Pause not a popup, Pause gets
            // input and Game is updated with coveredByOtherScene true.
            while (m_ScenesToUpdate.Count > 0)
            {
                Scene scene = m_ScenesToUpdate[m_ScenesToUpdate.Count - 1];
                m_ScenesToUpdate.RemoveAt(m_ScenesToUpdate.Count - 1);
                scene.Update(gameTime, coveredByOtherScene);
                if ((scene.State == SceneState.Active || scene.State == SceneState.TransitionOn) && scene.IsPopup == false && coveredByOtherScene == false)
                {
                    if (scene.State == SceneState.Active)
                    {
                        scene.HandleInput(m_Input);
                    }
                    coveredByOtherScene = true;
                }
            }
        }

        /// <summary>
        /// Scenes draw into the bloom pass in list order, so later scenes appear over earlier ones.
        /// Each scene begins and ends its own sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            m_Bloom.BeginDraw();
            GraphicsDevice.Clear(Color.Black);

            foreach (Scene scene in m_Scenes)
            {
                scene.Draw(gameTime);
            }

            m_Bloom.Draw((float)gameTime.ElapsedGameTime.TotalSeconds, !NoSquashBloomViewport);
        }
    }
}

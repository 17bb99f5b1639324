using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// Exits every scene and waits until it is the only scene left. It then adds the scenes to load
    /// from Update. When loading is slow, a worker thread keeps redrawing the animation, progress
    /// and tip while those scenes are added.
    /// </summary>
    public class LoadingScene : Scene
    {
        #region Constants & Fields

        private const double TipTime = 5.0;

        private bool loadingIsSlow;
        private bool otherScreensAreGone;

        // background work
        private Scene[] scenesToLoad;
        private Thread backgroundThread;
        private EventWaitHandle backgroundThreadExit;
        private GraphicsDevice graphicsDevice;
        private GameTime loadStartTime;

        // animation resources
        private CogsSprite cogSprite;
        private Texture2D progress;
        private Vector2 progressPos;

        // Render target
        private RenderTarget2D m_RenderTarget;

        // Progress
        private int m_ProgressTotal;

        // tip timer
        private double m_TipTimer;
        private string m_Tip;

        #endregion // Constants & Fields

        #region Construction

        /// <summary>
        /// Private, so instances come only from Load. A scene with ProgressTotal 3 and one with 2
        /// give a row of five progress blocks.
        /// </summary>
        private LoadingScene(SceneManager sceneManager, bool loadingIsSlow, Scene[] scenesToLoad)
            : base(sceneManager, 0.5, 0.0, SceneTransitionStyle.ItemFade)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.scenesToLoad = scenesToLoad;

            // get progress total
            m_ProgressTotal = 0;
            for (int i = 0; i < scenesToLoad.Length; i++)
            {
                m_ProgressTotal += scenesToLoad[i].ProgressTotal;
            }

            // loading
            if (loadingIsSlow)
            {
                graphicsDevice = sceneManager.GraphicsDevice;
                backgroundThread = new Thread(BackgroundWorkerThread);
                // A manual-reset event stays signalled once set, so every later WaitOne in the
                // worker returns true and its loop ends.
                backgroundThreadExit = new ManualResetEvent(false);
            }
            DrawOrder = Global.SceneOrder_LoadingScene;
        }

        #endregion // Construction

        #region Scene Methods

        /// <summary>
        /// Unhook events
        /// </summary>
        public override void UnhookEvents()
        {
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="sceneManager">Scene manager.</param>
        /// <param name="loadingIsSlow">Loading is slow.</param>
        /// <param name="scenesToLoad">Scenes to load.</param>
        public static void Load(SceneManager sceneManager, bool loadingIsSlow, params Scene[] scenesToLoad)
        {
            // signal loading screen start
            Global.Loading = true;

            // exit all scenes
            for (int i = sceneManager.Scenes.Count - 1; i >= 0; i--)
            {
                // Iterates backwards because ExitScene removes a scene at once when its off time
                // is zero, and that would shift later indices.
                sceneManager.Scenes[i].ExitScene();
            }

            // create and add loading scene
            LoadingScene loadingScene = new LoadingScene(sceneManager, loadingIsSlow, scenesToLoad);
            sceneManager.AddScene(loadingScene);
        }

        /// <summary>
        /// Initialise
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // only create rendertarget if load heavy
            if (loadingIsSlow)
            {
                m_RenderTarget = new RenderTarget2D(graphicsDevice, Global.Resolution.X, Global.Resolution.Y, false, SurfaceFormat.Color, DepthFormat.None);

                Vector2 loadingPosition = new Vector2(Global.Resolution.X / 2, Global.Resolution.Y / 2 + 110);

                cogSprite = new CogsSprite(this, loadingPosition, Manager.Fonts[SceneFont.MenuItem_HeaderFont],
                       "Loading...", new Vector2(loadingPosition.X, loadingPosition.Y + 120), -10);

                // Load progress
                progress = Content.Load<Texture2D>("Progress");
                // Centres the row of blocks horizontally. A width of 1280 with ten 20-pixel blocks
                // gives (1280 - 200) / 2 = 540.
                progressPos = new Vector2
                    ((Global.Resolution.X - (progress.Width * m_ProgressTotal)) / 2,
                    loadingPosition.Y + 150);
            }
        }

        /// <summary>
        /// Unload
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();

            if (m_RenderTarget != null)
            {
                m_RenderTarget.Dispose();
            }
        }

        /// <summary>
        /// Update state.
        /// </summary>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // if all screens are gone
            if (otherScreensAreGone)
            {
                // if it has a heavy load element
                if (loadingIsSlow)
                {
                    // add the loading animation on top
                    AddSceneItem(cogSprite, Global.SceneItemOrder_LoadingAnim);
                    // the first frame of the animation, with its tip, drawn here: only this thread may draw
                    DrawLoadAnimation(gameTime);

                    if (backgroundThread != null)
                    {
                        // Start new thread
                        loadStartTime = gameTime;
                        // loadStartTime is assigned just before the start, because GetGameTime on
                        // the worker adds elapsed time onto it.
                        backgroundThread.Start();
                    }
                }

                // load other artefacts
                foreach (Scene scene in scenesToLoad)
                {
                    if (scene != null)
                        Manager.AddScene(scene);
                }

                // Force loading to happen by ending worker thread....
                if (backgroundThread != null)
                {
                    // Setting the event ends the worker loop. Join then waits for its last draw to
                    // finish before the scene removes itself.
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                }

                // signal loading scene end
                Global.Loading = false;
                Manager.RemoveScene(this);

                // Stops the time spent loading from appearing as one huge elapsed interval in the
                // next game update.
                Manager.Game.ResetElapsedTime();

                // and force a garbage collect
                GC.Collect();
            }
        }

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // check if there is no active scene left
            if (State == SceneState.Active && Manager.Scenes.Count == 1)
            {
                // Set only once this scene is Active and every other scene has finished leaving
                // the manager. The next Update then does the actual load.
                otherScreensAreGone = true;
            }
        }

        /// <summary>
        /// Worker thread
        /// </summary>
        void BackgroundWorkerThread()
        {
            long lastTime = Stopwatch.GetTimestamp();

            // WaitOne returns false on timeout, so the animation is redrawn about every 33 ms
            // until the exit event is set.
            while (!backgroundThreadExit.WaitOne(33, false))
            {
                GameTime gameTime = GetGameTime(ref lastTime);

                DrawLoadAnimation(gameTime);
            }
        }

        /// <summary>
        /// Gets a fake GameTime that will be used to drive the animation.
        /// </summary>
        GameTime GetGameTime(ref long lastTime)
        {
            // Get current time.
            long currentTime = Stopwatch.GetTimestamp();

            // How much time has passed since GetGameTime was last called?
            long elapsedTicks = currentTime - lastTime;
            lastTime = currentTime;

            TimeSpan elapsedRealTime, elapsedGameTime;

            // Convert elapsed time from high-res StopWatch ticks, to the
            // 10,000,000 ticks per second used by the regular TimeSpan type.
            elapsedRealTime = elapsedGameTime = TimeSpan.FromTicks(elapsedTicks * TimeSpan.TicksPerSecond / Stopwatch.Frequency);

            // Make up a fake TotalTime value, by adding the elapsed
            // time to however much time had passed when the loading
            // screen first started. This isn't completely accurate, because
            // some other thread might have called GetGameTime before us
            // and thus already updated the lastTime field, but that will
            // only result in a tiny discrepancy in the TotalGameTime value,
            // so it doesn't really matter.
            loadStartTime = new GameTime(loadStartTime.TotalGameTime + elapsedGameTime, elapsedGameTime);
            // The stored value is replaced each call, so the total time keeps accumulating across
            // calls.
            return loadStartTime;
        }

        /// <summary>
        /// Animate the load!
        /// </summary>
        void DrawLoadAnimation(GameTime gameTime)
        {
            // Once the catch below clears the device, every later call returns here and drawing
            // stops for good.
            if (graphicsDevice == null || graphicsDevice.IsDisposed)
                return;

            try
            {
                // draw loading screen items..
                graphicsDevice.Clear(Color.Black);
                Draw(gameTime);

                // get progress
                int progressCount, progressVal;
                if (m_ProgressTotal > 0)
                {
                    progressVal = 0;
                    for (int i = 0; i < scenesToLoad.Length; i++)
                    {
                        progressVal += scenesToLoad[i].ProgressValue;
                    }

                    Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    // All slots are drawn at 35% brightness first; the completed count is then
                    // drawn over them at full brightness. Alpha follows transitionPosition.
                    for (progressCount = 0; progressCount < m_ProgressTotal; progressCount++)
                    {
                        Batch.Draw(progress, progressPos + new Vector2(progressCount * progress.Width, 0),
                            new Color(transitionPosition * 0.35f, transitionPosition * 0.35f, transitionPosition * 0.35f, transitionPosition));
                    }
                    for (progressCount = 0; progressCount < progressVal; progressCount++)
                    {
                        Batch.Draw(progress, progressPos + new Vector2(progressCount * progress.Width, 0),
                            new Color(transitionPosition, transitionPosition, transitionPosition, transitionPosition));
                    }

                    Batch.End();
                }

                Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                SpriteFont tipsFont = Manager.Fonts[SceneFont.MenuFont_Main];

                // get paragraph width
                float width = Global.Resolution.X * 0.7f;

                // tip getter
                if (m_TipTimer <= 0)
                {
                    // m_TipTimer starts at zero, so the first frame fetches a tip. After that a
                    // new tip comes every TipTime seconds.
                    m_Tip = Tips.GetNextTip(tipsFont, width);
                    m_TipTimer = TipTime;
                }
                else
                {
                    m_TipTimer -= gameTime.ElapsedGameTime.TotalSeconds;
                }

                // Left edge of a paragraph 70% of the screen wide, centred, plus 40. At width 1280
                // that is 40 + (1280 - 896) / 2 = 232.
                float x = 40 + ((Global.Resolution.X - width) / 2);
                float y = 90;
                    
                Batch.DrawString(tipsFont,
                        m_Tip,
                        new Vector2(x, y), Color.White);

                Batch.End();

                // Presents directly, because these frames are drawn outside the game's normal draw
                // cycle.
                graphicsDevice.Present();
            }
            catch
            {
                // Any failure while drawing clears the device, which stops all later animation
                // frames.
                graphicsDevice = null;
            }
        }

        #endregion // Scene Methods
    }
}

using System;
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
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class IonBall360 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        GamerServicesComponent gamerServices;

        public IonBall360()
        {
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Runs when the selector closes. Any failure is swallowed, so Container and GameData can
        /// stay null.
        /// </summary>
        private void StorageResult(IAsyncResult result)
        {
            try
            {
                Global.Storage = Guide.EndShowStorageDeviceSelector(result);

                // A cancelled selector returns null.
                if (Global.Storage != null && Global.Storage.IsConnected)
                {
                    Global.Container = Global.Storage.OpenContainer("IonBall");
                    Global.GameData = SystemData.FromFile();
                }
            }
            catch { }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = Global.Resolution.X;
            graphics.PreferredBackBufferHeight = Global.Resolution.Y;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferMultiSampling = true;

            // Attached before ApplyChanges so the first device already gets these settings.
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            graphics.ApplyChanges();

            // Updates get the real elapsed seconds rather than a fixed step.
            IsFixedTimeStep = false;


            Deactivated += IonBall360_Deactivated;


            // This synthetic 16 ms step runs gamer services once before the first frame, so the
            // Guide can be used below.
            GameTime gameTime = new GameTime(TimeSpan.FromSeconds(0.016), TimeSpan.FromSeconds(0.016));

            // The component is not added to Components, so Update must pump it every frame itself.
            gamerServices = new GamerServicesComponent(this);
            gamerServices.Initialize();
            gamerServices.Update(gameTime);

            SceneManager manager = new SceneManager(this);
            AudioManager.Initialise(Content);
            manager.Initialize();
            Components.Add(manager);

            Global.GettingActiveController = true;
            try
            {

                // Guide calls are skipped while the Guide is visible. Any exception is ignored,
                // leaving the game to run without storage.
                if (Global.Container == null && !Guide.IsVisible)
                {
                    Guide.BeginShowStorageDeviceSelector(StorageResult, this);
                }
            }
            catch { }

            LoadingScene.Load(manager,
                false,
                new TelvaRiaScene(manager)
                );

            base.Initialize();
        }

        private void IonBall360_Deactivated(Object sender, EventArgs e)
        {
            // GameData is null when no storage device was opened, so nothing is saved.
            if (Global.GameData != null)
            {
                Global.GameData.SaveToFile();
            }
        }

        private void graphics_PreparingDeviceSettings(Object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Keeps render target contents after the target is switched, instead of letting the
            // device discard them.
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Called when your game is unloaded (either closed or swapped to another game).
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            gamerServices.Update(gameTime);

            AudioManager.Update(gameTime.ElapsedGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);


            base.Draw(gameTime);
        }
    }
}

/*
 * Process-wide settings and shared state for the game's scenes: screen resolution, player options,
 * the controlling player and signed-in gamer, save-game storage handles, a loading flag, and fixed
 * layering and capacity constants. Readonly and const members are fixed. The other static fields
 * are mutable, so any scene can read or change them at runtime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace IonBall
{
    public static class Global
    {
        /// <summary>
        /// Screen size in pixels; scenes centre their layouts on Resolution.X / 2 and clamp scissor
        /// rectangles to it.
        /// </summary>
        public static readonly IntVector2 Resolution = new IntVector2(1280, 720);
        public static readonly float ResFactor = 1.0f;

        public static readonly Vector2 MenuWheelProjection = new Vector2(50.0f, 140.0f);

        /// <summary>
        /// Mutable game options, starting at Normal difficulty, hints on and auto-assist off.
        /// </summary>
        public static Engine.Difficulty GameDifficulty = Engine.Difficulty.Normal;
        public static bool ControllerHintsOn = true;
        public static Engine.AutoAssistLevel GameAssistLevel = Engine.AutoAssistLevel.Off;

        internal const string StorageFile = "IonBallData";

        public const float ViewportLeft = 40.0f;

        internal static PlayerIndex ControllingPlayer;

        // Detecting controllers
        internal static bool GettingActiveController = false;
        internal static SignedInGamer SignedGamer = null;

        // Save game support
        internal static SystemData GameData;
        internal static StorageContainer Container = null;
        internal static StorageDevice Storage = null;
        internal static bool Continuing = false;

        internal const float TargetFPS = 30.0f;

        // Some other constants
        public const float SceneOrder_LoadingScene = 1.0f;
        public const float SceneItemOrder_LoadingAnim = 0.9f;
        public const float SceneItemOrder_GameText = 0.9f;
        public const float SceneItemOrder_BG = 0.1f;
        public const float SceneItemOrder_MG = 0.2f;
        public const float SceneItemOrder_FG = 0.3f;

        public const int MaxScenes = 5;
        public const int MaxSceneItems = 200;
        public const float PlatformTouchArea = 0.65f;

        // Are we loading?
        internal static bool Loading;
    }
}

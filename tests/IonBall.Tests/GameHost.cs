using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IonBall.Tests
{
    /// <summary>
    /// The real game in its window, stepped frame by frame on the test thread with a fixed time step,
    /// and a virtual pad that SDL hands to MonoGame as a game controller (the only input the game reads).
    /// </summary>
    public class GameHost : IonBall360
    {
        /// <summary>
        /// One game and window for the whole test process. The assembly attribute keeps tests from
        /// running in parallel on it.
        /// </summary>
        private static GameHost m_Game;

        private TimeSpan m_Total;
        private MethodInfo m_PumpEvents;
        private object m_Platform;
        private IntPtr m_Pad;

        public static GameHost Game
        {
            get
            {
                if (m_Game == null)
                {
                    // Saved data goes to a directory of this process's own, removed first if a
                    // previous process with the same id left one.
                    string storage = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IonBallTests" + Environment.ProcessId);
                    if (System.IO.Directory.Exists(storage))
                    {
                        System.IO.Directory.Delete(storage, true);
                    }
                    Environment.SetEnvironmentVariable("IONBALL_STORAGE", storage);
                    m_Game = new GameHost();
                    m_Game.Start();
                }
                return m_Game;
            }
        }

        /// <summary>
        /// Removes the running game's scenes, so that none of them listens to the engine's static events
        /// while a test drives an engine of its own.
        /// </summary>
        public static void Leave()
        {
            if (m_Game != null)
            {
                foreach (Scene scene in m_Game.Manager.Scenes.ToArray())
                {
                    m_Game.Manager.RemoveScene(scene);
                }
            }
        }

        public SceneManager Manager
        {
            get { return Components.OfType<SceneManager>().First(); }
        }

        public T Scene<T>() where T : Scene
        {
            return Manager.Scenes.OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// A private field of one of the game's objects.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private void Start()
        {
            // The first frame creates the platform. Its private SdlRunLoop is then called by Step
            // to pump SDL events, since the test drives Update and Draw itself instead of Run.
            RunOneFrame();
            m_Platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            m_PumpEvents = m_Platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);

            VirtualJoystickDesc desc = new VirtualJoystickDesc();
            desc.Version = 1;
            desc.Type = 1;
            // Six axes and 15 buttons match Axis and PadButtons. Each mask sets one bit per axis
            // or button: (1 << 15) - 1 gives bits 0 to 14.
            desc.Axes = 6;
            desc.Buttons = 15;
            desc.ButtonMask = (1u << 15) - 1;
            desc.AxisMask = (1u << 6) - 1;
            // Attaching returns a device index. Opening it gives the handle that Hold and Axis
            // write to.
            m_Pad = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
            // One frame so that SDL's events for the new pad are pumped before any test uses it.
            Step();
        }

        /// <summary>
        /// One frame: SDL's events, then Update and Draw, as the game loop does
        /// (drawing is slow on a software renderer: runs of frames draw every tenth).
        /// </summary>
        public void Step(bool draw = true)
        {
            // Pumping comes first, so that button and axis changes made since the last frame reach
            // this Update.
            m_PumpEvents.Invoke(m_Platform, null);
            // Every frame advances by exactly 1 / TargetFPS, whatever the wall time, so runs
            // repeat the same way.
            TimeSpan elapsed = TimeSpan.FromSeconds(1.0 / Global.TargetFPS);
            m_Total += elapsed;
            GameTime gameTime = new GameTime(m_Total, elapsed);
            // as the game loop does: sounds that have finished playing give back their sources
            FrameworkDispatcher.Update();
            Update(gameTime);
            if (draw && BeginDraw())
            {
                Draw(gameTime);
                EndDraw();
            }
        }

        public void Run(double seconds)
        {
            // A TargetFPS of 60 and 0.5 s give 30 frames, of which the 1st, 11th and 21st are
            // drawn.
            for (int i = 0; i < seconds * Global.TargetFPS; i++)
            {
                Step(i % 10 == 0);
            }
        }

        /// <summary>
        /// Steps until the condition holds; false if it did not within the time.
        /// </summary>
        public bool RunUntil(Func<bool> condition, double seconds)
        {
            // The condition is checked before each frame and once after the last, so one that
            // already holds costs no frame.
            for (int i = 0; i < seconds * Global.TargetFPS; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step(i % 10 == 0);
            }
            return condition();
        }

        public void Hold(Buttons button, bool down)
        {
            // The position in PadButtons is SDL's button number. A button missing from it gives
            // -1.
            int index = Array.IndexOf(PadButtons, button);
            SDL_JoystickSetVirtualButton(m_Pad, index, (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Presses and releases a button over two frames.
        /// </summary>
        public void Press(Buttons button)
        {
            // The state stays set until changed. A frame for each half lets the game see both the
            // press and the release.
            Hold(button, true);
            Step();
            Hold(button, false);
            Step();
        }

        /// <summary>
        /// Sets an axis: 0 left stick X, 1 left stick Y (down is positive), 4 left trigger, 5 right trigger; value -1..1.
        /// </summary>
        public void Axis(int axis, float value)
        {
            // -1..1 maps to -32767..32767. The cast does not clamp, so values must stay in range.
            SDL_JoystickSetVirtualAxis(m_Pad, axis, (short)(value * 32767));
        }

        // SDL_GameControllerButton order
        private static readonly Buttons[] PadButtons = new Buttons[]
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        /// <summary>
        /// The fields and their order must match SDL's C struct exactly, because it is passed by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort Version, Type, Axes, Buttons, Hats, VendorId, ProductId, Padding;
            public uint ButtonMask, AxisMask;
            public IntPtr Name, UserData, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        private const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)]
        private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);

        [DllImport(Sdl)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Sdl)]
        private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
    }
}

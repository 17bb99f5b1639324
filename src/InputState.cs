/*
 * Turns the controlling player's gamepad into per-frame input. Each Update call moves the current
 * snapshot to the previous one, reads a new one, and sets the Pressed flags only for buttons,
 * D-pad directions or stick moves that crossed from released to pressed between the two. The Held
 * properties read the current snapshot directly, so they stay true for as long as the input lasts.
 * Update should run once per frame, before any reads. A second call in the same frame compares two
 * almost identical snapshots and clears presses the first call found.
 */
#region Using
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;
#endregion

namespace IonBall
{
	public class InputState
	{
		/// <summary>
		/// Edge flags: each one is true only for the single Update in which its input went from
		/// released to pressed.
		/// </summary>
		bool m_APressed,
			m_XPressed,
			m_YPressed,
			m_BPressed,
			m_StartPressed,
			m_BackPressed;
		float m_MoveVelocity;

		bool m_DownPressed,
			m_UpPressed,
			m_LeftPressed,
			m_RightPressed,
			m_LeftBumperPressed,
			m_RightBumperPressed;

		/// <summary>
		/// Both snapshots are needed for edge detection. Before the first Update, both hold default
		/// values.
		/// </summary>
		GamePadState m_GamePadState, m_LastGamePadState;

		public bool APressed { get { return m_APressed; } }
		public bool XPressed { get { return m_XPressed; } }
		public bool YPressed { get { return m_YPressed; } }
		public bool BPressed { get { return m_BPressed; } }
		public bool StartPressed { get { return m_StartPressed; } }
		public bool BackPressed { get { return m_BackPressed; } }
		public float MoveVelocity { get { return m_MoveVelocity; } }

		public bool DownPressed { get { return m_DownPressed; } }
		public bool UpPressed { get { return m_UpPressed; } }
		public bool LeftPressed { get { return m_LeftPressed; } }
		public bool RightPressed { get { return m_RightPressed; } }
		public bool LeftBumperPressed { get { return m_LeftBumperPressed; } }
		public bool RightBumperPressed { get { return m_RightBumperPressed; } }

		/// <summary>
		/// Raw trigger values, from 0 when released to 1 when fully pulled.
		/// </summary>
		public float LeftTriggerPressure { get { return m_GamePadState.Triggers.Left; } }
		public float RightTriggerPressure { get { return m_GamePadState.Triggers.Right; } }

		// All held buttons
		public bool XHeld { get { return m_GamePadState.Buttons.X == ButtonState.Pressed; } }
		public bool BHeld { get { return m_GamePadState.Buttons.B == ButtonState.Pressed; } }
		public bool AHeld { get { return m_GamePadState.Buttons.A == ButtonState.Pressed; } }
		public bool YHeld { get { return m_GamePadState.Buttons.Y == ButtonState.Pressed; } }
		public bool LeftHeld { get { return m_GamePadState.DPad.Left == ButtonState.Pressed; } }
		public bool RightHeld { get { return m_GamePadState.DPad.Right == ButtonState.Pressed; } }
		public bool UpHeld { get { return m_GamePadState.DPad.Up == ButtonState.Pressed; } }
		public bool DownHeld { get { return m_GamePadState.DPad.Down == ButtonState.Pressed; } }
		public bool LeftBumperHeld { get { return m_GamePadState.Buttons.LeftShoulder == ButtonState.Pressed; } }
		public bool RightBumperHeld { get { return m_GamePadState.Buttons.RightShoulder == ButtonState.Pressed; } }
		/// <summary>
		/// Triggers count as held only above 0.1, so a slightly resting finger does not register.
		/// </summary>
		public bool LeftTriggerHeld { get { return m_GamePadState.Triggers.Left > 0.1f; } }
		public bool RightTriggerHeld { get { return m_GamePadState.Triggers.Right > 0.1f; } }

		public void Update(double elapsed)
		{
			// This shift must come before the new read, otherwise both snapshots would be the same
			// and no press could be detected.
			m_LastGamePadState = m_GamePadState;
			m_GamePadState = GamePad.GetState(Global.ControllingPlayer);

			// All flags are reset first, so a press reported last frame does not persist.
			m_APressed = m_BPressed = m_YPressed = m_XPressed = m_StartPressed = m_BackPressed = false;
			m_DownPressed = m_UpPressed = m_LeftPressed = m_RightPressed = m_LeftBumperPressed = m_RightBumperPressed = false;

			// Process the 'Accept' button on press
			if (m_GamePadState.Buttons.A == ButtonState.Pressed && m_LastGamePadState.Buttons.A == ButtonState.Released)
				m_APressed = true;

			// Process the 'Back' button on press
			if (m_GamePadState.Buttons.B == ButtonState.Pressed && m_LastGamePadState.Buttons.B == ButtonState.Released)
				m_BPressed = true;

			if (m_GamePadState.Buttons.X == ButtonState.Pressed && m_LastGamePadState.Buttons.X == ButtonState.Released)
				m_XPressed = true;

			if (m_GamePadState.Buttons.Y == ButtonState.Pressed && m_LastGamePadState.Buttons.Y == ButtonState.Released)
				m_YPressed = true;

			if (m_GamePadState.Buttons.Start == ButtonState.Pressed && m_LastGamePadState.Buttons.Start == ButtonState.Released)
				m_StartPressed = true;

			if (m_GamePadState.Buttons.Back == ButtonState.Pressed && m_LastGamePadState.Buttons.Back == ButtonState.Released)
				m_BackPressed = true;

			// Because && binds tighter than ||, each line is one self-contained test. A stick
			// counts as a press only if it is now beyond 0.075 and was below 0.050 last frame.
			// Moving 0.04 → 0.08 fires; 0.06 → 0.08 does not. A slow push of 0.04 → 0.06 → 0.08
			// never fires, and the stick must drop back below 0.050 before it can fire again.
			if (m_GamePadState.DPad.Up == ButtonState.Pressed && m_LastGamePadState.DPad.Up == ButtonState.Released ||
				m_GamePadState.ThumbSticks.Left.Y > 0.075f && m_LastGamePadState.ThumbSticks.Left.Y < 0.050f ||
				m_GamePadState.ThumbSticks.Right.Y > 0.075f && m_LastGamePadState.ThumbSticks.Right.Y < 0.050f)
				m_UpPressed = true;

			if (m_GamePadState.DPad.Down == ButtonState.Pressed && m_LastGamePadState.DPad.Down == ButtonState.Released ||
				m_GamePadState.ThumbSticks.Left.Y < -0.075f && m_LastGamePadState.ThumbSticks.Left.Y > -0.050f ||
				m_GamePadState.ThumbSticks.Right.Y < -0.075f && m_LastGamePadState.ThumbSticks.Right.Y > -0.050f)
				m_DownPressed = true;

			if (m_GamePadState.DPad.Left == ButtonState.Pressed && m_LastGamePadState.DPad.Left == ButtonState.Released ||
				m_GamePadState.ThumbSticks.Left.X < -0.075f && m_LastGamePadState.ThumbSticks.Left.X > -0.050f ||
				m_GamePadState.ThumbSticks.Right.X < -0.075f && m_LastGamePadState.ThumbSticks.Right.X > -0.050f)
				m_LeftPressed = true;

			if (m_GamePadState.DPad.Right == ButtonState.Pressed && m_LastGamePadState.DPad.Right == ButtonState.Released ||
				m_GamePadState.ThumbSticks.Left.X > 0.075f && m_LastGamePadState.ThumbSticks.Left.X < 0.050f ||
				m_GamePadState.ThumbSticks.Right.X > 0.075f && m_LastGamePadState.ThumbSticks.Right.X < 0.050f)
				m_RightPressed = true;

			if (m_GamePadState.Buttons.LeftShoulder == ButtonState.Pressed && m_LastGamePadState.Buttons.LeftShoulder == ButtonState.Released)
				m_LeftBumperPressed = true;

			if (m_GamePadState.Buttons.RightShoulder == ButtonState.Pressed && m_LastGamePadState.Buttons.RightShoulder == ButtonState.Released)
				m_RightBumperPressed = true;

			// Unfiltered left-stick X, from −1 to 1, with no dead zone applied.
			m_MoveVelocity = m_GamePadState.ThumbSticks.Left.X;
		}
	}
}

using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// The platform the player moves along the bottom of the play area.
	/// </summary>
	public class IBPlatform : IBObject
	{
		/// <summary>
		/// Seconds a shield hit shows.
		/// </summary>
		public const double HitTime = 0.5;

		private double m_HitTimer;
		private Mutator m_CurrentMutator;
		private int m_Shields;
		private bool m_Frozen;
		private float m_MoveRate;

		/// <summary>
		/// Creates the platform.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBPlatform(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>
		/// Gets or sets the mutator running on the platform.
		/// </summary>
		public Mutator CurrentMutator
		{
			get { return m_CurrentMutator; }
			set { m_CurrentMutator = value; }
		}

		/// <summary>
		/// Gets or sets the number of shields against projectiles.
		/// </summary>
		public int Shields
		{
			get { return m_Shields; }
			set { m_Shields = value; }
		}

		/// <summary>
		/// Gets or sets whether the platform is webbed and cannot move.
		/// </summary>
		public bool Frozen
		{
			get { return m_Frozen; }
			set { m_Frozen = value; }
		}

		/// <summary>
		/// Gets or sets the rate the platform moves at this frame, in pixels per frame.
		/// </summary>
		public float MoveRate
		{
			get { return m_MoveRate; }
			set { m_MoveRate = value; }
		}

		/// <summary>
		/// Gets the position across the play area, 0 at the left and 1 at the right.
		/// </summary>
		public float NormalPosition
		{
			get
			{
				float half = Info.CellWidth / 2.0f;
				// With CellWidth 100, half is 50, so X 150 gives 0 and X 926 gives (926 - 150) /
				// 776 = 1.
				return MathHelper.Clamp((Position.X - IBGlobal.PlayArea.Left - half) / (IBGlobal.PlayArea.Width - Info.CellWidth), 0.0f, 1.0f);
			}
		}

		/// <summary>
		/// Gets whether a shield was just hit.
		/// </summary>
		public bool IsHit
		{
			get { return m_HitTimer > 0.0; }
		}

		/// <summary>
		/// Gets how far the shield hit has faded, 0 to 1.
		/// </summary>
		public float UnitHitTime
		{
			get { return 1.0f - (float)(m_HitTimer / HitTime); }
		}

		/// <summary>
		/// Shows a shield hit.
		/// </summary>
		public void Hit()
		{
			// A new hit restarts the fade rather than adding to it.
			m_HitTimer = HitTime;
		}

		/// <summary>
		/// Moves the platform by its rate within the play area.
		/// </summary>
		/// <param name="elapsed">Seconds since the last frame</param>
		public override void Update(double elapsed)
		{
			if (m_HitTimer > 0.0)
			{
				// May end slightly below zero; IsHit only checks for above zero.
				m_HitTimer -= elapsed;
			}

			// MoveRate is pixels per frame, so times 60 gives pixels per second; a rate of 5 is
			// 300 pixels per second.
			Velocity = Frozen ? Vector2.Zero : new Vector2(MoveRate * 60.0f, 0.0f);
			// Cleared every frame, so the platform stops unless the rate is set again before the
			// next Update.
			MoveRate = 0.0f;
			base.Update(elapsed);

			float half = Info.CellWidth / 2.0f;
			// Clamped after moving, so X stays half a frame inside each side; with CellWidth 100
			// it stays within 150 to 926.
			Position = new Vector2(MathHelper.Clamp(Position.X, IBGlobal.PlayArea.Left + half, IBGlobal.PlayArea.Right - half), Position.Y);
		}
	}
}

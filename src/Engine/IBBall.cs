using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// A ball.
	/// </summary>
	public class IBBall : IBObject
	{
		private BallState m_State;
		/// <summary>
		/// Held balls are placed on the platform each frame instead of moving.
		/// </summary>
		private bool m_Held;
		private Vector2 m_Direction;
		private bool m_FromPlatform;
		/// <summary>
		/// The engine sets this on every collision step, so a boss contact scores only on the step
		/// it begins.
		/// </summary>
		private bool m_TouchingBoss;

		/// <summary>
		/// Creates a ball.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBBall(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>
		/// Gets or sets the state of the ball.
		/// </summary>
		public BallState State
		{
			get { return m_State; }
			set { m_State = value; }
		}

		/// <summary>
		/// Gets or sets whether the ball is held on the platform.
		/// </summary>
		public bool Held
		{
			get { return m_Held; }
			set { m_Held = value; }
		}

		/// <summary>
		/// Gets or sets the direction of travel (unit length).
		/// </summary>
		public Vector2 Direction
		{
			get { return m_Direction; }
			set { m_Direction = value; }
		}

		/// <summary>
		/// Gets or sets whether the ball came from the platform without touching a wall.
		/// </summary>
		public bool FromPlatform
		{
			get { return m_FromPlatform; }
			set { m_FromPlatform = value; }
		}

		/// <summary>
		/// Gets or sets whether the ball touches a part of the boss.
		/// </summary>
		public bool TouchingBoss
		{
			get { return m_TouchingBoss; }
			set { m_TouchingBoss = value; }
		}

		/// <summary>
		/// Gets the radius of the ball.
		/// </summary>
		public float Radius
		{
			// The first collision circle gives the radius; without circles, half the cell width
			// does, e.g. a 16-pixel cell gives 8.
			get { return Info.Circles.Count > 0 ? Info.Circles[0].Radius : Info.CellWidth / 2.0f; }
		}
	}
}

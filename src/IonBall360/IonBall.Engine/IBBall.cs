using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// A ball.
	/// </summary>
	public class IBBall : IBObject
	{
		/// <summary>
		/// Creates a ball.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBBall(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>Gets or sets the state of the ball.</summary>
		public BallState State { get; set; }

		/// <summary>Gets or sets whether the ball is held on the platform.</summary>
		public bool Held { get; set; }

		/// <summary>Gets or sets the direction of travel (unit length).</summary>
		public Vector2 Direction { get; set; }

		/// <summary>Gets or sets whether the ball came from the platform without touching a wall.</summary>
		public bool FromPlatform { get; set; }

		/// <summary>Gets or sets whether the ball touches a part of the boss.</summary>
		public bool TouchingBoss { get; set; }

		/// <summary>Gets the radius of the ball.</summary>
		public float Radius
		{
			get { return Info.Circles.Count > 0 ? Info.Circles[0].Radius : Info.CellWidth / 2.0f; }
		}
	}
}

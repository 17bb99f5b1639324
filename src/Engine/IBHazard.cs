using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// A mechanoid roaming the play area until a ball destroys it.
	/// </summary>
	public class IBHazard : IBObject
	{
		/// <summary>
		/// Creates a mechanoid.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBHazard(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>
		/// Moves the mechanoid, turning back at the edges of its area.
		/// </summary>
		/// <param name="elapsed">Seconds since the last frame</param>
		/// <param name="area">Area the mechanoid roams</param>
		public void Update(double elapsed, Rectangle area)
		{
			base.Update(elapsed);

			// Vector2 is a struct, so a copy is changed and then written back in one assignment.
			Vector2 velocity = Velocity;
			// Reverses only while outside an edge and still heading outward, so a mechanoid that
			// has crossed an edge is not flipped again each frame on its way back.
			if (((Position.X < area.Left) && (velocity.X < 0.0f)) || ((Position.X > area.Right) && (velocity.X > 0.0f)))
			{
				velocity.X = -velocity.X;
			}
			if (((Position.Y < area.Top) && (velocity.Y < 0.0f)) || ((Position.Y > area.Bottom) && (velocity.Y > 0.0f)))
			{
				velocity.Y = -velocity.Y;
			}
			Velocity = velocity;
		}
	}
}

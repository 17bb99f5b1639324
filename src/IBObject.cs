using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IonBall.Engine;

namespace IonBall
{
	/// <summary>
	/// Base of the objects of the game engine.
	/// </summary>
	public class IBObject
	{
		#region Fields
		private IBObjectInfo m_Info;
		private double m_AnimTime;
		private Vector2 m_Position;
		private Vector2 m_LastPosition;
		private Vector2 m_Velocity;
		private bool m_Active;
		private bool m_Enabled;
		private bool m_HasUpdated;
		private int m_AnimFrame;
		private float m_Rotation;
		private float m_Scale;
		private float m_DrawOrder;
		private float m_Alpha;
		private Color m_ComponentColor;
		#endregion

		#region Initialisation
		/// <summary>
		/// Creates an object drawn with the texture key of the info.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBObject(IBObjectInfo info)
		{
			// Active is left false, so a new object is drawn but takes no part in the game until
			// it is activated.
			m_Scale = 1.0f;
			m_DrawOrder = 0.0f;
			m_Alpha = 1.0f;
			m_ComponentColor = Color.White;
			m_Enabled = true;
			// Runs last because it also resets the animation time and frame.
			SetInfo(info);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the position of the handle.
		/// </summary>
		public Vector2 Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		/// <summary>
		/// Gets or sets the position before the last update.
		/// </summary>
		public Vector2 LastPosition
		{
			get { return m_LastPosition; }
			set { m_LastPosition = value; }
		}

		/// <summary>
		/// Gets or sets the velocity in pixels per second.
		/// </summary>
		public Vector2 Velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		/// <summary>
		/// Gets or sets whether the object takes part in the game.
		/// </summary>
		public bool Active
		{
			get { return m_Active; }
			set { m_Active = value; }
		}

		/// <summary>
		/// Gets or sets whether the object is drawn.
		/// </summary>
		public bool Enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		/// <summary>
		/// Gets whether the engine updated the object in the last frame.
		/// </summary>
		public bool HasUpdated
		{
			get { return m_HasUpdated; }
		}

		/// <summary>
		/// Gets the texture key.
		/// </summary>
		public string TextureKey
		{
			get { return m_Info.Key; }
		}

		/// <summary>
		/// Gets the frame of the animation.
		/// </summary>
		public int AnimFrame
		{
			get { return m_AnimFrame; }
		}

		/// <summary>
		/// Gets or sets the rotation in radians.
		/// </summary>
		public float Rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}

		/// <summary>
		/// Gets the scale.
		/// </summary>
		public float Scale
		{
			get { return m_Scale; }
		}

		/// <summary>
		/// Gets the draw order.
		/// </summary>
		public float DrawOrder
		{
			get { return m_DrawOrder; }
		}

		/// <summary>
		/// Gets the alpha.
		/// </summary>
		public float Alpha
		{
			get { return m_Alpha; }
		}

		/// <summary>
		/// Gets the colour.
		/// </summary>
		public Color ComponentColor
		{
			get { return m_ComponentColor; }
		}

		/// <summary>
		/// Gets the info of the texture key.
		/// </summary>
		public IBObjectInfo Info
		{
			get { return m_Info; }
		}

		/// <summary>
		/// Gets the colliding area on screen.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				// The cell origin is placed at Position, then the info's bounds offset is added.
				// For example, Position (100,50), Origin (16,16) and Bounds (2,4,28,24) give
				// (86,38,28,24). The cast truncates toward zero.
				return new Rectangle((int)(Position.X - m_Info.Origin.X) + m_Info.Bounds.X,
				                     (int)(Position.Y - m_Info.Origin.Y) + m_Info.Bounds.Y,
				                     m_Info.Bounds.Width, m_Info.Bounds.Height);
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// Changes the texture key and restarts the animation.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public void SetInfo(IBObjectInfo info)
		{
			m_Info = info;
			m_AnimTime = 0.0;
			m_AnimFrame = 0;
		}

		/// <summary>
		/// Moves the object by its velocity and runs its animation.
		/// </summary>
		/// <param name="elapsed">Seconds since the last frame</param>
		public virtual void Update(double elapsed)
		{
			// Saved before the move, so it always holds the position from before this update.
			LastPosition = Position;
			Position += Velocity * (float)elapsed;
			m_HasUpdated = true;

			// Single frame or zero Fps leaves the frame unchanged and the time stops growing.
			if ((m_Info.Frames > 1) && (m_Info.Fps > 0))
			{
				m_AnimTime += elapsed;
				// For example, 0.5 s at 12 fps gives frame 6. With 4 frames, a looping animation
				// shows frame 2 and a non-looping one stays on frame 3.
				int frame = (int)(m_AnimTime * m_Info.Fps);
				m_AnimFrame = m_Info.LoopAnim ? frame % m_Info.Frames : Math.Min(frame, m_Info.Frames - 1);
			}
		}

		/// <summary>
		/// Gets the collision circles as screen centres and radii.
		/// </summary>
		public List<Vector3> GetCircles()
		{
			List<Vector3> circles = new List<Vector3>();
			foreach (CollisionCircle circle in m_Info.Circles)
			{
				// RotationOffset is in degrees and is added to the object's rotation in radians.
				// The centre is projected from Position, not from the cell corner.
				float angle = Rotation + MathHelper.ToRadians(circle.RotationOffset);
				Vector2 centre = Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * circle.Projection;
				circles.Add(new Vector3(centre, circle.Radius));
			}
			return circles;
		}

		/// <summary>
		/// Checks whether a circle touches a set pixel of the object.
		/// </summary>
		/// <param name="centre">Centre of the circle</param>
		/// <param name="radius">Radius of the circle</param>
		public bool HitsCircle(Vector2 centre, float radius)
		{
			// When circles exist they replace the pixel mask completely, and the mask is never
			// read.
			if (m_Info.Circles.Count > 0)
			{
				foreach (Vector3 circle in GetCircles())
				{
					if (Vector2.Distance(new Vector2(circle.X, circle.Y), centre) <= circle.Z + radius)
					{
						return true;
					}
				}
				return false;
			}

			// The +1 makes the square cover both edges of the circle. If there is no overlap, the
			// intersection is empty and the loops do not run.
			Rectangle area = Rectangle.Intersect(Bounds, new Rectangle((int)(centre.X - radius), (int)(centre.Y - radius),
			                                                          (int)(radius * 2) + 1, (int)(radius * 2) + 1));
			Vector2 topLeft = Position - m_Info.Origin;
			for (int y = area.Top; y < area.Bottom; y++)
			{
				for (int x = area.Left; x < area.Right; x++)
				{
					// Distance is measured to the pixel centre, hence the 0.5 offset.
					if ((Vector2.DistanceSquared(new Vector2(x + 0.5f, y + 0.5f), centre) <= radius * radius) &&
					    IsPixelSet(x - (int)topLeft.X, y - (int)topLeft.Y))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks whether the object touches another.
		/// </summary>
		/// <param name="other">The other object</param>
		public bool Collides(IBObject other)
		{
			if (m_Info.Circles.Count > 0)
			{
				foreach (Vector3 circle in GetCircles())
				{
					if (other.HitsCircle(new Vector2(circle.X, circle.Y), circle.Z))
					{
						return true;
					}
				}
				return false;
			}
			// Swapping the roles cannot recurse again, because the other object takes the circle
			// branch.
			if (other.m_Info.Circles.Count > 0)
			{
				return other.Collides(this);
			}

			Rectangle area = Rectangle.Intersect(Bounds, other.Bounds);
			Vector2 topLeft = Position - m_Info.Origin;
			Vector2 otherTopLeft = other.Position - other.m_Info.Origin;
			for (int y = area.Top; y < area.Bottom; y++)
			{
				for (int x = area.Left; x < area.Right; x++)
				{
					if (IsPixelSet(x - (int)topLeft.X, y - (int)topLeft.Y) &&
					    other.IsPixelSet(x - (int)otherTopLeft.X, y - (int)otherTopLeft.Y))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks a pixel of the current frame's mask.
		/// </summary>
		private bool IsPixelSet(int x, int y)
		{
			// Offsets outside the cell count as empty, so a bounds or intersection area larger
			// than the cell is harmless.
			if ((x < 0) || (y < 0) || (x >= m_Info.CellWidth) || (y >= m_Info.CellHeight))
			{
				return false;
			}
			// Masks are row-major. Fewer masks than frames wrap around, but Pixels must hold at
			// least one mask.
			return m_Info.Pixels[AnimFrame % m_Info.Pixels.Count][x + y * m_Info.CellWidth];
		}
		#endregion
	}
}

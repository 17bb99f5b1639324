using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
	/// <summary>
	/// Represents a texture in the game.
	/// </summary>
	public class Sprite : SceneItem
	{
		private Texture2D m_Texture;
		private Vector2 m_Origin;

		private int m_CellWidth;
		private int m_CellHeight;
		private int m_Frames;
		private int m_Cols;
		private Rectangle m_Source;

		// Animation stuff
		private int m_TargetFPS;
		private double m_AnimTime;
		private int m_AnimFrame;

		private bool m_PingPong;
		private int m_AnimDir;

		// Auto rotation stuff
		private bool m_AutoRotate;
		private double m_RotationTime;
		private double m_RotationTimer;
		private int m_RotationDir;
		private float m_Rotation;

		// Mirror stuff
		private bool m_MirrorX;
		private bool m_MirrorY;

		private Vector2 m_Scale = Vector2.One;

		/// <summary>
		/// Constructs a new sprite with all frames defaulting to the static texture.
		/// </summary>
		/// <param name="texture">The texture of the sprite.</param>
		/// <param name="handle">The position of the sprite.</param>
		public Sprite(Scene parentScene, Texture2D texture, Vector2 handle)
			: this(parentScene, texture, 0, 0, 0, 0, handle)
		{
		}

		/// <summary>
		/// Constructs a new sprite with the given frames and factors.
		/// </summary>
		/// <param name="texture">The texture of the sprite, either single texture or animation strip.</param>
		/// <param name="cellWidth">The width of a single cell.</param>
		/// <param name="cellHeight">The height of a single cell.</param>
		/// <param name="frames">The number of frames, use 0 for a static texture.</param>
		/// <param name="animCols">The number of columns in the animation.</param>
		/// <param name="handle">The position of the sprite.</param>
		public Sprite(Scene parentScene, Texture2D texture, int cellWidth, int cellHeight, int frames, int animCols, Vector2 handle)
			: this(parentScene, texture, cellWidth, cellHeight, frames, animCols, handle, false, false)
		{ }

		/// <summary>
		/// Constructs a new sprite with the given frames and factors.
		/// </summary>
		/// <param name="texture">The texture of the sprite, either single texture or animation strip.</param>
		/// <param name="cellWidth">The width of a single cell.</param>
		/// <param name="cellHeight">The height of a single cell.</param>
		/// <param name="frames">The number of frames, use 0 for a static texture.</param>
		/// <param name="animCols">The number of columns in the animation.</param>
		/// <param name="handle">The position of the sprite.</param>
		/// <param name="mirrorX">Whether to mirror the sprite on the X-axis.</param>
		/// <param name="mirrorY">Whether to mirror the sprite on the Y-axis.</param>
		public Sprite(Scene parentScene, Texture2D texture, int cellWidth, int cellHeight, int frames, int animCols, Vector2 handle, bool mirrorX, bool mirrorY)
			: base(parentScene)
		{
			m_Texture = texture;

			// A cell size of 0 means the whole texture.
			if (cellWidth == 0)
			{
				m_CellWidth = texture.Width;
			}
			else
			{
				m_CellWidth = cellWidth;
			}

			if (cellHeight == 0)
			{
				m_CellHeight = texture.Height;
			}
			else
			{
				m_CellHeight = cellHeight;
			}

			m_Frames = frames;
			m_Cols = animCols;

			// With columns the source rectangle is rebuilt from the current frame in Draw. Without
			// columns it stays the whole texture.
			if (m_Cols == 0)
			{
				m_Source = new Rectangle(0, 0, texture.Width, texture.Height);
			}

			// The handle is a fraction of the cell size, so (0.5, 0.5) puts the origin at the cell
			// centre.
			m_Origin = new Vector2(m_CellWidth * handle.X, m_CellHeight * handle.Y);

			m_MirrorX = mirrorX;
			m_MirrorY = mirrorY;
		}

		/// <summary>
		/// The sprite's texture.
		/// </summary>
		/// <returns>The texture.</returns>
		public Texture2D Texture
		{
			get { return m_Texture; }
		}

		/// <summary>
		/// The sprite's rotation.
		/// </summary>
		public float Rotation
		{
			get { return m_Rotation; }
			set 
			{ 
				// Writes are ignored while auto-rotation is on.
				if(!m_AutoRotate)
				{
					m_Rotation = value; 
				}
			}
		}

		/// <summary>
		/// The sprite's scale on X or Y axis.
		/// </summary>
		public Vector2 Scale
		{
			get { return m_Scale; }
			set { m_Scale = value; }
		}

		/// <summary>
		/// Determines if the parent object was touched.
		/// </summary>
		/// <param name="touchPosition">The position where a screen touch occurred.</param>
		/// <returns>True if the screen was touched within the confines of the game object.</returns>
		public bool SpriteTouched(Vector2 touchPosition)
		{
			// The hit box ignores scale and rotation, and its edges count as inside.
			Rectangle rect = new Rectangle((int)(position.X - m_Origin.X), (int)(position.Y - m_Origin.Y), m_CellWidth, m_CellHeight);

			return (touchPosition.X >= rect.Left && touchPosition.X <= rect.Right && touchPosition.Y >= rect.Top && touchPosition.Y <= rect.Bottom);
		}

		/// <summary>
		/// Sets the animation properties of the sprite.
		/// </summary>
		/// <param name="targetFps">The target frames per second at which the sprite should animate.</param>
		/// <param name="pingPong">If true, the animation will play forwards then backwards, otherwise it will play forwards then jump back to first frame.</param>
		public void SetAnimationProperties(int targetFps, bool pingPong)
		{
			m_TargetFPS = targetFps;
			m_PingPong = pingPong;

			m_AnimDir = 1;
		}

		/// <summary>
		/// Enables automatic rotation of the sprite.
		/// </summary>
		/// <param name="rotationTime">The time in seconds it takes for a full rotation.</param>
		/// <param name="rotationDir">The direction (positive or negative) in which the sprite should rotate.</param>
		public void SetAutoRotation(double rotationTime, int rotationDir)
		{
			m_AutoRotate = true;
			m_RotationTime = rotationTime;
			m_RotationDir = rotationDir;

			m_RotationTimer = 0;
		}

		/// <summary>
		/// Updates the sprite.
		/// </summary>
		/// <param name="elapsed">The time in seconds since the last frame.</param>
		public override void Update(double elapsed)
		{
			m_AnimTime += elapsed;

			// If SetAnimationProperties was never called this is 1/0, which is infinity, so the
			// loop never runs and the frame stays at 0.
			float targetTime = 1f / m_TargetFPS;

			// Advances one frame per fixed step and catches up several frames after a long gap. At
			// 12 fps a step is about 0.083 s.
			while (m_AnimTime >= targetTime)
			{
				m_AnimFrame += m_AnimDir;

				// Ping-pong shows both end frames twice. With 4 frames the order is
				// 0,1,2,3,3,2,1,0,0,1.
				if (m_AnimFrame == m_Frames && m_AnimDir > 0)
				{
					if (m_PingPong)
					{
						m_AnimFrame = m_Frames - 1;
						m_AnimDir = -1;
					}
					else
					{
						m_AnimFrame = 0;
					}
				}
				else if (m_AnimFrame < 0 && m_AnimDir < 0)
				{
					m_AnimFrame = 0;
					m_AnimDir = 1;
				}

				m_AnimTime -= targetTime;
			}
		}

		/// <summary>
		/// Renders the sprite.
		/// </summary>
		/// <param name="elapsed">The time in seconds since the last frame.</param>
		/// <param name="batch">The SpriteBatch to draw with.</param>
		public override void Draw(double elapsed, SpriteBatch batch)
		{
			if (m_AutoRotate)
			{
				// Rotation advances in Draw, so the sprite only turns while it is drawn.
				m_RotationTimer += elapsed;

				double scale = Math.Min(1.0, m_RotationTimer / m_RotationTime);

				// Rotation is in degrees, a full 360 per rotationTime. The timer then restarts,
				// and 360 is the same angle as 0.
				m_Rotation = (float)(360 * scale * m_RotationDir);

				if (scale == 1.0)
				{
					m_RotationTimer = 0;
				}
			}

			if (m_Cols > 0)
			{
				// Cells are read row by row. For example, frame 5 with 3 columns is column 2, row
				// 1.
				m_Source.X = m_CellWidth * (m_AnimFrame % m_Cols);
				m_Source.Y = m_CellHeight * (m_AnimFrame / m_Cols);
				m_Source.Width = m_CellWidth;
				m_Source.Height = m_CellHeight;
			}

			Vector2 pos = position + ParentScene.Position;

			SpriteEffects effects = SpriteEffects.None;

			if (m_MirrorX)
			{
				effects |= SpriteEffects.FlipHorizontally;
			}

			if (m_MirrorY)
			{
				effects |= SpriteEffects.FlipVertically;
			}

			Color realColor = new Color(ComponentColor.X, ComponentColor.Y, ComponentColor.Z, Alpha);

			// Converts the stored degrees to the radians SpriteBatch expects.
			batch.Draw(m_Texture, pos, m_Source, realColor, MathHelper.ToRadians(m_Rotation), m_Origin, m_Scale, effects, DrawOrder);
		}
	}
}

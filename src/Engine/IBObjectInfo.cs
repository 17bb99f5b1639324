using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// Size, pixel masks, collision circles and animation of the objects drawn with one texture key.
	/// </summary>
	public class IBObjectInfo
	{
		private string m_Key;
		/// <summary>
		/// One mask per frame, CellWidth times CellHeight bits each; a 32 by 16 frame needs 512
		/// bits.
		/// </summary>
		private List<BitArray> m_Pixels;
		private List<CollisionCircle> m_Circles;
		private int m_CellWidth;
		private int m_CellHeight;
		private Rectangle m_Bounds;
		private Vector2 m_Origin;
		private int m_Frames;
		/// <summary>
		/// With Frames, sets the length of one run of the animation: 8 frames at 16 fps last half a
		/// second.
		/// </summary>
		private int m_Fps;
		private bool m_LoopAnim;

		/// <summary>
		/// Creates the info of a texture key.
		/// </summary>
		public IBObjectInfo(string key, List<BitArray> pixels, List<CollisionCircle> circles, int cellWidth, int cellHeight,
		                    Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
		{
			// The lists are kept as passed, not copied, so every object sharing this info sees any
			// later change to them.
			m_Key = key;
			m_Pixels = pixels;
			m_Circles = circles;
			m_CellWidth = cellWidth;
			m_CellHeight = cellHeight;
			m_Bounds = bounds;
			m_Origin = origin;
			m_Frames = frames;
			m_Fps = fps;
			m_LoopAnim = loopAnim;
		}

		/// <summary>
		/// Texture key.
		/// </summary>
		public string Key
		{
			get { return m_Key; }
		}

		/// <summary>
		/// One mask per frame, CellHeight rows of CellWidth.
		/// </summary>
		public List<BitArray> Pixels
		{
			get { return m_Pixels; }
		}

		/// <summary>
		/// Collision circles, empty when the masks are used.
		/// </summary>
		public List<CollisionCircle> Circles
		{
			get { return m_Circles; }
		}

		/// <summary>
		/// Width of a frame.
		/// </summary>
		public int CellWidth
		{
			get { return m_CellWidth; }
		}

		/// <summary>
		/// Height of a frame.
		/// </summary>
		public int CellHeight
		{
			get { return m_CellHeight; }
		}

		/// <summary>
		/// Part of the frame that collides.
		/// </summary>
		public Rectangle Bounds
		{
			get { return m_Bounds; }
		}

		/// <summary>
		/// Handle of the frame.
		/// </summary>
		public Vector2 Origin
		{
			get { return m_Origin; }
		}

		/// <summary>
		/// Number of frames.
		/// </summary>
		public int Frames
		{
			get { return m_Frames; }
		}

		/// <summary>
		/// Frames per second of the animation.
		/// </summary>
		public int Fps
		{
			get { return m_Fps; }
		}

		/// <summary>
		/// Whether the animation loops.
		/// </summary>
		public bool LoopAnim
		{
			get { return m_LoopAnim; }
		}
	}
}

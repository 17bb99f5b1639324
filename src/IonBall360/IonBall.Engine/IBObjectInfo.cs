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
		/// <summary>
		/// Creates the info of a texture key.
		/// </summary>
		public IBObjectInfo(string key, List<BitArray> pixels, List<CollisionCircle> circles, int cellWidth, int cellHeight,
		                    Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
		{
			Key = key;
			Pixels = pixels;
			Circles = circles;
			CellWidth = cellWidth;
			CellHeight = cellHeight;
			Bounds = bounds;
			Origin = origin;
			Frames = frames;
			Fps = fps;
			LoopAnim = loopAnim;
		}

		/// <summary>Texture key.</summary>
		public string Key { get; private set; }

		/// <summary>One mask per frame, CellHeight rows of CellWidth.</summary>
		public List<BitArray> Pixels { get; private set; }

		/// <summary>Collision circles, empty when the masks are used.</summary>
		public List<CollisionCircle> Circles { get; private set; }

		/// <summary>Width of a frame.</summary>
		public int CellWidth { get; private set; }

		/// <summary>Height of a frame.</summary>
		public int CellHeight { get; private set; }

		/// <summary>Part of the frame that collides.</summary>
		public Rectangle Bounds { get; private set; }

		/// <summary>Handle of the frame.</summary>
		public Vector2 Origin { get; private set; }

		/// <summary>Number of frames.</summary>
		public int Frames { get; private set; }

		/// <summary>Frames per second of the animation.</summary>
		public int Fps { get; private set; }

		/// <summary>Whether the animation loops.</summary>
		public bool LoopAnim { get; private set; }
	}
}

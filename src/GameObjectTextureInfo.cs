using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
	/// <summary>
	/// Contains information as it pertains to the rendering of a gameobject.
	/// </summary>
	public struct GameObjectTextureInfo
	{
		private Texture2D m_Texture;
		private Rectangle m_DrawRect;
		private Vector2 m_Origin;
		private Vector2 m_Offset;

		private int m_CellWidth;
		private int m_CellHeight;

		private int m_Frames;
		private int m_Cols;

		private Rectangle m_Bounds;

		private bool m_MidHandle;

		/// <summary>
		/// Constructs a new <paramref name="GameObjectTextureInfo"/>
		/// </summary>
		/// <param name="texture"></param>
		/// <param name="cellWidth"></param>
		/// <param name="cellHeight"></param>
		/// <param name="frames"></param>
		/// <param name="cols"></param>
		/// <param name="bounds"></param>
		/// <param name="midHandle"></param>
		public GameObjectTextureInfo(Texture2D texture, int cellWidth, int cellHeight, int frames, int cols, Rectangle bounds, bool midHandle, Vector2 offset)
		{
			m_Texture = texture;

			m_CellWidth = cellWidth;
			m_CellHeight = cellHeight;

			m_Frames = frames;
			m_Cols = cols;

			m_Bounds = bounds;
			m_MidHandle = midHandle;

			m_Offset = offset;

			// Stays empty until SetDrawRect is called.
			m_DrawRect = new Rectangle();

			if (m_MidHandle)
			{
				// Integer division, so an odd width of 15 gives an origin of 7.
				m_Origin = new Vector2(m_CellWidth / 2, m_CellHeight / 2);
			}
			else
			{
				m_Origin = Vector2.Zero;
			}
		}

		/// <summary>
		/// Gets the texture of this <paramref name="GameObjectTextureInfo"/>.
		/// </summary>
		public Texture2D Texture
		{
			get { return m_Texture; }
		}

		/// <summary>
		/// Gets the rectangle within the texture that this <paramref name="GameObjectTextureInfo"/> occupies.
		/// </summary>
		public Rectangle DrawRect
		{
			get { return m_DrawRect; }
		}

		/// <summary>
		/// Gets the origin of the <paramref name="GameObject"/> texture.
		/// </summary>
		public Vector2 Origin
		{
			get { return m_Origin; }
		}

		/// <summary>
		/// Gets the offset applied to the game object in rendering.
		/// </summary>
		public Vector2 Offset
		{
			get { return m_Offset; }
		}

		/// <summary>
		/// Sets the drawing rectangle of this <paramref name="GameObjectTextureInfo"/>.
		/// </summary>
		/// <param name="frame"></param>
		public void SetDrawRect(int frame)
		{
			// Frames run left to right, then wrap to the next row; Cols must not be zero.
			m_DrawRect.X = m_CellWidth * (frame % m_Cols);
			m_DrawRect.Y = m_CellHeight * (frame / m_Cols);
			m_DrawRect.Width = m_CellWidth;
			m_DrawRect.Height = m_CellHeight;
		}

		/// <summary>
		/// Gets the pixel data of the texture this <paramref name="GameObjectTextureInfo"/> samples from.
		/// </summary>
		/// <returns>A list with one entry per frame, each a set of boolean values laid out in CellHeight rows of CellWidth columns.</returns>
		public List<BitArray> GetPixelData()
		{
			List<BitArray> pixelData = new List<BitArray>();

			// GetData needs the array to match the full texture size.
			Color[] texData = new Color[m_Texture.Width * m_Texture.Height];

			m_Texture.GetData<Color>(texData);

			for (int i = 0; i < m_Frames; i++)
			{
				BitArray data = new BitArray(m_CellWidth * m_CellHeight);

				int c = (i % m_Cols);
				int r = (i / m_Cols);

				for (int y = 0; y < m_CellHeight; y++)
				{
					for (int x = 0; x < m_CellWidth; x++)
					{
						// Start of this frame's cell in the row-major texture array; each cell row
						// skips CellHeight full texture rows. Example: width 64, 16x16 cells, 4
						// columns, frame 5 gives c=1, r=1, offset 64*16+16 = 1040.
						int srcOffset = (r * (m_Texture.Width * m_CellHeight)) + (c * m_CellWidth);
						int dstOffset = x + (y * m_CellWidth);

						int index = srcOffset + (y * m_Texture.Width) + x;
						Color col = texData[index];

						// Pixels with alpha of 20 or less count as empty, so faint edges are left
						// out of the mask.
						if (col.A > 20)
						{
							data[dstOffset] = true;
						}
						else
						{
							data[dstOffset] = false;
						}
					}
				}

				pixelData.Add(data);
			}

			return pixelData;
		}
	}
}

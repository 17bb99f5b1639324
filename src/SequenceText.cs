/*
 * Builds a vertically scrolling block of text, such as a credits roll. Each AddText call
 * word-wraps its text to the boundary width, stores it below the previous entries, and moves the
 * end position so the whole block scrolls past. Update slides the block from start to end over the
 * scroll time, and Draw renders every entry relative to the current position.
 */
#region Using
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace IonBall
{
	/// <summary>
	/// Immutable record of one wrapped entry: its font, text, placement offset, centring and draw
	/// scale.
	/// </summary>
	class SequenceText
	{
		SpriteFont m_Font;
		string m_Text;
		Vector2 m_Offset;
		bool m_Centre;
		Vector2 m_Scale;

		public SequenceText(SpriteFont font, string text, Vector2 offset, bool centre, Vector2 scale)
		{
			m_Font = font;
			m_Text = text;
			m_Offset = offset;
			m_Centre = centre;
			m_Scale = scale;
		}

		public SpriteFont Font { get { return m_Font; } }
		public string Text { get { return m_Text; } }
		public Vector2 Offset { get { return m_Offset; } }
		public bool Centre { get { return m_Centre; } }
		public Vector2 Scale { get { return m_Scale; } }
	}

	public class TextSequence
	{
		Vector2 m_Position, m_StartPosition, m_EndPosition;
		float m_UnitTime;

		/// <summary>
		/// Running height of all entries added so far, which places each new entry below the last.
		/// </summary>
		int m_SequenceHeight;

		double m_ScrollTime, m_ScrollTimer;

		Rectangle m_Boundary;

		System.Collections.Generic.List<SequenceText> m_SequenceText;

		public TextSequence(Vector2 startPosition, double scrollTime, Rectangle boundary)
		{
			m_StartPosition = startPosition;
			m_ScrollTime = scrollTime;
			m_Boundary = boundary;
			m_SequenceText = new System.Collections.Generic.List<SequenceText>();
			m_SequenceHeight = 0;
		}

		public float UnitTime { get { return m_UnitTime; } }

		public void AddText(SpriteFont font, string text, bool centre)
		{
			AddText(font, text, Vector2.Zero, centre, false);
		}

		public void AddText(SpriteFont font, string text, Vector2 offset, bool centre, bool title)
		{
			char[] divider = { ' ' };
			string[] words = text.Split(divider);
			int lineLength = 0;

			string finalString = string.Empty;

			for (int w = 0; w < words.Length; w++)
			{
				// Widths are measured at scale 1 even for titles, which are later drawn 1.25 times
				// larger. A space is counted only when the line already has content.
				lineLength += (int)font.MeasureString((lineLength > 0 ? " " : "") + words[w]).X;

				if (lineLength > m_Boundary.Width)
				{
					// The overflowing word starts a new line, and its width alone becomes the new
					// line length. If the very first word is too wide, the text begins with a line
					// break.
					finalString += System.Environment.NewLine + words[w] + " ";
					lineLength = (int)font.MeasureString(words[w]).X;
				}
				else
				{
					finalString += words[w] + " ";
				}
			}

			Vector2 scale = Vector2.One;

			if (title)
			{
				scale.X = 1.25f;
				scale.Y = 1.25f;
			}

			// The entry is placed with its unscaled offset, but the offset is scaled before the
			// gap after it is added. For a title with offset.Y 20 and text 40 high, the entry sits
			// 20 below the previous height, and the running height grows by 50 + 25 = 75.
			m_SequenceText.Add(new SequenceText(font, finalString, new Vector2(offset.X, m_SequenceHeight + offset.Y), centre, scale));
			offset *= scale;

			int myHeight = (int)(font.MeasureString(finalString).Y * scale.Y);
			m_SequenceHeight += (int)(myHeight + offset.Y);
			m_EndPosition = m_StartPosition;
			// The block scrolls up by its full height plus half the screen height.
			m_EndPosition.Y -= (m_SequenceHeight + Global.Resolution.Y / 2);
		}

		public void Update(double elapsed)
		{
			// Once the timer reaches the scroll time, the position freezes at the end point. With
			// a scroll time of zero or less, m_Position keeps its default zero.
			if (m_ScrollTimer < m_ScrollTime)
			{
				m_ScrollTimer += elapsed;
				m_UnitTime = (float)Math.Min(1, m_ScrollTimer / m_ScrollTime);
				m_Position = Vector2.Lerp(m_StartPosition, m_EndPosition, m_UnitTime);
			}
		}

		public void Draw(double elapsed, SpriteBatch batch, float component)
		{
			for (int i = 0; i < m_SequenceText.Count; i++)
			{
				// Like the background layers, the fade value fills all four colour channels.
				Color textColour = new Color(component, component, component, component);

				if (m_SequenceText[i].Centre)
				{
					Vector2 halfSize = m_SequenceText[i].Font.MeasureString(m_SequenceText[i].Text) / 2;

					// The origin is half the unscaled text size, so the scaled text centres on the
					// middle of the boundary.
					batch.DrawString(m_SequenceText[i].Font, m_SequenceText[i].Text, new Vector2(m_Position.X + m_Boundary.Left + (m_Boundary.Width / 2), m_Position.Y + m_SequenceText[i].Offset.Y), textColour, 0f, halfSize, m_SequenceText[i].Scale, SpriteEffects.None, 1f);
				}
				else
				{
					batch.DrawString(m_SequenceText[i].Font, m_SequenceText[i].Text, new Vector2(m_Position.X + m_Boundary.Left + m_SequenceText[i].Offset.X, m_Position.Y + m_SequenceText[i].Offset.Y), textColour, 0f, Vector2.Zero, m_SequenceText[i].Scale, SpriteEffects.None, 1f);
				}
			}
		}
	}
}

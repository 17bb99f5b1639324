using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// Values shared by the engine and the scenes.
	/// </summary>
	public static class IBGlobal
	{
		/// <summary>
		/// Spans x 100 to 976 and y 0 to 720, since Right is Left plus Width.
		/// </summary>
		private static Rectangle m_PlayArea = new Rectangle(100, 0, 876, 720);

		/// <summary>
		/// Gets the screen area the game is played in.
		/// </summary>
		public static Rectangle PlayArea
		{
			get { return m_PlayArea; }
		}
	}
}

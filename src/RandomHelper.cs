using System;

namespace IonBall
{
	/// <summary>
	/// Random numbers for the particles, the sounds and the game.
	/// </summary>
	public static class RandomHelper
	{
		private static Random m_Random = new Random();

		/// <summary>
		/// A random float between min and max.
		/// </summary>
		public static float GetRandomFloat(float min, float max)
		{
			// NextDouble is in [0, 1), so min 2 and max 4 give values from 2 up to just under 4.
			return min + (float)m_Random.NextDouble() * (max - min);
		}

		/// <summary>
		/// A random int from 0 up to but not including max.
		/// </summary>
		public static int GetRandomInt(int max)
		{
			return m_Random.Next(max);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Text;

namespace IonBall
{
	/// <summary>
	/// Names of enumeration values, for asset names, keys and menu text.
	/// </summary>
	public static class FunctionHelper
	{
		/// <summary>
		/// The names of all values of an enumeration, in declaration order.
		/// </summary>
		public static List<string> GetNames(Type enumType)
		{
			return GetNames(enumType, false);
		}

		/// <summary>
		/// The names of all values of an enumeration, in declaration order.
		/// </summary>
		/// <param name="enumType">The enumeration</param>
		/// <param name="asWords">True to write each name as words with spaces, "NewGame" as "New Game"</param>
		public static List<string> GetNames(Type enumType, bool asWords)
		{
			List<string> names = new List<string>(Enum.GetNames(enumType));
			if (asWords)
			{
				for (int i = 0; i < names.Count; i++)
				{
					StringBuilder words = new StringBuilder();
					for (int j = 0; j < names[i].Length; j++)
					{
						// A space goes before every capital except the first, so a run of capitals
						// splits letter by letter: "XPBonus" becomes "X P Bonus".
						if ((j > 0) && char.IsUpper(names[i][j]))
						{
							words.Append(' ');
						}
						words.Append(names[i][j]);
					}
					names[i] = words.ToString();
				}
			}
			return names;
		}

		/// <summary>
		/// The name of one value of an enumeration.
		/// </summary>
		public static string GetName(Type enumType, int value)
		{
			// Enum.GetName returns null when no member has this value.
			return Enum.GetName(enumType, value);
		}
	}
}

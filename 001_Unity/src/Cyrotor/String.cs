namespace Cyrotor
{
	/// <summary>
	/// Text helpers of the library.
	/// </summary>
	public static class String
	{
		/// <summary>
		/// The separators of the items of a list written in one attribute or element ("A,B" or
		/// "A;B"). Lists are written with the first one; empty items are kept, so that a list of
		/// fields keeps its positions.
		/// </summary>
		public static readonly char[] Separators = new char[] { ',', ';' };

		/// <summary>
		/// Whether the whole text matches the pattern, where '?' stands for any one character and
		/// '*' for any run of characters (none included). For example "Hand_L02" matches "Hand_L??"
		/// and "Hand*".
		/// </summary>
		public static bool WildcardCompare(string text, string pattern, bool ignoreCase)
		{
			if (text == null || pattern == null)
			{
				return false;
			}

			int textIndex = 0;
			int patternIndex = 0;
			int starIndex = -1;
			int starTextIndex = 0;
			while (textIndex < text.Length)
			{
				if (patternIndex < pattern.Length && (pattern[patternIndex] == '?' || String.SameCharacter(text[textIndex], pattern[patternIndex], ignoreCase)))
				{
					textIndex++;
					patternIndex++;
				}
				else if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
				{
					starIndex = patternIndex++;
					starTextIndex = textIndex;
				}
				else if (starIndex >= 0)
				{
					// The last star takes one more character, and the rest of the pattern is tried again.
					patternIndex = starIndex + 1;
					textIndex = ++starTextIndex;
				}
				else
				{
					return false;
				}
			}

			while (patternIndex < pattern.Length && pattern[patternIndex] == '*')
			{
				patternIndex++;
			}

			return patternIndex == pattern.Length;
		}

		/// <summary>
		/// Writes into result the text with every occurrence of each variable's name replaced by
		/// its value, in the dictionary's order (quest texts: "Take $City" with $City = "Oldport"
		/// gives "Take Oldport").
		/// </summary>
		public static void Replace(string text, System.Collections.Generic.IDictionary<string, string> variables, ref string result)
		{
			result = text ?? string.Empty;
			if (variables == null)
			{
				return;
			}

			foreach (System.Collections.Generic.KeyValuePair<string, string> variable in variables)
			{
				if (!string.IsNullOrEmpty(variable.Key) && result.Contains(variable.Key))
				{
					result = result.Replace(variable.Key, variable.Value ?? string.Empty);
				}
			}
		}

		private static bool SameCharacter(char left, char right, bool ignoreCase)
		{
			return left == right || (ignoreCase && char.ToUpperInvariant(left) == char.ToUpperInvariant(right));
		}
	}
}

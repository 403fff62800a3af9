using System;

namespace HSMEditor
{
	public static class Helpers
	{
		/// <summary>
		/// Parses text such as "(1.5, -2)" into (1.5, -2); parentheses and spaces are stripped
		/// before splitting on commas.
		/// </summary>
		public static UnityEngine.Vector2 ConvertVector2FromString(string vec2AsString)
		{
			string sV2 = vec2AsString.Trim(new char[] { '(', ')' });
			sV2 = sV2.Replace(" ", string.Empty);
			string[] stringValues = sV2.Split(new char[] { ',' });

			var result = new UnityEngine.Vector2();
			// Vector2 has only indices 0 and 1, so values past the second are ignored.
			for(int i = 0; i < stringValues.Length && i < 2; i++)
			{
				// float.Parse follows the current culture and throws on an empty or malformed
				// part.
				result[i] = float.Parse(stringValues[i]);
			}

			return result;
		}
	}
}

using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Text helpers of the GUI: the inline format of labels (colour tags "#RRGGBB#", "#REVERT#" and
/// character escapes "\code\"), truncation to a label's width, and the high definition scale.
/// </summary>
public static class AgeUtils
{
	/// <summary>
	/// The colour tag that returns to the label's own colour.
	/// </summary>
	public const string ColorFormatRevert = "#REVERT#";

	/// <summary>
	/// Length of a colour tag: '#', six hexadecimal digits, '#'.
	/// </summary>
	public const int ColorFormatLength = 8;

	/// <summary>
	/// Whether the GUI is drawn at high definition; sizes given in code are then multiplied by
	/// HighDefinitionFactor.
	/// </summary>
	public static bool HighDefinition = false;

	public static float HighDefinitionFactor = 1.5f;

	private static readonly string[] RomanThousands = new string[] { string.Empty, "M", "MM", "MMM" };
	private static readonly string[] RomanHundreds = new string[] { string.Empty, "C", "CC", "CCC", "CD", "D", "DC", "DCC", "DCCC", "CM" };
	private static readonly string[] RomanTens = new string[] { string.Empty, "X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC" };
	private static readonly string[] RomanUnits = new string[] { string.Empty, "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX" };

	/// <summary>
	/// The factor sizes are multiplied by: HighDefinitionFactor at high definition, else 1.
	/// </summary>
	public static float CurrentUpscaleFactor()
	{
		return AgeUtils.HighDefinition ? AgeUtils.HighDefinitionFactor : 1f;
	}

	/// <summary>
	/// Writes the line as it is shown: colour tags removed and escapes turned into their
	/// character.
	/// </summary>
	public static void CleanLine(string line, ref StringBuilder cleanLine)
	{
		if (cleanLine == null)
		{
			cleanLine = new StringBuilder();
		}

		cleanLine.Length = 0;
		if (string.IsNullOrEmpty(line))
		{
			return;
		}

		for (int index = 0; index < line.Length; index++)
		{
			char character = line[index];
			if (character == '#' && index + AgeUtils.ColorFormatLength - 1 < line.Length && line[index + AgeUtils.ColorFormatLength - 1] == '#')
			{
				index += AgeUtils.ColorFormatLength - 1;
				continue;
			}

			if (character == '\\')
			{
				int end = line.IndexOf('\\', index + 1);
				if (end != -1 && end > index + 1)
				{
					char code = AgeUtils.ParseCharCode(line, index, end);
					if (code > 0)
					{
						cleanLine.Append(code);
						index = end;
						continue;
					}
				}
			}

			cleanLine.Append(character);
		}
	}

	/// <summary>
	/// The character whose decimal code is written between the backslashes at start and end, or
	/// '\0' if the text between them is not a number.
	/// </summary>
	public static char ParseCharCode(string line, int start, int end)
	{
		int code = 0;
		if (end - start - 1 <= 0 || end - start - 1 > 5)
		{
			return '\0';
		}

		for (int index = start + 1; index < end; index++)
		{
			char digit = line[index];
			if (digit < '0' || digit > '9')
			{
				return '\0';
			}

			code = code * 10 + (digit - '0');
		}

		return (code > 0 && code <= char.MaxValue) ? (char)code : '\0';
	}

	public static bool IsColorFormatRevert(StringBuilder colorFormat)
	{
		if (colorFormat == null || colorFormat.Length != AgeUtils.ColorFormatRevert.Length)
		{
			return false;
		}

		for (int index = 0; index < colorFormat.Length; index++)
		{
			if (char.ToUpperInvariant(colorFormat[index]) != AgeUtils.ColorFormatRevert[index])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Reads a colour tag "#RRGGBB#"; returns false (and white) if it is not one.
	/// </summary>
	public static bool HexaKeyToColor(StringBuilder colorFormat, out Color color)
	{
		color = Color.white;
		if (colorFormat == null || colorFormat.Length != AgeUtils.ColorFormatLength || colorFormat[0] != '#' || colorFormat[AgeUtils.ColorFormatLength - 1] != '#')
		{
			return false;
		}

		int red;
		int green;
		int blue;
		if (!int.TryParse(colorFormat.ToString(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red) || !int.TryParse(colorFormat.ToString(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green) || !int.TryParse(colorFormat.ToString(5, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue))
		{
			return false;
		}

		color = new Color(red / 255f, green / 255f, blue / 255f, 1f);
		return true;
	}

	/// <summary>
	/// Writes the colour as a colour tag "#RRGGBB#" (alpha is left out).
	/// </summary>
	public static void ColorToHexaKey(Color color, out string hexaKey)
	{
		int red = Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
		int green = Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
		int blue = Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
		hexaKey = string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}#", red, green, blue);
	}

	/// <summary>
	/// Roman numerals of 1 to 3999; other numbers are written in digits.
	/// </summary>
	public static string ToRoman(int number)
	{
		if (number <= 0 || number >= 4000)
		{
			return number.ToString(CultureInfo.InvariantCulture);
		}

		return AgeUtils.RomanThousands[number / 1000] + AgeUtils.RomanHundreds[(number / 100) % 10] + AgeUtils.RomanTens[(number / 10) % 10] + AgeUtils.RomanUnits[number % 10];
	}

	/// <summary>
	/// Cuts the text so that it fits the label's width, ending it with three suffix characters
	/// when it had to be cut. Returns true if it was cut.
	/// </summary>
	public static bool TruncateString(string text, AgePrimitiveLabel label, out string result, char suffixCharacter = '.')
	{
		return AgeUtils.Truncate(text, string.Empty, label, out result, suffixCharacter);
	}

	/// <summary>
	/// Localizes the format, and puts into it in place of the token the value, cut so that the
	/// whole fits the label's width.
	/// </summary>
	public static bool TruncateStringWithSubst(string format, string token, string value, AgePrimitiveLabel label, ref string result, char suffixCharacter = '.')
	{
		string localizedFormat = AgeLocalizer.Instance.LocalizeString(format);
		if (value == null)
		{
			value = string.Empty;
		}

		result = localizedFormat.Replace(token, value);
		if (!AgeUtils.IsTooWide(result, label))
		{
			return false;
		}

		string suffix = new string(suffixCharacter, 3);
		for (int length = value.Length - 1; length >= 0; length--)
		{
			result = localizedFormat.Replace(token, value.Substring(0, length) + suffix);
			if (!AgeUtils.IsTooWide(result, label))
			{
				break;
			}
		}

		return true;
	}

	/// <summary>
	/// Cuts the text so that it and the suffix, which is always kept whole, fit the label's width.
	/// </summary>
	public static bool TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, ref string result, char suffixCharacter = '.')
	{
		return AgeUtils.Truncate(text, suffix ?? string.Empty, label, out result, suffixCharacter);
	}

	private static bool Truncate(string text, string suffix, AgePrimitiveLabel label, out string result, char suffixCharacter)
	{
		if (text == null)
		{
			text = string.Empty;
		}

		result = text + suffix;
		if (!AgeUtils.IsTooWide(result, label))
		{
			return false;
		}

		string ellipsis = new string(suffixCharacter, 3);
		for (int length = text.Length - 1; length >= 0; length--)
		{
			result = text.Substring(0, length).TrimEnd() + ellipsis + suffix;
			if (!AgeUtils.IsTooWide(result, label))
			{
				break;
			}
		}

		return true;
	}

	private static bool IsTooWide(string text, AgePrimitiveLabel label)
	{
		if (label == null || label.Font == null || label.AgeTransform == null)
		{
			return false;
		}

		return label.Font.ComputeTextWidth(text, label.ForceCaps, !label.DontFormatSymbols) > label.AgeTransform.Width;
	}
}

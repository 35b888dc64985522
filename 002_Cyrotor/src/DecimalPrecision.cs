/// <summary>
/// How many digits GuiFormater.FormatGui shows after the decimal point.
/// </summary>
public enum DecimalPrecision
{
	Zero = 0,
	One = 1,
	Two = 2,
	Three = 3
}

/// <summary>
/// Builds a unit design's title fitted to a label. Revised designs get the revision plus one as a
/// suffix, so revision 2 shows "3", and a null design gives an empty string.
/// </summary>
public class GuiUnitDesign
{
	public static string GetTruncatedTitle(UnitDesign unitDesign, AgePrimitiveLabel agePrimitiveLabel)
	{
		string title = string.Empty;
		if (unitDesign != null)
		{
			if (unitDesign.ModelRevision > 0u)
			{
				AgeUtils.TruncateStringWithSuffix(unitDesign.LocalizedName + " ", (unitDesign.ModelRevision + 1u).ToString(), agePrimitiveLabel, ref title, '.');
			}
			else
			{
				AgeUtils.TruncateString(unitDesign.LocalizedName, agePrimitiveLabel, out title, '.');
			}
		}
		return title;
	}
}

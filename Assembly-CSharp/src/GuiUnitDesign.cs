/*
 * Shortens a unit design's localized name to fit a label, and returns an empty string when the
 * design is null.
 */
using System.Text;
public class GuiUnitDesign
{
	public GuiUnitDesign()
	{
	}

	public static string GetTruncatedTitle(UnitDesign unitDesign, AgePrimitiveLabel agePrimitiveLabel)
	{
		string empty = string.Empty;
		if (unitDesign != null)
		{
			// At revision 2 the name plus a space is passed with the suffix "3"; at revision 0 no
			// suffix is used.
			if (unitDesign.ModelRevision > 0u)
			{
				AgeUtils.TruncateStringWithSuffix(new StringBuilder().Append(unitDesign.LocalizedName).Append(" ").ToString(), (unitDesign.ModelRevision + 1u).ToString(), agePrimitiveLabel, ref empty, '.');
			}
			else
			{
				AgeUtils.TruncateString(unitDesign.LocalizedName, agePrimitiveLabel, out empty, '.');
			}
		}
		return empty;
	}
}

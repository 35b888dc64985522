using System;

/// <summary>
/// The privateer state of the department's armies, and the separator of the item names that the
/// slots of an equipment set hold.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// A slot of an equipment set holds the item's name, the first separator and the slot's number
	/// ("ItemName#2"); the item is the part before the first separator.
	/// </summary>
	public static readonly char[] ItemSeparators = new char[]
	{
		'#'
	};

	/// <summary>
	/// Turns an army of the department into privateers or back; an army already in that state is
	/// left as it is.
	/// </summary>
	public void TogglePrivateers(Army army, bool toggled)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		if (army.IsPrivateers == toggled)
		{
			return;
		}
		army.SetPrivaters(toggled);
	}
}

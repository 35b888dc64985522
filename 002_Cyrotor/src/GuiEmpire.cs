using Cyrotor;
using UnityEngine;

/// <summary>
/// How an empire shows in the interface: its name in its colour, its faction's symbol and logo.
/// Seen by a player's empire that has not met it (its diplomatic relation is still unknown), an
/// empire can stay anonymous: the unknown-empire label and the random faction's symbol and logo.
/// </summary>
public class GuiEmpire
{
	public GuiEmpire(Empire empire)
	{
		Diagnostics.Assert(empire != null);
		this.Empire = empire;
		this.GuiFaction = new GuiFaction(empire.Faction);
	}

	public Color Color
	{
		get
		{
			return this.Empire.Color;
		}
	}

	public Empire Empire { get; private set; }

	public GuiFaction GuiFaction { get; private set; }

	public int Index
	{
		get
		{
			return this.Empire.Index;
		}
	}

	/// <summary>
	/// The text in the empire's colour, back to the text's colour after it.
	/// </summary>
	public static string Colorize(Empire empire, string text)
	{
		if (empire == null)
		{
			return text;
		}

		string colorKey;
		AgeUtils.ColorToHexaKey(empire.Color, out colorKey);
		return colorKey + text + "#REVERT#";
	}

	/// <summary>
	/// The symbol of the empire's faction; the random faction's symbol when the player's empire
	/// has not met it.
	/// </summary>
	public static string GetFactionSymbolString(Empire empire, Empire playerEmpire)
	{
		if (empire == null || empire.Faction == null)
		{
			return string.Empty;
		}

		GuiFaction guiFaction = new GuiFaction(empire.Faction);
		if (GuiEmpire.IsUnknownTo(empire, playerEmpire))
		{
			return (guiFaction.RandomFactionExtGuiElement != null) ? guiFaction.RandomFactionExtGuiElement.SymbolString : string.Empty;
		}

		return guiFaction.Icon;
	}

	/// <summary>
	/// The empire's name in its colour; with hideUnknownEmpire, a player's empire that has not met
	/// it reads the unknown-empire label instead (without a player's empire, the name is shown).
	/// </summary>
	public string GetColorizedLocalizedName(Empire playerEmpire = null, bool hideUnknownEmpire = false)
	{
		if (hideUnknownEmpire && GuiEmpire.IsUnknownTo(this.Empire, playerEmpire))
		{
			return AgeLocalizer.Instance.LocalizeString("%UnknownEmpire");
		}

		return GuiEmpire.Colorize(this.Empire, this.Empire.LocalizedName);
	}

	/// <summary>
	/// The empire's name and its faction's symbol and name, in the empire's colour; with
	/// hideUnknownEmpire, a player's empire that has not met it reads the unknown-empire label.
	/// </summary>
	public string GetColorizedLocalizedNameAndFaction(Empire playerEmpire, bool hideUnknownEmpire = false)
	{
		if (hideUnknownEmpire && GuiEmpire.IsUnknownTo(this.Empire, playerEmpire))
		{
			return AgeLocalizer.Instance.LocalizeString("%UnknownEmpire");
		}

		return GuiEmpire.Colorize(this.Empire, string.Format("{0} ({1})", this.Empire.LocalizedName, this.GuiFaction.IconAndTitle));
	}

	/// <summary>
	/// The logo of the empire's faction in that size; the random faction's logo when the player's
	/// empire has not met it.
	/// </summary>
	public Texture2D GetImageTexture(StaticString size, Empire playerEmpire)
	{
		if (GuiEmpire.IsUnknownTo(this.Empire, playerEmpire))
		{
			return this.GuiFaction.GetRandomImageTexture(size);
		}

		return this.GuiFaction.GetImageTexture(size, true);
	}

	/// <summary>
	/// Whether the player's empire has not met the empire yet; an empire knows itself, and an
	/// empire without diplomacy (no player's empire, a minor empire) knows everyone.
	/// </summary>
	private static bool IsUnknownTo(Empire empire, Empire playerEmpire)
	{
		if (empire == null || playerEmpire == null || empire == playerEmpire)
		{
			return false;
		}

		DepartmentOfForeignAffairs departmentOfForeignAffairs = playerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs == null)
		{
			return false;
		}

		DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
		return diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown;
	}
}

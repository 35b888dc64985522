/// <summary>
/// Wraps a Faction for display, resolving its title, description, icon symbol and textures from GUI
/// elements looked up by name through the GUI service's panel helper. The helper and each element
/// are fetched on first use and kept in fields, and a lookup that finds nothing is tried again on
/// the next access. Outside a game, a random faction uses the shared random-faction element;
/// otherwise the element named after the affinity mapping is used. The static IsValidCustomFaction
/// checks a custom faction against the affinity and trait databases and reports the first failure
/// as a GuiError.
/// </summary>
public class GuiFaction : IImageFeatureProvider, ITitleFeatureProvider
{
	// Fields
	private Cyrotor.Unity.Gui.GuiElement factionGuiElement;
	private Cyrotor.Unity.Gui.ExtendedGuiElement randomFactionExtGuiElement;
	private Cyrotor.Unity.Gui.ExtendedGuiElement affinityMappingExtGuiElement;
	private Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper;
	public static readonly string FactionRandomMappingName = "FactionRandom";
	public static readonly string FactionIsNotCustom = "Faction_FactionIsNotCustom";
	public static readonly string FactionAffinityIsEmpty = "Faction_FactionAffinityIsEmpty";
	public static readonly string FactionAffinityUnknown = "Faction_FactionAffinityUnknown";
	public static readonly string FactionAffinityMappingIsEmpty = "Faction_FactionAffinityMappingIsEmpty";
	public static readonly string FactionAffinityMappingUnknown = "Faction_FactionAffinityMappingUnknown";
	public static readonly string FactionTraitIsNotCustom = "Faction_FactionTraitIsNotCustom";
	public static readonly string FactionPointsOverMaximum = "Faction_FactionPointsOverMaximum";
	
	
	// Methods
	public GuiFaction(Faction faction)
	{
		this.Faction = faction;
		// Every property dereferences Faction, so this asserts that one was given.
		Cyrotor.Diagnostics.Assert(this.Faction != null);
	}
	
	
	// Properties
	
	public Faction Faction { get; private set; }
	
	
	public string Name
	{
		get
		{
			return this.Faction.Name;
		}
	}
	
	
	public string LocalizedName
	{
		get
		{
			return this.Faction.LocalizedName;
		}
	}
	
	
	public string Title
	{
		get
		{
			// Uses the GUI element's localized title when one is found; otherwise the faction's
			// localized name is passed through the localizer again.
			if (FactionGuiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(FactionGuiElement.Title);
			}
			return AgeLocalizer.Instance.LocalizeString(this.Faction.LocalizedName);
		}
	}
	
	
	public string Description
	{
		get
		{
			if (FactionGuiElement != null)
			{
				return FactionGuiElement.Description;
			}
			return this.Faction.LocalizedDescription;
		}
	}
	
	
	public string Icon
	{
		get
		{
			// Outside a game, a random faction shows the random-faction symbol. In game, or for
			// any other faction, the affinity mapping element's symbol is shown, or a literal
			// notice text when that element is missing.
			if (GameManager.IsInGame || !this.Faction.IsRandom)
			{
				if (AffinityMappingExtGuiElement != null)
				{
					return AffinityMappingExtGuiElement.SymbolString;
				}

				return "Missing AffinityMapping ExtendedGuiElement";
			}
			return RandomFactionExtGuiElement.SymbolString;
		}
	}
	
	
	public string IconAndTitle
	{
		get
		{
			// Each use of Icon runs through the element getters again. An empty symbol returns the
			// bare title with no leading space.
			if (string.IsNullOrEmpty(Icon))
			{
				return Title;
			}
			return Icon + " " + Title;
		}
	}
	
	
	public bool IsStandard
	{
		get
		{
			return this.Faction.IsStandard;
		}
	}
	
	
	public bool IsCustom
	{
		get
		{
			return this.Faction.IsCustom;
		}
	}
	
	
	public bool IsRandom
	{
		get
		{
			return this.Faction.IsRandom;
		}
	}
	
	
	public Cyrotor.Unity.Gui.ExtendedGuiElement RandomFactionExtGuiElement
	{
		get
		{
			// The element is cached only after a lookup succeeds. The as-cast gives null when the
			// element found is not an ExtendedGuiElement, and in that case the lookup repeats on
			// every access.
			if (this.randomFactionExtGuiElement == null)
			{
				Cyrotor.Unity.Gui.GuiElement guiElement;
				if (!GuiPanelHelper.TryGetGuiElement(GuiFaction.FactionRandomMappingName, out guiElement))
				{
					Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the Random Faction");
				}
				else
				{
					this.randomFactionExtGuiElement = (guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement);
				}
			}
			return this.randomFactionExtGuiElement;
		}
	}
	
	
	private Cyrotor.Unity.Gui.IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			// Fetched from the IGuiService on first access and reused afterwards.
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GuiPanelHelper;
				Cyrotor.Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}
	
	
	private Cyrotor.Unity.Gui.GuiElement FactionGuiElement
	{
		get
		{
			// Outside a game, a random faction uses the random-faction element in place of its
			// own. This branch bypasses factionGuiElement entirely.
			if (this.Faction.IsRandom && !GameManager.IsInGame)
			{
				return RandomFactionExtGuiElement;
			}
			// The out argument writes straight into factionGuiElement, and the lookup runs again
			// while that field is null. A missing element is logged only for non-custom factions;
			// Title and Description then fall back to the faction's own name and description.
			if (this.factionGuiElement == null && !GuiPanelHelper.TryGetGuiElement(this.Faction.Name, out this.factionGuiElement) && !this.IsCustom)
			{
				Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the faction {0}", new object[]
					{
						this.Faction.Name
					});
			}
			return this.factionGuiElement;
		}
	}
	
	
	private Cyrotor.Unity.Gui.ExtendedGuiElement AffinityMappingExtGuiElement
	{
		get
		{
			// A faction with no affinity mapping never does the lookup and gets null.
			if (this.affinityMappingExtGuiElement == null && this.Faction.AffinityMapping != null)
			{
				Cyrotor.Unity.Gui.GuiElement guiElement;
				if (!GuiPanelHelper.TryGetGuiElement(this.Faction.AffinityMapping.Name, out guiElement))
				{
					Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the affinity mapping {0}", new object[]
						{
							this.Faction.AffinityMapping.Name
						});
				}
				else
				{
					this.affinityMappingExtGuiElement = (guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement);
				}
			}
			return this.affinityMappingExtGuiElement;
		}
	}
	
	
	public class Comparer : System.Collections.Generic.Comparer<GuiFaction>
	{
		// Methods
		public Comparer()
		{
		}
		
		public override int Compare(GuiFaction x, GuiFaction y)
		{
			// Custom factions sort after all others and among themselves by name; the rest sort by
			// Priority. For example, factions with Priority 2 and 5 and one custom faction come
			// out in that order.
			if (x.IsCustom && y.IsCustom)
			{
				return x.Faction.Name.CompareTo(y.Faction.Name);
			}
			if (x.IsCustom)
			{
				return 1;
			}
			if (y.IsCustom)
			{
				return -1;
			}
			return x.Faction.Priority.CompareTo(y.Faction.Priority);
		}
	}

	
	/// <summary>
	/// The checks run in a fixed order. The first failure adds exactly one GuiError to guiErrors,
	/// when a list is given, and returns false, so later checks are skipped.
	/// </summary>
	public static bool IsValidCustomFaction(Faction customFaction, System.Collections.Generic.List<GuiError> guiErrors = null)
	{
		if (customFaction == null)
		{
			throw new System.ArgumentNullException("customFaction");
		}

		if (!customFaction.IsCustom)
		{
			GuiError.Add(guiErrors, FactionIsNotCustom);

			return false;
		}

		if (string.IsNullOrEmpty(customFaction.Affinity))
		{
			GuiError.Add(guiErrors, FactionAffinityIsEmpty);

			return false;
		}
		// The affinity name must exist in the FactionAffinity database, and the entry found
		// supplies the Cost that sets the point budget below.
		Cyrotor.Unity.Framework.IDatabase<FactionAffinity> database = Cyrotor.Unity.Framework.Databases.GetDatabase<FactionAffinity>(true);
		FactionAffinity faction = null;
		if (!database.TryGetValue(customFaction.Affinity, out faction))
		{
			GuiError.Add(guiErrors, FactionAffinityUnknown, customFaction.Affinity);

			return false;
		}

		if (string.IsNullOrEmpty(customFaction.AffinityMapping))
		{
			GuiError.Add(guiErrors, FactionAffinityMappingIsEmpty);

			return false;
		}
		Cyrotor.Unity.Framework.IDatabase<FactionTrait> factionTraitDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<FactionTrait>(true);
		FactionTrait factionTrait = null;
		// The affinity mapping name is looked up in the FactionTrait database, and only its
		// presence is checked.
		if (!factionTraitDatabase.TryGetValue(customFaction.AffinityMapping, out factionTrait))
		{
			GuiError.Add(guiErrors, FactionAffinityMappingUnknown, customFaction.AffinityMapping);

			return false;
		}

		// A null Traits array skips this check. Otherwise every listed trait must be custom, and
		// the first one that is not becomes the error subject.
		if (null != customFaction.Traits)
		{
			for (int i = 0; i < customFaction.Traits.Length; i++)
			{
				if (!customFaction.Traits[i].IsCustom)
				{
					GuiError.Add(guiErrors, FactionTraitIsNotCustom, customFaction.Traits[i].Name);

					return false;
				}
			}
		}

		// The budget is twice the affinity's cost, reduced by the cost of each trait that
		// EnumerableTraits yields. An affinity costing 10 gives 20; traits costing 8 and 15 leave
		// -3, so the check fails with subject "-3". Spending exactly 20 leaves 0 and passes.
		int maximum = faction.Cost * 2;

		foreach (FactionTrait trait in global::Faction.EnumerableTraits(customFaction))
		{
			maximum -= trait.Cost;
		}

		if (maximum < 0)
		{
			GuiError.Add(guiErrors, FactionPointsOverMaximum, maximum.ToString());

			return false;
		}

		return true;
	}

	public UnityEngine.Texture2D GetImageTexture(Cyrotor.StaticString size, bool forceInGame = false)
	{
		UnityEngine.Texture2D result;
		// forceInGame lets a caller get the affinity mapping texture for a random faction even
		// outside a game, as in the in-game branch of Icon.
		if (forceInGame || GameManager.IsInGame || !this.Faction.IsRandom)
		{
			this.GuiPanelHelper.TryGetTextureFromIcon(this.AffinityMappingExtGuiElement, size, out result);
		}
		else
		{
			this.GuiPanelHelper.TryGetTextureFromIcon(this.RandomFactionExtGuiElement, size, out result);
		}
		return result;
	}


	public UnityEngine.Texture2D GetRandomImageTexture(Cyrotor.StaticString size)
	{
		UnityEngine.Texture2D result;
		// Always uses the random-faction element, whatever the game state, and returns null when
		// no texture is found.
		if (this.GuiPanelHelper.TryGetTextureFromIcon(this.RandomFactionExtGuiElement, size, out result))
		{
			return result;
		}
		return null;
	}


	public bool TryGetTextureFromIcon(Cyrotor.StaticString size, out UnityEngine.Texture2D texture)
	{
		// Outside a game, a random faction goes through FactionGuiElement, which then returns the
		// random-faction element; otherwise the affinity mapping element is used.
		if (!GameManager.IsInGame && this.Faction.IsRandom)
		{
			if (this.GuiPanelHelper.TryGetTextureFromIcon(this.FactionGuiElement, size, out texture))
			{
				return true;
			}
		}
		else if (this.GuiPanelHelper.TryGetTextureFromIcon(this.AffinityMappingExtGuiElement, size, out texture))
		{
			return true;
		}
		// Every failed path clears texture, so a false result always comes with null.
		texture = null;
		return false;
	}


	public override string ToString()
	{
		return this.LocalizedName;
	}
}

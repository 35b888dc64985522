/*
 * Wraps a FactionTrait for display and sorting. The constructor builds a tree of wrappers: one for
 * each sub-trait, recursively, and for an affinity also one for its default affinity mapping.
 * Category and SubCategory strings select a TraitType, which picks the icon source and is the
 * first sort key. Title, description and texture come from a GUI element named after the trait,
 * fetched through the GUI service's panel helper and cached once found. GenerateTooltip fills an
 * AgeTooltip for the trait, or for a constructible or technology when an override or an unlock
 * command applies.
 */
using System.Linq;
using UnityEngine;

public class GuiFactionTrait : System.IComparable, System.IComparable<GuiFactionTrait>, ITitleFeatureProvider
{
	// Fields
	private Cyrotor.Unity.Gui.GuiElement factionTraitGuiElement;
	private Cyrotor.Unity.Gui.ExtendedGuiElement subCategoryExtendedGuiElement;
	private Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper;
	/// <summary>
	/// Filled by the constructor with one wrapper for each sub-trait, each built the same way, so
	/// the whole sub-trait tree is wrapped up front.
	/// </summary>
	public System.Collections.Generic.List<GuiFactionTrait> SubGuiTraits;
	
	
	// Methods
	public GuiFactionTrait(FactionTrait factionTrait)
	{
		this.FactionTrait = factionTrait;
		this.SubGuiTraits = new System.Collections.Generic.List<GuiFactionTrait>();
		foreach (FactionTrait subFactionTrait in this.FactionTrait.SubTraits)
		{
			this.SubGuiTraits.Add(new GuiFactionTrait(subFactionTrait));
		}
		if (this.IsAffinity)
		{
			FactionAffinity affinity = this.FactionTrait as FactionAffinity;
			FactionTrait defaultAffinityMapping = null;
			// The default mapping reference is resolved to a FactionTrait. It is wrapped only when
			// it resolves and is a FactionAffinityMapping; otherwise DefaultGuiAffinityMapping is
			// null.
			Cyrotor.Unity.Xml.XmlNamedReference.GetInstanceFromXmlReference<FactionTrait>(affinity.DefaultAffinityMapping, ref defaultAffinityMapping);
			if (defaultAffinityMapping != null && defaultAffinityMapping is FactionAffinityMapping)
			{
				DefaultGuiAffinityMapping = new GuiFactionTrait(defaultAffinityMapping);
			}
			else
			{
				DefaultGuiAffinityMapping = null;
			}
		}
	}
	
	
	// Properties
	public FactionTrait FactionTrait { get; private set; }
	
	
	public bool IsAffinity
	{
		get
		{
			return this.FactionTrait.Category == "FactionAffinity";
		}
	}
	
	
	public bool IsAffinityMapping
	{
		get
		{
			return this.FactionTrait.Category == "FactionAffinityMapping";
		}
	}
	
	
	public bool IsHidden
	{
		get
		{
			return this.FactionTrait.IsHidden;
		}
	}
	
	
	public bool ShowInCustom
	{
		get
		{
			return this.FactionTrait.IsCustom;
		}
	}
	
	
	public GuiFactionTrait.TraitType Type
	{
		get
		{
			// The tests run in order and the first match wins. A trait in the FactionAffinity
			// category, or any trait with SubCategory AffinityTrait, is Affinity, although
			// IsAffinity is true only for the first case. A trait that matches no test is Unknown.
			if (this.FactionTrait.Category == "FactionAffinity" || this.FactionTrait.SubCategory == "AffinityTrait")
			{
				return GuiFactionTrait.TraitType.Affinity;
			}
			if (this.FactionTrait.Category == "FactionAffinityMapping")
			{
				return GuiFactionTrait.TraitType.AffinityMapping;
			}
			if (this.FactionTrait.SubCategory == "StandardTrait")
			{
				return GuiFactionTrait.TraitType.Standard;
			}
			if (this.FactionTrait.SubCategory == "FactionTechnologyTrait")
			{
				return GuiFactionTrait.TraitType.FactionTechnology;
			}
			if (this.FactionTrait.SubCategory == "UnitTrait")
			{
				return GuiFactionTrait.TraitType.Unit;
			}
			if (this.FactionTrait.SubCategory == "MainQuestTrait")
			{
				return GuiFactionTrait.TraitType.MainQuest;
			}
			if (this.FactionTrait.SubCategory == "DustEclipseTrait")
			{
				return GuiFactionTrait.TraitType.DustEclipseTrait;
			}
			return GuiFactionTrait.TraitType.Unknown;
		}
	}
	
	
	public string Title
	{
		get
		{
			if (FactionTraitGuiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(FactionTraitGuiElement.Title);
			}
			return "#FF0000#Missing GuiElement #REVERT#(" + this.FactionTrait.Name + ")";
		}
	}
	
	
	public string Description
	{
		get
		{
			if (FactionTraitGuiElement != null)
			{
				return FactionTraitGuiElement.Description;
			}
			return "#FF0000#Missing GuiElement #REVERT#(" + this.FactionTrait.Name + ")";
		}
	}
	
	
	public string Icon
	{
		get
		{
			// An affinity mapping's icon comes from the element named after the trait itself,
			// looked up on every access with no caching. All other types use the cached element
			// named after their sub-category.
			if (this.Type == GuiFactionTrait.TraitType.AffinityMapping)
			{
				Cyrotor.Unity.Gui.GuiElement guiElement;
				if (!GuiPanelHelper.TryGetGuiElement(Name, out guiElement))
				{
					Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the affinity mapping {0}", new object[]
						{
							Name
						});
					return string.Empty;
				}
				Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
				// An element that is not an ExtendedGuiElement has no symbol, so the problem is
				// logged and an empty string is returned.
				if (extendedGuiElement == null)
				{
					Cyrotor.Diagnostics.LogWarning("The affinity mapping GuiElement {0} is not an ExtendedGuiElement", new object[]
						{
							Name
						});
					return string.Empty;
				}
				return extendedGuiElement.SymbolString;
			}
			else if (SubCategoryExtendedGuiElement != null)
			{
				return SubCategoryExtendedGuiElement.SymbolString;
			}
			return string.Empty;
		}
	}
	
	
	public string IconAndTitle
	{
		get
		{
			if (string.IsNullOrEmpty(Icon))
			{
				return Title;
			}
			return Icon + " " + Title;
		}
	}
	
	
	public string Name
	{
		get
		{
			return this.FactionTrait.Name;
		}
	}
	
	
	public string Family
	{
		get
		{
			return this.FactionTrait.Family;
		}
	}
	
	
	public GuiFactionTrait DefaultGuiAffinityMapping { get; private set; }
	
	
	/// <summary>
	/// Never assigned in this class; MaxLevel returns 0 while it is null.
	/// </summary>
	public System.Collections.Generic.List<GuiFactionTrait> RootTraits { get; set; }
	
	
	public string Root
	{
		get
		{
			return this.FactionTrait.Root;
		}
	}
	
	
	public int Level
	{
		get
		{
			return (int)this.FactionTrait.Level;
		}
	}
	
	
	public int MaxLevel
	{
		get
		{
			if (this.RootTraits == null)
			{
				return 0;
			}
			// Takes the highest Level among RootTraits, so levels 1, 2 and 3 give 3. An empty but
			// non-null list makes Max throw, so the list must be null or non-empty.
			return this.RootTraits.Max((GuiFactionTrait guiTrait) => guiTrait.Level);
		}
	}
	
	
	public int Cost
	{
		get
		{
			return this.FactionTrait.Cost;
		}
	}
	
	
	public int MaxPoints
	{
		get
		{
			// Only an affinity has a point budget, which is its Cost; every other trait reports 0.
			// IsValidCustomFaction allows twice this value in total.
			FactionAffinity faction = this.FactionTrait as FactionAffinity;
			if (faction != null)
			{
				return faction.Cost;
			}
			return 0;
		}
	}
	
	
	private Cyrotor.Unity.Gui.IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GuiPanelHelper;
				Cyrotor.Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}
	
	
	private Cyrotor.Unity.Gui.GuiElement FactionTraitGuiElement
	{
		get
		{
			// The out argument writes straight into the cache field, so a found element is reused.
			// A missing element is looked up and logged again on each access, and Title and
			// Description then show a marked placeholder with the trait name.
			if (this.factionTraitGuiElement == null && !GuiPanelHelper.TryGetGuiElement(this.FactionTrait.Name, out this.factionTraitGuiElement))
			{
				Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the faction trait {0}", new object[]
					{
						this.FactionTrait.Name
					});
			}
			return this.factionTraitGuiElement;
		}
	}
	
	
	private Cyrotor.Unity.Gui.ExtendedGuiElement SubCategoryExtendedGuiElement
	{
		get
		{
			// A null SubCategory and a failed lookup are both logged. The as-cast also gives null
			// for a non-extended element, and any null result means the lookup repeats on the next
			// access.
			if (this.subCategoryExtendedGuiElement == null)
			{
				Cyrotor.Unity.Gui.GuiElement guiElement = null;
				if (this.FactionTrait.SubCategory != null)
				{
					if (!GuiPanelHelper.TryGetGuiElement(this.FactionTrait.SubCategory, out guiElement))
					{
						Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the faction trait subcategory {0}", new object[]
							{
								this.FactionTrait.SubCategory
							});
					}
				}
				else
				{
					Cyrotor.Diagnostics.LogWarning("Cannot find a subcategory for the faction trait {0}", new object[]
						{
							this.FactionTrait.Name
						});
				}
				this.subCategoryExtendedGuiElement = (guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement);
			}
			return this.subCategoryExtendedGuiElement;
		}
	}
	
	
	public int CompareTo(GuiFactionTrait other)
	{
		// TraitType order is the main key, so Affinity traits sort first and Unknown last. Within
		// one type, localized titles are compared using culture-sensitive string comparison.
		if (this.Type != other.Type)
		{
			return this.Type.CompareTo(other.Type);
		}
		return this.Title.CompareTo(other.Title);
	}
	
	
	public int CompareTo(object obj)
	{
		return this.CompareTo((GuiFactionTrait)obj);
	}
	
	
	/// <summary>
	/// Declaration order is the sort order used by CompareTo, so reordering these members changes
	/// how trait lists are sorted.
	/// </summary>
	public enum TraitType
	{
		Affinity,
		AffinityMapping,
		MainQuest,
		DustEclipseTrait,
		Standard,
		FactionTechnology,
		Unit,
		Unknown
	}


	public UnityEngine.Texture2D GetImageTexture(Cyrotor.StaticString size)
	{
		UnityEngine.Texture2D texture2D;
		// The success flag is ignored; the texture is null when lookup fails.
		TryGetTextureFromIcon(size, out texture2D);
		return texture2D;
	}


	public bool TryGetTextureFromIcon(Cyrotor.StaticString size, out UnityEngine.Texture2D texture)
	{
		// The texture comes from the trait's own GUI element, not from the sub-category element.
		if (GuiPanelHelper.TryGetTextureFromIcon(this.FactionTraitGuiElement, size, out texture))
		{
			return true;
		}
		texture = null;
		return false;
	}


	public override string ToString()
	{
		return this.Name;
	}


	public void GenerateTooltip(AgeTooltip ageTooltip, Cyrotor.StaticString relatedAffinity)
	{
		// These defaults describe the trait itself; the branches below may replace Class, Content
		// and ClientData.
		ageTooltip.Class = "FactionTrait";
		ageTooltip.Content = this.FactionTrait.Name;
		ageTooltip.ClientData = this.FactionTrait;
		if (this.FactionTrait.TooltipOverride != null)
		{
			FactionTraitTooltipOverride.OverrideType type = this.FactionTrait.TooltipOverride.Type;
			// A Constructible override uses that element's tooltip class, data and name. GetValue
			// is used here, so the named element must exist in the database.
			if (type == FactionTraitTooltipOverride.OverrideType.Constructible)
			{
				Cyrotor.Unity.Framework.IDatabase<ConstructibleElement> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ConstructibleElement>(false);
				ConstructibleElement constructibleElement = database.GetValue(this.FactionTrait.TooltipOverride.OverrideName);
				ageTooltip.Class = constructibleElement.TooltipClass;
				ageTooltip.ClientData = constructibleElement;
				ageTooltip.Content = constructibleElement.Name;
			}
			else if (type == FactionTraitTooltipOverride.OverrideType.Technology)
			{
				Cyrotor.Unity.Framework.IDatabase<DepartmentOfScience.ConstructibleElement> technologyDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
				DepartmentOfScience.ConstructibleElement technologyElement;
				// A Technology override builds the technology tooltip for relatedAffinity in the
				// AccessGranted state. An unknown name leaves the trait defaults in place.
				if (technologyDatabase.TryGetValue(this.FactionTrait.TooltipOverride.OverrideName, out technologyElement))
				{
					DepartmentOfScience.BuildTechnologyTooltipWithAffinity(technologyElement as TechnologyDefinition, relatedAffinity, ageTooltip, MultipleConstructibleTooltipData.TechnologyState.AccessGranted);
				}
			}
		}
		else if (this.FactionTrait.Commands != null && this.FactionTrait.Commands.Length > 0 && this.FactionTrait.Commands[0].Name == "UnlockTechnology")
		{
			// With no override, a trait whose first command is UnlockTechnology shows the
			// technology named by that command's first argument, in the Unlocked state. Any other
			// command keeps the trait tooltip.
			Cyrotor.Unity.Framework.IDatabase<DepartmentOfScience.ConstructibleElement> technologyDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			DepartmentOfScience.ConstructibleElement technologyElement;
			if (technologyDatabase.TryGetValue(this.FactionTrait.Commands[0].Arguments[0], out technologyElement))
			{
				DepartmentOfScience.BuildTechnologyTooltipWithAffinity(technologyElement as TechnologyDefinition, relatedAffinity, ageTooltip, MultipleConstructibleTooltipData.TechnologyState.Unlocked);
			}
		}
	}
}

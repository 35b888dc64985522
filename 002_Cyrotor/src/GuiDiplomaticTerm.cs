using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// What the negotiation panels show of one diplomatic term: its title and icon (those of the
/// resource or booster it exchanges, for an exchange), its tooltip, its cost to the empire which
/// proposes it, the stock the providing empire holds of what it exchanges, and the relation score
/// modifiers that set its price.
/// </summary>
public class GuiDiplomaticTerm
{
	private IGuiPanelHelper guiPanelHelper;

	private GuiElement termGuiElement;

	private GuiElement exchangedGuiElement;

	public GuiDiplomaticTerm(DiplomaticTerm term)
	{
		if (term == null)
		{
			throw new System.ArgumentNullException("term");
		}

		this.Term = term;
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
		if (this.Term.Definition != null && !this.guiPanelHelper.TryGetGuiElement(this.Term.Definition.Name, out this.termGuiElement))
		{
			Diagnostics.LogWarning("Cannot find a GuiElement for the diplomatic term {0}", this.Term.Definition.Name);
		}

		StaticString exchangedName = this.ExchangedName;
		if (!StaticString.IsNullOrEmpty(exchangedName))
		{
			this.guiPanelHelper.TryGetGuiElement(exchangedName, out this.exchangedGuiElement);
		}

		this.RefreshStock();
	}

	public DiplomaticTerm Term { get; private set; }

	public Color IconColor
	{
		get
		{
			ExtendedGuiElement extendedGuiElement = this.termGuiElement as ExtendedGuiElement;
			return (extendedGuiElement != null && this.exchangedGuiElement == null) ? extendedGuiElement.Color : Color.white;
		}
	}

	public Texture2D IconTexture
	{
		get
		{
			Texture2D texture;
			GuiElement guiElement = this.exchangedGuiElement ?? this.termGuiElement;
			if (guiElement != null && this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				return texture;
			}

			return null;
		}
	}

	/// <summary>
	/// The net income per turn the providing empire has of the exchanged resource; 0 for any other
	/// term.
	/// </summary>
	public float NetValue { get; private set; }

	/// <summary>
	/// What the providing empire holds of what the term exchanges: its stock of the resource, or its
	/// boosters of that kind in its vault; 0 for any other term.
	/// </summary>
	public float StockValue { get; private set; }

	/// <summary>
	/// Whether the term exchanges a quantity (of a resource or of boosters) that the player sets.
	/// </summary>
	public bool IsQuantified
	{
		get
		{
			return this.Term is DiplomaticTermResourceExchange || this.Term is DiplomaticTermBoosterExchange;
		}
	}

	/// <summary>
	/// The quantity the term exchanges: the amount of the resource, or the number of boosters; 0 for
	/// any other term.
	/// </summary>
	public float Amount
	{
		get
		{
			DiplomaticTermResourceExchange resourceExchange = this.Term as DiplomaticTermResourceExchange;
			if (resourceExchange != null)
			{
				return resourceExchange.Amount;
			}

			DiplomaticTermBoosterExchange boosterExchange = this.Term as DiplomaticTermBoosterExchange;
			if (boosterExchange != null && boosterExchange.BoosterGUID != null)
			{
				return boosterExchange.BoosterGUID.Length;
			}

			return 0f;
		}
	}

	public string Title
	{
		get
		{
			GuiElement guiElement = this.exchangedGuiElement ?? this.termGuiElement;
			if (guiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			}

			// The red text makes a missing entry visible in the UI instead of showing an empty title.
			return "#FF0000#Missing GuiElement #REVERT#(" + ((this.Term.Definition != null) ? this.Term.Definition.Name.ToString() : string.Empty) + ")";
		}
	}

	private StaticString ExchangedName
	{
		get
		{
			DiplomaticTermResourceExchange resourceExchange = this.Term as DiplomaticTermResourceExchange;
			if (resourceExchange != null)
			{
				return resourceExchange.ResourceName;
			}

			DiplomaticTermBoosterExchange boosterExchange = this.Term as DiplomaticTermBoosterExchange;
			if (boosterExchange != null)
			{
				return boosterExchange.BoosterDefinitionName;
			}

			return StaticString.Empty;
		}
	}

	/// <summary>
	/// Shows what the term costs the empire which proposes it, one amount by resource; "-" when it
	/// costs nothing.
	/// </summary>
	public void DisplayCost(AgePrimitiveLabel label)
	{
		if (label == null)
		{
			return;
		}

		Empire empire = this.Term.EmpireWhichProposes;
		Dictionary<StaticString, float> costs = new Dictionary<StaticString, float>();
		List<StaticString> resourceNames = new List<StaticString>();
		IDiplomaticCost[] diplomaticCosts = this.Term.DiplomaticCosts;
		for (int index = 0; diplomaticCosts != null && index < diplomaticCosts.Length; index++)
		{
			IDiplomaticCost diplomaticCost = diplomaticCosts[index];
			if (diplomaticCost == null || StaticString.IsNullOrEmpty(diplomaticCost.ResourceName))
			{
				continue;
			}

			float value = diplomaticCost.GetValueFor(empire, this.Term);
			if (!costs.ContainsKey(diplomaticCost.ResourceName))
			{
				costs.Add(diplomaticCost.ResourceName, 0f);
				resourceNames.Add(diplomaticCost.ResourceName);
			}

			costs[diplomaticCost.ResourceName] += value;
		}

		StringBuilder costText = new StringBuilder();
		for (int index = 0; index < resourceNames.Count; index++)
		{
			float value = costs[resourceNames[index]];
			if (value <= 0f)
			{
				continue;
			}

			if (costText.Length > 0)
			{
				costText.Append(" ");
			}

			costText.Append(GuiFormater.FormatInstantCost(empire, value, resourceNames[index], false, 1));
		}

		label.Text = (costText.Length > 0) ? costText.ToString() : "-";
	}

	/// <summary>
	/// The empire that pays the term's costs: the first of the proposing, providing and receiving
	/// empires that a cost of the term charges; the proposing empire when the term costs nothing.
	/// </summary>
	public Empire GetPayingEmpire()
	{
		IDiplomaticCost[] diplomaticCosts = this.Term.DiplomaticCosts;
		if (diplomaticCosts != null && this.Term.EmpireWhichProposes != null && this.Term.EmpireWhichProvides != null && this.Term.EmpireWhichReceives != null)
		{
			Empire[] empires = new Empire[]
			{
				this.Term.EmpireWhichProposes,
				this.Term.EmpireWhichProvides,
				this.Term.EmpireWhichReceives
			};
			for (int empireIndex = 0; empireIndex < empires.Length; empireIndex++)
			{
				for (int index = 0; index < diplomaticCosts.Length; index++)
				{
					if (diplomaticCosts[index] != null && diplomaticCosts[index].GetValueFor(empires[empireIndex], this.Term) > 0f)
					{
						return empires[empireIndex];
					}
				}
			}
		}

		return this.Term.EmpireWhichProposes;
	}

	public void GenerateTooltip(AgeTooltip ageTooltip)
	{
		if (ageTooltip == null)
		{
			return;
		}

		ageTooltip.Class = "Simple";
		ageTooltip.ClientData = null;
		ageTooltip.Content = (this.termGuiElement != null) ? this.termGuiElement.Description : string.Empty;
	}

	/// <summary>
	/// The modifiers of the relation score that the term's price weighs (the categories of its
	/// GuiElement), in the relation of the proposing empire toward its counterpart: the receiver
	/// when the proposer provides, the provider otherwise.
	/// </summary>
	public List<DiplomaticRelationScore.ModifiersData> GetPriceModifiers()
	{
		List<DiplomaticRelationScore.ModifiersData> modifiers = new List<DiplomaticRelationScore.ModifiersData>();
		DiplomaticTermGuiElement diplomaticTermGuiElement = this.termGuiElement as DiplomaticTermGuiElement;
		Empire empire = this.Term.EmpireWhichProposes;
		if (diplomaticTermGuiElement == null || empire == null || this.Term.EmpireWhichProvides == null || this.Term.EmpireWhichReceives == null)
		{
			return modifiers;
		}

		Empire counterpart = (empire.Index == this.Term.EmpireWhichProvides.Index) ? this.Term.EmpireWhichReceives : this.Term.EmpireWhichProvides;
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation diplomaticRelation = (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(counterpart) : null;
		if (diplomaticRelation == null)
		{
			return modifiers;
		}

		List<StaticString> categories = diplomaticTermGuiElement.PriceModifierCategories;
		modifiers.AddRange(diplomaticRelation.Score.MofifiersDatas.Where((DiplomaticRelationScore.ModifiersData match) => categories.Contains(match.Category) && match.ModifiersCount > 0));
		return modifiers;
	}

	private void RefreshStock()
	{
		this.StockValue = 0f;
		this.NetValue = 0f;
		Empire provider = this.Term.EmpireWhichProvides;
		if (provider == null)
		{
			return;
		}

		DiplomaticTermResourceExchange resourceExchange = this.Term as DiplomaticTermResourceExchange;
		if (resourceExchange != null)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = provider.GetAgency<DepartmentOfTheTreasury>();
			float value;
			if (departmentOfTheTreasury != null && departmentOfTheTreasury.TryGetResourceStockValue(provider.SimulationObject, resourceExchange.ResourceName, out value, true))
			{
				this.StockValue = value;
			}

			if (departmentOfTheTreasury != null && departmentOfTheTreasury.TryGetNetResourceValue(provider.SimulationObject, resourceExchange.ResourceName, out value, true))
			{
				this.NetValue = value;
			}

			return;
		}

		DiplomaticTermBoosterExchange boosterExchange = this.Term as DiplomaticTermBoosterExchange;
		if (boosterExchange != null)
		{
			DepartmentOfEducation departmentOfEducation = provider.GetAgency<DepartmentOfEducation>();
			if (departmentOfEducation != null)
			{
				this.StockValue = departmentOfEducation.GetVaultItems<BoosterDefinition>().Count((VaultItem vaultItem) => vaultItem.Constructible.Name == boosterExchange.BoosterDefinitionName);
			}
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The abilities (capacities) of a unit, of a unit design or of anything that has abilities (an
/// IUnitAbilityController, the context): one FeatureItemCapacity an ability. Abilities of the same
/// name are shown once, at the highest level given. The feature fits its height to its abilities
/// unless ResizeSelf is off (its holder scrolls them); with none, it hides.
/// </summary>
public class PanelFeatureCapacities : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgeTransform CapacitiesTable;

	public Transform CapacityPrefab;

	private readonly List<UnitAbilityReference> abilities = new List<UnitAbilityReference>();

	public PanelFeatureCapacities()
	{
		this.ResizeSelf = true;
	}

	public bool ResizeSelf { get; set; }

	public override StaticString InternalName
	{
		get
		{
			return "Capacities";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// The abilities shown (as last shown).
	/// </summary>
	public IList<UnitAbilityReference> Abilities
	{
		get
		{
			return this.abilities.AsReadOnly();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.abilities.Clear();
		IUnitAbilityController controller = this.context as IUnitAbilityController;
		UnitAbilityReference[] references = (controller != null) ? controller.GetAbilities() : null;
		if (references != null)
		{
			for (int index = 0; index < references.Length; index++)
			{
				int existing = this.abilities.FindIndex((UnitAbilityReference ability) => ability.Name == references[index].Name);
				if (existing < 0)
				{
					this.abilities.Add(references[index]);
				}
				else if (references[index].Level > this.abilities[existing].Level)
				{
					this.abilities[existing] = references[index];
				}
			}
		}
		if (this.CapacitiesTable != null && this.CapacityPrefab != null)
		{
			this.CapacitiesTable.Height = 0f;
			this.CapacitiesTable.ReserveChildren(this.abilities.Count, this.CapacityPrefab, "Capacity");
			this.CapacitiesTable.RefreshChildrenIList(this.abilities, this.RefreshCapacity, true, false);
			this.CapacitiesTable.ArrangeChildren();
			if (this.ResizeSelf)
			{
				base.AgeTransform.Height = this.CapacitiesTable.PixelMarginTop + this.CapacitiesTable.Height + this.CapacitiesTable.PixelMarginBottom;
			}
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = (this.abilities.Count > 0);
	}

	private void RefreshCapacity(AgeTransform tableitem, UnitAbilityReference ability, int index)
	{
		FeatureItemCapacity capacity = tableitem.GetComponent<FeatureItemCapacity>();
		if (capacity != null && base.GuiService != null)
		{
			capacity.SetContent(ability, base.GuiService.GuiPanelHelper);
		}
	}
}

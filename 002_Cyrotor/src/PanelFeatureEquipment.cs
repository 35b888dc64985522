/*
 * Lists a unit's equipped items as "slot:item" pairs separated by commas, using localized GUI
 * titles where they exist and raw names otherwise, then sizes the panel to fit the label's text.
 */
using System.Collections;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;

public class PanelFeatureEquipment : GuiPanelFeature
{
	#region Delegates

	#endregion

	#region Members

	public AgePrimitiveLabel EquipmentList;

	/// <summary>
	/// Reused between shows; setting Length to 0 clears it at the start of each one.
	/// </summary>
	private StringBuilder equipmentListString = new StringBuilder();

	#endregion

	#region Properties

	public override StaticString InternalName
	{
		get
		{
			return "Equipment";
		}
		
		// Assignments are ignored, so the name is fixed.
		protected set
		{
		}
	}

	#endregion
	
	#region Protected GuiPanelFeature Methods

	protected override IEnumerator OnShow(params object[] parameters)
	{
		GuiElement element = null;
		equipmentListString.Length = 0;

		if (this.context is IEquipmentProvider)
		{
			IEquipmentProvider equipmentProvider = this.context as IEquipmentProvider;
			if (equipmentProvider.UnitEquipmentSet.Slots != null)
			{
				string item = string.Empty;
				string slot = string.Empty;

				for (int i = 0; i < equipmentProvider.UnitEquipmentSet.Slots.Length; i++)
				{
					if (StaticString.IsNullOrEmpty(equipmentProvider.UnitEquipmentSet.Slots[i].ItemName))
					{
						continue;
					}

					// The separator depends on what was already written, not on the index, so
					// skipped empty slots never leave a stray comma: slots Head=Helm, Body=empty,
					// Hand=Sword give "Head:Helm, Hand:Sword" when no titles exist.
					if (this.equipmentListString.Length > 0)
					{
						this.equipmentListString.Append(", ");
					}

					if (GuiService.GuiPanelHelper.TryGetGuiElement(equipmentProvider.UnitEquipmentSet.Slots[i].ItemName, out element))
					{
						item = AgeLocalizer.Instance.LocalizeString(element.Title);
					}
					else
					{
						item = equipmentProvider.UnitEquipmentSet.Slots[i].ItemName;
					}

					if (GuiService.GuiPanelHelper.TryGetGuiElement(equipmentProvider.UnitEquipmentSet.Slots[i].Name, out element))
					{
						slot = AgeLocalizer.Instance.LocalizeString(element.Title);
					}
					else
					{
						slot = equipmentProvider.UnitEquipmentSet.Slots[i].Name;
					}

					this.equipmentListString.AppendFormat("{0}:{1}", slot, item);
				}
			}
		}

		this.EquipmentList.Text = this.equipmentListString.ToString();
		// Resetting the height before ComputeText lets the label measure its text afresh; the
		// panel height is then its top margin plus that measured height.
		this.EquipmentList.AgeTransform.Height = 0;
		this.EquipmentList.ComputeText();

		this.AgeTransform.Height = this.EquipmentList.AgeTransform.PixelMarginTop + this.EquipmentList.AgeTransform.Height;
        yield return base.OnShow(parameters);
	}

	#endregion
}

/*
 * Shows an infiltration action group as a title, an optional failure note, an optional "don't
 * notify" note, and a table of actions. OnLoad binds the table refresh delegate. OnShow stacks
 * each visible group below the previous one by Y, runs the base show, and then fills the table.
 * Each refreshed row adds its height to the table. The panel height is finally set from the
 * table's bottom edge.
 */
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureInfiltrationActionGroup : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgeTransform FailureGroup;

	public AgePrimitiveLabel FailureDescription;

	public AgeTransform CategoryGroup;

	public AgePrimitiveLabel CategoryDescription;

	public Transform InfiltrationActionPrefab;

	public AgeTransform InfiltrationActionTable;

	/// <summary>
	/// Bound once at load so every refresh reuses the same delegate.
	/// </summary>
	private AgeTransform.RefreshTableItem<InfiltrationAction> refreshInfiltrationActionTableItem;

	private Empire activePlayerEmpire;

	private GuiInfiltrationActionGroup infiltrationActionGroup;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "InfiltrationActionGroup";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		refreshInfiltrationActionTableItem = RefreshInfiltrationActionTableItem;
		Enable();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Reset to zero because each row refresh adds its height here. Without the reset, heights
		// would pile up across shows.
		InfiltrationActionTable.Height = 0f;
		IPlayerControllerRepositoryService service = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		activePlayerEmpire = (service.ActivePlayerController.Empire as Empire);
		infiltrationActionGroup = context as GuiInfiltrationActionGroup;
		// Falls back to the current action's name when the group has no GUI element.
		if (infiltrationActionGroup.GuiElement != null)
		{
			Title.Text = infiltrationActionGroup.GuiElement.Title;
		}
		else
		{
			Title.Text = infiltrationActionGroup.CurrentAction.Name;
		}
		FailureGroup.Visible = false;
		FailureDescription.Text = string.Empty;
		CategoryGroup.Y = FailureGroup.Y;
		if (infiltrationActionGroup.FailuresFlags.Count > 0)
		{
			FailureGroup.Visible = true;
			// Only the first failure flag is described. Its key is built from the flag, so a flag
			// X reads "%EspionageDisabledActionXDescription".
			FailureDescription.Text = AgeLocalizer.Instance.LocalizeString("%EspionageDisabledAction" + infiltrationActionGroup.FailuresFlags[0] + "Description");
			FailureGroup.Height = FailureDescription.Font.LineHeight * FailureDescription.TextLines.Count;
			// Places the category group below the failure group: Y plus height plus both margins
			// minus spacing. For example, Y 10, height 32, margins 4 and 4, and spacing 2 give 48.
			CategoryGroup.Y = FailureGroup.Y + FailureGroup.Height + FailureGroup.PixelMarginTop + FailureGroup.PixelMarginBottom - FailureGroup.VerticalSpacing;
		}
		CategoryGroup.Visible = false;
		InfiltrationActionTable.Y = CategoryGroup.Y;
		// The note is shown only when every action has DontNotifyWhenSpyUnnoticed. An empty action
		// list also matches, since 0 equals 0.
		if (infiltrationActionGroup.InfiltrationActions.Count((InfiltrationAction match) => match.DontNotifyWhenSpyUnnoticed) == infiltrationActionGroup.InfiltrationActions.Count)
		{
			CategoryGroup.Visible = true;
			CategoryDescription.Text = AgeLocalizer.Instance.LocalizeString("%DontNotifyWhenSpyUnnoticed");
			CategoryGroup.Height = CategoryDescription.Font.LineHeight * CategoryDescription.TextLines.Count;
			InfiltrationActionTable.Y = CategoryGroup.Y + CategoryGroup.Height + CategoryGroup.PixelMarginTop + CategoryGroup.PixelMarginBottom - CategoryGroup.VerticalSpacing;
		}
		yield return base.OnShow(parameters);
		if (infiltrationActionGroup != null)
		{
			// Creates enough row instances from the prefab before refreshing them.
			InfiltrationActionTable.ReserveChildren(infiltrationActionGroup.InfiltrationActions.Count, InfiltrationActionPrefab, "Item");
			InfiltrationActionTable.RefreshChildrenIList(infiltrationActionGroup.InfiltrationActions, refreshInfiltrationActionTableItem, true, false);
		}
		// The panel height ends at the table's bottom: its Y plus the height accumulated by the
		// rows, plus the bottom margin, minus spacing.
		base.AgeTransform.Height = InfiltrationActionTable.Y + InfiltrationActionTable.Height + InfiltrationActionTable.PixelMarginBottom - InfiltrationActionTable.VerticalSpacing;
	}

	protected virtual void RefreshInfiltrationActionTableItem(AgeTransform tableItem, InfiltrationAction tooltipData, int index)
	{
		InfiltrationActionItem infiltrationActionItem = tableItem.GetComponent<InfiltrationActionItem>();
		if (infiltrationActionItem == null)
		{
			return;
		}
		infiltrationActionItem.Initialize(base.GuiService);
		// Each row starts at the table's current height, so rows stack downward in list order.
		infiltrationActionItem.AgeTransform.Y = InfiltrationActionTable.Height;
		infiltrationActionItem.Show(activePlayerEmpire, tooltipData, infiltrationActionGroup, index);
		// Each row adds its own height, the vertical spacing, and twice the vertical margin.
		InfiltrationActionTable.Height += infiltrationActionItem.AgeTransform.Height + InfiltrationActionTable.VerticalSpacing + InfiltrationActionTable.VerticalMargin * 2f;
	}
}

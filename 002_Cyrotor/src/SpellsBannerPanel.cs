/*
 * Shows the spells the empire can cast in one encounter and turns a click on one into a spell
 * cursor. OnShow takes the first Encounter among its parameters, then RefreshContent rebuilds the
 * spell list and fills the table with one button per spell. Each button calls OnSpellCB on this
 * panel by method name and carries its spell definition as data. OnSpellCB replaces the current
 * encounter world cursor with a spell cursor. OnHide clears the encounter and Unbind clears the
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// The banner of the battle panel that lists the spells the empire can cast in the encounter it
/// is shown for (those whose prerequisites the empire meets); a click on one starts the spell's
/// cursor on the battle, which casts it on the tile the player picks.
/// </summary>
public class SpellsBannerPanel : GuiPlayerControllerPanel
{
	/// <summary>
	/// The buttons call this method by name on this panel's game object, so it must match OnSpellCB
	/// or clicks reach nothing.
	/// </summary>
	public const string SpellActivateMethod = "OnSpellCB";

	public AgeTransform SpellButtonsTable;

	public Transform SpellButtonPrefab;

	/// <summary>
	/// Rebuilt on each refresh; AvailableSpellDefinitions hands it out only as a read-only view.
	/// </summary>
	private readonly List<SpellDefinition> availableSpellDefinitions = new List<SpellDefinition>();

	public Encounter Encounter { get; private set; }

	public IList<SpellDefinition> AvailableSpellDefinitions
	{
		get
		{
			return this.availableSpellDefinitions.AsReadOnly();
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.BuildAvailableSpellDefinitions();
		if (this.SpellButtonsTable != null && this.SpellButtonPrefab != null)
		{
			// The table gets one "Item" child per spell before the children are filled, so the
			// buttons and spells line up by index.
			this.SpellButtonsTable.ReserveChildren(this.availableSpellDefinitions.Count, this.SpellButtonPrefab, "Item");
			this.SpellButtonsTable.RefreshChildrenIList(this.availableSpellDefinitions, this.SetupSpellButton, true, false);
			// Without an encounter, or a player controller that can send orders, the buttons are
			// shown but cannot be clicked.
			this.SpellButtonsTable.Enable = (this.Encounter != null && base.PlayerController != null && base.PlayerController.CanSendOrders());
		}
	}

	public override void Unbind()
	{
		this.availableSpellDefinitions.Clear();
		base.Unbind();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// OfType skips parameters of other types; with no Encounter among them, Encounter is null
		// and the list stays empty.
		this.Encounter = (parameters != null) ? parameters.OfType<Encounter>().FirstOrDefault() : null;
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.Encounter = null;
	}

	private void BuildAvailableSpellDefinitions()
	{
		this.availableSpellDefinitions.Clear();
		// The list was just cleared, so a missing empire or encounter leaves no spells.
		if (base.Empire == null || this.Encounter == null)
		{
			return;
		}
		IDatabase<SpellDefinition> database = Databases.GetDatabase<SpellDefinition>(false);
		if (database != null)
		{
			this.availableSpellDefinitions.AddRange(database.GetValues().Where((SpellDefinition spellDefinition) => DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, spellDefinition, ConstructionFlags.Prerequisite)));
		}
	}

	private void SetupSpellButton(AgeTransform tableItem, SpellDefinition spellDefinition, int index)
	{
		AgeControlButton button = tableItem.GetComponent<AgeControlButton>();
		if (button != null)
		{
			button.OnActivateObject = base.gameObject;
			button.OnActivateMethod = SpellsBannerPanel.SpellActivateMethod;
			button.OnActivateDataObject = spellDefinition;
		}
		GuiElement guiElement;
		// The tooltip text is the title of the GUI element named after the spell; without one, the
		// tooltip is left as it was.
		if (tableItem.AgeTooltip != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(spellDefinition.Name, out guiElement))
		{
			tableItem.AgeTooltip.Content = guiElement.Title;
		}
	}

	/// <summary>
	/// Casts the spell of the button in the battle shown by the current cursor.
	/// </summary>
	private void OnSpellCB(GameObject obj)
	{
		AgeControlButton button = (obj != null) ? obj.GetComponent<AgeControlButton>() : null;
		SpellDefinition spellDefinition = (button != null) ? (button.OnActivateDataObject as SpellDefinition) : null;
		ICursorService cursorService = Services.GetService<ICursorService>();
		// Only a click made while the encounter world cursor is current does anything; its target
		// and encounter are passed to the spell cursor along with the spell.
		EncounterWorldCursor encounterWorldCursor = (cursorService != null) ? (cursorService.CurrentCursor as EncounterWorldCursor) : null;
		if (spellDefinition == null || encounterWorldCursor == null)
		{
			return;
		}
		cursorService.ChangeCursor(typeof(EncounterSpellCursor), new object[]
		{
			encounterWorldCursor.CursorTarget,
			encounterWorldCursor.WorldEncounter,
			spellDefinition
		});
	}
}

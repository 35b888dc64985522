/*
 * Shows a game session's settings as a row of settings groups that scrolls sideways, reading the
 * current values from the session's lobby data. BuildSettingsBySubCategory groups the filtered
 * option definitions by sub-category. BuildBasicOptionsValues keeps the basic options that do not
 * head a group. BuildOptionValuesByNames fills optionValuesByName, the shared name-to-value map
 * that RefreshContent hands to every MenuSettingsGroup. OnChangeStandardOption edits that map and
 * flags a refresh. The row moves either through the next/previous arrows, which animate the
 * container to a group index, or through the UpdateDrag coroutine, which drags it with the mouse,
 * lets it coast and clamps it; both keep selectedSettingsGroupIndex and the arrow states in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Utilities;
using UnityEngine;
using UnityForge.Gui;
using UnityForge.Gui.Element;

public class GameSessionDetailsScreen : GuiScreen
{
	/// <summary>
	/// Horizontal cursor travel in pixels a pressed mouse must exceed to become a drag; UpdateDrag
	/// tests the literal 15 for this.
	/// </summary>
	public const float StartDragThreshold = 15f;

	/// <summary>
	/// Speed magnitude under which coasting is treated as stopped; UpdateDrag tests the literal
	/// 0.01 for this.
	/// </summary>
	public const float EasingAfterReleased = 0.01f;

	public AgeControlButton CancelButton;

	public AgeTransform SettingsGroupsContainer;

	public AgeTransform NextSettingsGroupArrow;

	public AgeTransform PreviousSettingsGroupArrow;

	public Transform SettingsGroupPrefab;

	public Transform ModuleSettingsGroupPrefab;

	public Transform ReadOnlySettingPrefab;

	/// <summary>
	/// Filtered options grouped under their non-empty SubCategory; the keys also tell which option
	/// names head a group.
	/// </summary>
	private Dictionary<string, List<OptionDefinition>> settingsBySubCategory = new Dictionary<string, List<OptionDefinition>>();

	/// <summary>
	/// Current value of each option as a string, keyed by option name; filled from lobby data, then
	/// edited locally by OnChangeStandardOption.
	/// </summary>
	private Dictionary<string, string> optionValuesByName = new Dictionary<string, string>();

	private IEnumerable<OptionDefinition> filteredOptionDefinitions;

	private IEnumerable<OptionDefinition> filteredBasicOptionDefinitions;

	private List<OptionDefinition> basicOptionsValues = new List<OptionDefinition>();

	/// <summary>
	/// Index of the group at the left edge; during drags it is recomputed from the container's X.
	/// </summary>
	private int selectedSettingsGroupIndex;

	/// <summary>
	/// Cursor movement during the last dragged frame; its x divided by the frame time gives the
	/// speed on release.
	/// </summary>
	private Vector2 lastOffset;

	/// <summary>
	/// Cursor position when the button went down; reset to zero when the press ends without a drag.
	/// </summary>
	private Vector2 mousePositionWhenClicked = Vector2.zero;

	private Vector2 lastCursor = Vector2.zero;

	/// <summary>
	/// Keeps the UpdateDrag loop running; OnHide clears it, so the coroutine ends on its next pass.
	/// </summary>
	private bool updateDrag;

	public float MaxAutoScrollSpeed = 400f;

	/// <summary>
	/// Caps coasting speed after release: positive speeds are capped at twice this value and
	/// negative ones at minus this value, so 600 gives 1200 and -600.
	/// </summary>
	public float MaxRemainingSpeed = 600f;

	/// <summary>
	/// Speed lost per second while coasting; at 400, a release at 1200 px/s coasts for 3 seconds.
	/// </summary>
	public float SpeedDampening = 400f;

	/// <summary>
	/// Coasting speed in pixels per second; its sign gives the direction.
	/// </summary>
	private float displacementSpeed;

	/// <summary>
	/// True from a mouse press until its release, while waiting to see whether the cursor passes
	/// the drag threshold.
	/// </summary>
	private bool dragAlmostStarted;

	private bool dragInProgress;

	private Session session;

	private AgeTransform.RefreshTableItem<KeyValuePair<string, List<OptionDefinition>>> setupAdvancedOptionsDelegate;

	private bool AdvancedDataChanged { get; set; }

	private Dictionary<StaticString, OptionDefinition> BasicOptionDefinitions { get; set; }

	private Dictionary<StaticString, OptionDefinition> OptionDefinitions { get; set; }

	private Session Session
	{
		get
		{
			return session;
		}
		set
		{
			session = value;
		}
	}

	public GameSessionDetailsScreen()
	{
		base.EnableCaptureBackgroundOnShow = true;
		base.EnableMenuAudioLayer = true;
	}

	/// <summary>
	/// While the show transition still runs, defers to a coroutine that calls this again once it
	/// ends; otherwise asks the pause screen to show after this one has hidden. Always reports the
	/// request as handled.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		if (IsShowing)
		{
			StartCoroutine(HandleCancelRequestWhenShowingFinished());
		}
		else
		{
			base.GuiService.GetGuiPanel<GamePauseScreen>().ShowWhenFinishedHiding();
		}
		return true;
	}

	public override void RefreshContent()
	{
		// Every settings group below the container, at any depth, re-reads the shared value map.
		List<MenuSettingsGroup> children = SettingsGroupsContainer.GetChildren<MenuSettingsGroup>(recursive: true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].RefreshContent(optionValuesByName, true);
		}
		base.RefreshContent();
	}

	public override bool HandleNextRequest()
	{
		OnNextSettingsGroupCB();
		return true;
	}

	public override bool HandlePreviousRequest()
	{
		OnPreviousSettingsGroupCB();
		return true;
	}

	/// <summary>
	/// Clears the session and definitions and ends the drag loop; they stay null until set again.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		Session = null;
		updateDrag = false;
		OptionDefinitions = null;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The table-fill delegate is created once per load and released in OnUnload.
		base.UseRefreshLoop = true;
		setupAdvancedOptionsDelegate = SetupAdvancedOptions;
	}

	protected override void OnUnload()
	{
		setupAdvancedOptionsDelegate = null;
		base.OnUnload();
	}

	/// <summary>
	/// Lists basic options whose names are not sub-category keys, so an option that heads a group
	/// is not also shown as a basic option. It reads settingsBySubCategory, so it must run after
	/// BuildSettingsBySubCategory. With no basic definitions it returns early and keeps the old
	/// list.
	/// </summary>
	private void BuildBasicOptionsValues()
	{
		if (filteredBasicOptionDefinitions == null)
		{
			return;
		}
		basicOptionsValues.Clear();
		Diagnostics.Assert(OptionDefinitions != null);
		foreach (OptionDefinition filteredBasicOptionDefinition in filteredBasicOptionDefinitions)
		{
			if (!settingsBySubCategory.ContainsKey(filteredBasicOptionDefinition.Name))
			{
				basicOptionsValues.Add(filteredBasicOptionDefinition);
			}
		}
	}

	/// <summary>
	/// Fills the map with basic options first, then each filtered option; missing lobby data
	/// becomes an empty string. Names must be unique across both filtered lists, because
	/// Dictionary.Add throws on a repeated key. Each option also pulls in its sub-category head and
	/// every option named by Conditional constraints, but only names that are defined and not yet
	/// present.
	/// </summary>
	private void BuildOptionValuesByNames()
	{
		if (filteredOptionDefinitions == null || filteredBasicOptionDefinitions == null)
		{
			return;
		}
		optionValuesByName.Clear();
		Diagnostics.Assert(OptionDefinitions != null);
		Diagnostics.Assert(BasicOptionDefinitions != null);
		foreach (OptionDefinition filteredBasicOptionDefinition in filteredBasicOptionDefinitions)
		{
			object lobbyData = Session.GetLobbyData(filteredBasicOptionDefinition.Name);
			string basicOptionValue = ((lobbyData == null) ? string.Empty : lobbyData.ToString());
			optionValuesByName.Add(filteredBasicOptionDefinition.Name, basicOptionValue);
		}
		foreach (OptionDefinition filteredOptionDefinition in filteredOptionDefinitions)
		{
			object optionLobbyData = Session.GetLobbyData(filteredOptionDefinition.Name);
			string optionValue = ((optionLobbyData == null) ? string.Empty : optionLobbyData.ToString());
			optionValuesByName.Add(filteredOptionDefinition.Name, optionValue);
			// The sub-category head is fetched once, the first time one of its members is met.
			if (!optionValuesByName.ContainsKey(filteredOptionDefinition.SubCategory) && OptionDefinitions.ContainsKey(filteredOptionDefinition.SubCategory))
			{
				optionValue = Session.GetLobbyData(filteredOptionDefinition.SubCategory).ToString();
				optionValuesByName.Add(filteredOptionDefinition.SubCategory, optionValue);
				if (OptionDefinitions.TryGetValue(filteredOptionDefinition.SubCategory, out var subCategoryDefinition) && subCategoryDefinition.ItemDefinitions != null)
				{
					OptionDefinition.ItemDefinition[] itemDefinitions = subCategoryDefinition.ItemDefinitions;
					foreach (OptionDefinition.ItemDefinition itemDefinition in itemDefinitions)
					{
						if (itemDefinition.OptionDefinitionConstraints == null)
						{
							continue;
						}
						OptionDefinitionConstraint[] optionDefinitionConstraints = itemDefinition.OptionDefinitionConstraints;
						// Options named by Conditional constraints on the head's items are added
						// as well.
						foreach (OptionDefinitionConstraint subCategoryConstraint in optionDefinitionConstraints.Where(delegate(OptionDefinitionConstraint constraint)
						{
							OptionDefinitionConstraintType type = constraint.Type;
							return type == OptionDefinitionConstraintType.Conditional;
						}))
						{
							if (!optionValuesByName.ContainsKey(subCategoryConstraint.OptionName) && OptionDefinitions.ContainsKey(subCategoryConstraint.OptionName))
							{
								optionValue = Session.GetLobbyData(subCategoryConstraint.OptionName).ToString();
								optionValuesByName.Add(subCategoryConstraint.OptionName, optionValue);
							}
						}
					}
				}
			}
			// The option's own items are scanned the same way for Conditional constraints.
			if (filteredOptionDefinition.ItemDefinitions == null)
			{
				continue;
			}
			OptionDefinition.ItemDefinition[] optionItemDefinitions = filteredOptionDefinition.ItemDefinitions;
			foreach (OptionDefinition.ItemDefinition optionItemDefinition in optionItemDefinitions)
			{
				if (optionItemDefinition.OptionDefinitionConstraints == null)
				{
					continue;
				}
				OptionDefinitionConstraint[] optionDefinitionConstraints = optionItemDefinition.OptionDefinitionConstraints;
				foreach (OptionDefinitionConstraint conditionalConstraint in optionDefinitionConstraints.Where(delegate(OptionDefinitionConstraint constraint)
				{
					OptionDefinitionConstraintType type = constraint.Type;
					return type == OptionDefinitionConstraintType.Conditional;
				}))
				{
					if (!optionValuesByName.ContainsKey(conditionalConstraint.OptionName) && OptionDefinitions.ContainsKey(conditionalConstraint.OptionName))
					{
						optionValue = Session.GetLobbyData(conditionalConstraint.OptionName).ToString();
						optionValuesByName.Add(conditionalConstraint.OptionName, optionValue);
					}
				}
			}
		}
	}

	/// <summary>
	/// Options with a null or empty SubCategory are left out. Example: A and C in "World" and B in
	/// "Empire" give {"World": [A, C], "Empire": [B]}.
	/// </summary>
	private void BuildSettingsBySubCategory()
	{
		if (filteredOptionDefinitions == null)
		{
			return;
		}
		settingsBySubCategory.Clear();
		foreach (OptionDefinition filteredOptionDefinition in filteredOptionDefinitions)
		{
			string subCategory = filteredOptionDefinition.SubCategory;
			if (string.IsNullOrEmpty(subCategory))
			{
				continue;
			}
			if (!settingsBySubCategory.ContainsKey(subCategory))
			{
				settingsBySubCategory.Add(subCategory, new List<OptionDefinition>());
			}
			settingsBySubCategory[subCategory].Add(filteredOptionDefinition);
		}
	}

	/// <summary>
	/// Expects exactly [OptionDefinition, ItemDefinition]. The option's name must already be a map
	/// key, or the indexer throws. Picking the current value again changes nothing.
	/// </summary>
	private void OnChangeStandardOption(object[] optionAndItem)
	{
		Diagnostics.Assert(optionAndItem.Length == 2);
		OptionDefinition optionDefinition = optionAndItem[0] as OptionDefinition;
		Diagnostics.Assert(optionDefinition != null);
		OptionDefinition.ItemDefinition itemDefinition = optionAndItem[1] as OptionDefinition.ItemDefinition;
		Diagnostics.Assert(itemDefinition != null);
		if (itemDefinition.Name == optionValuesByName[optionDefinition.Name])
		{
			return;
		}
		AdvancedDataChanged = true;
		optionValuesByName[optionDefinition.Name] = itemDefinition.Name;
		if (itemDefinition.OptionDefinitionConstraints != null)
		{
			// For each Control constraint that has keys, the option it names is reset to the first
			// key when its value is not among the keys. Example: keys {Low, High} and a current
			// value of "Medium" give "Low". Options missing from the map are left alone.
			OptionDefinitionConstraint[] optionDefinitionConstraints = itemDefinition.OptionDefinitionConstraints;
			foreach (OptionDefinitionConstraint controlConstraint in optionDefinitionConstraints.Where(delegate(OptionDefinitionConstraint constraint)
			{
				OptionDefinitionConstraintType type = constraint.Type;
				return type == OptionDefinitionConstraintType.Control;
			}))
			{
				if (controlConstraint.Keys == null || controlConstraint.Keys.Length == 0)
				{
					continue;
				}
				if (optionValuesByName.TryGetValue(controlConstraint.OptionName, out var currentValue))
				{
					if (controlConstraint.Keys.Select((OptionDefinitionConstraint.Key key) => key.Name).Contains((StaticString)currentValue))
					{
						continue;
					}
					optionValuesByName[controlConstraint.OptionName] = controlConstraint.Keys[0].Name;
				}
			}
		}
		// When the option belongs to a sub-category whose head is another option, offers a
		// "Custom" item and is in the map, the head switches to "Custom", since one of its members
		// was set by hand.
		Diagnostics.Assert(OptionDefinitions != null);
		if (OptionDefinitions.TryGetValue(optionDefinition.SubCategory, out var subCategoryDefinition) && subCategoryDefinition.Name != optionDefinition.Name && subCategoryDefinition.ItemDefinitions != null && subCategoryDefinition.ItemDefinitions.Select((OptionDefinition.ItemDefinition item) => item.Name).Contains((StaticString)"Custom") && optionValuesByName.ContainsKey(optionDefinition.SubCategory))
		{
			optionValuesByName[optionDefinition.SubCategory] = "Custom";
		}
		// Only flags a refresh; the refresh loop later redraws the groups from the map.
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Hides at once and shows the pause screen directly, without waiting as HandleCancelRequest
	/// does.
	/// </summary>
	private void OnCancelCB(GameObject obj)
	{
		Hide();
		base.GuiService.GetGuiPanel<GamePauseScreen>().Show();
	}

	private void OnNextSettingsGroupCB(GameObject obj = null)
	{
		// Steps on only while the index is below the recursive child count minus 4. Drag and
		// coasting are stopped so they do not move the row during the animation.
		if (selectedSettingsGroupIndex < SettingsGroupsContainer.GetChildren<AgeTransform>(recursive: true).Count - 4)
		{
			SelectSettingsGroupAtIndex(selectedSettingsGroupIndex + 1);
			dragInProgress = false;
			displacementSpeed = 0f;
			RefreshButtons();
		}
	}

	private void OnPreviousSettingsGroupCB(GameObject obj = null)
	{
		// Steps back only while not at the first group, and stops drag and coasting in the same
		// way.
		if (selectedSettingsGroupIndex > 0)
		{
			SelectSettingsGroupAtIndex(selectedSettingsGroupIndex - 1);
			dragInProgress = false;
			displacementSpeed = 0f;
			RefreshButtons();
		}
	}

	/// <summary>
	/// At index 0 only the next arrow is enabled; at the last index that OnNextSettingsGroupCB
	/// allows, only the previous arrow is; otherwise both are.
	/// </summary>
	private void RefreshButtons()
	{
		if (selectedSettingsGroupIndex == 0)
		{
			NextSettingsGroupArrow.Enable = true;
			PreviousSettingsGroupArrow.Enable = false;
		}
		else if (selectedSettingsGroupIndex == SettingsGroupsContainer.GetChildren<AgeTransform>(recursive: true).Count - 4)
		{
			NextSettingsGroupArrow.Enable = false;
			PreviousSettingsGroupArrow.Enable = true;
		}
		else
		{
			NextSettingsGroupArrow.Enable = true;
			PreviousSettingsGroupArrow.Enable = true;
		}
	}

	/// <summary>
	/// Animates the container's X from its current value to -index × step, where step is the first
	/// child's width plus margin plus spacing. Example: width 300, margin 10 and spacing 20 give
	/// index 2 an end X of -660. A negative index is stored but not animated.
	/// </summary>
	private void SelectSettingsGroupAtIndex(int settingsGroupIndex)
	{
		List<AgeTransform> children = SettingsGroupsContainer.GetChildren<AgeTransform>(recursive: true);
		selectedSettingsGroupIndex = settingsGroupIndex;
		if (selectedSettingsGroupIndex >= 0)
		{
			float groupStep = children[0].Width + SettingsGroupsContainer.HorizontalMargin + SettingsGroupsContainer.HorizontalSpacing;
			SettingsGroupsContainer.GetComponent<AgeModifierPosition>().StartX = SettingsGroupsContainer.X;
			SettingsGroupsContainer.GetComponent<AgeModifierPosition>().EndX = selectedSettingsGroupIndex * groupStep * -1f;
			SettingsGroupsContainer.GetComponent<AgeModifierPosition>().StartAnimation();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Fills one table item by handing the group name, its options, this object and the definitions
	/// to its MenuSettingsGroup.
	/// </summary>
	private void SetupAdvancedOptions(AgeTransform tableItem, KeyValuePair<string, List<OptionDefinition>> kvp, int tableIndex)
	{
		MenuSettingsGroup component = tableItem.GetComponent<MenuSettingsGroup>();
		component.SetContent(kvp.Key, kvp.Value, base.gameObject, OptionDefinitions);
		// For the "WorldDifficulty" group with a nonzero world seed, the SeedNumber text field
		// shows the seed, and its first descendant transform is faded to alpha 0.7.
		if (kvp.Key == "WorldDifficulty" && World.Seed != 0)
		{
			List<MenuSetting> children = component.SettingsTable.GetChildren<MenuSetting>(recursive: true);
			int i = 0;
			for (int count = children.Count; i < count; i++)
			{
				if (children[i].OptionDefinition.Name == "SeedNumber" && children[i].TextField != null)
				{
					children[i].TextField.AgePrimitiveLabel.Text = World.Seed.ToString();
					children[i].TextField.AgeTransform.GetChildren<AgeTransform>(recursive: true).First().Alpha = 0.7f;
				}
			}
		}
	}

	/// <summary>
	/// Polls each frame until showing ends, then reruns cancel handling, which now takes the
	/// pause-screen branch.
	/// </summary>
	private IEnumerator HandleCancelRequestWhenShowingFinished()
	{
		while (base.IsShowing)
		{
			yield return null;
		}
		HandleCancelRequest();
	}

	/// <summary>
	/// Runs once per frame. A press arms a drag, and moving more than 15 px horizontally from the
	/// press point starts it; the container then follows the cursor's x. On release, speed is the
	/// last frame's x movement divided by deltaTime, clamped to [-MaxRemainingSpeed, 2 ×
	/// MaxRemainingSpeed]. Example: 12 px in 0.016 s gives 750 px/s, which stays within the clamp.
	/// </summary>
	private IEnumerator UpdateDrag()
	{
		dragInProgress = false;
		displacementSpeed = 0f;
		lastCursor = AgeManager.Instance.Cursor;
		while (updateDrag)
		{
			Vector2 newCursorPosition = AgeManager.Instance.Cursor;
			if (Input.GetMouseButtonDown(0) && !dragAlmostStarted)
			{
				dragAlmostStarted = true;
				mousePositionWhenClicked = newCursorPosition;
			}
			if (dragAlmostStarted && Input.GetMouseButtonUp(0))
			{
				dragAlmostStarted = false;
				mousePositionWhenClicked = Vector2.zero;
			}
			if (dragAlmostStarted && Mathf.Abs(newCursorPosition.x - mousePositionWhenClicked.x) > 15f && !dragInProgress)
			{
				dragInProgress = true;
				displacementSpeed = 0f;
				lastOffset.x = 0f;
			}
			if (dragInProgress)
			{
				if (newCursorPosition != lastCursor)
				{
					SettingsGroupsContainer.X += newCursorPosition.x - lastCursor.x;
					lastOffset = newCursorPosition - lastCursor;
				}
				if (Input.GetMouseButtonUp(0))
				{
					dragInProgress = false;
					displacementSpeed = lastOffset.x / Time.deltaTime;
					displacementSpeed = ((!(displacementSpeed > 2f * MaxRemainingSpeed)) ? displacementSpeed : (2f * MaxRemainingSpeed));
					displacementSpeed = ((!(displacementSpeed < -MaxRemainingSpeed)) ? displacementSpeed : (0f - MaxRemainingSpeed));
				}
			}
			// Coasting moves the row by speed × deltaTime, clears the hovered transform and decays
			// the speed toward zero by SpeedDampening × deltaTime, snapping it to 0 within 0.01.
			if (!dragInProgress && Mathf.Abs(displacementSpeed) > 0.01f)
			{
				AgeManager.Instance.OverrolledTransform = null;
				SettingsGroupsContainer.X += displacementSpeed * Time.deltaTime;
				if (displacementSpeed > 0f)
				{
					displacementSpeed -= SpeedDampening * Time.deltaTime;
					if (displacementSpeed < 0.01f)
					{
						displacementSpeed = 0f;
					}
				}
				else if (displacementSpeed < 0f)
				{
					displacementSpeed += SpeedDampening * Time.deltaTime;
					if (displacementSpeed > -0.01f)
					{
						displacementSpeed = 0f;
					}
				}
			}
			// Keeps X within [parent width - container width, 0]. Example: a 1000-wide parent and
			// a 2500-wide container allow X from -1500 to 0.
			if (SettingsGroupsContainer.X > 0f)
			{
				SettingsGroupsContainer.X = 0f;
			}
			else if (SettingsGroupsContainer.X < SettingsGroupsContainer.GetParent().Width - SettingsGroupsContainer.Width)
			{
				SettingsGroupsContainer.X = SettingsGroupsContainer.GetParent().Width - SettingsGroupsContainer.Width;
			}
			UpdateSelectedGroupIndex();
			// The cursor is saved last, so the next frame measures its movement from here.
			lastCursor = newCursorPosition;
			yield return null;
		}
	}

	/// <summary>
	/// Picks the group nearest the current X as |round(X / step)|. Example: step 330 and X -700
	/// give round(-2.12) = -2, so index 2. The arrows refresh only when the index changes.
	/// </summary>
	private void UpdateSelectedGroupIndex()
	{
		float groupStep = SettingsGroupsContainer.GetChildren<AgeTransform>(recursive: true)[0].Width + SettingsGroupsContainer.HorizontalMargin + SettingsGroupsContainer.HorizontalSpacing;
		int groupIndex = Mathf.Abs(Mathf.RoundToInt(SettingsGroupsContainer.X / groupStep));
		if (groupIndex != selectedSettingsGroupIndex)
		{
			selectedSettingsGroupIndex = groupIndex;
			RefreshButtons();
		}
	}
}

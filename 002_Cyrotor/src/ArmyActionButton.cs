using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// One action of the army control panel: its icon, enabled when the army may take it now with the
/// units the player selected and the targets around it (the reason it may not is its tooltip),
/// and marked while a toggled action is on. A click runs the action: an action that asks for a
/// target (its type names its world cursor) starts that cursor, any other is executed at once.
/// </summary>
public class ArmyActionButton : MonoBehaviour
{
	public AgeControlButton ActionButton;

	public AgePrimitiveImage ActionImage;

	public AgeTransform ToggledHighlight;

	private List<StaticString> failures = new List<StaticString>();

	private List<IGameEntity> targets = new List<IGameEntity>();

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private UnitListPanel unitListPanel;

	private GameObject client;

	public Army Army { get; private set; }

	public ArmyAction ArmyAction { get; private set; }

	public int Index { get; private set; }

	public bool CanExecute { get; private set; }

	public bool IsToggled { get; private set; }

	public IList<StaticString> Failures
	{
		get
		{
			return this.failures.AsReadOnly();
		}
	}

	/// <summary>
	/// Shows an action: the icon and title of its GUI element, and, as its tooltip, the action
	/// (its description) or the first reason it may not be taken.
	/// </summary>
	public static void ShowAction(ArmyAction armyAction, List<StaticString> failures, bool canExecute, AgePrimitiveImage image, AgePrimitiveLabel title, AgeTooltip tooltip)
	{
		if (armyAction == null)
		{
			return;
		}
		IGuiService guiService = Services.GetService<IGuiService>();
		GuiElement guiElement;
		if (guiService != null && guiService.GuiPanelHelper != null && guiService.GuiPanelHelper.TryGetGuiElement(armyAction.Name, out guiElement))
		{
			Texture2D texture;
			if (image != null && guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				image.Image = texture;
			}
			if (title != null)
			{
				title.Text = guiElement.Title;
			}
		}
		if (image != null)
		{
			image.TintColor = canExecute ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		if (tooltip != null)
		{
			tooltip.Class = "ArmyAction";
			tooltip.ClientData = armyAction;
			tooltip.Content = (!canExecute && failures != null && failures.Count > 0) ? ("%" + failures[0] + "Description") : (string)armyAction.Name;
		}
	}

	public void Bind(IPlayerControllerRepositoryService playerControllerRepositoryService, Army army, ArmyAction armyAction, AgeTransform tooltipAnchor, GameObject client, int index, UnitListPanel unitListPanel)
	{
		this.playerControllerRepositoryService = playerControllerRepositoryService;
		this.Army = army;
		this.ArmyAction = armyAction;
		this.client = client;
		this.Index = index;
		this.unitListPanel = unitListPanel;
		this.failures.Clear();
		this.targets.Clear();
		object[] parameters = this.GetParameters(true);
		this.CanExecute = army != null && armyAction != null && armyAction.CanExecute(army, ref this.failures, parameters);
		this.CanExecute &= !this.failures.Contains(ArmyAction.NoCanDoWhileMoving) && !this.failures.Contains(ArmyAction.NoCanDoWhileTutorial);
		this.IsToggled = (armyAction is IArmyActionWithToggle) && army != null && (armyAction as IArmyActionWithToggle).IsToggled(army);
		if (this.ActionButton != null)
		{
			this.ActionButton.OnActivateObject = base.gameObject;
			this.ActionButton.OnActivateMethod = "OnArmyActionCB";
			this.ActionButton.AgeTransform.Enable = this.CanExecute;
			if (this.ActionButton.AgeTransform.AgeTooltip != null)
			{
				this.ActionButton.AgeTransform.AgeTooltip.Anchor = tooltipAnchor;
			}
		}
		if (this.ToggledHighlight != null)
		{
			this.ToggledHighlight.Visible = this.IsToggled;
		}
		ArmyActionButton.ShowAction(armyAction, this.failures, this.CanExecute, this.ActionImage, null, (this.ActionButton != null) ? this.ActionButton.AgeTransform.AgeTooltip : null);
	}

	public void Unbind()
	{
		this.playerControllerRepositoryService = null;
		this.Army = null;
		this.ArmyAction = null;
		this.client = null;
		this.unitListPanel = null;
		this.failures.Clear();
		this.targets.Clear();
		this.CanExecute = false;
		this.IsToggled = false;
		if (this.ActionButton != null && this.ActionButton.AgeTransform.AgeTooltip != null)
		{
			this.ActionButton.AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	/// <summary>
	/// Runs the action (see the class).
	/// </summary>
	public void Execute()
	{
		if (!this.CanExecute || this.Army == null || this.ArmyAction == null)
		{
			return;
		}
		object[] attributes = this.ArmyAction.GetType().GetCustomAttributes(typeof(ArmyActionWorldCursorAttribute), true);
		if (attributes != null && attributes.Length > 0)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			if (cursorService != null)
			{
				cursorService.ChangeCursor((attributes[0] as ArmyActionWorldCursorAttribute).Type, new object[]
				{
					this.Army,
					this.ArmyAction,
					this.GetSelectedUnits()
				});
			}
			return;
		}
		PlayerController playerController = (this.playerControllerRepositoryService != null) ? this.playerControllerRepositoryService.ActivePlayerController : null;
		if (playerController == null)
		{
			return;
		}
		this.ArmyAction.Execute(this.Army, playerController, this.GetParameters(false));
		if (this.client != null)
		{
			this.client.SendMessage("RefreshContent", SendMessageOptions.DontRequireReceiver);
		}
	}

	private IEnumerable<Unit> GetSelectedUnits()
	{
		return (this.unitListPanel != null) ? this.unitListPanel.SelectUnits : new Unit[0];
	}

	/// <summary>
	/// What the action is given, as the army control panel gives it: the selected units, the
	/// targets around the army, or both.
	/// </summary>
	private object[] GetParameters(bool fillTargets)
	{
		bool withTargets = this.ArmyAction is IArmyActionWithTargetSelection;
		bool withUnits = this.ArmyAction is IArmyActionWithUnitSelection;
		if (withTargets && fillTargets && this.Army != null)
		{
			this.targets.Clear();
			(this.ArmyAction as IArmyActionWithTargetSelection).FillTargets(this.Army, this.targets, ref this.failures);
		}
		if (withTargets && withUnits)
		{
			return new object[]
			{
				this.GetSelectedUnits(),
				this.targets
			};
		}
		if (withTargets)
		{
			return new object[]
			{
				this.targets
			};
		}
		if (withUnits)
		{
			return new object[]
			{
				this.GetSelectedUnits()
			};
		}
		return new object[0];
	}

	private void OnArmyActionCB(GameObject obj)
	{
		this.Execute();
	}
}

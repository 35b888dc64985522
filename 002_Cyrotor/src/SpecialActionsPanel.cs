/*
 * Shows one special-action button for a bound village (dissent) or army (catspaw), and hides it
 * for any other context. Bind picks the icon and subscribes to change events; those handlers,
 * together with a button press, only set NeedRefresh, leaving the rebuild to RefreshContent.
 * RefreshContent asks the treasury whether the action cost is affordable, enables the button when
 * it is, and writes a tooltip whose title and description give the action or the reason it is
 * blocked, with the formatted cost filled into the description. Unbind removes the same handlers
 * that Bind added, chosen by the same type tests, and so must run before another context is bound.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.Serialization;
public class SpecialActionsPanel : GuiPanel
{
    /// <summary>
    /// The setter assigns only when the new value differs by reference from the current one.
    /// </summary>
    public object Context
    {
        get
        {
            return this.context;
        }
        private set
        {
            if (this.context != value)
            {
                this.context = value;
            }
        }
    }
    private Action<object> Action { get; set; }
    private PlayerController ActivePlayerController { get; set; }
    /// <summary>
    /// Lets Unity load values saved under the name DissentVillageButton into this field.
    /// </summary>
    [FormerlySerializedAs("DissentVillageButton")]
    public AgeTransform SpecialActionTransform;
    public AgePrimitiveImage SpecialActionImage;
    public AgeTooltip SpecialActionTooltip;
    private object context;
    /// <summary>
    /// Binds the context and the action given as parameters, in that order (as the meta panel
    /// passes them).
    /// </summary>
    public void Bind(params object[] parameters)
    {
        // A missing first entry yields a null context, and a missing second entry or one that is
        // not an Action of object yields no action.
        object context = (parameters != null && parameters.Length > 0) ? parameters[0] : null;
        Action<object> action = (parameters != null && parameters.Length > 1) ? (parameters[1] as Action<object>) : null;
        this.Bind(context, action);
    }

    public void Bind(object context, Action<object> action)
    {
        this.Context = context;
        this.Action = action;
        // Hidden first, so a context that is neither Village nor Army leaves the button hidden.
        this.SpecialActionTransform.Visible = false;
        // Kept so Unbind detaches from the treasury of this same controller's empire.
        this.ActivePlayerController = Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
        Diagnostics.Assert(this.ActivePlayerController != null);
        Diagnostics.Assert(this.ActivePlayerController.Empire != null);
        if (this.Context is Village)
        {
            this.SpecialActionTransform.Visible = true;
            this.ChangeImage("SpecialActionDissent");
            (this.Context as Village).Refreshed += this.SpecialActionsPanel_Refreshed;
            this.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>().ResourcePropertyChange += this.SpecialActionsPanel_ResourcePropertyChange;
        }
        if (this.Context is Army)
        {
            this.SpecialActionTransform.Visible = true;
            this.ChangeImage("SpecialActionCatspaw");
            this.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>().ResourcePropertyChange += this.SpecialActionsPanel_ResourcePropertyChange;
        }
    }
    public void Unbind()
    {
        this.Action = null;
        // Relies on Context still holding the bound object, so Context is cleared only after the
        // handlers are removed.
        if (this.Context != null)
        {
            if (this.Context is Village)
            {
                this.SpecialActionTransform.Visible = false;
                (this.Context as Village).Refreshed -= this.SpecialActionsPanel_Refreshed;
                this.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>().ResourcePropertyChange -= this.SpecialActionsPanel_ResourcePropertyChange;
            }
            if (this.Context is Army)
            {
                this.SpecialActionTransform.Visible = false;
                this.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>().ResourcePropertyChange -= this.SpecialActionsPanel_ResourcePropertyChange;
            }
            this.Context = null;
        }
    }
    public override void RefreshContent()
    {
        base.RefreshContent();
        if (this.Context != null)
        {
            if (this.Context is Village)
            {
                // Stays false if the empire has no treasury, so the button is disabled and the
                // tooltip reports that the action cannot be afforded.
                bool canAfford = false;
                IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
                Diagnostics.Assert(playerControllerRepositoryService != null);
                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                ConstructionCost[] dissentionCost = null;
                DepartmentOfTheTreasury departmentOfTheTreasury = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>();
                if (departmentOfTheTreasury != null)
                {
                    dissentionCost = DepartmentOfTheInterior.GetDissentionCost(playerControllerRepositoryService.ActivePlayerController.Empire, this.Context as Village);
                    canAfford = departmentOfTheTreasury.CanAfford(dissentionCost);
                }
                this.SpecialActionTransform.Enable = canAfford;
                if (canAfford)
                {
                    // ChangeTooltip resets the tooltip, so it has to run before the cost
                    // replacement below.
                    this.ChangeTooltip("SpecialActionDissent", null);
                }
                else
                {
                    this.ChangeTooltip("SpecialActionDissent", "CannotAfford");
                }
                if (dissentionCost != null)
                {
                    string formattedCost = GuiFormater.FormatCost(playerControllerRepositoryService.ActivePlayerController.Empire, dissentionCost, false, 0, null);
                    if (!string.IsNullOrEmpty(formattedCost))
                    {
                        // Replaces the "$Value" placeholder in the localized description; if the
                        // text has none, the tooltip is left unchanged.
                        this.SpecialActionTooltip.Content = this.SpecialActionTooltip.Content.Replace("$Value", formattedCost);
                    }
                }
            }
            if (this.Context is Army)
            {
                bool canAfford = false;
                IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
                Diagnostics.Assert(playerControllerRepositoryService != null);
                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
                Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
                ConstructionCost[] catspawCost = null;
                DepartmentOfTheTreasury departmentOfTheTreasury = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfTheTreasury>();
                if (departmentOfTheTreasury != null)
                {
                    catspawCost = DepartmentOfDefense.GetCatspawCost(playerControllerRepositoryService.ActivePlayerController.Empire, this.Context as Army);
                    canAfford = departmentOfTheTreasury.CanAfford(catspawCost);
                }
                bool isInEncounter = (this.Context as Army).IsInEncounter;
                // Both checks must pass; being in an encounter blocks the action even when it is
                // affordable.
                this.SpecialActionTransform.Enable = (canAfford && !isInEncounter);
                if (canAfford && !isInEncounter)
                {
                    this.ChangeTooltip("SpecialActionCatspaw", null);
                }
                else
                {
                    // When both checks fail, the encounter reason is shown instead of the cost
                    // reason.
                    if (isInEncounter)
                    {
                        this.ChangeTooltip("SpecialActionCatspaw", "ArmyLockedInBattle");
                    }
                    else
                    {
                        if (!canAfford)
                        {
                            this.ChangeTooltip("SpecialActionCatspaw", "CannotAfford");
                        }
                    }
                }
                if (catspawCost != null)
                {
                    string formattedCost = GuiFormater.FormatCost(playerControllerRepositoryService.ActivePlayerController.Empire, catspawCost, false, 0, null);
                    if (!string.IsNullOrEmpty(formattedCost))
                    {
                        this.SpecialActionTooltip.Content = this.SpecialActionTooltip.Content.Replace("$Value", formattedCost);
                    }
                }
            }
        }
    }
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // Lets the base panel drive refreshes from the NeedRefresh flag set by the handlers below.
        this.UseRefreshLoop = true;
        yield break;
    }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        Diagnostics.Assert(base.Game != null);
        yield break;
    }
    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        base.OnUnloadGame(game);
    }
    /// <summary>
    /// Leaves the current image unchanged if the action has no gui element or no small icon.
    /// </summary>
    private void ChangeImage(string actionName)
    {
        GuiElement guiElement;
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Texture2D image;
        if (guiPanelHelper.TryGetGuiElement(actionName, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
        {
            // Unity's GetComponentInChildren also checks the object itself, so this may be
            // SpecialActionImage.
            this.SpecialActionImage.GetComponentInChildren<AgePrimitiveImage>().Image = image;
        }
    }
    /// <summary>
    /// Builds "title : description" with the title uppercased and wrapped in one colour tag on
    /// success and another on failure. The description key inserts the failure name, so
    /// SpecialActionCatspaw with ArmyLockedInBattle reads
    /// "%SpecialActionCatspawArmyLockedInBattleDescription". Without a gui element the text starts
    /// at " : ".
    /// </summary>
    private void ChangeTooltip(string actionName, string failure)
    {
        this.SpecialActionTooltip.Content = string.Empty;
        GuiElement guiElement;
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        if (guiPanelHelper.TryGetGuiElement(actionName, out guiElement))
        {
            if (string.IsNullOrEmpty(failure))
            {
                this.SpecialActionTooltip.Content = "#50FF50#" + AgeLocalizer.Instance.LocalizeString(guiElement.Title).ToUpper() + "#REVERT#";
            }
            else
            {
                this.SpecialActionTooltip.Content = "#FF5050#" + AgeLocalizer.Instance.LocalizeString(guiElement.Title).ToUpper() + "#REVERT#";
            }
        }
        if (string.IsNullOrEmpty(failure))
        {
            this.SpecialActionTooltip.Content = this.SpecialActionTooltip.Content + " : " + AgeLocalizer.Instance.LocalizeString("%" + actionName + "Description");
            return;
        }
        this.SpecialActionTooltip.Content = this.SpecialActionTooltip.Content + " : " + AgeLocalizer.Instance.LocalizeString("%" + actionName + failure + "Description");
    }
    private void OnSpecialActionButtonCB(GameObject obj)
    {
        if (this.Action != null)
        {
            // Passes this panel, not the context; the handler can read the bound object through
            // Context.
            this.Action(this);
        }
        this.NeedRefresh = true;
    }
    private void SpecialActionsPanel_Refreshed(object sender)
    {
        this.NeedRefresh = true;
    }
    private void SpecialActionsPanel_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.NeedRefresh = true;
    }
}

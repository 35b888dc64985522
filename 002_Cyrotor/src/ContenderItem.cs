/*
 * Shows one garrison that takes part, or could take part, in an encounter: a title with its battle
 * status, an inclusion toggle, a selection toggle and a table of its units. RefreshContent stores
 * the garrison, viewer, read-only flag and client, and the toggle callbacks and order response
 * reuse them. Switching inclusion posts an order and disables the item until the response arrives.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class ContenderItem : MonoBehaviour
{
    public Transform UnitItemPrefab;

    public AgeTransform AgeTransform;

    public AgeControlToggle InclusionToggle;

    public AgeTransform InclusionCheckBox;

    public AgeControlToggle SelectionToggle;

    public AgePrimitiveLabel ContenderTitle;

    public AgeTransform UnitsTable;

    private bool readOnly;

    /// <summary>
    /// Set when the encounter setup panel is visible and the garrison belongs to another empire.
    /// The garrison then counts as taking part for the title and the inclusion toggle.
    /// </summary>
    private bool forceShowTakingPartInBattle;

    private GameObject client;

    private AgeTransform.RefreshTableItem<GuiUnit> refreshGuiUnitDelegate;

    public ContenderItem()
    {
    }

    public GuiGarrison GuiGarrison
    {
        get;
        private set;
    }

    private Empire Empire
    {
        get;
        set;
    }

    private bool IsMainGarrison
    {
        get;
        set;
    }

    public void RefreshContent(GuiGarrison guiGarrison, Empire empireLooking, bool readOnly, GameObject client)
    {
        this.GuiGarrison = guiGarrison;
        this.Empire = empireLooking;
        this.readOnly = readOnly;
        this.client = client;
        IGuiService guiService = Services.GetService<IGuiService>();
        this.forceShowTakingPartInBattle = guiService.GetGuiPanel<NotificationPanelEncounterSetup>().IsVisible && this.GuiGarrison.GuiEmpire.Index != empireLooking.Index;
        // The toggle is on only for a garrison with at least one unit that takes part or is forced
        // to show as taking part.
        this.InclusionToggle.State = ((this.GuiGarrison.IsTakingPartInBattle || this.forceShowTakingPartInBattle) && this.GuiGarrison.GuiUnits.Count > 0 ? true : false);
        // Inclusion can be changed only when the item is not read-only and the garrison can join,
        // is not the main contender and has units. The checkbox is shown only in that case.
        this.InclusionToggle.AgeTransform.Enable = (!this.readOnly && this.GuiGarrison.CanTakePartInBattle && !this.GuiGarrison.IsMainContender && this.GuiGarrison.GuiUnits.Count > 0 ? true : false);
        this.InclusionCheckBox.Visible = this.InclusionToggle.AgeTransform.Enable;
        this.UnitsTable.Enable = this.InclusionToggle.State;
        this.SelectionToggle.State = false;
        // Selection starts off and needs the same conditions, except that the garrison must
        // currently be included rather than merely able to join.
        this.SelectionToggle.AgeTransform.Enable = (!this.readOnly && this.InclusionToggle.State && !this.GuiGarrison.IsMainContender && this.GuiGarrison.GuiUnits.Count > 0 ? true : false);
        this.RefreshGarrisonTitle();
        // The table's height is reset, one row is reserved per unit and the rows are arranged. The
        // item's height then ends at the table's bottom edge.
        this.UnitsTable.Height = 0f;
        this.UnitsTable.ReserveChildren(guiGarrison.GuiUnits.Count, this.UnitItemPrefab, "BattleUnit");
        this.UnitsTable.RefreshChildrenIList<GuiUnit>(guiGarrison.GuiUnits, this.refreshGuiUnitDelegate, true, false);
        this.UnitsTable.ArrangeChildren();
        this.AgeTransform.Height = this.UnitsTable.Y + this.UnitsTable.Height;
    }

    protected virtual void Awake()
    {
        // RefreshContent hands this delegate to the table, so Awake must run before the first
        // refresh.
        this.refreshGuiUnitDelegate = new AgeTransform.RefreshTableItem<GuiUnit>(this.RefreshGuiUnit);
    }

    protected virtual void OnDestroy()
    {
        this.refreshGuiUnitDelegate = null;
    }

    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        this.AgeTransform.Enable = true;
        if (args.Result != PostOrderResponse.Processed)
        {
            // Any result other than Processed refreshes from the stored state, so the toggles go
            // back to what the garrison reports and the local changes made when posting are
            // undone.
            this.RefreshContent(this.GuiGarrison, this.Empire, this.readOnly, this.client);
        }
    }

    protected virtual void RefreshGuiUnit(AgeTransform tableItem, GuiUnit guiUnit, int index)
    {
        UnitGuiItem unitGuiItem = tableItem.GetComponent<UnitGuiItem>();
        Cyrotor.Diagnostics.Assert(unitGuiItem != null);
        unitGuiItem.RefreshContent(guiUnit, null, this.AgeTransform);
    }

    private void RefreshGarrisonTitle()
    {
        // Suffixes are checked in order: main army, then reinforcement, then unable to join, and
        // otherwise not participating. Unable to join shows a diplomacy impediment when action
        // points remain and "no action points left" when none remain.
        this.ContenderTitle.Text = this.GuiGarrison.GetLocalizedName(this.Empire);
        if (this.GuiGarrison.IsMainContender)
        {
            AgePrimitiveLabel contenderTitle = this.ContenderTitle;
            contenderTitle.Text = string.Concat(contenderTitle.Text, AgeLocalizer.Instance.LocalizeString("%NotificationEncounterMainArmy"));
            return;
        }
        if ((this.GuiGarrison.IsTakingPartInBattle || this.forceShowTakingPartInBattle) && this.GuiGarrison.GuiUnits.Count > 0)
        {
            AgePrimitiveLabel contenderTitle = this.ContenderTitle;
            contenderTitle.Text = string.Concat(contenderTitle.Text, AgeLocalizer.Instance.LocalizeString("%NotificationEncounterReinforcement"));
            return;
        }
        if (!this.GuiGarrison.CanTakePartInBattle)
        {
            AgePrimitiveLabel contenderTitle = this.ContenderTitle;
            contenderTitle.Text = (this.GuiGarrison.HasActionPointsLeft ? string.Concat(contenderTitle.Text, AgeLocalizer.Instance.LocalizeString("%NotificationEncounterDiplomacyImpediment")) : string.Concat(contenderTitle.Text, AgeLocalizer.Instance.LocalizeString("%NotificationEncounterNoActionPointsLeft")));
            return;
        }
        AgePrimitiveLabel titleLabel = this.ContenderTitle;
        titleLabel.Text = string.Concat(titleLabel.Text, AgeLocalizer.Instance.LocalizeString("%NotificationEncounterNotParticipating"));
    }

    private void OnToggleInclusionCB(GameObject obj)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<Cyrotor.Unity.Game.IGameService>().Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The whole item stays disabled until OnOrderResponse re-enables it.
        this.AgeTransform.Enable = false;
        Ticket ticket;
        OrderIncludeContenderInEncounter orderIncludeContenderInEncounter = new OrderIncludeContenderInEncounter(this.GuiGarrison.Contender.Encounter.GUID, this.GuiGarrison.GUID, this.InclusionToggle.State);
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderIncludeContenderInEncounter, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        this.UnitsTable.Enable = this.InclusionToggle.State;
        // A selected garrison stays selected only while it remains included, and an unselected one
        // stays unselected.
        this.SelectionToggle.State = (this.SelectionToggle.State ? this.InclusionToggle.State : false);
        this.SelectionToggle.AgeTransform.Enable = (!this.readOnly && this.InclusionToggle.State && !this.GuiGarrison.IsMainContender && this.GuiGarrison.GuiUnits.Count > 0 ? true : false);
    }

    private void OnToggleSelectionCB(GameObject obj)
    {
        if (this.client != null)
        {
            // The client receives this item as the argument of its OnToggleSelection handler.
            this.client.SendMessage("OnToggleSelection", this);
        }
    }
}

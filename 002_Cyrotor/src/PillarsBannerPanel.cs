/*
 * Shows a table of pillar buttons for the bound empire, one per pillar definition whose
 * construction prerequisites that empire currently meets. Bind attaches to the empire's science
 * and treasury agencies, and their property setters move event handlers from any previous instance
 * to the new one. The list is rebuilt on show and when a technology unlocks while visible, while a
 * bank account change only re-renders the existing list. The end-turn service, taken on game load,
 * enables or disables the table as the player's ability to send orders changes. OnLoad must run
 * before Bind or OnShow, since it creates the list and delegate they use.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

using UnityEngine;

using Object = UnityEngine.Object;
#endregion

public class PillarsBannerPanel : GuiPlayerControllerPanel
{
    #region Public Fields
    /// <summary>
    /// Handed to ReserveChildren as the row template; its instances must carry a PillarButton
    /// component, which SetupPillarButton and UnbindPillarButtons look up.
    /// </summary>
    public Transform PillarButtonPrefab;

    public AgeTransform PillarButtonsTable;
    #endregion

    #region Fields
    /// <summary>
    /// Created in OnLoad, refilled by BuildAvailablePillarDefinitions, cleared on Unbind and set to
    /// null in OnUnload.
    /// </summary>
    private List<PillarDefinition> availablePillarDefinitions;

    private DepartmentOfScience departmentOfScience;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private IEndTurnService endTurnService;

    /// <summary>
    /// Cached CanSendOrders result; refreshed in OnShow and compared in the end-turn handler, so
    /// the table's Enable flag is written only when the value actually changes.
    /// </summary>
    private bool interactionsAllowed = true;

    /// <summary>
    /// Built once in OnLoad and reused by every RefreshContent call.
    /// </summary>
    private AgeTransform.RefreshTableItem<PillarDefinition> setupPillarButtonDelegate;
    #endregion

    #region Properties
    /// <summary>
    /// The setter detaches the handler from the old instance before storing the new one, so
    /// assigning null simply unsubscribes; the other two properties follow the same pattern.
    /// </summary>
    private DepartmentOfScience DepartmentOfScience
    {
        get
        {
            return this.departmentOfScience;
        }

        set
        {
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }

            this.departmentOfScience = value;

            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }

        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }

            this.departmentOfTheTreasury = value;

            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }

        set
        {
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.endTurnService = value;

            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }
    #endregion

    #region methods
    /// <summary>
    /// The base call runs first because it supplies this.Empire, which the agency lookups and the
    /// prerequisite filter read.
    /// </summary>
    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        this.DepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
        this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();

        this.BuildAvailablePillarDefinitions();

        // A hidden panel is not refreshed here; OnShow rebuilds and refreshes it when it appears.
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Buttons are released and both agencies set to null before the base unbind, so no further
    /// technology or treasury events reach this panel.
    /// </summary>
    public override void Unbind()
    {
        this.UnbindPillarButtons();

        this.availablePillarDefinitions.Clear();

        this.DepartmentOfScience = null;
        this.DepartmentOfTheTreasury = null;

        base.Unbind();
    }

    /// <summary>
    /// Existing buttons drop their content first, then one row is reserved per available definition
    /// and each is filled through SetupPillarButton; the cached interaction flag is reapplied at
    /// the end.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        this.UnbindPillarButtons();

        this.PillarButtonsTable.ReserveChildren(this.availablePillarDefinitions.Count, this.PillarButtonPrefab, "Item");
        this.PillarButtonsTable.RefreshChildrenIList(this.availablePillarDefinitions, this.setupPillarButtonDelegate, true, false);
        this.PillarButtonsTable.Enable = this.interactionsAllowed;
    }
    #endregion

    #region gui methods
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Read before RefreshContent so the Enable flag it sets reflects the current order state.
        this.interactionsAllowed = this.PlayerController.CanSendOrders();
        this.BuildAvailablePillarDefinitions();
        this.RefreshContent();
        
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Subscribing here and assigning null in OnUnloadGame keeps the end-turn handler attached only
    /// while a game is loaded.
    /// </summary>
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Hide(true);

        this.EndTurnService = null;

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.availablePillarDefinitions = new List<PillarDefinition>();
        this.setupPillarButtonDelegate = this.SetupPillarButton;
    }

    protected override void OnUnload()
    {
        this.availablePillarDefinitions.Clear();
        this.availablePillarDefinitions = null;

        base.OnUnload();
    }
    #endregion

    #region DepartmentOfScience
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        if (this.IsVisible)
        {
            this.BuildAvailablePillarDefinitions();
            this.RefreshContent();
        }
    }
    #endregion

    #region DepartmentOfTheTreasury
    /// <summary>
    /// Only BankAccount changes trigger a refresh; the buttons are set up again with the new
    /// balance, but the definition list is not rebuilt.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (this.IsVisible && e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            this.RefreshContent();
        }
    }
    #endregion

    #region EndTurnService
    /// <summary>
    /// Skipped while hidden or without a player controller; when orders become impossible the table
    /// is disabled and any visible MessagePanel is closed.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (this.IsVisible && this.PlayerController != null)
        {
            bool canSendOrders = this.PlayerController.CanSendOrders();
            if (this.interactionsAllowed != canSendOrders)
            {
                this.interactionsAllowed = canSendOrders;
                this.PillarButtonsTable.Enable = this.interactionsAllowed;
                if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
                {
                    MessagePanel.Instance.Hide(false);
                }
            }
        }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Clears then adds every database definition for which CheckConstructiblePrerequisites with
    /// the Prerequisite flag returns true; comparing with expectedResult equals using the call's
    /// result. If the database is missing the list stays empty.
    /// </summary>
    private void BuildAvailablePillarDefinitions()
    {
        this.availablePillarDefinitions.Clear();

        IDatabase<PillarDefinition> database = Databases.GetDatabase<PillarDefinition>(false);

        if (database != null)
        {
            this.availablePillarDefinitions.AddRange(database.GetValues().Where(delegate(PillarDefinition pillarDefinition)
            {
                bool expectedResult = true;
                return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, pillarDefinition, ConstructionFlags.Prerequisite) == expectedResult;
            }));
        }
    }

    private void SetupPillarButton(AgeTransform tableItem, PillarDefinition pillarDefinition, int index)
    {
        PillarButton pillarButton = tableItem.GetComponent<PillarButton>();
        pillarButton.SetContent(pillarDefinition, this.Empire, gameObject);
    }

    /// <summary>
    /// With no cursor service nothing happens. Over an encounter cursor the pillar argument is
    /// ignored and the first spell whose prerequisites pass opens a spell cursor on the same target
    /// and encounter; if none passes, the cursor is left unchanged. Otherwise a placement cursor
    /// opens for the pillar's serializable name.
    /// </summary>
    private void OnInvokePillar(PillarDefinition pillarDefinition)
    {
        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            EncounterWorldCursor encounterWorldCursor = cursorService.CurrentCursor as EncounterWorldCursor;
            if (encounterWorldCursor != null)
            {
                IDatabase<SpellDefinition> database = Databases.GetDatabase<SpellDefinition>(false);
                if (database != null)
                {
                    SpellDefinition eligibleSpellDefinition = database.GetValues().FirstOrDefault(delegate(SpellDefinition spellDefinition)
                    {
                        bool expectedResult = true;
                        return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, spellDefinition, ConstructionFlags.Prerequisite) == expectedResult;
                    });
                    if (eligibleSpellDefinition != null)
                    {
                        cursorService.ChangeCursor(typeof(EncounterSpellCursor), new object[] { encounterWorldCursor.CursorTarget, encounterWorldCursor.WorldEncounter, eligibleSpellDefinition });
                    }
                }
            }
            else
            {
                cursorService.ChangeCursor(typeof(PillarWorldPlacementCursor), new object[] { pillarDefinition.XmlSerializableName });
            }
        }
    }
	
	/// <summary>
	/// Calls UnsetContent on every PillarButton under the table, so RefreshContent starts from
	/// empty rows and Unbind leaves none holding old content.
	/// </summary>
	private void UnbindPillarButtons()
    {
        var pillarButtons = this.PillarButtonsTable.GetChildren<PillarButton>(true);
        for (int i = 0; i < pillarButtons.Count; i++)
        {
            pillarButtons[i].UnsetContent();
        }
    }
    #endregion
}

/*
 * Lists the active player's spies whose infiltration level was promoted, one row per hero, and
 * keeps that list current while the panel is visible. OnLoadGame fetches services and creates the
 * lists. OnShow subscribes to the player's education and intelligence departments, and each of
 * their change events reruns RefreshContent. OnHide unsubscribes. RefreshContent keeps only heroes
 * still stationed in a city, destroys the notification when none are left, and sizes and centres
 * the panel to fit its rows.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class NotificationPanelInfiltrationLevelProgress : NotificationPanelBase
{

    #region Editor properties

    public AgeControlScrollView ContentScrollView;
    public AgeTransform InfiltrationProgressTable;
    public Transform InfiltrationProgressLinePrefab;
    public AgeTransform ContentWindow;
    /// <summary>
    /// Height cap in unscaled pixels, checked against the panel height after it is multiplied by
    /// the current upscale factor.
    /// </summary>
    public int MaxMainPanelHeight = 240;

    #endregion

    #region Private members
    private IGameEntityRepositoryService gameEntityRepositoryService;
	private IPlayerControllerRepositoryService playerControllerRepository;
	/// <summary>
	/// Parallel lists: stations[i] is the city where promotedHeroes[i] is stationed.
	/// RefreshInfiltrationProgressLine relies on this match by index.
	/// </summary>
	private List<Unit> promotedHeroes;
    private List<City> stations;
	private DepartmentOfEducation departmentOfEducation;
	private DepartmentOfIntelligence departmentOfIntelligence;
	#endregion

	/// <summary>
	/// Rebuilds both lists from the notification's hero GUIDs and then lays out one table row per
	/// kept hero.
	/// </summary>
	public override void RefreshContent()
	{
        base.RefreshContent();

        if (this.guiNotification == null || this.notificationItem == null)
        {
            return;
        }
        this.SetHeader();

        GuiNotificationInfiltrationLevelProgress guiNotificationInfiltrationLevelProgress = this.guiNotification as GuiNotificationInfiltrationLevelProgress;
        if (guiNotificationInfiltrationLevelProgress == null)
        {
            return;
        }

        // The lists are created in OnLoadGame, so this method depends on OnLoadGame having run.
        this.promotedHeroes.Clear();
        this.stations.Clear();
        IGameEntity gameEntity = null;
        for (int i = 0; i < guiNotificationInfiltrationLevelProgress.PromotedHeroes.Count; i++)
        {
            if (this.gameEntityRepositoryService.TryGetValue(guiNotificationInfiltrationLevelProgress.PromotedHeroes[i], out gameEntity))
            {
                Unit hero = gameEntity as Unit;
                IGarrison station = null;
                InfiltrationProcessus.InfiltrationState infiltrationState;
                // A hero is kept only if it resolves to a Unit and the intelligence department
                // reports a non-null City garrison for it. A spy in any other kind of garrison is
                // dropped.
                if (hero != null && this.departmentOfIntelligence.TryGetGarrisonForSpy(hero.GUID, out station, out infiltrationState) && station != null && station is City)
                {
                    this.promotedHeroes.Add(hero);
                    this.stations.Add(station as City);
                }
            }
        }

        // This can also happen later, when a change event fires after every listed spy has left
        // its city.
        if (this.promotedHeroes.Count == 0)
        {
            // No promoted spy left, destroy the notification
            this.guiEventService = Services.GetService<IGuiNotificationService>();
            this.guiEventService.DestroyNotification(this.guiNotification);
            this.Hide(false);
        }
        else
        {
            this.ContentScrollView.ResetUp();
            this.InfiltrationProgressTable.Height = 0f;
            // Rows are reserved first, then filled through RefreshInfiltrationProgressLine, then
            // arranged; the table height read below comes after ArrangeChildren.
            this.InfiltrationProgressTable.ReserveChildren(this.promotedHeroes.Count, this.InfiltrationProgressLinePrefab, "Item");
            this.InfiltrationProgressTable.RefreshChildrenIList<Unit>(this.promotedHeroes, new AgeTransform.RefreshTableItem<Unit>(this.RefreshInfiltrationProgressLine), true, false);
            this.InfiltrationProgressTable.ArrangeChildren();
            // Height is the content window's top and bottom margins plus the table; with margins
            // of 20 and 20 and a 300 px table, that gives 340.
            this.MainPanel.Height = ContentWindow.PixelMarginTop + ContentWindow.PixelMarginBottom;
            this.MainPanel.Height += InfiltrationProgressTable.Height;

            // With an upscale factor of 1, a height of 340 exceeds 240 and is clamped to 240.
            if (this.MainPanel.Height > MaxMainPanelHeight * AgeUtils.CurrentUpscaleFactor())
            {
                this.MainPanel.Height = MaxMainPanelHeight;
            }        

            // Centres the panel vertically around its anchor by offsetting it by half its height.
            this.MainPanel.PixelOffsetTop = -0.5f * this.MainPanel.Height;
        }
	}

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override IEnumerator OnLoadGame()
    {
        // Services and lists are set up here, before any show, because RefreshContent and OnShow
        // use them.
        yield return base.OnLoadGame();
        this.gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
        this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.promotedHeroes = new List<Unit>();
        this.stations = new List<City>();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Removes the event handlers so a hidden panel no longer refreshes. Both departments are
        // cleared so the next show subscribes again.
        if (this.departmentOfEducation != null)
        {
            this.departmentOfIntelligence.InfiltrationProcessCollectionChange -= this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
            this.departmentOfIntelligence.InfiltrationStateChange -= this.DepartmentOfIntelligence_InfiltrationStateChange;
            this.departmentOfIntelligence = null;
            this.departmentOfEducation.HeroCollectionChange -= this.DepartmentOfEducation_HeroCollectionChange;
            this.departmentOfEducation = null;
        }

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

		// Subscribes to the active player's departments first, so later hero or infiltration
		// changes refresh the rows, then fills the panel once.
		this.departmentOfEducation = this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfEducation>();
        this.departmentOfEducation.HeroCollectionChange += this.DepartmentOfEducation_HeroCollectionChange;
        this.departmentOfIntelligence = this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfIntelligence>();
		this.departmentOfIntelligence.InfiltrationStateChange += this.DepartmentOfIntelligence_InfiltrationStateChange;
        this.departmentOfIntelligence.InfiltrationProcessCollectionChange += this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
        this.RefreshContent();
    }

    /// <summary>
    /// Clears the rows and references when the game unloads; the lists are created again by the
    /// next OnLoadGame.
    /// </summary>
    protected override void OnUnloadGame(IGame game)
    {
        this.promotedHeroes.Clear();
        this.stations.Clear();
        this.promotedHeroes = null;
        this.stations = null;
        this.playerControllerRepository = null;
        this.InfiltrationProgressTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    protected override void OnUnload()
    {
        base.OnUnload();
    }

    /// <summary>
    /// The clicked row's button carries the hero as its data object. That hero is passed to the
    /// espionage screen, and the notification is then marked closed.
    /// </summary>
    private void OnSelectCB(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        Unit hero = button.OnActivateDataObject as Unit;
        this.GuiService.Show(typeof(GameEspionageScreen), new object[]
        {
            hero
        });
        if (this.guiNotification != null)
        {
            this.guiNotification.Open = false;
        }
    }

    private void DepartmentOfEducation_HeroCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshContent();
    }

    private void DepartmentOfIntelligence_InfiltrationStateChange(object sender, InfiltrationEventArgs e)
    {
        this.RefreshContent();
    }

    private void DepartmentOfIntelligence_InfiltrationProcessCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshContent();
    }

    /// <summary>
    /// Fills one row with the hero, the station at the same index and the hero's current
    /// infiltration level; the increment is fetched but not passed on.
    /// </summary>
    private void RefreshInfiltrationProgressLine(AgeTransform tableitem, Unit hero, int index)
    {
        InfiltrationProgressLine infiltrationProgressLine = tableitem.GetComponent<InfiltrationProgressLine>();
        int infiltrationLevel = 0;
        int infiltrationIncrement = 0;
        this.departmentOfIntelligence.GetHeroinfiltrationLevel(hero, out infiltrationLevel, out infiltrationIncrement);
        infiltrationProgressLine.RefreshContent(hero, this.stations[index], infiltrationLevel, base.gameObject);
    }
}

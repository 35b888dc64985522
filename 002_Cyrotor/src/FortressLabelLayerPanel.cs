/*
 * Draws screen labels over visible "Citadel" points of interest, binds each to the pirate-council
 * fortress on that point, and pairs it with an in-progress quest whose giver is that fortress.
 * RefreshLayerLabel filters the culled visible entities into filteredList and has the table run
 * RefreshWorldEntityBinding for each one, which places the label and binds it when needed. It then
 * hides any labels left over. The fortress-to-quest map is rebuilt by UpdateListOfQuestGivers on
 * Bind and on every quest journal change, and the change handler rebinds existing labels with the
 * new quest. Both collections exist only between OnLoad and OnUnload.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class FortressLabelLayerPanel : LabelLayerPanel<FortressLabelLayer>
{
	/// <summary>
	/// Reused on each refresh and holds only Citadel entities, so label i in the table corresponds
	/// to entry i here.
	/// </summary>
	private List<IWorldEntityWithCulling> filteredList;

	private QuestJournal questJournal;
    /// <summary>
    /// At most one quest per fortress: the first in-progress quest found for a giver is kept.
    /// </summary>
    private Dictionary<Fortress, Quest> questsByGivers;

	private QuestJournal QuestJournal
	{
		get
		{
			return this.questJournal;
		}
		// Moves the Change subscription from the old journal to the new one, so only one journal
		// ever notifies this panel; assigning null just detaches.
		set
		{
			if (this.questJournal != null)
			{
				this.questJournal.Change -= this.QuestJournal_Change;
			}
			this.questJournal = value;
			if (this.questJournal != null)
			{
				this.questJournal.Change += this.QuestJournal_Change;
			}
		}
	}

	/// <summary>
	/// If the empire has no internal affairs agency, the previous journal stays assigned; the map
	/// is rebuilt in either case.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
        DepartmentOfInternalAffairs agency = this.Empire.GetAgency<DepartmentOfInternalAffairs>();
		if (agency != null)
		{
			this.QuestJournal = agency.QuestJournal;
		}
		this.UpdateListOfQuestGivers();
	}

	/// <summary>
	/// Clears the map before detaching the journal; the base Unbind then hides every label through
	/// UnbindAndHideLabels(0).
	/// </summary>
	public override void Unbind()
	{
        this.questsByGivers.Clear();
		this.QuestJournal = null;
		base.Unbind();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Created only after the base load, so UpdateListOfQuestGivers returns early before this
		// point because the map is still null.
		this.filteredList = new List<IWorldEntityWithCulling>();
        this.questsByGivers = new Dictionary<Fortress, Quest>();
	}

	protected override void OnUnload()
	{
        this.questsByGivers.Clear();
        this.questsByGivers = null;
		this.filteredList.Clear();
		this.filteredList = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Only the entity list is emptied on game unload; the quest map object survives until
		// OnUnload.
		this.filteredList.Clear();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Called by the table for each filtered entity (index is not used here). The label is unbound
	/// and hidden when a city meta panel is open or when the point is not visible to this empire.
	/// </summary>
	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldPointOfInterest worldPointOfInterest = (object)worldEntity as WorldPointOfInterest;
		FortressLabel fortressLabel = tableitem.GetComponent<FortressLabel>();
		if (base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelCity)
		{
			if (fortressLabel.Fortress != null)
			{
				fortressLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (this.VisibilityService != null && !this.VisibilityService.IsWorldPositionVisibleFor(worldPointOfInterest.WorldPosition, this.Empire))
		{
			if (fortressLabel.Fortress != null)
			{
				fortressLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// Counter rises once per FixedUpdate, so content refreshes on every tenth tick (e.g. 20
		// refreshes, 21 does not) unless a rebind below forces it.
		bool needsRefresh = base.Counter % 10 == 0;
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        // Fortress binding only happens when that downloadable content is shared; otherwise the
        // label is positioned with whatever it is already bound to.
        if (service.IsShared(DownloadableContent16.ReadOnlyName))
        {
            Region region = worldPointOfInterest.PointOfInterest.Region;
            PirateCouncil agency = region.NavalEmpire.GetAgency<PirateCouncil>();
            if (agency != null && agency.Fortresses != null)
            {
                for (int i = 0; i < agency.Fortresses.Count; i++)
                {
                    if(agency.Fortresses[i].PointOfInterest == worldPointOfInterest.PointOfInterest)
                    {
                        // Rebinds only when the label is unbound or shows another point, so a
                        // label that stays on the same fortress keeps its quest until a journal
                        // change rebinds it.
                        if(fortressLabel.Fortress == null || (fortressLabel.Fortress != null && fortressLabel.Fortress.PointOfInterest != worldPointOfInterest.PointOfInterest))
                        {
                            Quest quest;
                            // Leaves quest null when this fortress gives no in-progress quest.
                            questsByGivers.TryGetValue(agency.Fortresses[i], out quest);
                            fortressLabel.Bind(agency.Fortresses[i], quest, this.GuiService);
                            tableitem.Visible = true;
                            needsRefresh = true;
                        }
                        break;
                    }
                }
            }
        }
        Vector3 anchorPosition = worldPointOfInterest.AnchorPosition;
		Vector3 anchorScreenPosition = this.cameraController.Camera.WorldToScreenPoint(anchorPosition);
		Vector3 siteScreenPosition = this.cameraController.Camera.WorldToScreenPoint(worldPointOfInterest.Transform.position);
		// WorldToScreenPoint measures y from the bottom while the GUI measures Y from the top,
		// hence the flip; e.g. height 1080, anchor y 700, label height 40 gives Y = 340.
		Vector2 labelPosition = new Vector3(anchorScreenPosition.x - fortressLabel.LeftOffset, Screen.height - anchorScreenPosition.y - fortressLabel.Height);
		fortressLabel.AgeTransform.X = labelPosition.x;
		fortressLabel.AgeTransform.Y = labelPosition.y;
		// The pin spans the vertical screen distance from the anchor down to the site itself.
		fortressLabel.PinLine.AgeTransform.Height = anchorScreenPosition.y - siteScreenPosition.y;
		if (needsRefresh)
		{
			fortressLabel.RefreshContent();
		}
	}

	/// <summary>
	/// Does nothing while hidden; otherwise rebuilds labels from the culling service and applies
	/// the layer's opacity.
	/// </summary>
	protected override void RefreshLayerLabel()
	{
		if (!base.IsVisible)
		{
			return;
		}
		if (this.WorldEntityCullingService != null)
		{
			this.filteredList.Clear();
			ReadOnlyCollection<IWorldEntityWithCulling> readOnlyCollection;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldPointOfInterest>(out readOnlyCollection))
			{
				for (int i = 0; i < readOnlyCollection.Count; i++)
				{
					WorldPointOfInterest worldPointOfInterest = (object)readOnlyCollection[i] as WorldPointOfInterest;
					// Only points whose type string is exactly "Citadel" get a fortress label.
					if (worldPointOfInterest.PointOfInterest.Type == "Citadel")
					{
						this.filteredList.Add(readOnlyCollection[i]);
					}
				}
				// Ensures the table has at least as many label children as entries, then binds
				// them in order; children beyond the count are unbound and hidden.
				this.LabelsTable.ReserveChildren(this.filteredList.Count, base.LabelPrefab, "FortressLabel");
				this.LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(this.filteredList, this.refreshWorldEntityBinding, true, false);
				this.UnbindAndHideLabels(this.filteredList.Count);
			}
		}
		if (base.LabelLayer != null)
		{
			this.AgeTransform.Alpha = base.LabelLayer.Opacity;
		}
	}

	/// <summary>
	/// Unbinds and hides every child from startIndex to the end of the table.
	/// </summary>
	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<FortressLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	/// <summary>
	/// Rebuilds the map first so that each bound label receives its current quest; unbound labels
	/// are skipped.
	/// </summary>
	private void QuestJournal_Change(object sender, QuestJournalChangeEventArgs e)
	{
        UpdateListOfQuestGivers();
        List<FortressLabel> children = this.LabelsTable.GetChildren<FortressLabel>(true);
        for (int i = 0; i < children.Count; i++)
        {
            Fortress fort = children[i].Fortress;
            if (fort == null)
            {
                continue;
            }
            Quest quest;
            questsByGivers.TryGetValue(fort, out quest);
            children[i].Unbind();
            children[i].Bind(fort, quest, this.GuiService);
            children[i].RefreshContent();
        }
	}

    /// <summary>
    /// Searches the fortresses of every region's naval empire in a linear scan. Returns null when
    /// the content is not shared or no fortress sits on that point.
    /// </summary>
    private Fortress FindFortressWithPOI(GameEntityGUID pointOfInterestGUID)
    {
        IGameEntityRepositoryService service = this.Game.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(service != null);

        Game game = this.Game as Game;
        Diagnostics.Assert(game != null);

        IDownloadableContentService service2 = Services.GetService<IDownloadableContentService>();
        if (service2.IsShared(DownloadableContent16.ReadOnlyName))
        {
            for (int i = 0; i < game.World.Regions.Length; i++)
            {
                NavalEmpire navalEmpire = game.World.Regions[i].NavalEmpire;
                if (navalEmpire != null)
                {
                    PirateCouncil agency = navalEmpire.GetAgency<PirateCouncil>();
                    if (agency != null)
                    {
                        for (int j = 0; j < agency.Fortresses.Count; j++)
                        {
                            if (agency.Fortresses[j].PointOfInterest.GUID == pointOfInterestGUID)
                            {
                                return agency.Fortresses[j];
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the map from scratch. Quests with an invalid giver GUID are skipped, and
    /// ContainsKey keeps the first quest found for each fortress.
    /// </summary>
    private void UpdateListOfQuestGivers()
    {
        if (this.questsByGivers == null)
        {
            return;
        }
        this.questsByGivers.Clear();
        ReadOnlyCollection<Quest> inProgressQuests = this.QuestJournal.Read(QuestState.InProgress);
        for (int iQuest = 0; iQuest < inProgressQuests.Count; iQuest++)
        {
            Quest quest = inProgressQuests[iQuest];
            if (quest.QuestGiverGUID.IsValid)
            {
                Fortress fortress = this.FindFortressWithPOI(inProgressQuests[iQuest].QuestGiverGUID);
                if(fortress != null && !this.questsByGivers.ContainsKey(fortress))
                {
                    this.questsByGivers.Add(fortress, quest);
                }
            }
        }
    }
}

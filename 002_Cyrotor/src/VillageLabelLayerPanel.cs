/*
 * Places village labels over the culled-visible points of interest of type Village and keeps each
 * label's quest button in step with the empire's quest journal. Bind takes the journal from the
 * empire's internal affairs agency and fills a map from quest-giving village to its in-progress
 * quest; every journal change rebuilds that map and rebinds all bound labels. RefreshLayerLabel
 * filters, sizes the label table and lets it call RefreshWorldEntityBinding per entry, which finds
 * the village behind the point and positions the label and its pin line. The list and map exist
 * from load to unload.
 */
using Cyrotor;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class VillageLabelLayerPanel : LabelLayerPanel<VillageLabelLayer>
{
	private List<IWorldEntityWithCulling> filteredList;

	private QuestJournal questJournal;

	private Dictionary<Village, Quest> questsByGivers;

	/// <summary>
	/// Setting the journal moves the Change handler from the old journal to the new one, so only
	/// one journal notifies this panel at a time.
	/// </summary>
	private QuestJournal QuestJournal
	{
		get
		{
			return this.questJournal;
		}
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

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		DepartmentOfInternalAffairs departmentOfInternalAffairs = this.Empire.GetAgency<DepartmentOfInternalAffairs>();
		if (departmentOfInternalAffairs != null)
		{
			this.QuestJournal = departmentOfInternalAffairs.QuestJournal;
		}
		this.UpdateListOfQuestGivers();
	}

	public override void Unbind()
	{
		this.questsByGivers.Clear();
		this.QuestJournal = null;
		base.Unbind();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.filteredList = new List<IWorldEntityWithCulling>();
		this.questsByGivers = new Dictionary<Village, Quest>();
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
		this.filteredList.Clear();
		base.OnUnloadGame(game);
	}

	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldPointOfInterest worldPOI = (worldEntity as WorldPointOfInterest);
		VillageLabel villageLabel = tableitem.GetComponent<VillageLabel>();
		// All village labels are unbound and hidden while the world screen shows the city meta
		// panel.
		if (base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelCity)
		{
			if (villageLabel.Village != null)
			{
				villageLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (this.VisibilityService != null && !this.VisibilityService.IsWorldPositionVisibleFor(worldPOI.WorldPosition, this.Empire))
		{
			if (villageLabel.Village != null)
			{
				villageLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// Redraws on every tenth counter value, or at once after a rebind below.
		bool refresh = this.Counter % 10 == 0;
		Region region = worldPOI.PointOfInterest.Region;
		BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
		// The village is searched among the council villages of the region's minor empire; if none
		// matches, the label keeps its current binding.
		for (int i = 0; i < barbarianCouncil.Villages.Count; i++)
		{
			if (barbarianCouncil.Villages[i].PointOfInterest == worldPOI.PointOfInterest)
			{
				// Rebinds only when the label is unbound or bound to another point, taking the
				// quest from the map, or null when the village has none.
				if (villageLabel.Village == null || (villageLabel.Village != null && villageLabel.Village.PointOfInterest != worldPOI.PointOfInterest))
				{
					Quest questGiven;
					this.questsByGivers.TryGetValue(barbarianCouncil.Villages[i], out questGiven);
					villageLabel.Bind(barbarianCouncil.Villages[i], questGiven, base.GuiService);
					tableitem.Visible = true;
					refresh = true;
				}
				break;
			}
		}
		Vector3 anchorPosition = worldPOI.AnchorPosition;
		Vector3 anchorScreenPosition = this.cameraController.Camera.WorldToScreenPoint(anchorPosition);
		Vector3 baseScreenPosition = this.cameraController.Camera.WorldToScreenPoint(worldPOI.Transform.position);
		Vector2 labelPosition = new Vector3(anchorScreenPosition.x - villageLabel.LeftOffset, Screen.height - anchorScreenPosition.y - villageLabel.Height);
		villageLabel.AgeTransform.X = labelPosition.x;
		villageLabel.AgeTransform.Y = labelPosition.y;
		// Screen y grows upward, so the pin line height is the distance from the ground position
		// up to the anchor; anchor y 600 and base y 540 give 60 pixels.
		villageLabel.PinLine.AgeTransform.Height = anchorScreenPosition.y - baseScreenPosition.y;
		if (refresh)
		{
			villageLabel.RefreshContent();
		}
	}

	protected override void RefreshLayerLabel()
	{
		if (!base.IsVisible)
		{
			return;
		}
		if (this.WorldEntityCullingService != null)
		{
			this.filteredList.Clear();
			ReadOnlyCollection<IWorldEntityWithCulling> col;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldPointOfInterest>(out col))
			{
				for (int i = 0; i < col.Count; i++)
				{
					WorldPointOfInterest worldPointOfInterest = (col[i] as WorldPointOfInterest);
					if (worldPointOfInterest.PointOfInterest.Type == "Village")
					{
						this.filteredList.Add(col[i]);
					}
				}
				this.LabelsTable.ReserveChildren(this.filteredList.Count, this.LabelPrefab, "VillageLabel");
				this.LabelsTable.RefreshChildrenIList(this.filteredList, this.refreshWorldEntityBinding, true, false);
				this.UnbindAndHideLabels(this.filteredList.Count);
			}
		}
		if (this.LabelLayer != null)
		{
			base.AgeTransform.Alpha = this.LabelLayer.Opacity;
		}
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<VillageLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	/// <summary>
	/// Rebinds every bound label so each picks up its village's current quest and redraws at once.
	/// </summary>
	private void QuestJournal_Change(object sender, QuestJournalChangeEventArgs e)
	{
		this.UpdateListOfQuestGivers();
		List<VillageLabel> children = this.LabelsTable.GetChildren<VillageLabel>(true);
		for (int i = 0; i < children.Count; i++)
		{
			VillageLabel villageLabel = children[i];
			Village village = villageLabel.Village;
			if (village == null)
			{
				continue;
			}
			Quest questGiven;
			this.questsByGivers.TryGetValue(village, out questGiven);
			villageLabel.Unbind();
			villageLabel.Bind(village, questGiven, this.GuiService);
			villageLabel.RefreshContent();
		}
	}

	/// <summary>
	/// Linear search through every region's council villages for the one whose point of interest
	/// has the given GUID; null when none matches.
	/// </summary>
	private Village FindVillageWithPOI(GameEntityGUID pointOfInterestGUID)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(gameEntityRepositoryService != null);
		Game game = this.Game as Game;
		Diagnostics.Assert(game != null);
		for (int i = 0; i < game.World.Regions.Length; i++)
		{
			MinorEmpire minorEmpire = game.World.Regions[i].MinorEmpire;
			if (minorEmpire != null)
			{
				BarbarianCouncil barbarianCouncil = minorEmpire.GetAgency<BarbarianCouncil>();
				if (barbarianCouncil != null)
				{
					for (int j = 0; j < barbarianCouncil.Villages.Count; j++)
					{
						if (barbarianCouncil.Villages[j].PointOfInterest.GUID == pointOfInterestGUID)
						{
							return barbarianCouncil.Villages[j];
						}
					}
				}
			}
		}
		return null;
	}

	private void UpdateListOfQuestGivers()
	{
		// Returns when the map does not exist, as before load.
		if (this.questsByGivers == null)
		{
			return;
		}
		this.questsByGivers.Clear();
		// Only in-progress quests with a valid giver GUID count; the GUID is matched against
		// village points of interest, and the first quest found per village is kept.
		ReadOnlyCollection<Quest> quests = this.QuestJournal.Read(QuestState.InProgress);
		for (int i = 0; i < quests.Count; i++)
		{
			Quest quest = quests[i];
			if (quest.QuestGiverGUID.IsValid)
			{
				Village village = this.FindVillageWithPOI(quests[i].QuestGiverGUID);
				if (village != null && !this.questsByGivers.ContainsKey(village))
				{
					this.questsByGivers.Add(village, quest);
				}
			}
		}
	}

	public override void Show(params object[] parameters)
	{
		// The layer stays hidden while the battle meta panel is current.
		if (!(base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelBattle))
		{
			base.Show(parameters);
		}
	}
}

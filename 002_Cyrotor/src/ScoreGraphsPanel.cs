/*
 * Draws one score's history for a set of empires as dots over a labelled grid. OnLoad fills the
 * filter toggles from the score definitions, and OnShow stores the EmpireInfo array and calls
 * RefreshContent. RefreshContent rebuilds the scores, MaximumScore and NumberOfTurns from the
 * statistics snapshot, and RefreshGraph then lays out the grid labels and the points from those
 * three. A toggle click goes through OnSwitchScoreFilterCB to SelectScore, which refreshes again
 * and resyncs the toggles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The graphs of the score screen: for the score chosen (one toggle a score definition, the first
/// one at first), each empire's score turn after turn, read from the game's statistics ("Turn #t"
/// then "Empire#i"). The empires are those of the EmpireInfo array the panel is shown with; the
/// empires the player never met are left out while HideUnknownEmpires is set. The grid shows the
/// scores at fixed steps up to the highest one; each empire's scores are points of its color.
/// </summary>
public class ScoreGraphsPanel : GuiPanel
{
	/// <summary>
	/// Number of grid intervals, so GridSteps + 1 labels are reserved: with 4, the labels sit at 0,
	/// 1/4, 1/2, 3/4 and all of the maximum.
	/// </summary>
	public const int GridSteps = 4;

	public AgeTransform FiltersTable;

	public Transform ScoreFilterTogglePrefab;

	public AgeTransform GraphFrame;

	public AgeTransform GridTable;

	public Transform ScoreGridLabelPrefab;

	public AgeTransform PointsTable;

	public Transform PointPrefab;

	/// <summary>
	/// Filled only by RefreshContent, keyed by EmpireIndex, with one value per turn; a turn whose
	/// value could not be read stays at 0.
	/// </summary>
	private readonly Dictionary<int, float[]> scores = new Dictionary<int, float[]>();

	private readonly List<GameScoreDefinition> scoreDefinitions = new List<GameScoreDefinition>();

	private EmpireInfo[] empireInfos = new EmpireInfo[0];

	public bool HideUnknownEmpires { get; set; }

	public GameScoreDefinition CurrentScoreDefinition { get; private set; }

	/// <summary>
	/// The scores shown: an empire's index, its score a turn.
	/// </summary>
	public IDictionary<int, float[]> Scores
	{
		get
		{
			return this.scores;
		}
	}

	/// <summary>
	/// Starts at 0 on each refresh, so only positive scores raise it; RefreshGraph divides by 1
	/// instead while it is 0, which keeps its divisions defined.
	/// </summary>
	public float MaximumScore { get; private set; }

	public int NumberOfTurns { get; private set; }

	public void SelectScore(GameScoreDefinition gameScoreDefinition)
	{
		// A null definition is ignored: the current score stays and nothing is redrawn.
		if (gameScoreDefinition != null)
		{
			this.CurrentScoreDefinition = gameScoreDefinition;
			this.RefreshContent();
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Cleared first so that, when the score or the snapshot is missing, RefreshGraph below
		// hides every point and labels the grid from 0 to 1.
		this.scores.Clear();
		this.MaximumScore = 0f;
		this.NumberOfTurns = 0;
		IGameStatisticsManagementService service = Services.GetService<IGameStatisticsManagementService>();
		Snapshot snapshot = (service != null) ? service.Snapshot : null;
		if (this.CurrentScoreDefinition == null || snapshot == null || snapshot.Snapshots == null)
		{
			this.RefreshGraph();
			return;
		}
		// One turn per child snapshot; each turn is then looked up by "Turn #" and its index, from
		// 0 to NumberOfTurns - 1.
		this.NumberOfTurns = snapshot.Snapshots.Length;
		for (int index = 0; index < this.empireInfos.Length; index++)
		{
			EmpireInfo empireInfo = this.empireInfos[index];
			if (empireInfo == null || (this.HideUnknownEmpires && !this.IsKnown(empireInfo)))
			{
				continue;
			}
			float[] values = new float[this.NumberOfTurns];
			for (int turn = 0; turn < this.NumberOfTurns; turn++)
			{
				Snapshot turnSnapshot;
				Snapshot empireSnapshot;
				float value;
				// All three lookups must succeed; when the turn, the empire's name or the score's
				// name is missing, that turn keeps 0 and does not touch MaximumScore.
				if (snapshot.TryGetSnapshot(string.Format("Turn #{0}", turn), out turnSnapshot) && turnSnapshot.TryGetSnapshot(empireInfo.EmpireName, out empireSnapshot) && empireSnapshot.TryRead((string)this.CurrentScoreDefinition.Name, out value))
				{
					values[turn] = value;
					this.MaximumScore = Mathf.Max(this.MaximumScore, value);
				}
			}
			this.scores[empireInfo.EmpireIndex] = values;
		}
		this.RefreshGraph();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.scoreDefinitions.Clear();
		IDatabase<GameScoreDefinition> database = Databases.GetDatabase<GameScoreDefinition>(false);
		if (database != null)
		{
			this.scoreDefinitions.AddRange(database.GetValues());
		}
		// Reset on each load; null when there is no score definition, which RefreshContent shows
		// as an empty graph.
		this.CurrentScoreDefinition = this.scoreDefinitions.FirstOrDefault<GameScoreDefinition>();
		if (this.FiltersTable != null && this.ScoreFilterTogglePrefab != null)
		{
			this.FiltersTable.ReserveChildren(this.scoreDefinitions.Count, this.ScoreFilterTogglePrefab, "ScoreFilter");
			this.FiltersTable.RefreshChildrenIList(this.scoreDefinitions, this.RefreshScoreFilterToggle, true, false);
			this.FiltersTable.ArrangeChildren();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		EmpireInfo[] infos = (parameters != null && parameters.Length > 0) ? (parameters[0] as EmpireInfo[]) : null;
		this.empireInfos = infos ?? new EmpireInfo[0];
		this.RefreshContent();
	}

	/// <summary>
	/// Whether the player met the empire: the player's own and, while
	/// the game is there, each empire whose relation with the player's is known.
	/// </summary>
	private bool IsKnown(EmpireInfo empireInfo)
	{
		if (empireInfo.IsActiveOrLocalPlayer)
		{
			return true;
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		IPlayerControllerRepositoryService playerControllerRepositoryService = (game != null) ? game.Services.GetService<IPlayerControllerRepositoryService>() : null;
		global::Empire playerEmpire = (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null) ? (playerControllerRepositoryService.ActivePlayerController.Empire as global::Empire) : null;
		// Without an active player's empire, or for an index outside game.Empires, the empire
		// counts as unknown and is hidden.
		if (playerEmpire == null || game.Empires == null || empireInfo.EmpireIndex >= game.Empires.Length)
		{
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = playerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation diplomaticRelation = (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(game.Empires[empireInfo.EmpireIndex]) : null;
		return diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name != DiplomaticRelationState.Names.Unknown;
	}

	private void RefreshGraph()
	{
		float width = (this.GraphFrame != null) ? this.GraphFrame.Width : 0f;
		float height = (this.GraphFrame != null) ? this.GraphFrame.Height : 0f;
		float maximum = (this.MaximumScore > 0f) ? this.MaximumScore : 1f;
		if (this.GridTable != null && this.ScoreGridLabelPrefab != null)
		{
			this.GridTable.ReserveChildren(ScoreGraphsPanel.GridSteps + 1, this.ScoreGridLabelPrefab, "Grid");
			List<ScoreGridLabel> gridLabels = this.GridTable.GetChildren<ScoreGridLabel>(true);
			for (int step = 0; step < gridLabels.Count; step++)
			{
				// For a maximum of 200 at step 3: value 150 and Y = height - height * 3 / 4 =
				// height / 4, so step 0 sits at the bottom (Y = height) and the last step at Y =
				// 0.
				float value = maximum * step / GridSteps;
				AgeTransform ageTransform = gridLabels[step].GetComponent<AgeTransform>();
				if (ageTransform != null)
				{
					ageTransform.Y = height - height * step / GridSteps;
				}
				if (gridLabels[step].GridLabel != null)
				{
					gridLabels[step].GridLabel.Text = GuiFormater.FormatGui(value, false, true, false, 0);
				}
			}
		}
		if (this.PointsTable == null || this.PointPrefab == null)
		{
			return;
		}
		// Parallel lists: entry i of points (empire index, score) and entry i of positions
		// describe the same dot, in dictionary order and turn by turn.
		List<KeyValuePair<int, float>> points = new List<KeyValuePair<int, float>>();
		List<Vector2> positions = new List<Vector2>();
		foreach (KeyValuePair<int, float[]> pair in this.scores)
		{
			for (int turn = 0; turn < pair.Value.Length; turn++)
			{
				points.Add(new KeyValuePair<int, float>(pair.Key, pair.Value[turn]));
				// Turns are spread across the width: with 5 turns and a width of 400, turn 2 is at
				// 200; a single turn sits at 0.
				float x = (this.NumberOfTurns > 1) ? (width * turn / (this.NumberOfTurns - 1)) : 0f;
				// Same vertical scale as the grid: a score of 150 with a maximum of 200 and a
				// height of 100 gives y = 100 - 75 = 25.
				positions.Add(new Vector2(x, height - height * pair.Value[turn] / maximum));
			}
		}
		this.PointsTable.ReserveChildren(points.Count, this.PointPrefab, "Point");
		List<AgeTransform> children = this.PointsTable.GetChildren();
		for (int index = 0; index < children.Count; index++)
		{
			// Children beyond the points needed are hidden rather than removed, so the table can
			// be reused at any count.
			children[index].Visible = (index < points.Count);
			if (index >= points.Count)
			{
				continue;
			}
			children[index].X = positions[index].x - 0.5f * children[index].Width;
			children[index].Y = positions[index].y - 0.5f * children[index].Height;
			AgePrimitiveImage image = children[index].GetComponent<AgePrimitiveImage>();
			// The colour comes from the EmpireInfo with the point's empire index; without one, the
			// image keeps its tint.
			EmpireInfo empireInfo = this.empireInfos.FirstOrDefault((EmpireInfo info) => info != null && info.EmpireIndex == points[index].Key);
			if (image != null && empireInfo != null)
			{
				image.TintColor = empireInfo.FactionColor;
			}
		}
	}

	private void RefreshScoreFilterToggle(AgeTransform tableitem, GameScoreDefinition gameScoreDefinition, int index)
	{
		ScoreFilterToggle toggle = tableitem.GetComponent<ScoreFilterToggle>();
		if (toggle != null && base.GuiService != null)
		{
			toggle.RefreshContent(base.GuiService.GuiPanelHelper, gameScoreDefinition, base.gameObject);
			toggle.Toggle.State = (gameScoreDefinition == this.CurrentScoreDefinition);
		}
	}

	private void OnSwitchScoreFilterCB(GameObject obj)
	{
		AgeControlToggle toggle = (obj != null) ? obj.GetComponent<AgeControlToggle>() : null;
		if (toggle != null)
		{
			// A data object that is not a GameScoreDefinition selects nothing, yet the loop below
			// still resets every toggle to the current score.
			this.SelectScore(toggle.OnSwitchDataObject as GameScoreDefinition);
			if (this.FiltersTable != null)
			{
				List<ScoreFilterToggle> toggles = this.FiltersTable.GetChildren<ScoreFilterToggle>(true);
				for (int index = 0; index < toggles.Count; index++)
				{
					// Each toggle is on only when its definition is the current one, so exactly
					// the current toggle stays lit, even after a click on it.
					toggles[index].Toggle.State = ((toggles[index].Toggle.OnSwitchDataObject as GameScoreDefinition) == this.CurrentScoreDefinition);
				}
			}
		}
	}
}

/*
 * Bind collects the empire's departments of science, industry and the interior and builds one
 * frame per era definition found in the technology database. RefreshContent then re-evaluates each
 * frame's unlock state against those departments. It runs on show, and while the screen is visible
 * also whenever a technology unlocks or the research queue changes. Button clicks reach
 * SelectTechnology, which turns them into orders posted through the player controller. Bind must
 * come before any refresh, and Unbind reverses it: it detaches the handlers, drops the departments
 * and destroys the frames, so a later Bind rebuilds everything.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The research screen of the player's empire: one disk a technology era (ResearchEraFrame), the
/// eras the empire reached unlocked. A click on a technology that the empire may research queues
/// it (OrderQueueResearch); a click on one in the research queue takes it out
/// (OrderCancelResearch). Shown with a technology's name, it selects that technology.
/// </summary>
public class GameResearchScreen : GuiPlayerControllerScreen
{
	public AgeTransform ErasTable;

	public Transform ResearchEraFramePrefab;

	public AgeControlToggle SimpleModeToggle;

	/// <summary>
	/// Filled by BuildEras and sorted by ascending EraNumber; researchCategories holds each
	/// distinct non-empty technology category once, in database order, and every frame gets the
	/// same list.
	/// </summary>
	private readonly List<ResearchEraFrame.TechnologyEra> eras = new List<ResearchEraFrame.TechnologyEra>();

	private readonly List<string> researchCategories = new List<string>();

	private DepartmentOfScience departmentOfScience;

	private DepartmentOfIndustry departmentOfIndustry;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// The eras of the game, in their order.
	/// </summary>
	public IList<ResearchEraFrame.TechnologyEra> Eras
	{
		get
		{
			return this.eras.AsReadOnly();
		}
	}

	/// <summary>
	/// The technology the player picked last (or the screen was shown with).
	/// </summary>
	public TechnologyDefinition SelectedTechnology { get; private set; }

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		this.departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
		this.departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience.ResearchQueue.CollectionChanged += this.ResearchQueue_CollectionChanged;
		}
		// Runs after base.Bind because BuildEras needs base.Empire; without an empire no frames
		// are built.
		this.BuildEras();
	}

	public override void Unbind()
	{
		// Detaches exactly the handlers Bind attached, before the department reference is dropped,
		// so queue changes of a released empire no longer refresh this screen.
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience.ResearchQueue.CollectionChanged -= this.ResearchQueue_CollectionChanged;
		}
		this.departmentOfScience = null;
		this.departmentOfIndustry = null;
		this.departmentOfTheInterior = null;
		this.SelectedTechnology = null;
		if (this.ErasTable != null)
		{
			this.ErasTable.DestroyAllChildren();
		}
		base.Unbind();
	}

	/// <summary>
	/// Whether the empire reached the era: the first era always; another once one of the empire's
	/// technologies of the era before it is researched.
	/// </summary>
	public bool IsEraUnlocked(int eraNumber)
	{
		// Era numbers of 1 or less, including 0 and negatives, count as unlocked. Example: era 3
		// unlocks once any technology whose era number is 2 reaches Researched; technologies of
		// era 1 play no part in it.
		if (eraNumber <= 1)
		{
			return true;
		}
		if (this.departmentOfScience == null)
		{
			return false;
		}
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		if (database == null)
		{
			return false;
		}
		// Scans the whole database on every call, so one refresh costs the number of frames times
		// the database size.
		foreach (DepartmentOfScience.ConstructibleElement element in database)
		{
			TechnologyDefinition technologyDefinition = element as TechnologyDefinition;
			if (technologyDefinition != null && DepartmentOfScience.GetTechnologyEraNumber(technologyDefinition) == eraNumber - 1 && this.departmentOfScience.GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// What a click on the technology does: queues it when the empire may research it, takes it
	/// out of the research queue when it is there.
	/// </summary>
	public void SelectTechnology(TechnologyDefinition technologyDefinition)
	{
		// The selection is stored before the checks, so a click still selects when no order can be
		// sent, and a null clears it.
		this.SelectedTechnology = technologyDefinition;
		if (technologyDefinition == null || this.departmentOfScience == null || base.PlayerController == null || !base.PlayerController.CanSendOrders())
		{
			return;
		}
		// Queue membership is checked first, so a click on a queued technology always cancels it
		// whatever its state; a second click then queues it again if it is Available.
		Construction construction = this.departmentOfScience.ResearchQueue.Get(technologyDefinition);
		if (construction != null)
		{
			base.PlayerController.PostOrder(new OrderCancelResearch(base.Empire.Index, construction.GUID));
			return;
		}
		// Technologies in any other state, such as researched or locked, are only selected.
		if (this.departmentOfScience.GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Available)
		{
			base.PlayerController.PostOrder(new OrderQueueResearch(base.Empire.Index, technologyDefinition.Name));
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.ErasTable == null || this.departmentOfScience == null)
		{
			return;
		}
		List<ResearchEraFrame> frames = this.ErasTable.GetChildren<ResearchEraFrame>(true);
		for (int index = 0; index < frames.Count; index++)
		{
			frames[index].RefreshEra(this.IsEraUnlocked(frames[index].Era.EraNumber), this.departmentOfIndustry, this.departmentOfTheInterior, this.departmentOfScience);
			if (this.SimpleModeToggle != null)
			{
				// Simple mode is reapplied on each refresh from the toggle's current State;
				// without a toggle the frames keep their mode.
				frames[index].SetSimpleMode(this.SimpleModeToggle.State);
			}
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Only a non-empty string is looked up. An unknown name keeps the previous selection, and
		// a database element that is not a technology sets the selection to null.
		if (parameters != null && parameters.Length > 0 && parameters[0] is string && !string.IsNullOrEmpty(parameters[0] as string))
		{
			IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			DepartmentOfScience.ConstructibleElement element;
			if (database != null && database.TryGetValue(parameters[0] as string, out element))
			{
				this.SelectedTechnology = element as TechnologyDefinition;
			}
		}
		// Refreshing after base.OnShow makes the frames match the empire as it is when shown,
		// covering changes missed while hidden.
		this.RefreshContent();
	}

	private void BuildEras()
	{
		// Clearing first lets a later Bind rebuild the lists without duplicates.
		this.eras.Clear();
		this.researchCategories.Clear();
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		if (database == null || base.Empire == null)
		{
			return;
		}
		foreach (DepartmentOfScience.ConstructibleElement element in database)
		{
			TechnologyEraDefinition technologyEraDefinition = element as TechnologyEraDefinition;
			if (technologyEraDefinition != null)
			{
				this.eras.Add(new ResearchEraFrame.TechnologyEra(technologyEraDefinition));
			}
			TechnologyDefinition technologyDefinition = element as TechnologyDefinition;
			if (technologyDefinition != null && !StaticString.IsNullOrEmpty(technologyDefinition.Category) && !this.researchCategories.Contains((string)technologyDefinition.Category))
			{
				this.researchCategories.Add((string)technologyDefinition.Category);
			}
		}
		// The database order is not relied on; after the sort, frame index i shows the i-th era by
		// number.
		this.eras.Sort((ResearchEraFrame.TechnologyEra left, ResearchEraFrame.TechnologyEra right) => left.EraNumber.CompareTo(right.EraNumber));
		if (this.ErasTable != null && this.ResearchEraFramePrefab != null)
		{
			// Reserves one child per era, then SetupEra fills the child at each index with the era
			// at that index.
			this.ErasTable.ReserveChildren(this.eras.Count, this.ResearchEraFramePrefab, "Era");
			this.ErasTable.RefreshChildrenIList(this.eras, this.SetupEra, true, false);
			this.ErasTable.ArrangeChildren();
		}
	}

	private void SetupEra(AgeTransform tableitem, ResearchEraFrame.TechnologyEra era, int index)
	{
		ResearchEraFrame frame = tableitem.GetComponent<ResearchEraFrame>();
		if (frame != null)
		{
			frame.SetupEra(base.Empire, era, base.gameObject, this.researchCategories);
		}
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		// While hidden, changes are ignored; the refresh in OnShow catches up.
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void ResearchQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void OnSelectTechnologyCB(GameObject obj)
	{
		AgeControlButton button = (obj != null) ? obj.GetComponent<AgeControlButton>() : null;
		if (button != null)
		{
			// Button data that is not a technology arrives as null, which clears the selection and
			// posts nothing.
			this.SelectTechnology(button.OnActivateDataObject as TechnologyDefinition);
		}
	}

	private void OnToggleSimpleModeCB(GameObject obj)
	{
		// The toggle's new State is read by RefreshContent, which applies it to every frame.
		this.RefreshContent();
	}
}

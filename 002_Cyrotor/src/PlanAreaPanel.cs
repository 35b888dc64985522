/*
 * Draws a radial editor for an empire's plan. Each plan class gets a spoke at its own angle, each
 * level a concentric circle, and one radial slider per class picks that class's level. Bind must
 * run before SetupGraphics, which reads classes, depth and per-level costs from the planning
 * department and builds the circles, spokes, icons, sliders and optional effect breakdowns.
 * Dragging a slider clamps it, moves the histogram and recomputes the total cost; releasing
 * submits the plan definition to the provider, whose queue-changed event calls RefreshContent to
 * pull the projected plans back into the sliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PlanAreaPanel : GuiPanel
{
	/// <summary>
	/// Radius of the centre disk and its outline. SetupPlanLine also starts each spoke at this
	/// radius, so spokes begin at the disk's edge.
	/// </summary>
	public float CenterDiskRadius = 0.2f;

	/// <summary>
	/// Radius of the innermost level circle. Level 0 of every slider and the histogram's floor sit
	/// here; the outermost level is fixed at 1.
	/// </summary>
	public float FirstRadius = 0.3f;

	public AgeTransform CategoriesContainer;

	public AgeTransform CirclesContainer;

	public AgePrimitiveSector CenterDiskBackground;

	public AgePrimitiveArc CenterDiskCircle;

	public AgePrimitiveImage Background;

	public AgePrimitiveLabel EmpirePointsSymbol;

	public AgePrimitiveLabel EmpirePointsValue;

	public AgeTransform LinesContainer;

	public Transform PlanCategoryPrefab;

	public Transform PlanCirclePrefab;

	/// <summary>
	/// Optional. When it is null, SetupGraphics shows category icons around the rim instead of
	/// effect breakdowns.
	/// </summary>
	public AgeTransform PlanEffectBreakdownContainer;

	public Transform PlanEffectBreakdownPrefab;

	public AgePrimitiveHistogramRadial PlanHistogram;

	public Transform PlanLinePrefab;

	/// <summary>
	/// Used in place of PlanSliderPrefab when Interactive is false at the time SetupGraphics runs.
	/// </summary>
	public Transform PlanSliderDisabledPrefab;

	public Transform PlanSliderPrefab;

	public Transform PlanSliderLinePrefab;

	public AgeTransform SlidersContainer;

	public AgeTransform SliderLinesContainer;

	/// <summary>
	/// Degrees between neighbouring spokes: 360 divided by the class count.
	/// </summary>
	private float angleIncrement;

	/// <summary>
	/// Nothing in this class assigns it, so it keeps its default of 0 and the first spoke sits at 0
	/// degrees.
	/// </summary>
	private float startAngle;

	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private List<StaticString> empirePlanClasses;

	private IEmpirePlanProvider empirePlanProvider;

	/// <summary>
	/// Together with lastEmpirePlanLevelDrag, this remembers the last class and level forwarded to
	/// a breakdown mapper. The -1 starting level means the first drag is always forwarded.
	/// </summary>
	private StaticString lastEmpirePlanClassDrag = StaticString.Empty;

	private int lastEmpirePlanLevelDrag = -1;

	private float maxRadius;

	private float minRadius;

	/// <summary>
	/// Sets how many spokes, sliders, slider lines and breakdowns are built. ComputePlanCost and
	/// Reset expect SlidersContainer to hold at least this many children.
	/// </summary>
	private int numberOfEmpirePlanClasses;

	/// <summary>
	/// Number of levels including level 0, so the highest selectable level is planDepth - 1.
	/// </summary>
	private int planDepth;

	private float radiusIncrement;

	private List<PlanEffectBreakdownMapper> planEffectMappers;

	private List<float> histogramValues;

	private List<float> radiusList;

	private List<float> angleList;

	/// <summary>
	/// EmpirePoint cost per level, read from the first plan class only. Every class indexes it by
	/// its rounded slider value.
	/// </summary>
	private List<float> rankCosts;

	/// <summary>
	/// Filled in child order by SetupPlanSlider, so list position matches class index.
	/// </summary>
	private List<AgeControlSliderRadial> sliders;

	private List<AgeControlSliderLineRadial> sliderLines;

	private List<string> categories;

	private Color planCostColor = Color.white;

	/// <summary>
	/// Tint for the cost label when the total exceeds the available points.
	/// </summary>
	private Color planCostToExpensiveColor = Color.red;

	private static Predicate<IConstructionCost> esp;

	public Empire Empire { get; private set; }

	/// <summary>
	/// Total from the last ComputePlanCost run.
	/// </summary>
	public float EmpirePlanCost { get; private set; }

	/// <summary>
	/// Read by SetupGraphics and the slider setup methods, so a change takes effect only on the
	/// next SetupGraphics.
	/// </summary>
	public bool Interactive { get; set; }

	/// <summary>
	/// Unbinds any earlier empire first, so the old provider's event is removed before the new one
	/// is added. The two department lookups must succeed, because SetupGraphics and the slider
	/// callbacks use them without checks.
	/// </summary>
	public void Bind(Empire empire, IEmpirePlanProvider empirePlanProvider)
	{
		if (this.Empire != null)
		{
			Unbind();
		}
		this.empirePlanProvider = empirePlanProvider;
		if (this.empirePlanProvider != null)
		{
			this.empirePlanProvider.EmpirePlanQueueChanged += EmpirePlanProvider_EmpirePlanQueueChanged;
		}
		Empire = empire;
		departmentOfTheTreasury = Empire.GetAgency<DepartmentOfTheTreasury>();
		departmentOfPlanificationAndDevelopment = Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
	}

	/// <summary>
	/// Coroutine. The caller must start it; it waits the given seconds before hiding the panel.
	/// </summary>
	public IEnumerator DeferredHide(float duration)
	{
		yield return new WaitForSeconds(duration);
		this.Hide(true);
	}

	/// <summary>
	/// Syncs the sliders, histogram and cost with the provider's projected or current plans. It
	/// does nothing until a provider is bound.
	/// </summary>
	public override void RefreshContent()
	{
		if (this.empirePlanProvider == null)
		{
			return;
		}
		// Builds the graphics on first use, when no classes have been read yet.
		if (this.empirePlanClasses.Count == 0)
		{
			this.SetupGraphics();
		}
		this.ComputePlanCost();
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString empirePlanClass in this.empirePlanClasses)
			{
				EmpirePlanDefinition projectedOrCurrentEmpirePlanDefinition = this.empirePlanProvider.GetProjectedOrCurrentEmpirePlanDefinition(empirePlanClass);
				// Passing false moves the slider to the definition's real level rather than to 0.
				SetCurrentEmpirePlanDefinition(projectedOrCurrentEmpirePlanDefinition, false);
			}
		}
		if (this.planEffectMappers != null)
		{
			for (int planEffectMapperIndex = 0; planEffectMapperIndex < this.planEffectMappers.Count; planEffectMapperIndex++)
			{
				PlanEffectBreakdownMapper planEffectBreakdownMapper = this.planEffectMappers[planEffectMapperIndex];
				// Lets each breakdown mapper re-read its level from the provider.
				planEffectBreakdownMapper.ResetLevel(this.empirePlanProvider, false);
			}
		}
	}

	/// <summary>
	/// Submits the level-0 definition of every class. The provider's queue-changed event then
	/// refreshes the panel.
	/// </summary>
	public void ResetDefaultContent()
	{
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString empirePlanClass in this.empirePlanClasses)
			{
				EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(empirePlanClass, 0);
				this.empirePlanProvider.SubmitPlan(empirePlanDefinition);
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole layout from the planning department. Circles come from radiusList, and
	/// spokes, sliders, slider lines and breakdowns come from angleList. Each container's children
	/// go through a RefreshTableItem callback that receives the value and the child's index.
	/// </summary>
	public void SetupGraphics()
	{
		this.CenterDiskBackground.MaxRadius = this.CenterDiskRadius;
		this.CenterDiskCircle.Radius = this.CenterDiskRadius;
		this.empirePlanClasses.Clear();
		this.empirePlanClasses.AddRange(this.departmentOfPlanificationAndDevelopment.GetEmpirePlanClasses());
		// Starts at -1 so that, with no classes, the +1 below leaves planDepth at 0.
		this.planDepth = -1;
		this.numberOfEmpirePlanClasses = ((this.empirePlanClasses != null) ? this.empirePlanClasses.Count : 0);
		if (this.empirePlanClasses != null)
		{
			foreach (StaticString empirePlanClass in this.empirePlanClasses)
			{
				this.planDepth = Mathf.Max(this.planDepth, this.departmentOfPlanificationAndDevelopment.ComputePlanDepth(empirePlanClass));
			}
		}
		// Example: if the deepest class reports a depth of 3, planDepth becomes 4, giving levels 0
		// to 3.
		this.planDepth += 1;
		this.minRadius = FirstRadius;
		this.maxRadius = 1f;
		// With planDepth 4: (1 - 0.3) / 3 ≈ 0.233, so the circles fall at about 0.3, 0.533, 0.767
		// and 1.0.
		this.radiusIncrement = (this.maxRadius - this.minRadius) / (this.planDepth - 1);
		// Example: 4 classes give 90 degrees, so the spokes sit at 0, 90, 180 and 270 when
		// startAngle is 0.
		this.angleIncrement = 360f / this.numberOfEmpirePlanClasses;

		this.PlanHistogram.StartAngle = this.startAngle;
		this.EmpirePointsSymbol.Text = base.GuiService.FormatSymbol(SimulationProperties.EmpirePoint);

		this.radiusList.Clear();
		for (int planIndex = 0; planIndex < this.planDepth; planIndex++)
		{
			this.radiusList.Add(this.minRadius + this.radiusIncrement * planIndex);
		}
		this.CirclesContainer.ReserveChildren(this.planDepth, this.PlanCirclePrefab, "Item");
		this.CirclesContainer.RefreshChildrenIList(this.radiusList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanCircle), true, false);
		this.angleList.Clear();
		for (int classIndex = 0; classIndex < this.numberOfEmpirePlanClasses; classIndex++)
		{
			this.angleList.Add(this.startAngle + this.angleIncrement * classIndex);
		}
		this.LinesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanLinePrefab, "Item");
		this.LinesContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanLine), true, false);
		// Fallback icons use four fixed category names. ReserveChildren still reserves one child
		// per plan class.
		if (this.PlanEffectBreakdownContainer == null)
		{
			this.categories.Clear();
			this.categories.Add("EmpirePlanMilitary");
			this.categories.Add("EmpirePlanKnowledge");
			this.categories.Add("EmpirePlanForeignAffairs");
			this.categories.Add("EmpirePlanEconomy");
			this.CategoriesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanCategoryPrefab, "Item");
			this.CategoriesContainer.RefreshChildrenIList(this.categories, new AgeTransform.RefreshTableItem<string>(this.SetupPlanCategory), true, false);
		}
		// Sizes the slider container like the panel, so slider radii are laid out in the same
		// frame as the circles.
		this.SlidersContainer.Width = base.AgeTransform.Width;
		this.SlidersContainer.Height = base.AgeTransform.Height;
		this.sliders.Clear();
		// The prefab choice decides whether the sliders can be dragged.
		this.SlidersContainer.ReserveChildren(this.numberOfEmpirePlanClasses, (!this.Interactive) ? this.PlanSliderDisabledPrefab : this.PlanSliderPrefab, "Item");
		this.SlidersContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanSlider), true, false);
		// Clickable slider lines are built only in interactive mode.
		if (this.Interactive)
		{
			this.sliderLines.Clear();
			this.SliderLinesContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanSliderLinePrefab, "Item");
			this.SliderLinesContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanSliderLine), true, false);
		}
		if (this.PlanEffectBreakdownContainer != null)
		{
			this.PlanEffectBreakdownContainer.Width = base.AgeTransform.Width;
			this.PlanEffectBreakdownContainer.Height = base.AgeTransform.Height;
			this.planEffectMappers.Clear();
			this.PlanEffectBreakdownContainer.ReserveChildren(this.numberOfEmpirePlanClasses, this.PlanEffectBreakdownPrefab, "Item");
			this.PlanEffectBreakdownContainer.RefreshChildrenIList(this.angleList, new AgeTransform.RefreshTableItem<float>(this.SetupPlanEffectBreakdown), true, false);
		}
		this.histogramValues.Clear();
		for (int classIndex = 0; classIndex < this.numberOfEmpirePlanClasses; classIndex++)
		{
			// Every histogram bar starts at the innermost radius, which is level 0.
			this.histogramValues.Add(this.minRadius);
		}
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		// Costs come from the first class only and are applied to every class.
		StaticString firstEmpirePlanClass = (this.empirePlanClasses == null || this.empirePlanClasses.Count <= 0) ? StaticString.Empty : this.empirePlanClasses[0];
		this.rankCosts.Clear();
		if (!StaticString.IsNullOrEmpty(firstEmpirePlanClass))
		{
			for (int planIndex = 0; planIndex < this.planDepth; planIndex++)
			{
				// rankCosts indexes line up with levels only while each level has a definition,
				// because a null definition is skipped rather than recorded.
				EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(firstEmpirePlanClass, planIndex);
				if (empirePlanDefinition != null)
				{
					float empirePointCost = 0f;
					if (empirePlanDefinition.Costs != null)
					{
						// Picks the EmpirePoint entry among the costs. If there is none, the level
						// costs 0.
						IConstructionCost constructionCost = Array.Find(empirePlanDefinition.Costs, (IConstructionCost cost) => cost.ResourceName == DepartmentOfTheTreasury.Resources.EmpirePoint);
						if (constructionCost != null)
						{
							// Applies the empire's bonuses to the base cost.
							empirePointCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Empire.SimulationObject, empirePlanDefinition, constructionCost, false);
						}
					}
					this.rankCosts.Add(empirePointCost);
				}
			}
		}
	}

	/// <summary>
	/// Drops the empire and department references and removes the queue-changed handler, so the old
	/// provider no longer refreshes this panel.
	/// </summary>
	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.departmentOfTheTreasury = null;
			this.departmentOfPlanificationAndDevelopment = null;
			this.Empire = null;
		}
		if (this.empirePlanProvider != null)
		{
			this.empirePlanProvider.EmpirePlanQueueChanged -= EmpirePlanProvider_EmpirePlanQueueChanged;
			this.empirePlanProvider = null;
		}
	}

	/// <summary>
	/// Creates the working lists once per panel load. SetupGraphics and the callbacks assume they
	/// exist.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.empirePlanClasses = new List<StaticString>();
		this.planEffectMappers = new List<PlanEffectBreakdownMapper>();
		this.histogramValues = new List<float>();
		this.radiusList = new List<float>();
		this.angleList = new List<float>();
		this.rankCosts = new List<float>();
		this.sliders = new List<AgeControlSliderRadial>();
		this.sliderLines = new List<AgeControlSliderLineRadial>();
		this.categories = new List<string>();
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Loads the backdrop texture by path. OnUnloadGame releases it by its name.
		this.Background.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Backdrop/MinistryPlanBackground", false);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		// Rebuilds the layout on every show. RefreshContent then finds the classes filled, so it
		// only syncs values.
		this.SetupGraphics();
		this.RefreshContent();
	}

	/// <summary>
	/// Drops the lists created in OnLoad. After this, calls that use them would fail until the
	/// panel loads again.
	/// </summary>
	protected override void OnUnload()
	{
		this.empirePlanClasses = null;
		this.planEffectMappers = null;
		this.histogramValues = null;
		this.radiusList = null;
		this.angleList = null;
		this.rankCosts = null;
		this.sliderLines = null;
		this.sliders = null;
		this.categories = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Unbinds first so no queue-changed event reaches the panel while its lists and children
		// are being cleared.
		this.Unbind();
		this.empirePlanClasses.Clear();
		this.planEffectMappers.Clear();
		this.histogramValues.Clear();
		this.radiusList.Clear();
		this.angleList.Clear();
		this.rankCosts.Clear();
		this.sliders.Clear();
		this.sliderLines.Clear();
		this.categories.Clear();
		this.CirclesContainer.DestroyAllChildren();
		this.LinesContainer.DestroyAllChildren();
		this.CategoriesContainer.DestroyAllChildren();
		this.SlidersContainer.DestroyAllChildren();
		if (this.PlanEffectBreakdownContainer != null)
		{
			this.PlanEffectBreakdownContainer.DestroyAllChildren();
		}
		this.effectDescriptions.Clear();
		// Releases the backdrop only if a named texture is set, then clears the reference so it is
		// not released twice.
		if (this.Background != null && this.Background.Image != null && !string.IsNullOrEmpty(this.Background.Image.name))
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.Background.Image.name);
			this.Background.Image = null;
		}
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Parses a definition's simulation descriptors into effectDescriptions, then recurses into
	/// every definition it unlocks. All effects of a chain end up in one list. It throws on a null
	/// definition, and any null entry among the unlocks reaches that throw through recursion.
	/// </summary>
	private static void AddEmpirePlanDescriptor(EmpirePlanDefinition empirePlanDefinition, ref List<EffectDescription> effectDescriptions)
	{
		if (empirePlanDefinition == null)
		{
			throw new ArgumentNullException("empirePlanDefinition");
		}
		IGuiService guiService = Services.GetService<IGuiService>();
		Diagnostics.Assert(guiService != null && guiService.GuiSimulationParser != null);
		// Appends to the shared list rather than replacing it, so the caller owns clearing it.
		guiService.GuiSimulationParser.ParseSimulationDescriptor(empirePlanDefinition, effectDescriptions, null, false, false);
		EmpirePlanDefinition[] empirePlanDefinitionUnlocks = empirePlanDefinition.EmpirePlanDefinitionUnlocks;
		if (empirePlanDefinitionUnlocks == null)
		{
			return;
		}
		for (int i = 0; i < empirePlanDefinitionUnlocks.Length; i++)
		{
			EmpirePlanDefinition unlockedEmpirePlanDefinition = empirePlanDefinitionUnlocks[i];
			AddEmpirePlanDescriptor(unlockedEmpirePlanDefinition, ref effectDescriptions);
		}
	}

	/// <summary>
	/// Sums the cost of each class's rounded slider level. It shows the total rounded up, and tints
	/// it by whether the empire can pay. Example: levels 0, 1, 2 and 0 with rankCosts [0, 10, 25]
	/// give 35.
	/// </summary>
	private void ComputePlanCost()
	{
		float totalCost = 0f;
		for (int classIndex = 0; classIndex < this.numberOfEmpirePlanClasses; classIndex++)
		{
			// Reads the slider through the container's children, not the sliders list. Both are
			// ordered by class index.
			int level = Mathf.RoundToInt(this.SlidersContainer.GetChildren()[classIndex].GetComponent<AgeControlSliderRadial>().CurrentValue);
			totalCost += this.rankCosts[level];
		}
		this.EmpirePointsValue.Text = Mathf.CeilToInt(totalCost).ToString();
		float availableEmpirePoints;
		if (!this.departmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out availableEmpirePoints, false))
		{
			Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
			{
				DepartmentOfTheTreasury.Resources.EmpirePoint,
				this.Empire.SimulationObject
			});
		}
		DepartmentOfPlanificationAndDevelopment departmentOfPlanification = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		// Points already committed to the current plan are added back, so keeping the current plan
		// does not count as unaffordable. If the stock read fails, availableEmpirePoints still carries the value
		// that call wrote into it.
		availableEmpirePoints += departmentOfPlanification.GetCurrentEmpirePlanInvestment(DepartmentOfTheTreasury.Resources.EmpirePoint, null);
		// Equal to the available amount still counts as affordable.
		this.EmpirePointsValue.TintColor = ((totalCost <= availableEmpirePoints) ? this.planCostColor : this.planCostToExpensiveColor);
		this.EmpirePlanCost = totalCost;
	}

	/// <summary>
	/// Clicking the breakdown line for the rank already selected toggles the class back to level 0.
	/// Any other rank moves the slider to that rank.
	/// </summary>
	private void OnClickBreakdownLine(PlanEffectBreakdownMapper mapper)
	{
		AgeControlSliderRadial ageControlSliderRadial = this.sliders[mapper.ClassIndex];
		if (mapper.SelectedRank == Mathf.RoundToInt(ageControlSliderRadial.CurrentValue))
		{
			ageControlSliderRadial.CurrentValue = 0f;
		}
		else
		{
			ageControlSliderRadial.CurrentValue = mapper.SelectedRank;
		}
		// Running the drag and release handlers in turn reuses their clamping, histogram and cost
		// update, then submits the plan.
		this.OnDragSliderCB(ageControlSliderRadial.gameObject);
		this.OnReleaseSliderCB(ageControlSliderRadial.gameObject);
	}

	/// <summary>
	/// Maps the clicked radius on a slider line to a slider value, then runs drag and release as a
	/// user drag would.
	/// </summary>
	private void OnClickSliderLineCB(GameObject obj)
	{
		AgeControlSliderLineRadial sliderLine = obj.GetComponent<AgeControlSliderLineRadial>();
		int classIndex = int.Parse(sliderLine.OnLineClickData);
		Diagnostics.Assert(this.empirePlanClasses != null && this.empirePlanClasses.Count > classIndex);
		AgeControlSliderRadial slider = this.sliders[classIndex];
		// Example: line radii 0.25 to 1.05, slider 0 to 3, clicked radius 0.7 gives 0.45 / 0.8 × 3
		// ≈ 1.69. The drag handler rounds that to level 2.
		slider.CurrentValue = slider.MinValue + (sliderLine.ClickedRadius - sliderLine.MinRadius) / (sliderLine.MaxRadius - sliderLine.MinRadius) * (slider.MaxValue - slider.MinValue);
		this.OnDragSliderCB(slider.gameObject);
		this.OnReleaseSliderCB(slider.gameObject);
	}

	/// <summary>
	/// Live feedback while dragging. It clamps to the highest level the class can use, updates the
	/// histogram bar, cost labels and total, and forwards a level change to the breakdown mapper.
	/// Nothing is submitted here.
	/// </summary>
	private void OnDragSliderCB(GameObject obj)
	{
		AgeControlSliderRadial slider = obj.GetComponent<AgeControlSliderRadial>();
		// The class index travels as text in OnDragData, set by SetupPlanSlider.
		int classIndex = int.Parse(slider.OnDragData);
		Diagnostics.Assert(this.empirePlanClasses != null && this.empirePlanClasses.Count > classIndex);
		StaticString empirePlanClass = this.empirePlanClasses[classIndex];
		int empirePlanAvailableLevel = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(empirePlanClass);
		if (slider.CurrentValue > empirePlanAvailableLevel)
		{
			slider.CurrentValue = empirePlanAvailableLevel;
		}
		// Linear map from value to radius. Example: radii 0.3 to 1, values 0 to 3, value 2 gives
		// 0.3 + 0.7 × 2/3 ≈ 0.767.
		this.histogramValues[classIndex] = slider.MinRadius + (slider.MaxRadius - slider.MinRadius) * ((slider.CurrentValue - slider.MinValue) / (slider.MaxValue - slider.MinValue));
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		for (int childIndex = 0; childIndex < slider.AgeTransform.GetChildren().Count; childIndex++)
		{
			// Each child of the slider that handles OnApplyText gets the rounded-up cost of the
			// current level. Children without a receiver are skipped without error.
			slider.AgeTransform.GetChildren()[childIndex].gameObject.SendMessage("OnApplyText", Mathf.CeilToInt(this.rankCosts[Mathf.RoundToInt(slider.CurrentValue)]).ToString(), SendMessageOptions.DontRequireReceiver);
		}
		this.ComputePlanCost();
		int level = Mathf.RoundToInt(slider.CurrentValue);
		// Repeated drag events at the same class and level stop here, so the mapper is not forced
		// again.
		if (this.lastEmpirePlanClassDrag == empirePlanClass && this.lastEmpirePlanLevelDrag == level)
		{
			return;
		}
		this.lastEmpirePlanClassDrag = empirePlanClass;
		this.lastEmpirePlanLevelDrag = level;
		if (this.planEffectMappers != null && classIndex < this.planEffectMappers.Count)
		{
			this.planEffectMappers[classIndex].ForceCurrentLevel(level);
		}
	}

	private void OnOrderResponse(object sender, TicketRaisedEventArgs e)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Clamps like the drag handler, then submits the definition for the rounded level. Unlike
	/// dragging, this changes the plan queue, and the provider's event then refreshes the panel.
	/// </summary>
	private void OnReleaseSliderCB(GameObject obj)
	{
		AgeControlSliderRadial slider = obj.GetComponent<AgeControlSliderRadial>();
		int classIndex = int.Parse(slider.OnDragData);
		Diagnostics.Assert(this.empirePlanClasses != null && this.empirePlanClasses.Count > classIndex);
		StaticString empirePlanClass = this.empirePlanClasses[classIndex];
		int empirePlanAvailableLevel = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanAvailableLevel(empirePlanClass);
		if (slider.CurrentValue > empirePlanAvailableLevel)
		{
			slider.CurrentValue = empirePlanAvailableLevel;
		}
		int level = Mathf.RoundToInt(slider.CurrentValue);
		for (int childIndex = 0; childIndex < slider.AgeTransform.GetChildren().Count; childIndex++)
		{
			slider.AgeTransform.GetChildren()[childIndex].gameObject.SendMessage("OnApplyText", Mathf.CeilToInt(this.rankCosts[Mathf.RoundToInt(slider.CurrentValue)]).ToString(), SendMessageOptions.DontRequireReceiver);
		}
		EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinition(empirePlanClass, level);
		this.empirePlanProvider.SubmitPlan(empirePlanDefinition);
	}

	/// <summary>
	/// Zeros every histogram bar and slider. RefreshContent then sets each slider from the
	/// provider's projected or current plan, so non-zero plans reappear.
	/// </summary>
	private void Reset()
	{
		for (int i = 0; i < this.numberOfEmpirePlanClasses; i++)
		{
			this.histogramValues[i] = this.minRadius;
			this.SlidersContainer.GetChildren()[i].GetComponent<AgeControlSliderRadial>().CurrentValue = 0f;
		}
		this.RefreshContent();
	}

	/// <summary>
	/// Moves the slider of the definition's class to its level, or to 0 when forceToZero is set,
	/// then updates the histogram, cost labels and total. Null definitions and classes without a
	/// slider are ignored.
	/// </summary>
	private void SetCurrentEmpirePlanDefinition(EmpirePlanDefinition currentEmpirePlanDefinition, bool forceToZero = false)
	{
		if (currentEmpirePlanDefinition == null)
		{
			return;
		}
		if (this.empirePlanClasses == null)
		{
			return;
		}
		AgeControlSliderRadial slider = null;
		Diagnostics.Assert(!(this.sliders == null));
		// The loop does not stop at a match, so the last matching slider wins. It expects
		// empirePlanClasses to hold at least as many entries as sliders.
		for (int i = 0; i < this.sliders.Count; i++)
		{
			if (!(this.empirePlanClasses[i] != currentEmpirePlanDefinition.EmpirePlanClass))
			{
				slider = this.sliders[i];
			}
		}
		if (slider == null)
		{
			return;
		}
		// The histogram index comes from the slider's own data, not from the loop position.
		int sliderIndex = int.Parse(slider.OnDragData);
		slider.CurrentValue = (!forceToZero) ? currentEmpirePlanDefinition.EmpirePlanLevel : 0;
		this.histogramValues[sliderIndex] = slider.MinRadius + (slider.MaxRadius - slider.MinRadius) * ((slider.CurrentValue - slider.MinValue) / (slider.MaxValue - slider.MinValue));
		this.PlanHistogram.Values = this.histogramValues.ToArray();
		for (int childIndex = 0; childIndex < slider.AgeTransform.GetChildren().Count; childIndex++)
		{
			slider.AgeTransform.GetChildren()[childIndex].gameObject.SendMessage("OnApplyText", Mathf.CeilToInt(this.rankCosts[Mathf.RoundToInt(slider.CurrentValue)]).ToString(), SendMessageOptions.DontRequireReceiver);
		}
		this.ComputePlanCost();
	}

	/// <summary>
	/// Sets the category's tooltip and small icon when a GUI element is found, then places the item
	/// just outside the rim, along its spoke.
	/// </summary>
	private void SetupPlanCategory(AgeTransform tableitem, string categoryName, int index)
	{
		Cyrotor.Unity.Gui.GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(categoryName, out guiElement))
		{
			tableitem.GetChildren()[0].AgeTooltip.Content = guiElement.Title;
			Texture2D image;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				tableitem.GetChildren()[0].GetComponent<AgePrimitiveImage>().Image = image;
			}
		}
		float angle = this.startAngle + this.angleIncrement * index;
		float halfWidth = 0.5f * base.AgeTransform.Width;
		float labelOffset = tableitem.Width * 0.5f + 2f * AgeUtils.HighDefinitionFactor;
		// The angle runs from 90 - angle. At angle 0, cos is 0 and sin is 1, so the item is
		// centred in X and its Y becomes -(labelOffset + half its height), just beyond the top
		// edge. halfWidth serves both axes.
		tableitem.X = halfWidth + (halfWidth + labelOffset) * Mathf.Cos(Mathf.Deg2Rad * (90f - angle)) - tableitem.Width * 0.5f;
		tableitem.Y = halfWidth - (halfWidth + labelOffset) * Mathf.Sin(Mathf.Deg2Rad * (90f - angle)) - tableitem.Height * 0.5f;
	}

	private void SetupPlanCircle(AgeTransform tableitem, float radius, int index)
	{
		tableitem.GetComponent<AgePrimitiveArc>().Radius = radius;
	}

	private void SetupPlanEffectBreakdown(AgeTransform tableitem, float angle, int index)
	{
		float halfWidth = 0.5f * this.PlanEffectBreakdownContainer.Width;
		// The offsets grow with |cos(90 - angle)|, so items on side spokes are pushed further out
		// than those at the top and bottom.
		float horizontalOffset = tableitem.Height * 0.8f + Mathf.Abs(tableitem.Height * 0.8f * Mathf.Cos(Mathf.Deg2Rad * (90f - angle)));
		float verticalOffset = tableitem.Height * 0.65f + Mathf.Abs(tableitem.Height * 0.6f * Mathf.Cos(Mathf.Deg2Rad * (90f - angle)));
		tableitem.X = halfWidth + (halfWidth + horizontalOffset) * Mathf.Cos(Mathf.Deg2Rad * (90f - angle)) - tableitem.Width * 0.5f;
		tableitem.Y = halfWidth - (halfWidth + verticalOffset) * Mathf.Sin(Mathf.Deg2Rad * (90f - angle)) - tableitem.Height * 0.5f;
		PlanEffectBreakdownMapper component = tableitem.GetComponent<PlanEffectBreakdownMapper>();
		// Each mapper gets its class, its index and this panel's object. planEffectMappers is
		// filled in child order, so the index matches the class.
		component.Initialize(base.GuiService, this.Empire, this.empirePlanClasses[index], index, base.gameObject);
		this.planEffectMappers.Add(component);
	}

	/// <summary>
	/// Spoke for one class, drawn outward from the centre disk's edge.
	/// </summary>
	private void SetupPlanLine(AgeTransform tableitem, float angle, int index)
	{
		AgePrimitiveLineRadial component = tableitem.GetComponent<AgePrimitiveLineRadial>();
		component.Angle = angle;
		component.MinRadius = this.CenterDiskRadius;
	}

	/// <summary>
	/// Configures one radial slider along its spoke. Value 0 sits at minRadius and the top level at
	/// maxRadius, in steps of 1. The slider starts at level 0.
	/// </summary>
	private void SetupPlanSlider(AgeTransform tableitem, float angle, int index)
	{
		tableitem.Enable = this.Interactive;
		AgeControlSliderRadial component = tableitem.GetComponent<AgeControlSliderRadial>();
		component.Angle = angle;
		component.MinRadius = this.minRadius;
		component.MaxRadius = this.maxRadius;
		component.MinValue = 0f;
		// With planDepth 4, the values run 0 to 3, matching the circles.
		component.MaxValue = this.planDepth - 1;
		component.CurrentValue = component.MinValue;
		component.Increment = 1f;
		for (int childrenIndex = 0; childrenIndex < component.AgeTransform.GetChildren().Count; childrenIndex++)
		{
			AgeTransform child = component.AgeTransform.GetChildren()[childrenIndex];
			AgePrimitiveImage componentInChildren = child.GetComponentInChildren<AgePrimitiveImage>();
			if (componentInChildren != null)
			{
				componentInChildren.AgeTransform.LocalMatrix = true;
				// Tilts each child image to the spoke's angle so it lines up with the slider's
				// direction.
				componentInChildren.AgeTransform.TiltAngle = angle;
			}
		}
		// Callbacks are named by method and sent to this panel's object. The index string lets the
		// handlers find the class.
		component.OnDragObject = base.gameObject;
		component.OnDragMethod = "OnDragSliderCB";
		component.OnDragData = index.ToString();
		component.OnReleaseObject = base.gameObject;
		component.OnReleaseMethod = "OnReleaseSliderCB";
		component.OnReleaseData = index.ToString();
		this.sliders.Add(component);
	}

	/// <summary>
	/// Clickable wedge around each spoke, 5 degrees to either side. Its click handler maps the
	/// clicked radius onto the slider.
	/// </summary>
	private void SetupPlanSliderLine(AgeTransform tableitem, float angle, int index)
	{
		tableitem.Enable = this.Interactive;
		AgeControlSliderLineRadial component = tableitem.GetComponent<AgeControlSliderLineRadial>();
		component.MinAngle = angle - 5f;
		component.MaxAngle = angle + 5f;
		// The 0.05 margin beyond the slider's radii makes clicks just inside the first circle or
		// outside the last still register. They map to values below 0 or above the top level.
		component.MinRadius = this.minRadius - 0.05f;
		component.MaxRadius = this.maxRadius + 0.05f;
		component.OnLineClickObject = base.gameObject;
		component.OnLineClickMethod = "OnClickSliderLineCB";
		component.OnLineClickData = index.ToString();
		this.sliderLines.Add(component);
	}

	/// <summary>
	/// Any change to the provider's plan queue, including this panel's own submits, resyncs the
	/// panel.
	/// </summary>
	private void EmpirePlanProvider_EmpirePlanQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}

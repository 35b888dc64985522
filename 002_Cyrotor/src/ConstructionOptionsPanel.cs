using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// The base of the panels that list what a garrison with a construction queue (a city, a camp)
/// may build: the constructibles of its categories that its empire has and whose prerequisites
/// don't discard them. A click on an option queues it (OrderQueueConstruction); the options that
/// are placed on the map (their type carries a WorldPlacementCursorAttribute) start their
/// placement cursor instead. The panel may be expanded (to show the options' descriptions) once
/// its holder authorizes it.
/// </summary>
public abstract class ConstructionOptionsPanel : GuiCollapsingPanel
{
	public AgeTransform OptionsTable;

	public Transform OptionPrefab;

	private readonly List<ConstructibleElement> options = new List<ConstructibleElement>();

	private bool authorizeExpand;

	private DepartmentOfIndustry departmentOfIndustry;

	/// <summary>
	/// Whether the player may expand the panel.
	/// </summary>
	public bool AuthorizeExpand
	{
		get
		{
			return this.authorizeExpand;
		}
		set
		{
			this.authorizeExpand = value;
			if (this.CollapseToggle != null)
			{
				this.CollapseToggle.AgeTransform.Enable = value;
				if (!value)
				{
					this.CollapseToggle.State = false;
				}
			}
		}
	}

	/// <summary>
	/// What the garrison may build now, in the order of the categories.
	/// </summary>
	public IList<ConstructibleElement> Options
	{
		get
		{
			return this.options.AsReadOnly();
		}
	}

	protected Garrison Context { get; private set; }

	/// <summary>
	/// The categories of constructibles the garrison builds.
	/// </summary>
	protected abstract StaticString[] Categories { get; }

	protected void BindContext(Garrison context)
	{
		if (this.Context != null)
		{
			this.UnbindContext();
		}
		this.Context = context;
		this.departmentOfIndustry = (context != null && context.Empire != null) ? context.Empire.GetAgency<DepartmentOfIndustry>() : null;
		ConstructionQueue constructionQueue = this.GetConstructionQueue();
		if (constructionQueue != null)
		{
			constructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
		}
		base.NeedRefresh = true;
	}

	protected void UnbindContext()
	{
		ConstructionQueue constructionQueue = this.GetConstructionQueue();
		if (constructionQueue != null)
		{
			constructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
		}
		this.options.Clear();
		this.departmentOfIndustry = null;
		this.Context = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.options.Clear();
		if (this.Context == null || this.Context.Empire == null || this.departmentOfIndustry == null)
		{
			return;
		}
		ConstructibleElement[] elements = this.departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(this.Categories);
		for (int index = 0; index < elements.Length; index++)
		{
			if (this.IsOffered(elements[index]))
			{
				this.options.Add(elements[index]);
			}
		}
		if (this.OptionsTable != null && this.OptionPrefab != null)
		{
			this.OptionsTable.ReserveChildren(this.options.Count, this.OptionPrefab, "Option");
			this.OptionsTable.RefreshChildrenIList(this.options, this.RefreshOption, true, false);
			this.OptionsTable.ArrangeChildren();
		}
	}

	/// <summary>
	/// Queues the option in the garrison, or starts its placement cursor when it is placed on the
	/// map.
	/// </summary>
	public void SelectOption(ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null || this.Context == null || !this.options.Contains(constructibleElement))
		{
			return;
		}
		object[] attributes = constructibleElement.GetType().GetCustomAttributes(typeof(WorldPlacementCursorAttribute), true);
		if (attributes != null && attributes.Length > 0)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			if (cursorService != null)
			{
				cursorService.ChangeCursor((attributes[0] as WorldPlacementCursorAttribute).Type, new object[]
				{
					this.Context,
					constructibleElement
				});
			}
			return;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = (base.Game != null) ? base.Game.Services.GetService<IPlayerControllerRepositoryService>() : null;
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return;
		}
		OrderQueueConstruction order = new OrderQueueConstruction(this.Context.Empire.Index, this.Context.GUID, constructibleElement, string.Empty);
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
	}

	/// <summary>
	/// Whether the option is listed: its empire's prerequisites don't discard it, and a unique one
	/// is not queued already.
	/// </summary>
	protected virtual bool IsOffered(ConstructibleElement constructibleElement)
	{
		if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Context.Empire, constructibleElement, ConstructionFlags.Discard))
		{
			return false;
		}
		ConstructionQueue constructionQueue = this.GetConstructionQueue();
		return !constructibleElement.IsUnique || constructionQueue == null || !constructionQueue.Contains(constructibleElement);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.NeedRefresh = true;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		this.AuthorizeExpand = this.authorizeExpand;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.UnbindContext();
		base.OnUnloadGame(game);
	}

	protected override void OnCollapse(GameObject obj)
	{
		if (!this.AuthorizeExpand || this.PositionModifier == null)
		{
			return;
		}
		base.OnCollapse(obj);
	}

	private ConstructionQueue GetConstructionQueue()
	{
		return (this.departmentOfIndustry != null && this.Context != null) ? this.departmentOfIndustry.GetConstructionQueue(this.Context) : null;
	}

	private void RefreshOption(AgeTransform tableitem, ConstructibleElement constructibleElement, int index)
	{
		AgeControlButton button = tableitem.GetComponent<AgeControlButton>();
		if (button != null)
		{
			button.OnActivateObject = base.gameObject;
			button.OnActivateMethod = "OnOptionCB";
			button.OnActivateDataObject = constructibleElement;
		}
		if (tableitem.AgeTooltip != null)
		{
			tableitem.AgeTooltip.Class = constructibleElement.TooltipClass;
			tableitem.AgeTooltip.Content = constructibleElement.Name;
			tableitem.AgeTooltip.ClientData = new ConstructibleTooltipData(this.Context.Empire, this.Context, constructibleElement);
		}
	}

	private void OnOptionCB(GameObject obj)
	{
		AgeControlButton button = (obj != null) ? obj.GetComponent<AgeControlButton>() : null;
		if (button != null)
		{
			this.SelectOption(button.OnActivateDataObject as ConstructibleElement);
		}
	}

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}
}

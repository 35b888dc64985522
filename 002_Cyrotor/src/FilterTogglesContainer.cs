/*
 * Builds one filter toggle per category, sets them side by side in this transform, and keeps their
 * states in step with a single selected category. SetContent creates the toggles from the category
 * list and UnsetContent destroys them. CreateFilters appends to FilterToggles, so a new list needs
 * UnsetContent first. Selecting a category, either from code or through OnToggleFilter, rewrites
 * every toggle state and passes the change on to the linked FilteredSubPanelsContainer. The
 * optional selection client is told of each toggle change through a Unity message.
 */
using Cyrotor;
using UnityEngine;
using System.Collections.Generic;

public class FilterTogglesContainer : MonoBehaviour
{
	#region Exposed to editor

	public Transform FilterPrefab;
	public FilteredSubPanelsContainer FilteredSubPanelsContainer;

	#endregion

	#region Attributs

	/// <summary>
	/// Category list given by SetContent. CreateFilters reads it to size and name the toggles. It
	/// is null after UnsetContent.
	/// </summary>
	private List<StaticString> categories;
	private StaticString selectedCategory;
	/// <summary>
	/// Optional GameObject that gets an OnToggleFilter message on every toggle change. It may be
	/// null.
	/// </summary>
	private GameObject selectionClient;

	#endregion

	#region Constructor

	public FilterTogglesContainer()
	{
		this.FilterToggles = new List<FilterToggle>();
		this.ShowIcons = true;
		this.ShowLabels = true;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Looks up the component on every access instead of caching it, and asserts when the component
	/// is missing.
	/// </summary>
	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform _ageTransform = this.GetComponent<AgeTransform>();
			if (_ageTransform == null)
			{
				Diagnostics.Assert(_ageTransform != null, "The FilterTogglesContainer does not contain a AgeTransform component");
			}
			return _ageTransform;
		}
	}

	public bool ShowIcons
	{
		get;
		set;
	}

	public bool ShowLabels
	{
		get;
		set;
	}

	public List<FilterToggle> FilterToggles
	{
		get;
		set;
	}

	/// <summary>
	/// The setter tells FilteredSubPanelsContainer only when the value changes, but it always
	/// rewrites every toggle state. Assigning the same category still resyncs the toggles, and a
	/// category that no toggle has switches all of them off.
	/// </summary>
	public StaticString SelectedCategory
	{
		get
		{
			return this.selectedCategory;
		}

		private set
		{
			if (this.selectedCategory != value)
			{
				this.selectedCategory = value;
				this.FilteredSubPanelsContainer.SelectCategory(this.selectedCategory);
			}

			for (int i=0;i<this.FilterToggles.Count;i++)
			{
				this.FilterToggles[i].Toggle.State = (this.FilterToggles[i].Category == this.selectedCategory);
			}
		}
	}

	#endregion

	#region Set / Unset content

	public void SetContent(List<StaticString> categories, string guiElementPrefix, GameObject selectionClient = null)
	{
		this.categories = categories;
		this.selectionClient = selectionClient;

		this.CreateFilters(guiElementPrefix);
	}

	public void UnsetContent()
	{
		this.DestroyFilters();
		this.selectionClient = null;
		this.categories = null;
	}

	/// <summary>
	/// A null filter clears the selection to StaticString.Empty. When the same category is picked
	/// again, the setter does not notify the sub panels, so the explicit RefreshContent here still
	/// refreshes the shown panel.
	/// </summary>
	public void OnToggleFilter(FilterToggle selectedFilter)
	{
		if (selectedFilter != null)
		{
			this.SelectedCategory = selectedFilter.Category;
			this.FilteredSubPanelsContainer.RefreshContent();
		}
		else
		{
			this.SelectedCategory = StaticString.Empty;
		}

		if (this.selectionClient != null)
		{
			// DontRequireReceiver stops Unity from reporting an error when the client has no
			// OnToggleFilter handler.
			this.selectionClient.SendMessage("OnToggleFilter", selectedFilter, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Only the first toggle with a matching category is changed. A disabled toggle is then skipped
	/// by SelectFirstAvailableCategory.
	/// </summary>
	public void EnableCategoryFilter(StaticString category, bool enable, string tooltipIfDisabled = "")
	{
		for (int i=0; i < this.FilterToggles.Count; i++)
		{
			if (this.FilterToggles[i].Category == category)
			{
				this.FilterToggles[i].Toggle.AgeTransform.Enable = enable;
				this.FilterToggles[i].RefreshTooltip(tooltipIfDisabled);
				break;
			}
		}
	}
	#endregion

	#region Instantiate toggles methods

	public void SelectCategory(StaticString category)
	{
		this.SelectedCategory = category;
	}

	/// <summary>
	/// Picks the first enabled toggle in creation order. When none is enabled, the selection stays
	/// as it was.
	/// </summary>
	public void SelectFirstAvailableCategory()
	{
		for (int i = 0; i < this.FilterToggles.Count; i++)
		{
			if (this.FilterToggles[i].Toggle.AgeTransform.Enable)
			{
				this.SelectedCategory = this.FilterToggles[i].Category;
				break;
			}
		}
	}

	private void CreateFilters(string guiElementPrefix)
	{
		// Splits the width evenly after reserving one spacing between each pair of neighbours,
		// then floors to whole pixels. For example, width 300, spacing 10 and three categories
		// give (300 - 20) / 3 = 93.33, floored to 93.
		float filterWidth = Mathf.Floor((this.AgeTransform.Width - (this.AgeTransform.HorizontalSpacing * (this.categories.Count -1))) / this.categories.Count);

		for (int i = 0; i < this.categories.Count; i++)
		{
			string category = this.categories[i];
			// Names are numbered from 1, so the first category X gives "1FilterXToggle".
			string filterName = (i + 1).ToString() + "Filter" + category + "Toggle";

			AgeTransform filterAgeTransform = this.AgeTransform.InstanciateChild(this.FilterPrefab, filterName);
			Diagnostics.Assert(filterAgeTransform != null, "Failed to instanciate the {0} with prefab {1}", filterName, this.FilterPrefab.name);
			filterAgeTransform.Width = filterWidth;

			FilterToggle toggle = filterAgeTransform.GetComponent<FilterToggle>();
			Diagnostics.Assert(toggle != null, "The {0} does not contain a FilterToggle component", this.FilterPrefab.name);
			toggle.SetContent(category, guiElementPrefix, this);

			// Toggles are appended in category order, which is the order
			// SelectFirstAvailableCategory scans.
			this.FilterToggles.Add(toggle);
		}
	}

	private void DestroyFilters()
	{
		// Each toggle is unset while its object still exists, before DestroyAllChildren removes
		// the instantiated children.
		for (int i = 0; i < this.FilterToggles.Count; i++)
		{
            this.FilterToggles[i].UnsetContent();
		}
		this.FilterToggles.Clear();
		this.AgeTransform.DestroyAllChildren();
	}
	#endregion
}

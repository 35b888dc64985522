/*
 * Owns one sub panel per category, instantiated under this transform, and shows only the panel
 * whose category is selected. SetContent creates and loads the panels, hidden, and passes each one
 * the selection client. SelectCategory, called by the linked FilterTogglesContainer, stores the
 * category and runs RefreshContent, which shows or refreshes the matching panel and hides the
 * rest. UnsetContent hides, unsets and unloads every panel before destroying the children.
 */
using Cyrotor;
using UnityEngine;
using System.Collections.Generic;

public class FilteredSubPanelsContainer : MonoBehaviour
{
	#region Exposed to editor

	public Transform SubPanelPrefab;
	public FilterTogglesContainer FilterTogglesContainer;

	#endregion

	#region Attributs

	private List<StaticString> categories;
	/// <summary>
	/// Held as a string. SelectCategory converts the StaticString it receives, and RefreshContent
	/// compares each panel category against it.
	/// </summary>
	private string selectedCategory;
	private GameObject selectionClient;

	#endregion

	#region Constructor

	public FilteredSubPanelsContainer()
	{
		this.SubPanels = new List<CategorySubPanel>();
	}

	#endregion

	#region Properties

	public List<CategorySubPanel> SubPanels
	{
		get;
		set;
	}

	
	private AgeTransform AgeTransform
	{
		get
		{
			AgeTransform _ageTransform = this.GetComponent<AgeTransform>();
			if (_ageTransform == null)
			{
				Diagnostics.Assert(_ageTransform != null, "The FilteredSubPanelsContainer does not contain a AgeTransform component");
			}
			return _ageTransform;
		}
	}
	#endregion

	#region Show/Hide
	
	/// <summary>
	/// Hides every sub panel but keeps the selected category, so nothing shows until RefreshContent
	/// or SelectCategory runs again.
	/// </summary>
	public void OnShow()
	{
		for (int i = 0; i < this.SubPanels.Count; i++)
		{
			this.SubPanels[i].Hide(true);
		}
	}
	#endregion


	#region Set / Unset content

	public void SetContent(List<StaticString> categories, GameObject selectionClient)
	{
		this.categories = categories;
		this.selectionClient = selectionClient;

		this.CreateTradablesListSubPanels();
	}

	public void UnsetContent()
	{
		this.DestroyTradablesListSubPanels();
		this.selectionClient = null;
		this.categories = null;
	}

	public void HideSubPanels()
	{
		for (int i = 0; i < this.SubPanels.Count; i++)
		{
			this.SubPanels[i].Hide(true);
		}
	}

	/// <summary>
	/// A hidden matching panel gets Show, while an already visible one gets RefreshContent instead.
	/// Panels that do not match are hidden only if they are visible.
	/// </summary>
	public void RefreshContent()
	{
		for (int i = 0; i < this.SubPanels.Count; i++)
		{
			CategorySubPanel panel = this.SubPanels[i];
			if (panel.Category == this.selectedCategory)
			{
				if (!this.SubPanels[i].IsVisible)
				{
					this.SubPanels[i].Show();
				}
				else
				{
					this.SubPanels[i].RefreshContent();
				}
			}
			else
			{
				if (this.SubPanels[i].IsVisible)
				{
					this.SubPanels[i].Hide(true);
				}
			}

		}
	}

	public void SelectCategory(StaticString category)
	{
		this.selectedCategory = category;
		this.RefreshContent();
	}

	#endregion

	#region Instantiate subpanel methods

	private void CreateTradablesListSubPanels()
	{
		for (int i = 0; i < this.categories.Count; i++)
		{
            string category = this.categories[i];
			// Names are numbered from 0, while the toggles of FilterTogglesContainer start at 1.
			string subPanelName = i.ToString() + category + "SubPanel";
			AgeTransform subPanelAgeTransform = this.AgeTransform.InstanciateChild(this.SubPanelPrefab, subPanelName);
			Diagnostics.Assert(subPanelAgeTransform != null, "Failed to instanciate the {0} with prefab {1}", subPanelName, this.SubPanelPrefab.name);

			CategorySubPanel subPanel = subPanelAgeTransform.GetComponent<CategorySubPanel>();
			Diagnostics.Assert(subPanel != null, "The {0} does not contain a CategorySubPanel component", subPanelName);
			// Load runs before SetContent, and the panel is hidden right away, so all panels stay
			// hidden until a category is selected.
			subPanel.Load();
			subPanel.SetContent(category, this, this.selectionClient);
			subPanel.Hide(true);
			
			this.SubPanels.Add(subPanel);
		}
	}

	private void DestroyTradablesListSubPanels()
	{
		// SubPanels has a public setter, hence the null check. The children are destroyed even
		// when the list is null.
		if (this.SubPanels != null)
		{
			for (int i = 0; i < this.SubPanels.Count; i++)
			{
				if (this.SubPanels[i].IsVisible)
				{
					this.SubPanels[i].Hide(true);
				}
				this.SubPanels[i].UnsetContent();
	            this.SubPanels[i].Unload();
			}
			this.SubPanels.Clear();
		}
		this.AgeTransform.DestroyAllChildren();
	}
	#endregion


}

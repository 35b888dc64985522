/*
 * Builds and runs the row of sort headers above a SortedLinesTable. SetContent instantiates a
 * sample line to find its SortedField components and creates a SortButton per field at that
 * field's X and width. It orders the buttons left to right and activates the first. A header click
 * reaches OnSort, which clears the other headers' arrows, records the active button and direction,
 * passes the field to the table and sends OnSort to the selection client. RefreshSortContent
 * rebuilds the headers and replays clicks to restore the previous sort.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SortButtonsContainer : MonoBehaviour
{
	public Transform SortButtonPrefab;
	public SortedLinesTable SortedLinesTable;

	/// <summary>
	/// These three are kept from SetContent so RefreshSortContent can rebuild the headers;
	/// UnsetContent clears them.
	/// </summary>
	private Transform sampleLinePrefab;
	private string guiElementPrefix;
	private GameObject selectionClient;

	public List<SortButton> SortButtons { get; set; }
	public int ActiveSortButtonIndex { get; set; }
	public bool ActiveSortIsAscending { get; set; }
	public bool ActiveSortIsDescending { get; set; }

	private AgeTransform AgeTransform
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The SortButtonsContainer does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}

	public void SetContent(Transform sampleLinePrefab, string guiElementPrefix, GameObject selectionClient = null)
	{
		this.sampleLinePrefab = sampleLinePrefab;
		this.selectionClient = selectionClient;
		this.guiElementPrefix = guiElementPrefix;

		// -1 means no active header; CreateSorts then sets it by clicking the first button.
		this.ActiveSortButtonIndex = -1;
		this.ActiveSortIsDescending = false;
		// The table needs a fresh comparer before CreateSorts clicks a header, because that click
		// reaches SetSort on it.
		this.SortedLinesTable.Initialize();

		this.CreateSorts(guiElementPrefix);
	}

	public void UnsetContent()
	{
		this.DestroySorts();
		this.ActiveSortIsDescending = false;
		this.ActiveSortButtonIndex = -1;
		this.guiElementPrefix = null;
		this.selectionClient = null;
		this.sampleLinePrefab = null;
	}


	/// <summary>
	/// Does nothing before SetContent or after UnsetContent, when the index is -1 or the prefab is
	/// null.
	/// </summary>
	public void RefreshSortContent()
	{
		if (this.ActiveSortButtonIndex >= 0 && this.sampleLinePrefab != null)
		{
			// Saved before rebuilding, because CreateSorts resets the state by clicking the first
			// button ascending.
			int activeSortButtonIndex = this.ActiveSortButtonIndex;
			bool activeSortIsDescending = this.ActiveSortIsDescending;
			bool activeSortIsAscending = this.ActiveSortIsAscending;

			this.DestroySorts();
			this.SortedLinesTable.Initialize();
			this.CreateSorts(this.guiElementPrefix);

			// Replays one click on the saved header if the rebuild left another header active or
			// the saved sort was not ascending, then a second if that did not reach descending.
			// For example, saved index 2 descending becomes ascending on the first click and
			// descending on the second.
			if (activeSortButtonIndex != this.ActiveSortButtonIndex || !activeSortIsAscending)
			{
				this.SortButtons[activeSortButtonIndex].OnSortCB(null);
				if (activeSortIsDescending && !this.ActiveSortIsDescending)
				{
					this.SortButtons[activeSortButtonIndex].OnSortCB(null);
				}
			}
		}
	}

	public void OnSort(SortButton sortButton)
	{
		// Walks the header children through the AgeTransform, but the stored index comes from
		// SortButtons, which CreateSorts ordered by X.
		List<SortButton> children = this.AgeTransform.GetChildren<SortButton>(true);
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i] != sortButton)
			{
				children[i].CornerAscendingImage.AgeTransform.Visible = false;
				children[i].CornerDescendingImage.AgeTransform.Visible = false;
			}
			else
			{
				this.ActiveSortButtonIndex = this.SortButtons.IndexOf(sortButton);
				this.ActiveSortIsAscending = sortButton.CornerAscendingImage.AgeTransform.Visible;
				this.ActiveSortIsDescending = sortButton.CornerDescendingImage.AgeTransform.Visible;
			}
		}
		// Picking the same field again flips its direction in the comparer, which matches the
		// arrow swap done in OnSortCB.
		this.SortedLinesTable.SetSort(sortButton.Field);
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnSort", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void CreateSorts(string guiElementPrefix)
	{
		this.SortButtons = new List<SortButton>();

		// The sample line is instantiated only to read its SortedField children and is destroyed
		// straight after.
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.sampleLinePrefab);
		SortedField[] componentsInChildren = transform.GetComponentsInChildren<SortedField>();
		UnityEngine.Object.Destroy(transform.gameObject);

		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// Child names are 1-based, e.g. the first field with property GameName becomes
			// "1SortGameNameButton".
			string text = (i + 1) + "Sort" + componentsInChildren[i].SortProperty + "Button";
			AgeTransform ageTransform = this.AgeTransform.InstanciateChild(this.SortButtonPrefab, text);
			Diagnostics.Assert(ageTransform != null, "Failed to instanciate the {0} with prefab {1}", new object[]
			{
				text,
				this.SortButtonPrefab.name
			});

			SortButton component = ageTransform.GetComponent<SortButton>();
			Diagnostics.Assert(component != null, "The {0} does not contain a SortButton component", new object[]
			{
				this.SortButtonPrefab.name
			});

			component.SetContent(componentsInChildren[i].SortProperty, guiElementPrefix, this);

			// Header X and width copy the sample field only when the table's first order is
			// horizontal; otherwise the button keeps the prefab's layout and a warning is logged.
			if (this.SortedLinesTable.AgeTransform.FirstOrder == AgeTableSortOrder.LEFT_TO_RIGHT || this.SortedLinesTable.AgeTransform.FirstOrder == AgeTableSortOrder.RIGHT_TO_LEFT)
			{
				component.AgeTransform.X = componentsInChildren[i].AgeTransform.X;
				component.AgeTransform.Width = componentsInChildren[i].AgeTransform.Width;
			}
			else
			{
				Diagnostics.LogWarning("The sorted lines table doesn't have LEFT_TO_RIGHT or RIGHT_TO_LEFT as first order");
			}
			this.SortButtons.Add(component);
		}

		// Sorted by X so index 0 is the leftmost header, which is the one activated by default.
		this.SortButtons.Sort((SortButton left, SortButton right) => left.AgeTransform.X.CompareTo(right.AgeTransform.X));

		if (this.SortButtons.Count > 0)
		{
			this.SortButtons[0].OnSortCB(null);
		}
	}

	private void DestroySorts()
	{
		this.SortedLinesTable.Uninitialize();
		// Each child is expected to carry a SortButton; the table's comparer has already been
		// dropped by this point.
		for (int i = 0; i < this.AgeTransform.GetChildren().Count; i++)
		{
			this.AgeTransform.GetChildren()[i].GetComponent<SortButton>().UnsetContent();
		}
		this.AgeTransform.DestroyAllChildren();
	}
}

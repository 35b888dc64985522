/*
 * Keeps the lines under its AgeTransform ordered by a multi-key comparer. Initialize installs a
 * new comparer as the transform's ChildrenComparer. SetSort updates the comparer's keys, then
 * sorts, arranges and applies the layout. Picking the current first field flips its direction,
 * while picking another field moves it to the front ascending and keeps the earlier keys as
 * tie-breakers.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SortedLinesTable : MonoBehaviour
{
	private SortedLinesTable.SortedLineComparer sortedLineComparer;

	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The SortedLinesTable does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}

	public void Initialize()
	{
		this.sortedLineComparer = new SortedLinesTable.SortedLineComparer();
		this.AgeTransform.ChildrenComparer = this.sortedLineComparer;
	}

	/// <summary>
	/// Only drops the reference; the transform keeps the old comparer until Initialize installs a
	/// new one.
	/// </summary>
	public void Uninitialize()
	{
		this.sortedLineComparer = null;
	}

	/// <summary>
	/// Needs Initialize to have run since the last Uninitialize, otherwise the comparer is null.
	/// </summary>
	public void SetSort(string field)
	{
		this.sortedLineComparer.SetSort(field);
		this.SortLines();
	}

	public void SortLines()
	{
		this.AgeTransform.Sort();
		this.AgeTransform.ArrangeChildren();
		this.AgeTransform.ApplyDirtyStructure();
	}

	private class SortedLineComparer : IComparer<AgeTransform>
	{
		private List<string> fields;
		private List<int> orders;

		public SortedLineComparer()
		{
			this.fields = new List<string>();
			this.orders = new List<int>();
		}

		public int Compare(AgeTransform left, AgeTransform right)
		{
			// Both transforms must carry a SortedLine component.
			SortedLine leftLine = left.GetComponent<SortedLine>();
			SortedLine rightLine = right.GetComponent<SortedLine>();
			return leftLine.CompareTo(rightLine, this.fields, this.orders);
		}

		/// <summary>
		/// Example: fields [A, B] with orders [1, -1]. SetSort(A) gives orders [-1, -1]. SetSort(B)
		/// instead removes B and yields fields [B, A] with orders [1, 1], so a re-picked field
		/// always restarts ascending.
		/// </summary>
		public void SetSort(string field)
		{
			if (this.fields.Count > 0 && this.fields[0] == field)
			{
				this.orders[0] = -this.orders[0];
				return;
			}
			List<string> previousFields = this.fields;
			List<int> previousOrders = this.orders;
			if (previousFields.Contains(field))
			{
				this.orders.RemoveAt(previousFields.IndexOf(field));
				previousFields.Remove(field);
			}
			this.fields = new List<string>();
			this.orders = new List<int>();
			this.fields.Add(field);
			this.fields.AddRange(previousFields);
			this.orders.Add(1);
			this.orders.AddRange(previousOrders);
		}
	}
}

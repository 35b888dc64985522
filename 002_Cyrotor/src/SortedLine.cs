/*
 * Base class for table rows that compare themselves by named public properties read through
 * reflection, in the order and directions SortedLinesTable chooses.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public abstract class SortedLine : MonoBehaviour
{
	public virtual AgeTransform AgeTransform
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The SortedLine does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}

	/// <summary>
	/// Fields are tried in order, and the first non-zero comparison wins, multiplied by its order.
	/// For example, fields [GameDate, GameName] with orders [-1, 1] put newer saves first and break
	/// ties by name. A field with no matching property logs an error and is skipped, and property
	/// values must implement IComparable.
	/// </summary>
	public int CompareTo(SortedLine other, List<string> fields, List<int> orders)
	{
		for (int i = 0; i < fields.Count; i++)
		{
			global::System.Reflection.PropertyInfo property = base.GetType().GetProperty(fields[i]);
			if (property == null)
			{
				Diagnostics.LogError("Could not find property {0} in {1} to sort on.", new object[]
				{
					fields[i],
					base.GetType().ToString()
				});
			}
			else
			{
				IComparable thisValue = (IComparable)property.GetValue(this, null);
				IComparable otherValue = (IComparable)property.GetValue(other, null);
				int comparison = thisValue.CompareTo(otherValue);
				if (comparison != 0)
				{
					return comparison * orders[i];
				}
			}
		}
		return 0;
	}
}

/*
 * Marks a sample-line cell as sortable: SortProperty names the line property to compare, and the
 * cell's X and width place its header button.
 */
using Cyrotor;
using UnityEngine;

public class SortedField : MonoBehaviour
{
	public string SortProperty;

	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The SortedField does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}
}

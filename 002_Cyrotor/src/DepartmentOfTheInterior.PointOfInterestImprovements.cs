using System.Collections;
using Cyrotor;

/// <summary>
/// The department of the interior's processor of the order that destroys the improvement of a
/// point of interest.
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// The empire destroys only an improvement that stands in the region of one of its cities.
	/// </summary>
	private bool DestroyPointOfInterestImprovementPreprocessor(OrderDestroyPointOfInterestImprovement order)
	{
		PointOfInterest pointOfInterest;
		if (this.GameEntityRepositoryService == null || !this.GameEntityRepositoryService.TryGetValue<PointOfInterest>(order.PointOfInterestGuid, out pointOfInterest) || pointOfInterest.PointOfInterestImprovement == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the point of interest has no improvement.");
			return false;
		}
		if (pointOfInterest.Region == null || pointOfInterest.Region.City == null || pointOfInterest.Region.City.Empire != base.Empire)
		{
			Diagnostics.LogError("Order preprocessing failed because the point of interest is not in a region of the empire's cities.");
			return false;
		}
		return true;
	}

	private IEnumerator DestroyPointOfInterestImprovementProcessor(OrderDestroyPointOfInterestImprovement order)
	{
		PointOfInterest pointOfInterest;
		if (this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.TryGetValue<PointOfInterest>(order.PointOfInterestGuid, out pointOfInterest))
		{
			DepartmentOfTheInterior.DestroyPointOfInterest(pointOfInterest);
		}
		yield break;
	}
}

/*
 * Extends the framework view service with overloads that select and center on game objects. Each
 * overload except the Encounter and WorldPosition ones takes preserveZoom, which defaults to true.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public interface IViewService : IService, Cyrotor.Unity.View.IViewService
{
	void SelectAndCenter(Army army, bool preserveZoom = true);

	void SelectAndCenter(City city, bool preserveZoom = true);

	void SelectAndCenter(Camp camp, bool preserveZoom = true);

	void SelectAndCenter(Encounter encounter);

	void SelectAndCenter(PointOfInterest pointOfInterest, bool preserveZoom = true);

	void SelectAndCenter(Village village, bool preserveZoom = true);

	void SelectAndCenter(Fortress fortress, bool preserveZoom = true);

	void SelectAndCenter(WorldPosition position);
}

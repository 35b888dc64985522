/*
 * Exposes an overall modification date, per-patch dates indexed row first and then column, and orb
 * availability.
 */
using Cyrotor.Unity.Framework;

public interface IVortexRendererService : IService
{
	int OverallModificationDate { get; }

	bool OrbAvailable { get; }

	int PerPatchModificationDate(int patchRowIndex, int patchColumnIndex);
}

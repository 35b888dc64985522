/*
 * Reports whether orbs are available, plus integer modification dates: one overall and one per
 * patch, addressed by row and column.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IOrbRendererService : IService
{
	int OverallModificationDate { get; }

	bool OrbAvailable { get; }

	int PerPatchModificationDate(int patchRowIndex, int patchColumnIndex);
}

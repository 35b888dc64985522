/*
 * A game entity that supplies line-of-sight entities, the empires it serves and its visible areas,
 * with a settable dirty flag.
 */
using System.Collections.Generic;

public interface IVisibilityProvider : IGameEntity
{
	IEnumerable<ILineOfSightEntity> LineOfSightEntities { get; }

	IEnumerable<Empire> VisibilityEmpires { get; }

	bool VisibilityDirty { get; set; }

	IEnumerable<IVisibilityArea> VisibleAreas { get; }
}

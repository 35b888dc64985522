/*
 * Service giving AI unit design data per owner empire, by model number or by filling the caller's
 * list by tags.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IAIUnitDesignDataRepository : IService
{
	void FillUnitDesignByTags(int ownerEmpireIndex, ref List<AIUnitDesignData> unitDesignData, Tags tags);

	bool TryGetUnitDesignData(int ownerEmpireIndex, uint model, out AIUnitDesignData unitDesignData);
}

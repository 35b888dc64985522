/*
 * Enumerable service of AI item data, with lookup of one entry by item name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;

public interface IAIItemDataRepository : IService, IEnumerable, IEnumerable<AIItemData>
{
	bool TryGet(StaticString itemName, out AIItemData itemData);
}

/*
 * Base class for behaviours tied to a world patch: the static ClearContentASAP calls the virtual
 * ClearContentASAP on every such component under a GameObject, and the virtual does nothing unless
 * overridden.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldPatchDependantBehaviour : Cyrotor.Unity.Framework.Behaviour
{
	~WorldPatchDependantBehaviour()
	{
	}

	public static void ClearContentASAP(GameObject gameObject)
	{
		if (gameObject != null)
		{
			// The true argument includes inactive children; a null GameObject is ignored.
			WorldPatchDependantBehaviour[] componentsInChildren = gameObject.GetComponentsInChildren<WorldPatchDependantBehaviour>(true);
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].ClearContentASAP();
				}
			}
		}
	}

	public virtual void ClearContentASAP()
	{
	}
}

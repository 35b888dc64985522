/*
 * Turns on the camouflage shader keyword for every renderer under this object when the WorldPawn a
 * fixed number of parents up is camouflaged. The work runs once in Start. When no WorldPawn sits
 * at that level, it walks up from this object to find one and logs the parent count that would
 * have matched.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Diagnostics = Cyrotor.Diagnostics;

public class AutoApplyCamouflageScript : Cyrotor.Unity.Framework.Behaviour
{

    /// <summary>
    /// How many levels above this transform the WorldPawn is expected; zero means this object
    /// itself.
    /// </summary>
    public int ParentCount = 1;

    protected override IEnumerator Start()
    {
        int parentLeft = this.ParentCount;
        Transform currentTransform = this.transform;
        while (parentLeft > 0)
        {
            currentTransform = currentTransform.parent;
            --parentLeft;
        }

        WorldPawn worldPawn = currentTransform.GetComponent<WorldPawn>();
        if (worldPawn == null)
        {
            Transform errorTransform = this.transform;
            WorldPawn errorWorldPawn = errorTransform.GetComponent<WorldPawn>();
            int errorParentCount = 0;
            // Counts the steps up from this object until a WorldPawn is found. With the pawn on
            // the grandparent, the loop moves to the parent (count 1), then to the grandparent
            // (count 2), so 2 is suggested.
            while (errorTransform != null && errorWorldPawn == null)
            {
                errorTransform = errorTransform.parent;
                if (errorTransform != null)
                {
                    errorWorldPawn = errorTransform.GetComponent<WorldPawn>();
                }

                ++errorParentCount;
            }

            if (errorWorldPawn != null)
            {
                Diagnostics.LogError("Unable to find WorldPawn in hierarchy from {0} with {1} parentCount. You should have put {2}", new object[]
                {
                    this.name,
                    this.ParentCount,
                    errorParentCount,
                });
            }
            else
            {
                Diagnostics.LogError("Unable to find WorldPawn in hierarchy from {0} with {1} parentCount. There is no worldPawn in the hierarchy!", new object[]
                {
                    this.name,
                    this.ParentCount,
                    errorParentCount,
                });
            }
        }
        else if (worldPawn.Camouflaged == true)
        {
            Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
            for (int rendererIndex = 0; rendererIndex < renderers.Length; ++rendererIndex)
            {
                // Off is cleared before On is set so that each renderer's material keeps only the
                // camouflaged keyword.
                renderers[rendererIndex].material.DisableKeyword(WorldPawn.KeywordCamouflageOff);
                renderers[rendererIndex].material.EnableKeyword(WorldPawn.KeywordCamouflageOn);
            }
        }

        yield break;
    }

}

/*
 * A WorldPatch that stands for one full column of patches; it owns the patch array of that column
 * and unloads each patch before running its own base unload.
 */
using System;
using Cyrotor.Unity.Math;

using UnityEngine;

public class WorldColumn : WorldPatch
{
    private int worldTranslationCount;

    #region Api API
    public int Index { get; set; }
    public WorldPatch[] WorldPatches { get; set; }
    /// <summary>
    /// Backing value for the number of world widths WorldController has shifted this column.
    /// </summary>
    public override int WorldTranslationCount{ get{ return this.worldTranslationCount; } set{ this.worldTranslationCount = value; } }

    #endregion

    #region IWorldSectorService Members
    public override void Unload()
    {
        for (int i = 0; this.WorldPatches != null && i < this.WorldPatches.Length; i++)
        {
            this.WorldPatches[i].Unload();
        }

        this.WorldPatches = null;

        base.Unload();
    }

    #endregion
}

/*
 * Builds one battle area as the union of the contenders' deployment zones. The first deployment
 * sets the center, facing and initial bounds, so every other contender's tiles are expressed
 * relative to it. Each tile not yet present goes through AddWorldPosition, which widens the grid
 * as needed. With no contenders the zone stays empty and its grid stays null.
 */
using System;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class BattleZone_Battle : BattleZone
{
    #region Constructors
    /// <summary>
    /// A null encounter throws; a missing or empty contender list returns early and leaves the zone
    /// empty.
    /// </summary>
    public BattleZone_Battle(BattleEncounter battleEncounter, WorldParameters worldParameters)
        : base(worldParameters)
    {
        if (battleEncounter == null)
        {
            throw new ArgumentNullException("battleEncounter");
        }

        if (battleEncounter.BattleContenders == null || battleEncounter.BattleContenders.Count <= 0)
        {
            return;
        }
        for (int i = 0; i < battleEncounter.BattleContenders.Count; i++)
        {
            this.AddContenderDeployment(battleEncounter.BattleContenders[i].Deployment);
        }
    }
    /// <summary>
    /// Same as the other constructor, but reads the contenders of a plain Encounter.
    /// </summary>
    public BattleZone_Battle(Encounter encounter, WorldParameters worldParameters)
        : base(worldParameters)
    {
        if (encounter == null)
        {
            throw new ArgumentNullException("encounter");
        }

        if (encounter.Contenders == null || encounter.Contenders.Count <= 0)
        {
            return;
        }
        for (int i = 0; i < encounter.Contenders.Count; i++)
        {
            this.AddContenderDeployment(encounter.Contenders[i].Deployment);
        }
    }
    #endregion

    #region Methods
    public void AddContenderDeployment(Deployment deployment)
    {
        if (this.availableTiles == null)
        {
            this.Initialize(deployment);
        }
        foreach (WorldPosition worldPosition in deployment.BattleZone.GetWorldPositions())
        {
            // Skips tiles that are already present, since AddWorldPosition does not check for
            // duplicates.
            if (this.availableWorldPositions.Contains(worldPosition) == false)
            {
                this.AddWorldPosition(worldPosition);
            }
        }
    }
    private void Initialize(Deployment deployment)
    {
        this.CenterWorldPosition = deployment.BattleZone.CenterWorldPosition;
        this.Forward = deployment.BattleZone.Forward;
        this.MinColumn = deployment.BattleZone.MinColumn;
        // Framed on the source zone's own columns; other contenders' tiles that fall outside
        // are handled by AddWorldPosition regrowing the grid.
        this.MaxColumn = deployment.BattleZone.MaxColumn;
        this.MinRow = deployment.BattleZone.MinRow;
        this.MaxRow = deployment.BattleZone.MaxRow;
        this.availableTiles = new GridMap<byte>(new StaticString("BattleZone"), this.Width, this.Height, null);
    }
    #endregion
}

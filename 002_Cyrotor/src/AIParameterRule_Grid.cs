/*
 * Grid rules keep one precomputed float grid per contender group, sized to the battle zone, and
 * answer queries by reading that grid. Reset(group) has to run for a group before its values mean
 * anything: it grows the list, reallocates the grid when the zone size changed, then calls the
 * subclass FillGrid. The subclasses fill cells from different sources: world altitude, unit or
 * tile placement of allies or enemies, reinforcement points, rivers, terrain and city districts,
 * or weather. Each one converts grid cells to world positions through the battle zone. Most
 * subclasses write InitialValue, or a modifier value picked by name, into the cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.AI.OrderProvider;
using Cyrotor.AI.Tactical;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Serialize;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public abstract class AIParameterGridRule : AIParameterRule
{
    /// <summary>
    /// Indexed by contender group byte. Slots below the highest reset group stay null until Reset
    /// is called for that group.
    /// </summary>
    private List<GridMap<float>> valuesByContenders = new List<GridMap<float>>();

    public AIParameterGridRule(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    public List<GridMap<float>> ValuesByContenders
    {
        get { return this.valuesByContenders; }
    }

    /// <summary>
    /// A rule whose PropagationTime is None never propagates. Otherwise it propagates only at the
    /// one matching time.
    /// </summary>
    public bool NeedPropagation(BattleAnalysisRuleDefinition.PropagationTimeEnum propagationTime)
    {
        if (this.PropagationTime == BattleAnalysisRuleDefinition.PropagationTimeEnum.None)
        {
            return false;
        }

        return propagationTime == this.PropagationTime;
    }

    public override float GetValueAt(byte group, WorldPosition gridPosition)
    {
        // The group < 0 test can never be true for a byte, so in effect this returns 0 only for
        // groups beyond any that Reset has added.
        if (group < 0 || group >= this.valuesByContenders.Count)
        {
            return 0f;
        }

        // Only upper bounds are checked against the grid; other invalid positions are expected to
        // fail IsValid.
        if (!gridPosition.IsValid || gridPosition.Row >= this.valuesByContenders[group].Height || gridPosition.Column >= this.valuesByContenders[group].Width)
        {
            return 0f;
        }

        return this.valuesByContenders[group].GetValue(gridPosition);
    }

    public override void Reset(byte battleContenderGroup)
    {
        // Pads with nulls so the group can be used as a direct index; for example, group 2 on an
        // empty list adds three slots.
        while (this.valuesByContenders.Count <= battleContenderGroup)
        {
            this.valuesByContenders.Add(null);
        }

        // An existing grid is reused only when it still matches the zone's width and height;
        // otherwise a fresh one replaces it.
        if (this.valuesByContenders[battleContenderGroup] == null || this.valuesByContenders[battleContenderGroup].Height != this.areaAnalysis.BattleZone.Height || this.valuesByContenders[battleContenderGroup].Width != this.areaAnalysis.BattleZone.Width)
        {
            this.valuesByContenders[battleContenderGroup] = new GridMap<float>(this.Name, this.areaAnalysis.BattleZone.Width, this.areaAnalysis.BattleZone.Height, null);
        }

        // Runs on every Reset, even when the grid is reused, so a subclass must write every cell
        // it depends on or clear them first.
        this.FillGrid(battleContenderGroup);
    }

    protected abstract void FillGrid(byte group);
}

public class AIParameterGridRule_Altitude : AIParameterGridRule
{
    public AIParameterGridRule_Altitude(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Cells whose grid position has no valid world position are skipped and keep whatever the grid
    /// already held.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        IGameService service = Services.GetService<IGameService>();
        Diagnostics.Assert(service != null);

        IWorldPositionningService worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionningService != null);

        // The world height map stores signed bytes per tile and is read at each cell's world
        // position.
        GridMap<sbyte> map = worldPositionningService.World.Atlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;

        float localAltitudeMax = 8f;

        for (int column = 0; column < this.ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < this.ValuesByContenders[group].Height; row++)
            {
                WorldPosition position = new WorldPosition(row, column);
                position = this.areaAnalysis.BattleZone.ConvertFromGridToWorldPosition(position);
                if (!position.IsValid)
                {
                    continue;
                }

                // The height is divided by localAltitudeMax and scaled, so a height of 4 gives 4 /
                // 8 = 0.5 times InitialValue and a negative height gives a negative value.
                float value = (int)map.GetValue(position) / localAltitudeMax * this.InitialValue;

                this.ValuesByContenders[group].SetValue(row, column, value);
            }
        }
    }
}

public class AIParameterGridRule_DistanceToAllied : AIParameterGridRule
{
    public AIParameterGridRule_DistanceToAllied(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Every cell is first cleared to 0, then the cells holding this group's units are set to
    /// InitialValue. Real unit positions are used while a battle is running; otherwise tile
    /// placement from the pathfinding context is used.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        for (int i = 0; i < this.ValuesByContenders[group].Data.Length; i++)
        {
            this.ValuesByContenders[group].Data[i] = 0f;
        }

        if (this.areaAnalysis.BattleEncounter.BattleController != null && this.areaAnalysis.BattleEncounter.BattleController.IsBattleRunning)
        {
            this.FillGridWithCurrentUnitPlacement(group);
        }
        else
        {
            this.FillGridWithEstimation(group);
        }
    }

    private void FillGridWithCurrentUnitPlacement(byte group)
    {
        // Only armies of the requested group that still have a fighting unit alive contribute.
        for (int i = 0; i < this.areaAnalysis.BattleEncounter.BattleController.BattleSimulation.BattleSimulationArmies.Count; i++)
        {
            BattleSimulationArmy battleSimulationArmy = this.areaAnalysis.BattleEncounter.BattleController.BattleSimulation.BattleSimulationArmies[i];
            if (battleSimulationArmy.Group == group)
            {
                if (battleSimulationArmy.HasFightingUnitAlive)
                {
                    for (int j = 0; j < battleSimulationArmy.Units.Count; j++)
                    {
                        if (battleSimulationArmy.Units[j].Position.IsValid)
                        {
                            WorldPosition worldPosition = this.areaAnalysis.BattleZone.ConvertFromWorldToGridPosition(battleSimulationArmy.Units[j].Position);
                            // Units whose grid position falls outside the grid are not written; a
                            // warning is logged instead, with both positions and the zone's center
                            // and forward.
                            if (worldPosition.IsValid && worldPosition.Row < this.ValuesByContenders[group].Height && worldPosition.Column < this.ValuesByContenders[group].Width)
                            {
                                this.ValuesByContenders[group].SetValue(worldPosition, this.InitialValue);
                            }
                            else
                            {
                                Diagnostics.LogWarning("The unit is not at a grid valid position. WorldPosition={0}, GridPosition={1}, BattleZone.Center={2}, BattleZone.Forward={3}.", new object[]
                                {
                                    battleSimulationArmy.Units[j].Position,
                                    worldPosition,
                                    this.areaAnalysis.BattleZone.CenterWorldPosition,
                                    this.areaAnalysis.BattleZone.Forward
                                });
                            }
                        }
                    }
                }
            }
        }
    }

    private void FillGridWithEstimation(byte group)
    {
        // With no pathfinding context the grid stays all zero after the clear in FillGrid.
        if (this.areaAnalysis.PathfindingWorldContext != null)
        {
            foreach (WorldPosition worldPosition in this.areaAnalysis.BattleZone.GetWorldPositions())
            {
                PathfindingWorldContext.TileContext tileContext = this.areaAnalysis.PathfindingWorldContext.GetTileContext(worldPosition);
                Diagnostics.Assert(BattleZoneAnalysis.BattleSameGroupUnitSpecification.AdditionalRule != null);
                // A tile counts as allied when its AdditionalRule matches the one used for
                // same-group units in the analysis.
                if (tileContext.AdditionalRule == BattleZoneAnalysis.BattleSameGroupUnitSpecification.AdditionalRule)
                {
                    WorldPosition gridPosition = this.areaAnalysis.BattleZone.ConvertFromWorldToGridPosition(worldPosition);
                    this.ValuesByContenders[group].SetValue(gridPosition, this.InitialValue);
                }
            }
        }
    }
}


public class AIParameterGridRule_DistanceToEnemy : AIParameterGridRule
{
    public AIParameterGridRule_DistanceToEnemy(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// This is the mirror of the allied rule: after every cell is cleared, the cells of units from
    /// other groups get InitialValue, or an estimate is used when no battle is running.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        for (int i = 0; i < this.ValuesByContenders[group].Data.Length; i++)
        {
            this.ValuesByContenders[group].Data[i] = 0f;
        }

        if (this.areaAnalysis.BattleEncounter.BattleController != null && this.areaAnalysis.BattleEncounter.BattleController.IsBattleRunning)
        {
            this.FillGridWithBattleSimulation(group);
        }
        else
        {
            this.FillGridWithEstimation(group);
        }
    }

    private void FillGridWithBattleSimulation(byte group)
    {
        for (int i = 0; i < areaAnalysis.BattleEncounter.BattleController.BattleSimulation.BattleSimulationArmies.Count; i++)
        {
            BattleSimulationArmy battleSimulationArmy = areaAnalysis.BattleEncounter.BattleController.BattleSimulation.BattleSimulationArmies[i];
            // Every army whose group differs from the requested one is treated as enemy.
            if (battleSimulationArmy.Group != group)
            {
                if (battleSimulationArmy.HasFightingUnitAlive)
                {
                    for (int j = 0; j < battleSimulationArmy.Units.Count; j++)
                    {
                        if (battleSimulationArmy.Units[j].Position.IsValid)
                        {
                            WorldPosition worldPosition = areaAnalysis.BattleZone.ConvertFromWorldToGridPosition(battleSimulationArmy.Units[j].Position);
                            if (worldPosition.IsValid && worldPosition.Row < ValuesByContenders[group].Height && worldPosition.Column < ValuesByContenders[group].Width)
                            {
                                ValuesByContenders[group].SetValue(worldPosition, InitialValue);
                            }
                            else
                            {
                                Diagnostics.LogWarning("The unit is not at a grid valid position. WorldPosition={0}, GridPosition={1}, BattleZone.Center={2}, BattleZone.Forward={3}.", new object[]
                                {
                                    battleSimulationArmy.Units[j].Position,
                                    worldPosition,
                                    areaAnalysis.BattleZone.CenterWorldPosition,
                                    areaAnalysis.BattleZone.Forward
                                });
                            }
                        }
                    }
                }
            }
        }
    }

    private void FillGridWithEstimation(byte group)
    {
        // The estimate fills every cell, so the earlier clear has no effect here.
        for (int column = 0; column < this.ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < this.ValuesByContenders[group].Height; row++)
            {
                WorldPosition gridPosition = new WorldPosition(row, column);

                WorldPosition relativePosition = this.areaAnalysis.BattleZone.ConvertFromGridToRelativePosition(gridPosition);

                // Cells with a relative Column above 0 get InitialValue and the rest get 0;
                // relative Column 1 gives InitialValue and Column 0 or -1 gives 0.
                float value = relativePosition.Column <= 0 ? 0f : this.InitialValue;

                this.ValuesByContenders[group].SetValue(row, column, value);
            }
        }
    }
}

public class AIParameterGridRule_ReinforcementPoints : AIParameterGridRule
{
    public AIParameterGridRule_ReinforcementPoints(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// The Deployment of the first contender in the group is used, and contenders in the group are
    /// counted in the same pass. Reinforcement points are marked only when the group has more than
    /// one contender, so a lone contender leaves the grid all zero.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        Deployment deployment = null;
        int nbAlliesInBattle = 0;
        for (int i = 0; i < this.areaAnalysis.BattleEncounter.BattleContenders.Count; i++)
        {
            if (this.areaAnalysis.BattleEncounter.BattleContenders[i].Group == group)
            {
                if (deployment == null)
                {
                    deployment = this.areaAnalysis.BattleEncounter.BattleContenders[i].Deployment;
                }

                nbAlliesInBattle++;
            }
        }

        // Reset all values to 0f.
        for (int i = 0; i < this.ValuesByContenders[group].Data.Length; i++)
        {
            this.ValuesByContenders[group].Data[i] = 0f;
        }

        // A count above one means the loop found a matching contender and took its Deployment.
        if (nbAlliesInBattle > 1)
        {
            for (int i = 0; i < deployment.ReinforcementPoints.Length; i++)
            {
                // Convert from world to grid position and set the value.
                WorldPosition gridPosition = this.areaAnalysis.BattleZone.ConvertFromWorldToGridPosition(deployment.ReinforcementPoints[i]);
                // The converted grid position is written without a bounds check against the grid.
                this.ValuesByContenders[group].SetValue(gridPosition, this.InitialValue);
            }
        }
    }
}

public class AIParameterGridRule_River : AIParameterGridRule
{
    public AIParameterGridRule_River(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Every cell is set to InitialValue first, so without modifiers the grid is uniform. Cells on
    /// a river whose type mapping name matches one or more modifiers take the largest matching
    /// value instead.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        for (int column = 0; column < this.ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < this.ValuesByContenders[group].Height; row++)
            {
                ValuesByContenders[group].SetValue(row, column, InitialValue);
            }
        }

        // Without modifiers no river lookup is done at all.
        if (rule.Modifiers == null || rule.Modifiers.Length == 0)
        {
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        IWorldPositionningService worldPositionServices = gameService.Game.Services.GetService<IWorldPositionningService>();

        for (int column = 0; column < this.ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < this.ValuesByContenders[group].Height; row++)
            {
                WorldPosition position = new WorldPosition(row, column);
                position = this.areaAnalysis.BattleZone.ConvertFromGridToWorldPosition(position);
                if (!position.IsValid)
                {
                    continue;
                }

                short riverId = worldPositionServices.GetRiverId(position);
                StaticString riverTypeMappingName = worldPositionServices.GetRiverTypeMappingName(riverId);

                if (!StaticString.IsNullOrEmpty(riverTypeMappingName))
                {
                    // Seeded with float.MinValue so that the first matching modifier always wins
                    // the Mathf.Max. For example, modifiers of 2 and 5 for the same river type
                    // give 5.
                    float value = float.MinValue;

                    bool setValue = false;
                    for (int ruleModifierIndex = 0; ruleModifierIndex < rule.Modifiers.Length; ruleModifierIndex++)
                    {
                        if (rule.Modifiers[ruleModifierIndex].Name.Equals(riverTypeMappingName))
                        {
                            value = Mathf.Max(value, rule.Modifiers[ruleModifierIndex].Value);
                            setValue = true;
                        }
                    }

                    // A river type that matches no modifier leaves the cell at InitialValue.
                    if (setValue)
                    {
                        ValuesByContenders[group].SetValue(row, column, value);
                    }
                }
            }
        }
    }
}

public class AIParameterGridRule_Terrain : AIParameterGridRule
{
    public AIParameterGridRule_Terrain(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Each cell starts at 0. It is raised to InitialValue when it holds a non-Exploitation
    /// district of a city that belongs to the group, and then raised to the largest modifier whose
    /// name matches the tile's terrain type mapping name. With InitialValue 1 and a matching
    /// modifier of 0.5 the cell keeps 1, because Mathf.Max only raises the value.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        IWorldPositionningService service = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(service != null);

        // Declared outside the loops and reassigned for each cell.
        Region region = null;

        for (int column = 0; column < this.ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < this.ValuesByContenders[group].Height; row++)
            {
                WorldPosition position = new WorldPosition(row, column);
                float value = 0f;

                position = this.areaAnalysis.BattleZone.ConvertFromGridToWorldPosition(position);
                if (!position.IsValid)
                {
                    continue;
                }

                region = service.GetRegion(position);
                // The district must sit exactly on this cell's world position; Exploitation
                // districts never count.
                if (region.City != null && region.City.Districts.Any(match => match.WorldPosition == position && match.Type != DistrictType.Exploitation))
                {
                    if (this.areaAnalysis.BattleEncounter.IsCityFromGroup(region.City, group))
                    {
                        value = InitialValue;
                    }
                }

                // When Modifiers is null the cell is skipped before SetValue, so even a city value
                // computed above is not written and the cell keeps its previous content.
                if (rule.Modifiers == null)
                {
                    continue;
                }

                byte terrainType = service.GetTerrainType(position);
                StaticString terrainTypeMappingName = service.GetTerrainTypeMappingName(terrainType);

                for (int ruleModifierIndex = 0; ruleModifierIndex < rule.Modifiers.Length; ruleModifierIndex++)
                {
                    if (rule.Modifiers[ruleModifierIndex].Name == terrainTypeMappingName)
                    {
                        value = Mathf.Max(value, rule.Modifiers[ruleModifierIndex].Value);
                    }
                }

                // Written once per valid cell, after both the city check and the terrain modifiers
                // have been applied.
                ValuesByContenders[group].SetValue(row, column, value);
            }
        }
    }
}

public class AIParameterGridRule_Weather : AIParameterGridRule
{
    public AIParameterGridRule_Weather(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Cells are not cleared first. A cell with no valid world position, no modifiers or no weather
    /// keeps its previous content. A cell whose weather matches no modifier gets float.MinValue.
    /// Otherwise the cell gets the largest value among the modifiers named after the weather at
    /// that position.
    /// </summary>
    protected override void FillGrid(byte group)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        IWeatherService service = gameService.Game.Services.GetService<IWeatherService>();
        Diagnostics.Assert(service != null);

        for (int column = 0; column < ValuesByContenders[group].Width; column++)
        {
            for (int row = 0; row < ValuesByContenders[group].Height; row++)
            {
                WorldPosition position = new WorldPosition(row, column);
                // float.MinValue is the seed for Mathf.Max and also the result when no modifier
                // name matches.
                float value = float.MinValue;

                position = areaAnalysis.BattleZone.ConvertFromGridToWorldPosition(position);
                if (!position.IsValid)
                {
                    continue;
                }

                if (rule.Modifiers == null)
                {
                    continue;
                }

                WeatherDefinition weatherDefinitionAtPosition = service.GetWeatherDefinitionAtPosition(position);
                if (weatherDefinitionAtPosition == null)
                {
                    continue;
                }

                StaticString weatherName = weatherDefinitionAtPosition.Name;

                for (int ruleModifierIndex = 0; ruleModifierIndex < rule.Modifiers.Length; ruleModifierIndex++)
                {
                    if (rule.Modifiers[ruleModifierIndex].Name == weatherName)
                    {
                        value = Mathf.Max(value, rule.Modifiers[ruleModifierIndex].Value);
                    }
                }

                ValuesByContenders[group].SetValue(row, column, value);
            }
        }
    }
}

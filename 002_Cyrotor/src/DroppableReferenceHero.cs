using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Hero reward, named by a unit profile. It builds a temporary unit so the tooltip can show a full
/// hero.
/// </summary>
public class DroppableReferenceHero : DroppableReference<UnitProfile>, IDroppableWithRewardAllocation
{
    private UnitProfile unitDesign;
    private Unit temporaryUnit;

    public DroppableReferenceHero()
    {
        this.TooltipClass = "Unit";

        this.unitDesign = null;
    }

    #region IDroppableWithRewardAllocation Members
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        // The hero is only created through a server order, so nothing happens on a client without
        // a server controller.
        if (empire.PlayerControllers.Server != null)
        {
            var orderGenerateHeroForBoss = new OrderGenerateHero(empire.Index) { UnitProfileName = this.Name };
            empire.PlayerControllers.Server.PostOrder(orderGenerateHeroForBoss);
        }
    }
    #endregion

    /// <summary>
    /// The finalizer disposes the temporary unit if it was never destroyed explicitly; the unit is
    /// no longer a child of the empire by then, so the remove finds nothing to detach.
    /// </summary>
    ~DroppableReferenceHero()
    {
        if (temporaryUnit != null)
        {
            if (Empire != null)
            {
                Empire.RemoveChild(temporaryUnit);
            }

            temporaryUnit.Dispose();
            temporaryUnit = null;
        }
    }

    public UnitProfile UnitDesign
    {
        get
        {
            // The profile is only looked up once an empire is set, which happens during the
            // tooltip call.
            if (unitDesign == null && Empire != null)
            {
                var unitProfileDatabase = Databases.GetDatabase<UnitProfile>(false);
                if (unitProfileDatabase != null)
                {
                    unitProfileDatabase.TryGetValue(Name, out unitDesign);
                }
            }
            return unitDesign;
        }
    }
    private Empire Empire { get; set; }
    public override void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData)
    {
        // Empire must be set before GenerateTemporaryHero, which uses it to create the unit and
        // attach it.
        Empire = empire;

        // The temporary unit is built once and reused; a later call with another empire keeps the
        // first unit.
        if (temporaryUnit == null)
        {
            GenerateTemporaryHero();
        }

        tooltipClass = TooltipClass;
        tooltipContent = this.Name;
        clientData = temporaryUnit;
    }

    public override string ToString()
    {
        return string.Format("Droppable Hero (Unit Profile Name: '{0}')", Name);
    }

    private void GenerateTemporaryHero()
    {
        IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();

        GameEntityGUID generatedGuid = gameEntityRepositoryService.GenerateGUID();

        var departmentOfDefense = Empire.GetAgency<DepartmentOfDefense>();
        temporaryUnit = departmentOfDefense.CreateTemporaryUnit(generatedGuid, this.UnitDesign);

        var heroManagementService = gameService.Game.Services.GetService<IHeroManagementService>();
        if (heroManagementService != null)
        {
            heroManagementService.AssignNewUserDefinedName(temporaryUnit);
        }

        // The design's context is pointed at the temporary unit, and the unit is added to the
        // empire before Refresh so the tooltip shows values from the empire's modifiers. It is
        // taken off again once refreshed (its values stay until its next refresh), so the empire
        // does not carry it for as long as the droppable lives.
        this.UnitDesign.Context = temporaryUnit;
        temporaryUnit.SimulationObject.ModifierForward = Cyrotor.Path.ModifierForwardType.ReverseForward;
        Empire.AddChild(temporaryUnit);

        temporaryUnit.Refresh(true);
        Empire.RemoveChild(temporaryUnit);
    }

    private void DestroyTemporaryHero()
    {
        if (temporaryUnit != null)
        {
            Empire.RemoveChild(temporaryUnit);
            temporaryUnit.Dispose();

            temporaryUnit = null;
        }
    }
}

/*
 * Finds the lesser-affinity empire when a game loads and acts on its behalf. KillArmy posts a
 * destroy order for one of that empire's armies, and SpawnArmies tags spawn positions and posts
 * them in batches to the empire's server controller. LoadGame must run before either call, because
 * the empire and its DepartmentOfDefense are set only there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Intelligence;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

#pragma warning disable 0649
public class WildlingsManager : GameAncillary, IXmlSerializable, IService, IWildlingsService
{
    #region String fields
    /// <summary>
    /// Affinity name that LoadGame matches against non-standard factions to pick the lesser empire.
    /// </summary>
    public static readonly StaticString LesserFactionAffinityName = new StaticString("AffinityLesser");

    /// <summary>
    /// Qst wildling armies tag.
    /// </summary>
    public static readonly StaticString WildlingArmyTag = new StaticString("WildlingArmy");

    /// <summary>
    /// Qst wildling units tag.
    /// </summary>
    public static readonly StaticString WildlingUnitTag = new StaticString("WildlingUnit");
    #endregion


    /// <summary>
    /// Largest number of positions sent in one OrderSpawnArmies; for example, 130 positions become
    /// orders of 64, 64 and 2.
    /// </summary>
    private const int MaxArmiesPerOrder = 64;
    /// <summary>
    /// Passed unchanged into every OrderSpawnArmies; this class does not otherwise read it.
    /// </summary>
    private const int MaxArmiesPerFrame = 2;


    #region Runtime Data (do not save) 

    /// <summary>
    /// Set in LoadGame from the lesser empire and used by KillArmy to check that the army belongs
    /// to that empire.
    /// </summary>
    private DepartmentOfDefense departmentOfDefense;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private Empire lesserEmpire;
    private IWorldPositionningService worldPositionService;
    #endregion

    
    #region Save / Load
    /// <summary>
    /// Reads only the version attribute; the runtime fields are rebuilt by LoadGame rather than
    /// loaded.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteVersionAttribute(1);
    }
    #endregion


    #region Service 

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        yield return base.BindService(serviceContainer, delegate(IGameEntityRepositoryService service) { this.gameEntityRepositoryService = service; });
        yield return base.BindService(serviceContainer, delegate(IWorldPositionningService service) { this.worldPositionService = service; });
        serviceContainer.AddService<IWildlingsService>(this);
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
    }
    #endregion

    #region GameAncillary

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        // Takes the first empire whose faction is non-standard and has the lesser affinity; the
        // asserts flag a game with no such empire, or one whose empire lacks a
        // DepartmentOfDefense.
        int empireIndex;
        for (empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
        {
            Faction item = game.Empires[empireIndex].Faction;
            if (!item.IsStandard && item.Affinity.Name.Equals(LesserFactionAffinityName))
            {
                lesserEmpire = game.Empires[empireIndex];
                this.departmentOfDefense = lesserEmpire.GetAgency<DepartmentOfDefense>();
                Diagnostics.Assert(departmentOfDefense != null);
                break;
            }
        }

        Diagnostics.Assert(lesserEmpire != null);
    }

    #endregion

    #region IWildlingsService


    public Empire GetLesserEmpire()
    {
        return this.lesserEmpire;
    }

    public void KillArmy(GameEntityGUID armyGUID)
    {
        // Invalid GUIDs, and armies not found in the lesser empire's DepartmentOfDefense, are
        // ignored without error, so only that empire's armies can be destroyed here.
        if (!armyGUID.IsValid)
        {
            return;
        }

        Army army = this.departmentOfDefense.GetArmy(armyGUID);
        if (army == null)
        {
            return;
        }

        OrderDestroyArmy orderDestroyArmy = new OrderDestroyArmy(this.lesserEmpire.Index, armyGUID);
        this.lesserEmpire.PlayerControllers.Server.PostOrder(orderDestroyArmy);
        Diagnostics.Log("Posting order: {0}.", new object[] { orderDestroyArmy.ToString() });
    }


    public void SpawnArmies(WorldPosition[] worldPositions, StaticString[] unitDesignsByName, List<StaticString> armiesTags, List<StaticString> unitsTags, int unitsLevel, QuestArmyObjective.QuestBehaviourType armiesBehaviour)
    {
        // Empty arrays are rejected with ArgumentNullException, the same as null ones.
        if (worldPositions == null || worldPositions.Length == 0)
        {
            throw new ArgumentNullException("worldPositions");
        }

        if (unitDesignsByName == null || unitDesignsByName.Length == 0)
        {
            throw new ArgumentNullException("unitDesignsByName");
        }
         
        // When the caller passes a list, the tag is added to that same list, so passing it again
        // appends the tag a second time.
        if(armiesTags==null)
        {
            armiesTags = new List<StaticString>();
        }
        armiesTags.Add(WildlingsManager.WildlingArmyTag);

        if (unitsTags == null)
        {
            unitsTags = new List<StaticString>();
        }
        unitsTags.Add(WildlingsManager.WildlingUnitTag);

        // RunUntilIsFinished drives the coroutine to its end, so every batch is posted before
        // SpawnArmies returns despite the yields inside.
        Coroutine coroutine = Coroutine.StartCoroutine(SpawnArmiesAsync(worldPositions, unitDesignsByName, armiesTags, unitsTags, unitsLevel, armiesBehaviour));
        coroutine.RunUntilIsFinished();
    }

    /// <summary>
    /// Generates armies in the wild.
    /// </summary>
    /// <remarks>Purpose: decouple the MaxArmiesPerOrder and the MaxArmiesPerFrame constants.</remarks>
    private System.Collections.IEnumerator SpawnArmiesAsync(WorldPosition[] worldPositions, StaticString[] unitDesignsByName, List<StaticString> armiesTags, List<StaticString> unitsTags, int unitsLevel, QuestArmyObjective.QuestBehaviourType armiesBehaviour)
    {
        // Holds the positions of the current batch; ToArray copies them into the order, and Clear
        // then empties the queue for the next batch.
        Queue<WorldPosition> worldPositionsThisFrame = new Queue<WorldPosition>();

        int worldPositionIndex;
        for (worldPositionIndex = 0; worldPositionIndex < worldPositions.Length; worldPositionIndex++)
        {
            worldPositionsThisFrame.Enqueue(worldPositions[worldPositionIndex]);

            // Posts after every 64th position and after the last one: with 3 positions only index
            // 2 posts, and with 64 positions index 63 posts and nothing is left over.
            bool needToPostOrder = ((worldPositionIndex + 1) % WildlingsManager.MaxArmiesPerOrder == 0 || worldPositionIndex == worldPositions.Length - 1);
            if (needToPostOrder)
            {
                OrderSpawnArmies spawnArmiesOrder = new OrderSpawnArmies(this.lesserEmpire.Index, worldPositionsThisFrame.ToArray(), unitDesignsByName, WildlingsManager.MaxArmiesPerFrame, armiesTags.ToArray(), unitsTags.ToArray(), unitsLevel, armiesBehaviour);
                this.lesserEmpire.PlayerControllers.Server.PostOrder(spawnArmiesOrder);
                Diagnostics.Log("Posting order: {0}.", new object[] { spawnArmiesOrder.ToString() });

                worldPositionsThisFrame.Clear();

                yield return null;
            }
        }
    }
    #endregion
 }

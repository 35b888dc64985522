/*
 * Plays trail particle effects behind a moving unit, on the world map or in battle.
 * OnAlterationAdded instantiates the unit's "UnitMoveFx" prefab once to read per-emitter settings,
 * then makes emiterCount copies whose name-sorted children give a table of particle systems for
 * each copy. HandleEvent, keyed on this alteration's own name, starts or stops the movement and
 * picks which emitter type to play from how many pawns are alive. While the unit moves, Update
 * plays that emitter on the next copy in turn, each time the PlayFrequence interval has passed and
 * the unit has moved. An optional travel time in the start event ends the effect one second after
 * the expected arrival.
 */
using UnityEngine;
using Cyrotor;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game.AlterationController;
using Cyrotor.Unity.Forge.Presentation;
using Cyrotor.Unity.Simulation.Advanced;

public class Alteration_UnitMove : Alteration
{
    /// <summary>
    /// One entry per child of the template prefab, in name order; the index matches the value from
    /// GetPrefabIndex and currentParticuleSystemIndex.
    /// </summary>
    protected struct FxSettings
    {
        public int EmiterCount;
        public float PlayFrequence;
    }

    public enum Action
    {
        Start,
        Stop
    }

    private readonly StaticString name = new StaticString("Alteration_UnitMove");

    /// <summary>
    /// Time.time of the last play; together with PlayFrequence it paces the plays in Update.
    /// </summary>
    protected float lastFxPlayTime;

    // Instantiated particles are binded to gameObject.transform
    protected GameObject[] instantiatedFxPrefab;

    /// <summary>
    /// The first index is the instantiated copy and the second the emitter within it, in name
    /// order.
    /// </summary>
    protected ParticleSystem[][] particuleSystem;

    /// <summary>
    /// Emitter type chosen on start by GetPrefabIndex, 0 or 1.
    /// </summary>
    protected int currentParticuleSystemIndex;

    /// <summary>
    /// Copy to place and play next, cycling modulo emiterCount.
    /// </summary>
    protected int currentPrefabIndex;

    protected FxSettings[] unitMoveFxSettings;

    // Number of emiter cycle used
    protected int emiterCount;

    protected Vector3 unitMoveFxPosition;

    protected Vector3 unitMoveFxDirection;

    protected bool isUnitMoving;

    /// <summary>
    /// Game.Time after which Update stops the effect; Double.MinValue means no automatic stop.
    /// </summary>
    protected double estimatedArrivalTime;

    /// <summary>
    /// Barycenter position at the previous Update, used to tell whether the unit moved.
    /// </summary>
    protected Vector3 lastPosition;

    #region IEntity Members

    public WorldUnit WorldUnit { get; set; }

    public WorldBattleUnit WorldBattleUnit { get; set; }

    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }


    #endregion

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == this.Name && this.instantiatedFxPrefab != null && particuleSystem != null)
        {
            // With a single parameter, the Action arrives boxed as an int. Start takes effect only
            // when GetPrefabIndex returns a usable emitter index, and Stop simply clears the
            // moving flag.
            if (parameters.Length == 1)
            {
                Action action = (Action)(int)parameters[0];
                if (particuleSystem != null)
                {
                    if (action == Action.Start)
                    {
                        int prefabIndex = GetPrefabIndex();

                        if (prefabIndex >= 0 && particuleSystem.Length > 0 && prefabIndex < unitMoveFxSettings.Length)
                        {
                            UpdatePosition();
                            isUnitMoving = true;
                            currentParticuleSystemIndex = prefabIndex;
                        }
                    }
                    else
                    {
                        isUnitMoving = false;
                    }
                }
            }
            else if (parameters.Length == 2)
            {
                Action action = (Action)(int)parameters[0];
                if (particuleSystem != null && action == Action.Start)
                {
                    int prefabIndex = GetPrefabIndex();

                    if (prefabIndex >= 0 && particuleSystem.Length > 0 && prefabIndex < unitMoveFxSettings.Length)
                    {
                        // The second parameter is a TimeSpan travel time, and the stop time is
                        // Game.Time + its seconds + 1. For example, Game.Time 100 with 4.5 s gives
                        // 105.5. In this two-parameter form only Start is handled.
                        estimatedArrivalTime = Game.Time + ((TimeSpan)parameters[1]).TotalSeconds + 1f;
                        UpdatePosition();
                        isUnitMoving = true;
                        currentParticuleSystemIndex = prefabIndex;
                    }
                }
            }
        }

        return Response.Pass;
    }

    public void Update()
    {
        if (this.instantiatedFxPrefab != null && this.isUnitMoving)
        {
            this.UpdatePosition();
            float distance = Vector3.Distance(lastPosition, unitMoveFxPosition);

            // A play needs both movement of more than 0.001 since the last frame and more than
            // PlayFrequence seconds since the last play. For example, with a frequency of 0.2 and
            // a last play at 3.0, the next play waits until Time.time passes 3.2.
            if (distance > 0.001f && Time.time - lastFxPlayTime > unitMoveFxSettings[currentParticuleSystemIndex].PlayFrequence)
            {
                WorldPatch currentPatch = positionService.GetWorldPatch(positionService.GetWorldPosition(unitMoveFxPosition));
                // The copy is reparented to the world patch under the unit, so the played effect
                // stays there while the unit moves on.
                instantiatedFxPrefab[currentPrefabIndex].transform.parent = currentPatch.RootedTransform;
                instantiatedFxPrefab[currentPrefabIndex].transform.position = unitMoveFxPosition;
                instantiatedFxPrefab[currentPrefabIndex].transform.forward = unitMoveFxDirection;
                particuleSystem[currentPrefabIndex][currentParticuleSystemIndex].Play(true);

                // The copies cycle in turn; with emiterCount 3 the order is 0, 1, 2, 0.
                currentPrefabIndex = (currentPrefabIndex + 1) % emiterCount;

                lastFxPlayTime = Time.time;
            }

            // Once the estimated arrival time has passed, the effect stops by itself and the
            // timeout is reset.
            if (estimatedArrivalTime > Double.MinValue && Game.Time > estimatedArrivalTime)
            {
                isUnitMoving = false;
                estimatedArrivalTime = Double.MinValue;
            }

            lastPosition = unitMoveFxPosition;
        }
    }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        WorldBattleUnit = this.GetComponent<WorldBattleUnit>();
        WorldUnit = this.GetComponent<WorldUnit>();

        if (this.WorldEntityMappingService != null)
        {
            // The template instance is used only to read settings and is destroyed at the end of
            // this method.
            instantiatedFxPrefab = null;
            GameObject original = null;

            if (WorldBattleUnit != null)
            {
                original = WorldEntityMappingService.Instantiate(WorldBattleUnit.Unit, "UnitMoveFx", null);
            }
            else
            {
                original = WorldEntityMappingService.Instantiate(WorldUnit.Unit, "UnitMoveFx", null);
            }

            if (original != null)
            {
                emiterCount = 0;
                // Retreive FxSettings specified in each emiter prefabs
                if (original.transform.childCount > 0)
                {
                    List<Transform> emitersPrefab = new List<Transform>();
                    for (int emiterLocIndex = 0; emiterLocIndex < original.transform.childCount; ++emiterLocIndex)
                    {
                        emitersPrefab.Add(original.transform.GetChild(emiterLocIndex));
                    }
                    // Sorting by name makes the settings index line up with the emitter order used
                    // in each copy.
                    emitersPrefab.Sort((Transform e1, Transform e2) => { return e1.name.CompareTo(e2.name); });
                    unitMoveFxSettings = new FxSettings[emitersPrefab.Count];
                    for (int emiterLocIndex = 0; emiterLocIndex < emitersPrefab.Count; ++emiterLocIndex)
                    {
                        UnitMoveFxSettings unitMoveFxSetting = emitersPrefab[emiterLocIndex].GetComponent<UnitMoveFxSettings>();
                        if (unitMoveFxSetting != null)
                        {
                            unitMoveFxSettings[emiterLocIndex].EmiterCount = unitMoveFxSetting.EmiterCount;
                            unitMoveFxSettings[emiterLocIndex].PlayFrequence = unitMoveFxSetting.PlayFrequence;
                            // emiterCount is the largest EmiterCount among the children; for
                            // example, children with 2 and 4 give 4 copies. Children without the
                            // component keep zeroed settings.
                            emiterCount = Math.Max(emiterCount, unitMoveFxSetting.EmiterCount);
                        }
                    }
                }
                // Populate instantiatedFxPrefab 
                instantiatedFxPrefab = new GameObject[emiterCount];
                particuleSystem = new ParticleSystem[emiterCount][];
                for (int emiterIndex = 0; emiterIndex < instantiatedFxPrefab.Length; ++emiterIndex)
                {
                    if (WorldBattleUnit != null)
                    {
                        instantiatedFxPrefab[emiterIndex] = WorldEntityMappingService.Instantiate(WorldBattleUnit.Unit, "UnitMoveFx", null);
                    }
                    else
                    {
                        instantiatedFxPrefab[emiterIndex] = WorldEntityMappingService.Instantiate(WorldUnit.Unit, "UnitMoveFx", null);
                    }
                    // Instantiated UnitMoveFx parent transform should always be at origin 
                    instantiatedFxPrefab[emiterIndex].transform.parent = gameObject.transform;
                    // Each copy's rotation relative to this object is reset to zero.
                    instantiatedFxPrefab[emiterIndex].transform.localEulerAngles = Vector3.zero;
                    // List of emiters
                    List<Transform> emitersLoc = new List<Transform>();
                    for (int emiterLocIndex = 0; emiterLocIndex < instantiatedFxPrefab[emiterIndex].transform.childCount; ++emiterLocIndex)
                    {
                        emitersLoc.Add(instantiatedFxPrefab[emiterIndex].transform.GetChild(emiterLocIndex));
                    }
                    // Sort emiters by name
                    emitersLoc.Sort((Transform e1, Transform e2) => { return e1.name.CompareTo(e2.name); });
                    particuleSystem[emiterIndex] = new ParticleSystem[emitersLoc.Count];
                    for (int emiterLocIndex = 0; emiterLocIndex < instantiatedFxPrefab[emiterIndex].transform.childCount; ++emiterLocIndex)
                    {
                        // An emitter child with no ParticleSystem leaves a null entry.
                        particuleSystem[emiterIndex][emiterLocIndex] = emitersLoc[emiterLocIndex].GetComponent<ParticleSystem>();
                    }
                }
                // Reset Status
                isUnitMoving = false;
                // Playback state is reset and the initial position is sampled so the first Update
                // sees no movement.
                currentParticuleSystemIndex = 0;
                currentPrefabIndex = 0;
                lastFxPlayTime = 0;
                estimatedArrivalTime = Double.MinValue;
                unitMoveFxPosition = transform.position;
                unitMoveFxDirection = transform.forward;
                UpdatePosition();
                lastPosition = unitMoveFxPosition;
            }
            DestroyObject(original);
        }
    }

    public override void OnDisable()
    {
        if (instantiatedFxPrefab != null)
        {
            // The copies are destroyed and the array set to null, so Update and HandleEvent do
            // nothing afterwards.
            for (int i = 0; i < emiterCount; ++i)
            {
                Destroy(instantiatedFxPrefab[i]);
            }
        }
        instantiatedFxPrefab = null;
    }

    protected void UpdatePosition()
    {
        // WorldUnit is checked after WorldBattleUnit, so if both are present the world unit's
        // barycenter dummy wins.
        if (this.instantiatedFxPrefab != null && this.instantiatedFxPrefab.Length > currentPrefabIndex)
        {
            if (WorldBattleUnit != null)
            {
                unitMoveFxPosition = WorldBattleUnit.PawnBarycenterDummy.transform.position;
                unitMoveFxDirection = WorldBattleUnit.PawnBarycenterDummy.transform.forward;
            }

            if (WorldUnit != null)
            {
                unitMoveFxPosition = WorldUnit.PawnBarycenterDummy.transform.position;
                unitMoveFxDirection = WorldUnit.PawnBarycenterDummy.transform.forward;
            }
        }
    }

    protected int GetNbPawnAlive()
    {
        int nbPawnAlive = 0;

        // If both components are present, the living pawns of both are added together.
        if (WorldBattleUnit != null)
        {
            for (int i = 0; i < WorldBattleUnit.WorldPawns.Length; ++i)
            {
                if (WorldBattleUnit.WorldPawns[i].IsAlive)
                    nbPawnAlive++;
            }
        }
        if (WorldUnit != null)
        {
            for (int i = 0; i < WorldUnit.WorldPawns.Length; ++i)
            {
                if (WorldUnit.WorldPawns[i].IsAlive)
                    nbPawnAlive++;
            }
        }

        return nbPawnAlive;
    }

    protected int GetNbPawns()
    {
        if (WorldBattleUnit != null)
        {
            return WorldBattleUnit.WorldPawns.Length;
        }

        if (WorldUnit != null)
        {
            return WorldUnit.WorldPawns.Length;
        }

        // Returns -1 when neither unit component is present.
        return -1;
    }

    protected int GetPrefabIndex()
    {
        // Returns 0 when more than half of the pawns, rounded, are alive; 1 when at least two but
        // no more than half are alive; and -1 otherwise. Math.Round rounds halves to even: with 5
        // pawns, 2.5 rounds to 2, so 3 alive gives 0 and 2 alive gives 1.
        float nbPawnAlive = GetNbPawnAlive();

        if (nbPawnAlive > 1)
        {
            bool halfPawnAlive = nbPawnAlive > Math.Round(GetNbPawns() * 0.5f);

            if (halfPawnAlive)
            {
                return 0; // On à assez de pawn en vie donc on utilise l'effet le plus violent
            }
            else
            {
                return 1; // On utilise l'effet degat light
            }
        }
        else
        {
            return -1; // Si il n'y a qu'un seul pawn en vie on ne joue pas l'effet
        }
    }

    

}

/*
 * Scores orb spawns for the AI. For every major empire it keeps a need threshold from its orb
 * stock against a wanted amount, and for every spawn and empire it keeps a score from orb quantity
 * and territory. Initialize registers the helper and fetches the orb and positioning services.
 * Load builds the spawn list and reads one wanted-orb curve per empire plus the turn and orb
 * limits, and RunAIThread refreshes all thresholds and scores on each run. Initialize must run
 * before Load, because building the spawn list reads the orb service.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class OrbAIHelper : AIHelper, IOrbAIHelper, IService
{
    /// <summary>
    /// Registry root; each setting is read under this key followed by a slash and the setting name.
    /// </summary>
    private static string registryKey = "AI/AIHelpers/OrbAIHelper";

    private IOrbService orbService;

    private IPersonalityAIHelper personalityAIHelper;

    private IWorldPositionningService worldPositionningService;

    /// <summary>
    /// Default turn count used to turn Game.Turn into a progression fraction; Load replaces it with
    /// the registry value when one is set.
    /// </summary>
    private float maximumTurns = 300f;

    /// <summary>
    /// Scales the curve output into an orb count; overridden from the registry in Load.
    /// </summary>
    private float maximumOrbs = 4000f;

    /// <summary>
    /// Sorted by column then row; each entry holds one score per major empire.
    /// </summary>
    private List<OrbSpawnInfo> orbSpawns = new List<OrbSpawnInfo>();

    private AnimationCurve[] wantedCurveByTurn;

    public List<OrbSpawnInfo> OrbSpawns
    {
        get
        {
            return this.orbSpawns;
        }
    }

    /// <summary>
    /// One value per major empire: stock divided by wanted orbs, times a base value. MaySwitchUnit
    /// compares it with 0.3.
    /// </summary>
    public float[] EmpireOrbNeedThreshold { get; set; }

    #region IAIService
    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        // Registered so other AI code can obtain this helper as IOrbAIHelper from the container.
        serviceContainer.AddService<IOrbAIHelper>(this);
         IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.orbService = gameService.Game.Services.GetService<IOrbService>();
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
        this.personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        // Also allocates EmpireOrbNeedThreshold, whose length bounds the curve loop below. The
        // arrays here are sized by major-empire count but indexed the same way as Game.Empires.
        int majorEmpireCount = this.InitializeOrbs();
        IDatabase<AnimationCurve> animationCurveDatabase = Databases.GetDatabase<AnimationCurve>();
        this.wantedCurveByTurn = new AnimationCurve[majorEmpireCount];
        int index = 0;
        while( index < this.EmpireOrbNeedThreshold.Length)
        {
            // Each empire's personality may name its own curve; otherwise
            // "DefaultWantedOrbByTurnCurve" is looked up.
            string curveName = this.personalityAIHelper.GetRegistryValue<string>(this.Game.Empires[index], string.Format("{0}/{1}", OrbAIHelper.registryKey, "WantedOrbByTurnCurveName"), "DefaultWantedOrbByTurnCurve");
            this.wantedCurveByTurn[index] = animationCurveDatabase.GetValue(curveName);
            ++index;
        }
        this.maximumTurns = Runtime.Registry.GetValue(string.Format("{0}/{1}", OrbAIHelper.registryKey, "MaximumTurns"), this.maximumTurns);
        this.maximumOrbs = Runtime.Registry.GetValue(string.Format("{0}/{1}", OrbAIHelper.registryKey, "MaximumOrbs"), this.maximumOrbs);
    }
    #endregion

    /// <summary>
    /// Linear scan for an exact position match; gives null and false when no spawn is there.
    /// </summary>
    public bool TryGetOrbSpawnInfoAt(WorldPosition position, out OrbSpawnInfo orbSpawnInfo)
    {
        orbSpawnInfo = null;
        for (int a = 0; a < orbSpawns.Count; a++)
        {
            if (orbSpawns[a].WorldPosition == position)
            {
                orbSpawnInfo = orbSpawns[a];
                return true;
            }
        }

        return false;
    }

    #region Runtime Run

    public override void RunAIThread()
    {
        base.RunAIThread();

        // Spawns are built lazily here when the orb service had none at Load; once the list is
        // filled, this branch is skipped.
        if (this.orbSpawns.Count == 0)
        {
            if (this.orbService.OrbSpawns.Count == 0)
            {
                return;
            }
            this.InitializeOrbs();
        }

        // Thresholds and scores are fully recomputed on every run.
        for (int empireIndex = 0; empireIndex < this.EmpireOrbNeedThreshold.Length; ++empireIndex)
        {
            this.ComputeEmpireThreshold(empireIndex);
        }

        for (int spawnIndex = 0; spawnIndex < orbSpawns.Count; ++spawnIndex)
        {
            for (int empireIndex = 0; empireIndex < this.orbSpawns[spawnIndex].EmpireNeedModifier.Length; ++empireIndex)
            {
                this.ComputeOrbsModifier(empireIndex, this.orbSpawns[spawnIndex]);
            }
        }
    }
    #endregion
    /// <summary>
    /// Example: a stock of 100 against 499 wanted orbs with base value 1 gives 100 / 500 = 0.2, so
    /// switching is allowed.
    /// </summary>
    public bool MaySwitchUnit(int empireIndex)
    {
        if (this.EmpireOrbNeedThreshold[empireIndex] < 0.3f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Defaults to 1 when the empire's personality sets no value.
    /// </summary>
    public float GetOrbDistanceExponent(Empire empire)
    {
        return this.personalityAIHelper.GetRegistryValue<float>(empire, string.Format("{0}/{1}", OrbAIHelper.registryKey, "OrbCollectionDistanceExponent"), 1f);
    }

    #region Private Run
    /// <summary>
    /// Score = (1 + quantity^exponent) / (1 + homeFactor when the region's city is the empire's) /
    /// (1 + foreignFactor when the city belongs to another empire). With 9 orbs, exponent 0.5 and
    /// home factor 1 in the empire's own region, the score is (1 + 3) / 2 / 1 = 2. A region without
    /// a city leaves both divisors at 1.
    /// </summary>
    private void ComputeOrbsModifier(int empireIndex, OrbSpawnInfo orbSpawnInfo)
    {
        orbSpawnInfo.EmpireNeedModifier[empireIndex].Reset();
        // An empty spawn gets a flat -1; with the default coefficients, any stocked spawn scores
        // above 0.
        if (orbSpawnInfo.CurrentOrbCount == 0)
        {
            orbSpawnInfo.EmpireNeedModifier[empireIndex].LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Constant, -1f, "Constant. No orb on the location");
            return;
        }

        orbSpawnInfo.EmpireNeedModifier[empireIndex].Reset();

        float sqrtSupport = this.personalityAIHelper.GetRegistryValue<float>(this.Game.Empires[empireIndex], string.Format("{0}/{1}", OrbAIHelper.registryKey, "OrbCollectionQuantityExponent"), 1f);
        float quantity = orbSpawnInfo.CurrentOrbCount;
        HeuristicValue quantityFactor = new HeuristicValue(0f);
        quantityFactor.Add(quantity, "Orb quantity at spawn");
        quantityFactor.Power(sqrtSupport, "Constant from xml[{0}]", "OrbCollectionQuantityExponent");
        HeuristicValue quantityFactorValue = new HeuristicValue(0f);
        quantityFactorValue.Add(1f, "constant");
        quantityFactorValue.Add(quantityFactor, "orb quantity ^ factor from xml");

        float homeTerritoryCoeff = this.personalityAIHelper.GetRegistryValue<float>(this.Game.Empires[empireIndex], string.Format("{0}/{1}", OrbAIHelper.registryKey, "OrbCollectionHomeTerritoryFactor"), 1f);
        float isHomeTerritory = 0f;
        // One region lookup serves both territory checks; the two flags cannot both be 1.
        Region region = this.worldPositionningService.GetRegion(orbSpawnInfo.WorldPosition);
        if ((region != null) && (region.City != null) && (region.City.Empire.Index == empireIndex))
        {
            isHomeTerritory = 1f;
        }

        HeuristicValue homeTerritoryFactor = new HeuristicValue(0f);
        homeTerritoryFactor.Add(homeTerritoryCoeff, "Constant from xml [{0}]", "OrbCollectionHomeTerritoryFactor");
        homeTerritoryFactor.Multiply(isHomeTerritory, "Is home territory?");
        HeuristicValue homeTerritoryFactorValue = new HeuristicValue(0f);
        homeTerritoryFactorValue.Add(1f, "constant");
        homeTerritoryFactorValue.Add(homeTerritoryFactor, "is home territoryFactor");

        float foreignTerritoryCoeff = this.personalityAIHelper.GetRegistryValue<float>(this.Game.Empires[empireIndex], string.Format("{0}/{1}", OrbAIHelper.registryKey, "OrbCollectionForeignTerritoryFactor"), 1f);
        float isForeignTerritory = 0f;
        if ((region != null) && (region.City != null) && (region.City.Empire.Index != empireIndex))
        {
            isForeignTerritory = 1f;
        }

        HeuristicValue foreignTerritoryFactor = new HeuristicValue(0f);
        foreignTerritoryFactor.Add(foreignTerritoryCoeff, "Constant from xml [{0}]", "OrbCollectionForeignTerritoryFactor");
        foreignTerritoryFactor.Multiply(isForeignTerritory, "Is foreign territory?");
        HeuristicValue foreignTerritoryFactorValue = new HeuristicValue(0f);
        foreignTerritoryFactorValue.Add(1f, "constant");
        foreignTerritoryFactorValue.Add(foreignTerritoryFactor, "is foreign territory factor");


        orbSpawnInfo.EmpireNeedModifier[empireIndex].BeginScope("Compute orb score");
        orbSpawnInfo.EmpireNeedModifier[empireIndex].Add(quantityFactorValue, "Quantity factor");
        orbSpawnInfo.EmpireNeedModifier[empireIndex].Divide(homeTerritoryFactorValue, "Home territory factor");
        orbSpawnInfo.EmpireNeedModifier[empireIndex].Divide(foreignTerritoryFactorValue, "Foreign territory factor");
        orbSpawnInfo.EmpireNeedModifier[empireIndex].EndScope("Compute orb score");
    }

    private void ComputeEmpireThreshold(int empireIndex)
    {
        // Example: turn 60 of 300 gives 0.2. The value is not clamped, so it passes 1 after the
        // last counted turn.
        float currentProgression = this.Game.Turn / this.maximumTurns;
        float wantedOrb = this.wantedCurveByTurn[empireIndex].Evaluate(currentProgression) * this.maximumOrbs;
        float currentStock = this.Game.Empires[empireIndex].GetPropertyValue(SimulationProperties.OrbAccumulator);
        // The +1 keeps the division finite when the curve yields 0 wanted orbs.
        float knownCoeff = currentStock / (wantedOrb + 1f);
        float baseValue = this.personalityAIHelper.GetRegistryValue<float>(this.Game.Empires[empireIndex], string.Format("{0}/{1}", OrbAIHelper.registryKey, "BaseOpportunisticOrbCollectionUtilityThreshold"), 1f);
        // Example: a curve value of 0.25 with 4000 maximum orbs wants 1000 orbs. A stock of 300
        // gives 300 / 1001 ≈ 0.2997, and with base value 1, MaySwitchUnit returns true.
        this.EmpireOrbNeedThreshold[empireIndex] = knownCoeff * baseValue;
    }

    private void RegisterOrbSpawn(WorldPosition worldPosition)
    {
        this.orbSpawns.Add(new OrbSpawnInfo(worldPosition, this.orbService));
    }

    /// <summary>
    /// Counts major empires, reallocates the thresholds and appends one spawn per orb service
    /// position, each with a zeroed score per major empire. It does not clear orbSpawns first; it
    /// is called from Load and from the empty-list branch of RunAIThread.
    /// </summary>
    private int InitializeOrbs()
    {
        int majorEmpireCount = 0;
        for (int a = 0; a < this.Game.Empires.Length; ++a)
        {
            if (this.Game.Empires[a] is MajorEmpire)
            {
                majorEmpireCount++;
            }
        }

        this.EmpireOrbNeedThreshold = new float[majorEmpireCount];
        for (int a = 0; a < this.orbService.OrbSpawns.Count; ++a)
        {
            OrbSpawnInfo newOrbPose = new OrbSpawnInfo(this.orbService.OrbSpawns[a], this.orbService);
            newOrbPose.EmpireNeedModifier = new HeuristicValue[majorEmpireCount];
            for (int b = 0; b < majorEmpireCount; ++b)
            {
                newOrbPose.EmpireNeedModifier[b] = new HeuristicValue(0f);
            }

            this.orbSpawns.Add(newOrbPose);
        }

        // Example: column 2 row 5 sorts before column 3 row 0; equal columns fall back to row
        // order.
        this.orbSpawns.Sort(
                delegate(OrbSpawnInfo left, OrbSpawnInfo right)
                {
                    int result;
                    result = left.WorldPosition.Column.CompareTo(right.WorldPosition.Column);
                    if (result == 0)
                    {
                        result = left.WorldPosition.Row.CompareTo(right.WorldPosition.Row);
                    }

                    return result;
                });

        return majorEmpireCount;
    }
    #endregion
}

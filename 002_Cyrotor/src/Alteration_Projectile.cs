/*
 * Spawns projectile objects for a battle pawn or unit when a LaunchProjectile event arrives, moves
 * them along a Bezier path, and reports their hits through the alteration event system.
 * HandleEvent resets and refills the source, target and data fields, optionally picks random
 * living pawns, then calls LaunchProjectile. LaunchProjectile reads those fields, builds the path,
 * instantiates the asset and subscribes to its ProjectileHit. Each launch overwrites the fields,
 * so every projectile's data and target are also stored in launchInfos, and the hit handler
 * reports the values from that projectile's own launch. runningProjectiles holds the projectiles
 * not yet hit so that OnDestroy can unsubscribe them and force their destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;

public class Alteration_Projectile : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_Projectile");

    private WorldBattleUnit sourceBattleUnit;

    private WorldBattleUnit targetBattleUnit;

    private BattleActionData_Projectile projectileData;

    private WorldBattlePawn targetBattlePawn;

    private WorldBattlePawn sourceBattlePawn;

    /// <summary>
    /// Projectiles launched and not yet hit; the list is created in OnAlterationAdded and entries
    /// are removed in the hit handler.
    /// </summary>
    private List<WorldBattleProjectile> runningProjectiles;

    /// <summary>
    /// Data and target captured for each projectile when it is launched.
    /// </summary>
    private Dictionary<WorldBattleProjectile, ProjectileLaunchInfo> launchInfos = new Dictionary<WorldBattleProjectile, ProjectileLaunchInfo>();

    private class ProjectileLaunchInfo
    {
        public BattleActionData_Projectile ProjectileData;
        public WorldBattlePawn TargetBattlePawn;
        public WorldBattleUnit TargetBattleUnit;
    }

    /// <summary>
    /// True when the launch source was a unit. Start and end points then come from the units'
    /// PawnBarycenterDummy rather than from pawn bones.
    /// </summary>
    private bool bindedOnUnits;
    
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    public WorldBattleUnit WorldBattleUnit { get; private set; }

    public WorldBattlePawn WorldBattlePawn { get; private set; }
    
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        // On a pawn, the owning unit is taken from the parent object; otherwise the unit is
        // expected on this object itself.
        this.WorldBattlePawn = base.gameObject.GetComponent<WorldBattlePawn>();
        if (this.WorldBattlePawn != null)
        {
            this.WorldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
        }
        else
        {
            this.WorldBattleUnit = base.gameObject.GetComponent<WorldBattleUnit>();
        }
        Diagnostics.Assert(this.WorldBattleUnit != null);
        this.runningProjectiles = new List<WorldBattleProjectile>();
    }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.LaunchProjectile)
        {
            // The previous launch's source and target are cleared. projectileData is not reset, so
            // it keeps its last value when parameters[2] holds no projectile data.
            this.sourceBattleUnit = null;
            this.targetBattleUnit = null;
            this.sourceBattlePawn = null;
            this.targetBattlePawn = null;
            // Expected parameters: [0] the source pawn or unit, [1] the target unit, [2] the
            // projectile data. With fewer than three, no projectile is launched.
            if (parameters.Length >= 3)
            {
                if (parameters[0] is WorldBattlePawn)
                {
                    // bindedOnUnits changes only when parameters[0] is a pawn or a unit; for
                    // anything else it keeps its value from the previous launch.
                    this.bindedOnUnits = false;
                    this.sourceBattlePawn = (parameters[0] as WorldBattlePawn);
                }
                else if (parameters[0] is WorldBattleUnit)
                {
                    this.sourceBattleUnit = (parameters[0] as WorldBattleUnit);
                    this.bindedOnUnits = true;
                }
                if (parameters[1] is WorldBattleUnit)
                {
                    this.targetBattleUnit = (parameters[1] as WorldBattleUnit);
                }
                if (parameters[2] is BattleActionData_Projectile)
                {
                    this.projectileData = (parameters[2] as BattleActionData_Projectile);
                }
                Diagnostics.Assert(this.targetBattleUnit != null);
                Diagnostics.Assert(this.projectileData != null);
                // A pawn source leaves sourceBattleUnit null, so ComputeSourceAndTargetPawns only
                // picks a random living target pawn here.
                if (!this.bindedOnUnits)
                {
                    this.ComputeSourceAndTargetPawns();
                }
                this.LaunchProjectile();
            }
        }
        return Alteration.Response.Pass;
    }

    protected override void OnDestroy()
    {
        for (int i = 0; i < this.runningProjectiles.Count; i++)
        {
            this.runningProjectiles[i].ProjectileHit -= new EventHandler(this.WorldBattleProjectile_ProjectileHit);
            this.runningProjectiles[i].ForceDestruction();
        }
        this.runningProjectiles.Clear();
        base.OnDestroy();
    }

    private void LaunchProjectile()
    {
        WorldBattleUnit sourceUnit = this.sourceBattleUnit;
        WorldBattleUnit targetUnit = this.targetBattleUnit;
        WorldBattlePawn sourcePawn = this.sourceBattlePawn;
        WorldBattlePawn targetPawn = this.targetBattlePawn;
        BattleActionData_Projectile launchData = this.projectileData;
        // Without data or a target unit, the launch ends silently and nothing is spawned.
        if (launchData == null || targetUnit == null)
        {
            return;
        }

        Transform startingTransform;
        if (!this.bindedOnUnits && sourcePawn != null)
        {
            // The origin bone is looked up by name under the source pawn; if it is not found, the
            // pawn's root transform is used.
            startingTransform = sourcePawn.transform.Search(launchData.OriginBoneName);
            if (startingTransform == null)
            {
                startingTransform = sourcePawn.transform;
            }
        }
        else
        {
            // Unit-bound launches, and pawn launches where no source pawn was found, start from
            // the source unit's barycenter dummy.
            startingTransform = sourceUnit.PawnBarycenterDummy.transform;
        }
        // The offset is rotated into the origin's frame. For example, an offset of (0, 1, 0) under
        // identity rotation starts the shot one unit above the bone.
        Vector3 startPosition = startingTransform.position + startingTransform.rotation * launchData.LocalOriginOffset;

        Transform targetTransform = targetUnit.PawnBarycenterDummy.transform;
        if (!this.bindedOnUnits && targetPawn != null)
        {
            targetTransform = targetPawn.transform.Search(launchData.TargetBoneName);
            if (targetTransform == null)
            {
                targetTransform = targetPawn.transform;
            }
        }
        Vector3 targetPosition = targetTransform.position + targetTransform.rotation * launchData.LocalTargetOffset;
        // A random jitter within a radius of 0.2 spreads repeated shots around the aim point.
        targetPosition += UnityEngine.Random.insideUnitSphere * 0.2f;
        BezierPathDetailed bezierPathDetailed = this.BuildProjectileMotionSpline(startPosition, targetPosition, launchData);
        UnityEngine.Object original = Resources.Load(launchData.AssetPath);
        if (original != null)
        {
            GameObject projectileObject = UnityEngine.Object.Instantiate(original) as GameObject;
            if (projectileObject != null)
            {
                projectileObject.transform.position = startPosition;
                // The projectile first faces along the path's first arc when one exists, otherwise
                // along the origin transform.
                Quaternion rotation = startingTransform.rotation;
                if (bezierPathDetailed != null)
                {
                    BezierPathDetailed.ArcData arcByIndex = bezierPathDetailed.GetArcByIndex(0);
                    if (arcByIndex != null)
                    {
                        rotation = arcByIndex.Rotation;
                    }
                }
                projectileObject.transform.rotation = rotation;
                WorldBattleProjectile worldBattleProjectile = projectileObject.GetComponent<WorldBattleProjectile>();
                if (worldBattleProjectile == null)
                {
                    // Prefabs without a WorldBattleProjectile receive one, so every spawned object
                    // can report a hit.
                    worldBattleProjectile = projectileObject.AddComponent<WorldBattleProjectile>();
                }
                if (worldBattleProjectile != null)
                {
                    // Speed is scaled by the pawn's AnimatorSpeedScale or else the unit's
                    // SpeedScaleFactor; for example, speed 10 with scale 1.5 gives 15. The scale
                    // is also passed to Init on its own.
                    float animatorScale = 1f;
                    if (this.WorldBattlePawn != null)
                    {
                        animatorScale = this.WorldBattlePawn.AnimatorSpeedScale;
                    }
                    else if (this.WorldBattleUnit != null)
                    {
                        animatorScale = this.WorldBattleUnit.SpeedScaleFactor;
                    }
                    worldBattleProjectile.Init(bezierPathDetailed, launchData.Speed * animatorScale, this.projectileData.ProgressionRatioBeforeFadeOut, animatorScale);
                    worldBattleProjectile.ProjectileHit += new EventHandler(this.WorldBattleProjectile_ProjectileHit);
                    if (this.WorldBattlePawn != null)
                    {
                        this.WorldBattlePawn.LaunchProjectile();
                    }
                    this.runningProjectiles.Add(worldBattleProjectile);
                    // The indexer stores this launch's values against the projectile, so the hit
                    // handler does not depend on fields that later launches overwrite.
                    this.launchInfos[worldBattleProjectile] = new ProjectileLaunchInfo
                    {
                        ProjectileData = launchData,
                        TargetBattlePawn = targetPawn,
                        TargetBattleUnit = targetUnit
                    };
                }
            }
        }
    }

    private void ComputeSourceAndTargetPawns()
    {
        if (this.sourceBattlePawn == null && this.sourceBattleUnit != null)
        {
            // Only living pawns are candidates, and one is picked uniformly at random. If none is
            // alive the pawn stays null, and LaunchProjectile falls back to the unit's barycenter
            // dummy.
            List<WorldBattlePawn> livingSourcePawns = new List<WorldBattlePawn>(this.sourceBattleUnit.WorldPawns.Length);
            for (int i = 0; i < this.sourceBattleUnit.WorldPawns.Length; i++)
            {
                if (this.sourceBattleUnit.WorldPawns[i].IsAlive)
                {
                    livingSourcePawns.Add(this.sourceBattleUnit.WorldPawns[i]);
                }
            }
            if (livingSourcePawns.Count > 0)
            {
                int sourcePawnIndex = UnityEngine.Random.Range(0, livingSourcePawns.Count);
                this.sourceBattlePawn = livingSourcePawns[sourcePawnIndex];
            }
        }
        List<WorldBattlePawn> livingTargetPawns = new List<WorldBattlePawn>(this.targetBattleUnit.WorldPawns.Length);
        for (int j = 0; j < this.targetBattleUnit.WorldPawns.Length; j++)
        {
            if (this.targetBattleUnit.WorldPawns[j].IsAlive)
            {
                livingTargetPawns.Add(this.targetBattleUnit.WorldPawns[j]);
            }
        }
        if (livingTargetPawns.Count > 0)
        {
            int targetPawnIndex = UnityEngine.Random.Range(0, livingTargetPawns.Count);
            this.targetBattlePawn = livingTargetPawns[targetPawnIndex];
        }
    }

    private BezierPathDetailed BuildProjectileMotionSpline(Vector3 startingPosition, Vector3 targetPosition, BattleActionData_Projectile projectileData)
    {
        Vector3[] controlPoints = null;
        float angle = projectileData.Angle;
        // A linear trajectory uses two control points. Any other trajectory uses three, the middle
        // one raised to form an arc.
        if (projectileData.Trajectory == BattleActionData_Projectile.TrajectoryType.linear)
        {
            controlPoints = new Vector3[]
            {
                startingPosition,
                targetPosition
            };
        }
        else
        {
            controlPoints = new Vector3[3];
            Vector3 startToTarget = targetPosition - startingPosition;
            float distance = startToTarget.magnitude;
            float angleInRadians = angle * Mathf.Deg2Rad;
            // The arc height is tan(angle) × half the distance. For example, 45° over a distance
            // of 10 gives tan = 1 and a height of 5, so the middle point sits 5 units straight up
            // from the midpoint. The rise is always along world up.
            float arcHeight = Mathf.Tan(angleInRadians) * distance * 0.5f;
            Vector3 arcControlPoint = startingPosition + Vector3.up * arcHeight + startToTarget * 0.5f;
            controlPoints[0] = startingPosition;
            controlPoints[1] = arcControlPoint;
            controlPoints[2] = targetPosition;
        }
        Diagnostics.Assert(controlPoints != null);
        BezierPathDetailed bezierPathDetailed = new BezierPathDetailed(controlPoints, 0.05f, 0f, projectileData.SpeedReductionFactorMax, projectileData.AccelerationDistance, projectileData.BrakingDistance);
        bezierPathDetailed.BuildCurve();
        // The assertion fails when start and target coincide, since the curve length is then zero.
        Diagnostics.Assert(bezierPathDetailed.CurveLength > 0.0001f);
        return bezierPathDetailed;
    }

    private void WorldBattleProjectile_ProjectileHit(object sender, EventArgs e)
    {
        WorldBattleProjectile worldBattleProjectile = sender as WorldBattleProjectile;
        if (worldBattleProjectile == null)
        {
            return;
        }
        // The current fields serve only as a fallback for a projectile without a launchInfos
        // entry; otherwise that projectile's own launch values are used and its entry is removed.
        BattleActionData_Projectile projectileData = this.projectileData;
        WorldBattlePawn targetBattlePawn = this.targetBattlePawn;
        WorldBattleUnit targetBattleUnit = this.targetBattleUnit;
        ProjectileLaunchInfo launchInfo;
        if (this.launchInfos.TryGetValue(worldBattleProjectile, out launchInfo))
        {
            projectileData = launchInfo.ProjectileData;
            targetBattlePawn = launchInfo.TargetBattlePawn;
            targetBattleUnit = launchInfo.TargetBattleUnit;
            this.launchInfos.Remove(worldBattleProjectile);
        }
        // The ProjectileHit event goes to the launching pawn's controller, after OnProjectileHit,
        // or else to the unit's controller, with the projectile data as its only parameter.
        if (this.WorldBattlePawn != null)
        {
            this.WorldBattlePawn.OnProjectileHit(worldBattleProjectile);
            this.WorldBattlePawn.AlterationController.NotifyEvent(Alteration.Events.ProjectileHit, new object[]
            {
                projectileData
            });
        }
        else
        {
            this.WorldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.ProjectileHit, new object[]
            {
                projectileData
            });
        }

        // The impact effect is requested at the projectile's current position, on the target pawn
        // if there is one and on the target unit otherwise.
        if (!string.IsNullOrEmpty(projectileData.ImpactFxName))
        {
            if (targetBattlePawn != null)
            {
                targetBattlePawn.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFxAbsolutePos, new object[]
                {
                    projectileData.ImpactFxName,
                    worldBattleProjectile.transform.position
                });
            }
            else
            {
                targetBattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFxAbsolutePos, new object[]
                {
                    projectileData.ImpactFxName,
                    worldBattleProjectile.transform.position
                });
            }
        }
        // The projectile is dropped from tracking and unsubscribed, but not destroyed here, unlike
        // in OnDestroy.
        this.runningProjectiles.Remove(worldBattleProjectile);
        worldBattleProjectile.ProjectileHit -= new EventHandler(this.WorldBattleProjectile_ProjectileHit);
    }
}

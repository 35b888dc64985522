/*
 * Models a terraforming device that an empire owns at a world position. The device gains charges
 * each turn, loses them while an army dismantles it, and becomes ready to terraform once its
 * charges reach the activation threshold. Charges, charge rate, threshold, defense and range live
 * as simulation properties, and each setter writes the property and then refreshes the object.
 * OnBeginTurn applies the per-turn change, guarded by the last turn charged or dismantled.
 * ChargesNextTurn, TurnsToActivate and TurnsToDeactivate predict the outcome without changing any
 * state. The main constructor reads the game's services, so a game must already exist when a
 * device is built.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TerraformDevice : SimulationObjectWrapper, ILineOfSightEntity, IGameEntity, IGameEntityWithLineOfSight, IGameEntityWithWorldPosition, IWorldPositionable, IWorldEntityMappingOverride
{
    public delegate void DismantleStatusChangedSignature(bool isDismantling);

    /// <summary>
    /// Cached owner, which the Empire getter resolves lazily from EmpireIndex.
    /// </summary>
    protected Empire empire = null;

    protected IGameService gameService = null;

    protected IWorldPositionningService worldPositionningService;

    /// <summary>
    /// Backing field for DismantlingArmyGUID. Writes go through the property so that
    /// DismantleStatusChanged can fire.
    /// </summary>
    private GameEntityGUID dismantlingArmyGUID;

    public TerraformDevice(int empireIndex, GameEntityGUID guid, WorldPosition position, TerraformDeviceDefinition definition)
        : base(new StaticString(string.Concat("TerraformDevice#", guid)))
    {
        this.empire = null;
        this.GUID = guid;
        this.WorldPosition = position;
        // No handler can be subscribed yet during construction, so this assignment only stores the
        // value.
        this.DismantlingArmyGUID = GameEntityGUID.Zero;
        this.EmpireIndex = empireIndex;
        // The device starts not ready; OnBeginTurn sets the flag once charges reach the threshold.
        this.IsReadyToTerraform = false;
        this.TerraformDeviceDefinition = definition;

        this.gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(this.gameService != null);
        // Game.Services is dereferenced here, so the game service must already hold a game.
        this.worldPositionningService = this.gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(this.worldPositionningService != null);
    }

    /// <summary>
    /// Leaves the services and position unset, so members that use gameService or
    /// worldPositionningService depend on an instance built by the other constructor.
    /// </summary>
    private TerraformDevice()
    {
        this.GUID = GameEntityGUID.Zero;
    }

	public event DismantleStatusChangedSignature DismantleStatusChanged;

	public Empire Empire
    {
        get
        {
            // Each failure logs and returns null without caching anything, so a later read tries
            // the lookup again; only a success is cached.
            if (this.empire == null)
            {
                var gameService = Services.GetService<IGameService>();
                if (gameService == null)
                {
                    Diagnostics.LogError("Cannot retreive the game service.");
                    return null;
                }

                Game game = gameService.Game as Game;
                if (game == null)
                {
                    Diagnostics.LogError("GameService.Game isn't a Game instance.");
                    return null;
                }

                // An index outside the empire list throws inside the indexer, and the catch turns
                // any exception into a logged null.
                try
                {
                    this.empire = game.Empires[this.EmpireIndex];
                }
                catch
                {
                    Diagnostics.LogError("EmpireIndex is invalid.");
                    return null;
                }
            }

            return this.empire;
        }
    }
    public GameEntityGUID GUID { get; private set; }

    bool ILineOfSightEntity.IgnoreFog
    {
        get
        {
            return false;
        }
    }

    int ILineOfSightEntity.EmpireInfiltrationBits
    {
        get
        {
            return 0;
        }
    }

    public bool LineOfSightActive { get; set; }

    public LineOfSightData LineOfSightData { get; set; }

    public bool LineOfSightDirty { get; set; }

    public int LineOfSightVisionHeight { get; set; }

    public int LineOfSightDetectionRange { get; set; }

    public int LineOfSightVisionRange { get; set; }

    public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
    {
        get
        {
            return VisibilityController.VisibilityAccessibility.Public;
        }
    }

    public WorldPosition WorldPosition { get; private set; }

    public bool TryResolve(out string mappingName)
    {
        mappingName = "TerraformDevice";
        return true;
    }

    public bool TryResolve(out Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
    {
        context = null;
        return true;
    }

    public int Activations { get; set; }

    public float Charges
    {
        get { return this.GetPropertyValue(SimulationProperties.DeviceCharges); }
        set
        {
            this.SimulationObject.GetProperty(SimulationProperties.DeviceCharges).Value = value;
            this.Refresh(false);
        }
    }

    public float ChargesWhenDismantleStarted { get; set; }

    /// <summary>
    /// Predicts next turn's charge without changing state. With charges 10, a rate of 3 and no
    /// dismantling army, it returns 13. With an army of dismantle power 15, it returns max(0, -5) =
    /// 0. Unlike OnBeginTurn, it does not check whether this turn has already been charged.
    /// </summary>
    public float ChargesNextTurn
    {
        get
        {
            float charges = this.Charges;

            // decreases charges while it's dismantled
            Army dismantlingArmy = this.DismantlingArmy;
            if (dismantlingArmy != null)
            {
                // An army no longer in the repository counts as not dismantling, as in OnBeginTurn.
                charges -= dismantlingArmy.GetPropertyValue(SimulationProperties.DeviceDismantlePower);
            }
            else
            {
                charges += this.ChargesPerTurn;
            }

            // The clamp applies only to this prediction. OnBeginTurn applies no clamp of its own
            // when it subtracts dismantle power.
            return Math.Max(0.0f, charges);
        }
    }

    public float ChargesPerTurn
    {
        get { return this.GetPropertyValue(SimulationProperties.DeviceChargesPerTurn); }
        set
        {
            this.SimulationObject.GetProperty(SimulationProperties.DeviceChargesPerTurn).Value = value;
            this.Refresh(false);
        }
    }

    public float ChargesToActivate
    {
        get { return this.GetPropertyValue(SimulationProperties.DeviceChargesToActivate); }
        set
        {
            this.SimulationObject.GetProperty(SimulationProperties.DeviceChargesToActivate).Value = value;
            this.Refresh(false);
        }
    }
    public float DismantleDefense
    {
        get { return this.GetPropertyValue(SimulationProperties.DeviceDismantleDefense); }
        set
        {
            this.SimulationObject.GetProperty(SimulationProperties.DeviceDismantleDefense).Value = value;
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Resolves the GUID through the entity repository on every read, so callers that read it
    /// several times look the army up several times. An invalid GUID skips the lookup and gives
    /// null.
    /// </summary>
    public Army DismantlingArmy
    {
        get
        {
            Army dismantlingArmy = null;
            if (this.DismantlingArmyGUID.IsValid)
            {
                this.gameService.Game.Services.GetService<IGameEntityRepositoryService>().TryGetValue(this.DismantlingArmyGUID, out dismantlingArmy);
            }
            return dismantlingArmy;
        }
    }

    public GameEntityGUID DismantlingArmyGUID
    {
        get { return this.dismantlingArmyGUID; }
        set
        {
            // The event fires only on a real change. It passes true when the new GUID is valid and
            // false when it is not.
            if (this.dismantlingArmyGUID != value)
            {
                this.dismantlingArmyGUID = value;
                if (this.DismantleStatusChanged != null)
                {
                    this.DismantleStatusChanged(value.IsValid);
                }
            }
        }
    }

    public int EmpireIndex { get; private set; }

    public WorldPosition[] GetTilesInRange()
    {
        // Returns the tiles in a circle around the device whose radius is Range, which is already
        // rounded up from the property.
        WorldCircle worldCircle = new WorldCircle(this.WorldPosition, this.Range);
        return worldCircle.GetWorldPositions(worldPositionningService.World.WorldParameters);
    }

    public bool IsReadyToTerraform
    {
        get;
        private set;
    }

    public int LastTurnCharged { get; set; }

    public int LastTurnDismantled { get; set; }

    public int LastTurnWhenDismantleBegun { get; set; }

    public void OnBeginTurn()
    {
		Game game = this.gameService.Game as Game;
        Diagnostics.Assert(game != null);

        // No dismantling army ; charge it
        if (this.DismantlingArmy == null)
        {
            // Charges at most once per game turn. A second call in the same turn finds
            // LastTurnCharged equal to game.Turn and skips the change.
            if (LastTurnCharged < game.Turn)
            {
                this.Charges += this.ChargesPerTurn;
                this.LastTurnCharged = game.Turn;
            }
        }
        // Yes dimantling army : dismantle it
        else
        {
            // The dismantle counter is separate from the charge counter. A turn that has already
            // been charged can still be dismantled by a later call after an army arrives.
            if (LastTurnDismantled < game.Turn)
            {
                // DismantlingArmy is resolved again here. Any result below zero is stored as is,
                // because this method does not clamp it.
                this.Charges -= this.DismantlingArmy.GetPropertyValue(SimulationProperties.DeviceDismantlePower);
                this.LastTurnDismantled = game.Turn;
            }
        }
        // This check can only raise the flag. If charges later fall below the threshold, the flag
        // is not cleared here.
        if (this.Charges >= this.ChargesToActivate)
        {
            // now ready to terraform !
            this.IsReadyToTerraform = true;
        }
    }

    public void OnActivation()
    {
        this.Activations++;
    }

    public int Range
    {
        // Rounds the property up to a whole number of tiles; for example, 2.3 gives 3.
        get { return (int)Math.Ceiling(this.GetPropertyValue(SimulationProperties.DeviceRange)); }
        set
        {
            this.SimulationObject.GetProperty(SimulationProperties.DeviceRange).Value = value;
            this.Refresh(false);
        }
    }

    // Returns the number of turns required for activation. 
    // Returns -1 if it will never be ready
    public int TurnsToActivate()
    {
        // Assumes charging every turn and ignores any dismantling army. Example: a threshold of
        // 10, charges of 4 and a rate of 4 give ceil(6/4) = 2 turns. Charges already at or above
        // the threshold give 0.
        float chargesPerTurn = this.ChargesPerTurn;
        if (chargesPerTurn <= 0)
        {
            return -1;
        }

        float d = this.ChargesToActivate - this.Charges;
        return (int)Math.Max(0.0, Math.Ceiling(d / chargesPerTurn));
    }

    // Returns the number of turns required for dismantling, considering the defenses of this device
    // Returns -1 if it will never be dismantled
    public int TurnsToDeactivate()
    {
        // Defense is added to the current charges, so it lengthens dismantling beyond simply
        // draining them. Example: charges 6, defense 4 and a dismantle power of 3 give ceil(10/3)
        // = 4 turns.
        if (this.DismantlingArmy == null || this.DismantlingArmy.GetPropertyValue(SimulationProperties.DeviceDismantlePower) <= 0)
        {
            return -1;
        }

        float defense = this.DismantleDefense;
        return (int)Math.Max(0.0, Math.Ceiling((this.Charges + defense) / this.DismantlingArmy.GetPropertyValue(SimulationProperties.DeviceDismantlePower)));
    }

    public TerraformDeviceDefinition TerraformDeviceDefinition { get; private set; }
}

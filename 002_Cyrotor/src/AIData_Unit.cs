/*
 * Keeps per-unit AI state: a reservation lock that ties the unit to one owner, optional hero data,
 * and a per-pass judgement of whether the unit could be retrofitted to a newer design. A unit
 * counts as locked while ReservingGUID is not zero. TryLockUnit, TryUnLockUnit and ClearLock are
 * the only paths that set or reset the whole reservation, and TagAsFreeForExploration can set the
 * tag alone on an unlocked unit. RunAIThread refreshes hero data for units whose design is a
 * UnitProfile, and for other garrisoned units fills RetrofitData. ReadXml and WriteXml persist the
 * reservation fields.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Xml;
using UnityEngine;


public class AIData_Unit : AIData_GameEntity
{
    public HeroData HeroData
	{
		get;
		set;
	}

    /// <summary>
    /// Persisted as an int, so the member order of AIDataReservationExtraTag must stay stable for
    /// saved games.
    /// </summary>
    public AIData_Unit.AIDataReservationExtraTag ReservationExtraTag
	{
		get;
		set;
	}
	/// <summary>
	/// Saved under the "ReservationMilitaryStress" attribute. ReadXml and WriteXml must keep using
	/// that same name.
	/// </summary>
	public float ReservationPriority
	{
		get;
		set;
	}

	public StaticString ReservingClassType
	{
		get;
		set;
	}

	public GameEntityGUID ReservingGUID
	{
		get;
		set;
	}

    public RetrofitData RetrofitData
	{
		get;
		set;
	}

	public Unit Unit
	{
		get
		{
			return this.GameEntity as Unit;
		}
	}

	/// <summary>
	/// Starts unlocked with an empty retrofit record.
	/// </summary>
	public AIData_Unit()
	{
		this.ClearLock();
        this.RetrofitData = new RetrofitData();
	}

	/// <summary>
	/// Resets every reservation field, including the tag, so a tag set by TagAsFreeForExploration
	/// is cleared too.
	/// </summary>
	public void ClearLock()
	{
		this.ReservingGUID = GameEntityGUID.Zero;
		this.ReservingClassType = string.Empty;
        this.ReservationExtraTag = AIData_Unit.AIDataReservationExtraTag.None;
		this.ReservationPriority = 0f;
	}

	public string GetLockingStateString()
	{
		if (this.IsUnitLocked())
		{
			return string.Format("Unit locked by {0}={1} for {2} Priority {3}", new object[]
			{
				this.ReservingClassType,
				this.ReservingGUID.ToString(),
				this.ReservationExtraTag.ToString(),
				this.ReservationPriority
			});
		}
		return "Unit not locked";
	}


	/// <summary>
	/// Only the GUID decides whether the unit is locked. A tag or priority without a GUID does not
	/// count as a lock.
	/// </summary>
	public bool IsUnitLocked()
	{
		return this.ReservingGUID != GameEntityGUID.Zero;
	}

	public bool IsUnitLockedByMe(GameEntityGUID unlockingGUID)
	{
		return this.ReservingGUID == unlockingGUID;
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		this.ReservingGUID = (GameEntityGUID)reader.GetAttribute<ulong>("ReservingGUID");
		this.ReservingClassType = reader.GetAttribute<string>("ReservingClassType");
        this.ReservationExtraTag = (AIData_Unit.AIDataReservationExtraTag)reader.GetAttribute<int>("ReservationExtraTag");
		this.ReservationPriority = reader.GetAttribute<float>("ReservationMilitaryStress");
		base.ReadXml(reader);
	}

	/// <summary>
	/// Hero data is created lazily and updated on every pass, but only for UnitProfile designs.
	/// Retrofit fields are then reset and refilled only if every gate passes: the unit is in a
	/// garrison, its barcode is 0, it is not a profile, it has enough experience, and a newer
	/// design of its model exists.
	/// </summary>
	public override void RunAIThread()
	{
        if (this.Unit.UnitDesign is UnitProfile)
        {
            if (HeroData == null)
            {
                HeroData = new HeroData();
                HeroData.Initialize(Unit);
            }
            HeroData.Update(Unit);
        }

        this.RetrofitData.MayRetrofit = false;
        this.RetrofitData.RetrofitCosts = null;

        if (this.Unit.Garrison == null)
		{
			return;
		}

        if (this.Unit.UnitDesign.Barcode != 0UL)
        {
            return;
        }

        if (this.Unit.UnitDesign is UnitProfile)
        {
            return;
        }

        // retrofit
        float unitExperienceReward =this.Unit.GetPropertyValue(SimulationProperties.UnitExperienceRewardAtCreation);
        float accumulatedExperience = this.Unit.GetPropertyValue("AccumulatedExperience");

        // The unit must have gained at least its creation experience reward. For example, a reward
        // of 10 with 6 accumulated stops here.
        if (unitExperienceReward > accumulatedExperience)
        {
            return;
        }

        Empire empire  = this.Unit.Garrison.Empire;
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();


        // The candidate is the first user-defined design with the same model. It is used only if
        // its revision is newer than the unit's.
        UnitDesign mostEfficientUnitForOrder = agency.UnitDesignDatabase.UserDefinedUnitDesigns.FirstOrDefault((UnitDesign design) => design.Model == this.Unit.UnitDesign.Model);
        if (mostEfficientUnitForOrder == null)
        {
            return;
        }

        if (mostEfficientUnitForOrder.ModelRevision <= this.Unit.UnitDesign.ModelRevision)
        {
            return;
        }

        this.RetrofitData.MayRetrofit = true;
        this.RetrofitData.RetrofitCosts = agency.GetRetrofitCosts(this.Unit, mostEfficientUnitForOrder);

        // If a design has no context, its power falls back so the difference becomes 0 on that
        // side. For example, old 40 and new 55 give 15. On early returns this difference is not
        // reset and keeps its earlier value.
        float oldMilitaryPower = 0;
        if (this.Unit.UnitDesign.Context != null)
        {
            oldMilitaryPower = this.Unit.UnitDesign.Context.GetPropertyValue(SimulationProperties.MilitaryPower);
        }

        float newMilitaryPower = oldMilitaryPower;
        if (mostEfficientUnitForOrder.Context != null)
        {
            newMilitaryPower = mostEfficientUnitForOrder.Context.GetPropertyValue(SimulationProperties.MilitaryPower);
        }
        RetrofitData.MilitaryPowerDifference = newMilitaryPower - oldMilitaryPower;
    }

    /// <summary>
    /// Works only on an unlocked unit. It sets the tag alone and leaves the unit unlocked, so any
    /// owner can still lock it.
    /// </summary>
    public bool TagAsFreeForExploration()
	{
		if (this.IsUnitLocked())
		{
			Diagnostics.LogError("LOCKING: can't tag as free for exploration!, current state" + GetLockingStateString());
			return false;
		}
        ReservationExtraTag = AIData_Unit.AIDataReservationExtraTag.FreeForExploration;
		return true;
	}

    /// <summary>
    /// Fails and logs whenever a lock exists, even if the same GUID asks again. The earlier
    /// reservation is never overwritten.
    /// </summary>
    public bool TryLockUnit(GameEntityGUID reservingGUID, StaticString reservingClassType, AIData_Unit.AIDataReservationExtraTag reservationExtraTag, float reservationPriority)
	{
		if (!this.IsUnitLocked())
		{
			this.ReservingGUID = reservingGUID;
			this.ReservingClassType = reservingClassType;
            this.ReservationExtraTag = reservationExtraTag;
			this.ReservationPriority = reservationPriority;
			return true;
		}
		Diagnostics.LogError("LOCKING: Can't lock this Unit {0}\n It's locked by {1} = {2} for {3}\n Failed lock by {4} = {5} for {6}", new object[]
		{
			base.GameEntity.GUID.ToString(),
			this.ReservingClassType,
			this.ReservingGUID.ToString(),
			this.ReservationExtraTag.ToString(),
			reservingClassType,
			reservingGUID.ToString(),
			reservationExtraTag.ToString()
		});
		return false;
	}

	/// <summary>
	/// Only the GUID that holds the lock can release it. Any other GUID, or an unlocked unit, logs
	/// an error and returns false.
	/// </summary>
	public bool TryUnLockUnit(GameEntityGUID unlockingGUID)
	{
		if (!this.IsUnitLocked())
		{
			Diagnostics.LogError("LOCKING: Unit {0} is not locked", new object[]
			{
				base.GameEntity.GUID.ToString()
			});
			return false;
		}
		if (this.ReservingGUID != unlockingGUID)
		{
			Diagnostics.LogError("LOCKING: Can't unlock this Unit {0} as it's locked by {1} = {2} not by {3}", new object[]
			{
				GameEntity.GUID.ToString(),
				ReservingClassType,
				ReservingGUID.ToString(),
				unlockingGUID.ToString()
			});
			return false;
		}
		this.ClearLock();
		return true;
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("ReservingGUID", (ulong)this.ReservingGUID);
		writer.WriteAttributeString<StaticString>("ReservingClassType", this.ReservingClassType);
        writer.WriteAttributeString<int>("ReservationExtraTag", (int)this.ReservationExtraTag);
		writer.WriteAttributeString<float>("ReservationMilitaryStress", this.ReservationPriority);
		base.WriteXml(writer);
	}

    public enum AIDataReservationExtraTag
	{
		None,
		ArmyRecruitment,
		Regrouping,
		GenericCommander,
        FreeForExploration
	}
}

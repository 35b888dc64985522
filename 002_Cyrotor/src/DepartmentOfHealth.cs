using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of health: the approval status of the empire's cities and of the empire. Each
/// status is an approval band (ApprovalStatus database) of a target class ("ClassCity",
/// "ClassEmpire"); the band the approval falls in gives its descriptors to the city or the
/// empire, in place of the former band's.
/// </summary>
public class DepartmentOfHealth : Agency, IXmlSerializable
{
	public static readonly StaticString ClassCity = new StaticString("ClassCity");

	public static readonly StaticString ClassEmpire = new StaticString("ClassEmpire");

	private readonly Dictionary<GameEntityGUID, ApprovalStatus> cityApprovalStatuses = new Dictionary<GameEntityGUID, ApprovalStatus>();

	public DepartmentOfHealth(global::Empire empire) : base(empire)
	{
	}

	public ApprovalStatus EmpireApprovalStatus { get; private set; }

	private IDatabase<ApprovalStatus> ApprovalStatusDatabase { get; set; }

	/// <summary>
	/// The band the city's approval is in (computed at once when the city has none yet).
	/// </summary>
	public ApprovalStatus GetApprovalStatusFor(City city)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		ApprovalStatus approvalStatus;
		if (!this.cityApprovalStatuses.TryGetValue(city.GUID, out approvalStatus))
		{
			approvalStatus = this.RefreshApprovalStatus(city);
		}
		return approvalStatus;
	}

	/// <summary>
	/// Gives each city of the empire, and the empire, the status of the band its approval is in.
	/// </summary>
	public void RefreshApprovalStatus()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			for (int index = 0; index < departmentOfTheInterior.Cities.Count; index++)
			{
				this.RefreshApprovalStatus(departmentOfTheInterior.Cities[index]);
			}
		}
		ApprovalStatus empireStatus = this.FindApprovalStatus(DepartmentOfHealth.ClassEmpire, base.Empire.GetPropertyValue(SimulationProperties.NetEmpireApproval));
		this.ApplyApprovalStatus(base.Empire, this.EmpireApprovalStatus, empireStatus);
		this.EmpireApprovalStatus = empireStatus;
		base.Empire.Refresh(false);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.ApprovalStatusDatabase = Databases.GetDatabase<ApprovalStatus>(false);
		base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshApprovalStatus", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_RefreshApprovalStatus));
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.cityApprovalStatuses.Clear();
		this.EmpireApprovalStatus = null;
		this.ApprovalStatusDatabase = null;
	}

	private ApprovalStatus RefreshApprovalStatus(City city)
	{
		ApprovalStatus previous;
		this.cityApprovalStatuses.TryGetValue(city.GUID, out previous);
		ApprovalStatus current = this.FindApprovalStatus(DepartmentOfHealth.ClassCity, city.GetPropertyValue(SimulationProperties.NetCityApproval));
		this.ApplyApprovalStatus(city, previous, current);
		if (current != null)
		{
			this.cityApprovalStatuses[city.GUID] = current;
		}
		else
		{
			this.cityApprovalStatuses.Remove(city.GUID);
		}
		return current;
	}

	private ApprovalStatus FindApprovalStatus(StaticString targetClass, float approval)
	{
		if (this.ApprovalStatusDatabase == null)
		{
			return null;
		}
		foreach (ApprovalStatus approvalStatus in this.ApprovalStatusDatabase)
		{
			if (approvalStatus.TargetClass == targetClass && approval >= approvalStatus.MinimalApproval && approval <= approvalStatus.MaximalApproval)
			{
				return approvalStatus;
			}
		}
		return null;
	}

	private void ApplyApprovalStatus(SimulationObjectWrapper target, ApprovalStatus previous, ApprovalStatus current)
	{
		if (previous == current)
		{
			return;
		}
		if (previous != null && previous.SimulationDescriptors != null)
		{
			for (int index = 0; index < previous.SimulationDescriptors.Length; index++)
			{
				target.RemoveDescriptor(previous.SimulationDescriptors[index]);
			}
		}
		if (current != null && current.SimulationDescriptors != null)
		{
			for (int index = 0; index < current.SimulationDescriptors.Length; index++)
			{
				target.AddDescriptor(current.SimulationDescriptors[index], false);
			}
		}
		target.Refresh(false);
	}

	private IEnumerator GameClientState_Turn_End_RefreshApprovalStatus(string context, string name)
	{
		this.RefreshApprovalStatus();
		yield break;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of the empire's plans and boosters: the empire plans chosen for each era, the
/// boosters active on the empire, its cities and heroes, and the bids for the winter immunity.
/// </summary>
public class DepartmentOfPlanificationAndDevelopment : Agency, IXmlSerializable
{
	public DepartmentOfPlanificationAndDevelopment(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// The simulation object that holds the descriptors of every empire plan, read by the panels
	/// that tell what a plan gives.
	/// </summary>
	public static SimulationObjectWrapper EmpirePlanSimulationWrapper { get; private set; }

	/// <summary>
	/// What the department builds: the boosters.
	/// </summary>
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of espionage: the empire's heroes sent as spies into foreign cities, how far
/// each has infiltrated, the infiltration actions they take there, and the anti-spy checks the
/// cities run against them.
/// </summary>
public class DepartmentOfIntelligence : Agency, IXmlSerializable
{
	public DepartmentOfIntelligence(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// What an anti-spy check did to the spy: None when no check was made, Nothing when the spy
	/// went unnoticed, Wounded or Injured when it was hurt, Captured when it was taken, Success
	/// when the infiltration action succeeded.
	/// </summary>
	public enum AntiSpyResult
	{
		None,
		Nothing,
		Wounded,
		Injured,
		Captured,
		Success
	}
}

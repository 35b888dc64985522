using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of the empire's heroes and of its vault: the heroes it has (assigned to a
/// garrison, locked after an injury, or captured), their skills, and the items kept in the vault
/// (boosters...).
/// </summary>
public partial class DepartmentOfEducation : Agency, IXmlSerializable
{
	public DepartmentOfEducation(global::Empire empire) : base(empire)
	{
	}
}

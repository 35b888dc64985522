using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of diplomacy: the empire's diplomatic relations with the other empires and the
/// diplomatic terms it may propose to them.
/// </summary>
public class DepartmentOfForeignAffairs : Agency, IXmlSerializable
{
	public DepartmentOfForeignAffairs(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// What the department builds: the diplomatic terms.
	/// </summary>
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
	}
}

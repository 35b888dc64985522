using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department that moves the empire's armies along their paths, turn after turn.
/// </summary>
public class DepartmentOfTransportation : Agency, IXmlSerializable
{
	public DepartmentOfTransportation(global::Empire empire) : base(empire)
	{
	}
}

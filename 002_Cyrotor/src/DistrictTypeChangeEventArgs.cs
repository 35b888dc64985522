/*
 * Event payload pairing a district with the type it is changing to; both values are fixed at
 * construction.
 */
using System;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DistrictTypeChangeEventArgs : EventArgs
{
	public District District
	{
		get;
		private set;
	}

	public DistrictType NewType
	{
		get;
		private set;
	}

	public DistrictTypeChangeEventArgs(District district, DistrictType newType)
	{
		this.District = district;
		this.NewType = newType;
	}
}

/*
 * Event data carrying the name of a unit skill and the level it changed to.
 */
using System;
using Cyrotor;
using UnityEngine;

public class UnitSkillChangeEventArgs : EventArgs
{
	public UnitSkillChangeEventArgs(StaticString unitSkillName, int level)
	{
		this.UnitSkillName = unitSkillName;
		this.Level = level;
	}

	public StaticString UnitSkillName { get; set; }

	public int Level { get; set; }
}

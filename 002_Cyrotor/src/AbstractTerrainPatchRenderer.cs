/*
 * Keeps a per-patch list of protections, each tied to a world position with a type and value. A
 * version counter goes up on every successful add or remove, so a caller can compare
 * ProtectionVersion with a stored value to detect changes. The list exists only between Initialize
 * and Unload.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;

public class AbstractTerrainPatchRenderer : PatchRenderer
{
	public	class	Protection
	{
		public	static	class	ProtectionTypes
		{
			public	static	int		Radius;
			public	static	int		Probability = 1;
		}
		
		public	WorldPosition	Position;
		public	int				ProtectionType;
		public	float			Value;
		
		public	Protection(WorldPosition position, int type, float value)
		{
			Position = position;
			ProtectionType = type;
			Value = value;
		}
	}
	
	List<Protection>	protections;
	/// <summary>
	/// Counts successful additions and removals; Unload does not reset it.
	/// </summary>
	int					versionIndex;
	
	public	AbstractTerrainPatchRenderer(ulong dependentLayerMask, bool hideObjectNotExplored)
		: base(dependentLayerMask, hideObjectNotExplored)
	{
		this.versionIndex = 0;
	}
	
	public override	void	Initialize(WorldPatch parent, WorldViewTechnique technique)
	{
		base.Initialize(parent, technique);
		this.protections = new List<Protection>();
	}
	
	public	Vector3		AbsoluteWorldPosition()
	{
		return (new Vector3(this.OffsetX, 0f, this.OffsetZ));
	}
	
	public	void	AddProtection(Protection protection)
	{
		this.protections.Add(protection);
		versionIndex += 1;
	}
	
	public	void	RemoveProtection(Protection protection)
	{		
		int		index = this.protections.IndexOf(protection);
		
		// IndexOf uses reference equality here, since Protection does not override Equals. A
		// missing entry gives -1, leaves the version unchanged and fires the assert.
		if ((index >= 0) && (index < this.protections.Count))
		{
			this.protections.RemoveAt(index);
			versionIndex += 1;
		}
		else
			Diagnostics.Assert(false);
	}
	
	public	void	FillProtection(WorldPosition position, List<Protection> protections)
	{
		foreach (Protection protection in this.protections)
		{
			// Matching entries are appended to the caller's list, which is not cleared first.
			if (protection.Position == position)
				protections.Add(protection);
		}
	}
	
	public	int		ProtectionVersion()
	{
		return (this.versionIndex);
	}
	
	public override	void	Unload()
	{	base.Unload();
		
		this.protections.Clear();
		this.protections = null;
	}
}

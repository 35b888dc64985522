/*
 * Registers itself as the decal manager service and keeps a stack of idle decal clippers.
 * GetOrCreateIDecalClipper pops the most recently released clipper or builds a new HxDecalClipper
 * over the technique's world meshes and data, and ReleaseClipper pushes one back. Load must run
 * first, since it creates the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class HxDecalManager : WorldViewTechniqueAncillary, IService, IDecalManagerService
{
	public HxDecalManager() : base()
	{}
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		if (this.WorldViewTechnique == null)
		{
			throw new System.InvalidOperationException("Invalid null technique.");
		}
		else
		{
			serviceContainer.AddService<IDecalManagerService>(this);
		}
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		this.hxDecalClippers = new List<IDecalClipper>();
	}

	public override void Unload()
	{
		base.Unload();
		if (this.hxDecalClippers != null)
		{
			// Only clippers currently released back are unloaded here; ones still handed out are
			// not.
			for (int i = 0; i < this.hxDecalClippers.Count; i++)
			{
				this.hxDecalClippers[i].Unload();
			}
			this.hxDecalClippers = null;
		}
	}

	public IDecalClipper GetOrCreateIDecalClipper()
	{
		IDecalClipper idecalClipper = null;
		// Taking from the end makes the list a stack, so removal shifts no other entry.
		if (this.hxDecalClippers.Count > 0)
		{
			idecalClipper = this.hxDecalClippers[this.hxDecalClippers.Count - 1];
			this.hxDecalClippers.RemoveAt(this.hxDecalClippers.Count - 1);
		}
		if (idecalClipper == null)
		{
			DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
			idecalClipper = new HxDecalClipper(defaultWorldViewTechnique.WorldMeshes, defaultWorldViewTechnique.WorldData);
		}
		return idecalClipper;
	}

	public void ReleaseClipper(IDecalClipper hxDecalClipper)
	{
		Cyrotor.Diagnostics.Assert(hxDecalClipper as HxDecalClipper != null);
		this.hxDecalClippers.Add(hxDecalClipper);
	}

	private List<IDecalClipper> hxDecalClippers;
}

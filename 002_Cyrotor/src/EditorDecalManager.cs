/*
 * Serves decal clippers to the world view and keeps released ones for reuse. BindServices
 * registers the object as the decal manager service, and Load creates the empty pool.
 * GetOrCreateIDecalClipper takes the most recently released clipper or builds a new one.
 * ReleaseClipper puts a clipper back, and Unload unloads only the clippers still waiting in the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Render;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class EditorDecalManager : WorldViewTechniqueAncillary, IDecalManagerService
{
    private List<IDecalClipper> decalClippers;

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        if (this.WorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid null technique.");
        }
        serviceContainer.AddService<IDecalManagerService>(this);
        yield break;
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
        // The check protects GetOrCreateIDecalClipper, which passes the technique cast to this
        // type into each new clipper.
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        if (defaultWorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid technique type.");
        }
        // Calls to GetOrCreateIDecalClipper, ReleaseClipper or Unload need this list, so Load must
        // have run first.
        this.decalClippers = new List<IDecalClipper>();
        yield break;
    }

    public override void Unload()
    {
        base.Unload();
        for (int i = 0; i < this.decalClippers.Count; i++)
        {
            this.decalClippers[i].Unload();
        }
        this.decalClippers = null;
    }

    public IDecalClipper GetOrCreateIDecalClipper()
    {
        IDecalClipper decalClipper = null;
        // Taking from the end makes reuse last-in, first-out without shifting the list.
        if (this.decalClippers.Count > 0)
        {
            decalClipper = this.decalClippers[this.decalClippers.Count - 1];
            this.decalClippers.RemoveAt(this.decalClippers.Count - 1);
        }
        if (decalClipper == null)
        {
            DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
            decalClipper = new EditorDecalClipper(defaultWorldViewTechnique);
        }
        return decalClipper;
    }

    public void ReleaseClipper(IDecalClipper hxDecalClipper)
    {
        // Only clippers of this manager's own type are expected back; the same clipper released
        // twice would sit in the pool twice.
        Diagnostics.Assert(!(hxDecalClipper as EditorDecalClipper == null));
        this.decalClippers.Add(hxDecalClipper);
    }
}

/*
 * Base behaviour tying a scene object to a game entity: Ignite stores the entity and the object's
 * transform and sets the initialized flag, Release clears them, and OnDestroy calls Release only
 * while that flag is set.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldEntity : global::Cyrotor.Unity.Framework.Behaviour
{
		private bool isInitialized;
		public WorldEntity()
		{
		}
		~WorldEntity()
		{
		}

		public IGameEntity GameEntity
	    {
	        get;
		    private set;
	    }

		public Transform Transform
		{
			get;
			private set;
		}

    	public virtual WorldOrientation WorldOrientation
	    {
	        get;
		    set;
	    }

	    public virtual WorldPosition WorldPosition
	    {
	        get;
		    set;
	    }
	    /// <summary>
	    /// The body runs only when the returned enumerator is iterated, so subclasses yield it
	    /// first.
	    /// </summary>
	    public virtual IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
		{
			this.GameEntity = gameEntity;
			this.Transform = base.transform;
			this.isInitialized = true;
			yield break;
		}
		public virtual void Release()
		{
			this.Transform = null;
			this.GameEntity = null;
			this.isInitialized = false;
		}
	    protected virtual void OnDestroy()
		{
			if (this.isInitialized)
			{
				this.Release();
			}
		}
}

/*
 * Generic base for cursor targets that sit beside a WorldEntity component of type T. Start waits
 * for the base setup, then finds that component on the same game object. The position is Invalid
 * until then and after the target is destroyed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Xml.Data;
using System.Collections;
using UnityEngine;

public abstract class EntityWorldCursorTarget<T> : AbstractEntityWorldCursorTarget, IWorldPositionable where T : WorldEntity
{
	protected EntityWorldCursorTarget()
	{
	}
	public T WorldEntity
	{
		get;
		private set;
	}

	public WorldPosition WorldPosition
	{
		get
		{
			if (this.WorldEntity == null)
			{
				return global::WorldPosition.Invalid;
			}
			return this.WorldEntity.WorldPosition;
		}
	}

	/// <summary>
	/// Waits for the base Start coroutine before looking up the component; only an error is logged
	/// if it is absent.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();
		this.WorldEntity = base.GetComponent<T>();
		if (this.WorldEntity == null)
		{
			Diagnostics.LogError("Cannot find a sibbling world entity component [{0}] in on parent game object [{1}].", new object[]
			{
				typeof(T),
				base.gameObject.name
			});
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clears the binding after base teardown, so WorldPosition falls back to Invalid.
		this.WorldEntity = null;
	}
}

/*
 * Places the map visual for a construction. Ignite binds it to its Construction game entity,
 * parents it under the world patch containing its tile, optionally turns it to an orientation,
 * moves it to that tile's 3D position, and builds its meshes, protection area and appearance
 * animation. Release plays the removal animation, clears the helper content and then hands off to
 * the base release.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gfx;
using UnityEngine;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;

public class WorldConstruction : WorldEntity
{
	/// <summary>
	/// Holds what the helper built in Ignite so Release can animate it out and clear it.
	/// </summary>
	private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

	public Construction Construction { get; private set; }

	/// <summary>
	/// Reads and writes go straight to the Construction, so this is usable only after Ignite
	/// assigns it.
	/// </summary>
	public override WorldPosition WorldPosition
	{
		get { return this.Construction.WorldPosition; }
		set { this.Construction.WorldPosition = value; }
	}

	protected IGlobalPositionningService GlobalPositionningService { get; private set; }

	public override IEnumerator Ignite(IGameEntity gameEntity, IServiceProvider serviceProvider)
	{
		// Base ignition completes before any of this entity's own setup.
		yield return base.Ignite(gameEntity, serviceProvider);

		this.Construction = gameEntity as Construction;
		if (this.Construction == null)
			throw new System.InvalidOperationException("The game entity is not a construction.");

		this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
		WorldPatch parent = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
		this.transform.parent = parent.RootedTransform;

		// Only constructible elements that supply an orientation get rotated; if the game or its
		// positioning service is unavailable, the rotation is left unchanged.
		if(this.Construction.ConstructibleElement is IDistrictImprovementWithOrientation)
		{
			var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				var worldPositioningService = gameService.Game.Services.GetService<IWorldPositionningService>();
				if (worldPositioningService != null)
				{
					Region region = worldPositioningService.GetRegion(this.WorldPosition);
					this.WorldOrientation = (this.Construction.ConstructibleElement as IDistrictImprovementWithOrientation).GetOrientation(region, this.WorldPosition, worldPositioningService.World.WorldParameters);

					this.transform.localRotation = this.WorldOrientation.ToQuaternion();
				}
			}
		}

		// World position is set after parenting, so the patch's transform does not shift the
		// tile's 3D position.
		Vector3 targetPosition = this.GlobalPositionningService.Get3DPosition(this.Construction.WorldPosition);
		this.transform.position = targetPosition;
		
		worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent ();
		string instanciateIdName = this.name;
		WorldEntityHelper.CombinesMeshOrInstanciateIFP(instanciateIdName, this, this.WorldPosition, 1, PrimitiveLayerMask.WorldConstruction, PrimitiveLayerMask.WorldConstructionFx, worldEntityHelperContent);
		WorldEntityHelper.AddCircularProtection (this, this.Construction.WorldPosition, 0.5f, worldEntityHelperContent);
		worldEntityHelperContent.LaunchAnimationGOTEffectIFN (3f, false, transform.position.y);
	}

	public override void Release()
	{
		// Removal effect passes 1 and a true flag, where Ignite passes 3 and false, and it runs
		// before Clear so the content is still present.
		worldEntityHelperContent.LaunchAnimationGOTEffectIFN (1f, true, transform.position.y);
		worldEntityHelperContent.Clear ();

		base.Release();
	}
		
	#region CastOperators

	/// <summary>
	/// Lets a WorldConstruction be used where a Construction is expected; it yields whatever Ignite
	/// assigned, or null before that.
	/// </summary>
	public static implicit operator Construction(WorldConstruction worldConstruction)
	{
		return worldConstruction.Construction;
	}

	#endregion
}

/*
 * Spawns and drives a looping status effect attached to a battle unit. OnAlterationAdded loads the
 * prefab at statusFxPrefabName, which a subclass must set before calling it, parents it under the
 * unit and caches its particle systems, tinted materials and lights, leaving it hidden at zero
 * fade. PlayFx fades in and starts the particles, and StopFx either fades out or cuts the effect
 * at once. Each frame Update advances the fade, deactivates the effect when a fade-out ends,
 * smooths its position toward the unit, and scales light intensity by the 2D empire layer and the
 * active empire's visibility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;


public class Alteration_UnitStatusFx : Alteration
{
	/// <summary>
	/// StartFading is only called with In or Out here.
	/// </summary>
	public enum FadeType
	{
		None,
		In,
		Out
	}
	
	public WorldBattleUnit WorldBattleUnit{get; set;}
	/// <summary>
	/// Full fade lengths in Game.Time units; a fade reversed midway gets a proportionally shorter
	/// duration.
	/// </summary>
	public float FadeInDuration = 0.01f;
	public float FadeOutDuration = 0.25f;
	
	/// <summary>
	/// SmoothDamp times: a shorter one while the unit moves so the effect keeps up, a longer one
	/// when idle.
	/// </summary>
	public float PositionDampingDurationMoving = 0.1f;
	public float PositionDampingDurationIdle = 0.35f;
	
	protected double fadeStartingTime;
	protected float fadeValueCurrent;
	protected float fadeDurationCurrent;
	protected float fadeEndValue;
	protected float fadeStartValue;
	protected FadeType fadeTypeCurrent;
	protected bool isFading;
	protected bool isPlaying;
	protected bool isStopping;
	
	protected string statusFxPrefabName;
	protected GameObject statusFxGameObject;
	protected Transform statusFxTransform;
	protected ParticleSystem[] statusFxParticleSystems;
	protected List<Material> statusFxMaterials;
	protected Light[] statusFxLights;
	/// <summary>
	/// Authored light intensities captured once, so fading multiplies the original value instead of
	/// compounding each frame.
	/// </summary>
	protected Dictionary<Light, float> statusFxLightsDefaultIntensity;
	
	protected IVisibilityService visibilityService;
	protected IPlayerControllerRepositoryService playerControllerRepositoryService;
	
	protected ILayerService layerService;
	protected Layer layer2DEmpire;
	
	/// <summary>
	/// Carried between SmoothDamp calls; PlayFx zeroes it when it snaps the effect into place.
	/// </summary>
	protected Vector3 positionDampingVelocity;
	
	/// <summary>
	/// True while shown or fading out, the states in which the effect must keep following the unit.
	/// </summary>
	public bool MustBeUpdated
	{
		get
		{
			return isPlaying || isStopping;
		}
	}
	
	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();
		WorldBattleUnit = GetComponent<WorldBattleUnit>();
		Diagnostics.Assert(WorldBattleUnit != null);
		IViewService viewService = Services.GetService<IViewService>();
		// Without a WorldView the layer and visibility services stay null, and Update then skips
		// those intensity factors.
		if(viewService != null && viewService.CurrentView != null)
		{
			WorldView worldView = viewService.CurrentView as WorldView;
			if(worldView != null)
			{
				layerService = worldView.CurrentWorldViewTechnique.GetService<ILayerService>();
				if(layerService != null)
				{
					layer2DEmpire = layerService.GetLayer<Layer>("View2DEmpire");
				}

				IGameService gameService = Services.GetService<IGameService>();
				Diagnostics.Assert(gameService != null);
				Diagnostics.Assert(gameService.Game != null);
	
				playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				Diagnostics.Assert(playerControllerRepositoryService != null);
				visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
				Diagnostics.Assert(visibilityService != null);
			}
		}

		UnityEngine.Object statusFxPrefab = Resources.Load (statusFxPrefabName);

		if(statusFxPrefab != null)
	    {
		    statusFxGameObject = GameObject.Instantiate(statusFxPrefab) as GameObject;	
		    statusFxTransform = statusFxGameObject.transform;
		    statusFxTransform.parent = WorldBattleUnit.transform;
		    statusFxParticleSystems = statusFxGameObject.GetComponentsInChildren<ParticleSystem>();
		    
			statusFxMaterials = new List<Material>();
			for(int i = 0; i < statusFxParticleSystems.Length; ++ i)
			{
				Material[] materials = statusFxParticleSystems[i].GetComponent<Renderer>().materials;
				for(int j = 0; j < materials.Length; ++ j)
				{
					// Only materials with _TintColor are kept, because fading writes that color's
					// alpha.
					if(materials[j].HasProperty("_TintColor"))
					{
						statusFxMaterials.Add(materials[j]);
					}
				}
			}
		    
		    statusFxLights = statusFxGameObject.GetComponentsInChildren<Light>();
		    statusFxLightsDefaultIntensity = new Dictionary<Light, float>();
		    for(int i = 0; i < statusFxLights.Length; ++ i)
		    {
			    statusFxLightsDefaultIntensity.Add(statusFxLights[i], statusFxLights[i].intensity);
		    }
		    
		    // Starts fully transparent with zero light, so the first fade-in rises from nothing.
		    SetFadingValue(0);
		    
		    statusFxGameObject.SetActive(false);

		    isFading = false;
		    isPlaying = false;
		    isStopping = false;
	    }
	    else
	    {
		    Cyrotor.Diagnostics.LogError("There is no prefab named {0} in the solution.", statusFxPrefabName);
	    }
	}
	
	/// <summary>
	/// Stops every particle system and hides the object; it does not touch the fade flags.
	/// </summary>
	protected virtual void InterruptFx()
	{	
		if(statusFxGameObject != null)
		{
			if(statusFxParticleSystems != null)
			{
				for(int i = 0; i < statusFxParticleSystems.Length; ++ i)
				{
					if(statusFxParticleSystems[i] != null)
					{
						statusFxParticleSystems[i].Stop();
					}
				}
			}

			statusFxGameObject.SetActive(false);
		}
	}		

	/// <summary>
	/// A repeated call while playing is ignored.
	/// </summary>
	protected virtual void PlayFx()
	{
		if(isPlaying)
		{
			return;
		}
		
		if(statusFxGameObject != null)
		{
			StartFading(FadeInDuration, FadeType.In);
			// If a fade-out is still running, the object is still active and the particles are
			// still playing, so only the fade is reversed instead of clearing and restarting them.
			if(!isStopping)
			{
				statusFxGameObject.SetActive(true);
				statusFxTransform.position = GetFxTargetPosition();
				positionDampingVelocity = Vector3.zero;
				if(statusFxParticleSystems != null)
				{
					for(int i = 0; i < statusFxParticleSystems.Length; ++ i)
					{
						if(statusFxParticleSystems[i] != null)
						{
							statusFxParticleSystems[i].Clear();
							statusFxParticleSystems[i].Play();
						}
					}
				}
			}
			else
			{
				isStopping = false;
			}
			isPlaying = true;
		}
	}
	
	/// <summary>
	/// With immediate the effect is hidden now and the fade is dropped; otherwise Update hides it
	/// when the fade-out completes.
	/// </summary>
	protected virtual void StopFx(bool immediate = false)
	{
		isPlaying = false;
		
		if(!immediate)
		{
			isStopping = true;
			StartFading(FadeOutDuration, FadeType.Out);
		}
		else
		{	
			InterruptFx();
			isFading = false;
		}
	}
	
	/// <summary>
	/// Moves the effect by the negation of the given vector.
	/// </summary>
	protected void TranslateFx(Vector3 difference)
	{
		statusFxTransform.position -= difference;
	}
	
	protected void Update()
	{
		if(isFading)
		{
			isFading = UpdateFading();
			// When a fade-out reaches its end, the object is hidden and the stopping state ends.
			if(!isFading && isStopping)
			{
				InterruptFx();
				isStopping = false;
			}
		}

		if(MustBeUpdated)
		{
			UpdatePosition();
		}
		
		// Example: empire layer opacity 0.25 gives a factor of 0.75; a position not visible to the
		// active empire gives 0. The lights then get default × fade × factor, overriding what
		// SetFadingValue wrote.
		float intensityCoef = 1.0f;
		if(layer2DEmpire && layer2DEmpire.Opacity > 0.0f)
		{
			intensityCoef *= (1.0f - layer2DEmpire.Opacity);
		}

		if(visibilityService != null)
		{
			Diagnostics.Assert(playerControllerRepositoryService != null);
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			bool isVisible = visibilityService.IsWorldPositionVisibleFor(WorldBattleUnit.WorldPosition, empire);
			intensityCoef *= isVisible ? 1 : 0;
		}

		if(statusFxLights != null)
		{
			for(int i = 0 ; i < statusFxLights.Length ; ++i)
				statusFxLights[i].intensity = statusFxLightsDefaultIntensity[statusFxLights[i]] * fadeValueCurrent * intensityCoef;
		}
	}
		
	/// <summary>
	/// Sets endpoints for the direction. A request in the same direction as a running fade keeps
	/// its start time and duration. A reversed request restarts from the current value.
	/// </summary>
	private void StartFading(float duration, FadeType fadeType)
	{
		if(fadeType == FadeType.In)
		{
			fadeStartValue = 0.0f;
			fadeEndValue = 1.0f;
		}
		else
		{
			fadeStartValue = 1.0f;
			fadeEndValue = 0.0f;
		}
		
		if(isFading)
		{
			if(fadeTypeCurrent == fadeType)
			{
				return;
			}

			// Example: fading out at 0.3 when In is requested gives coefProgress |0.3 − 0| / 1 =
			// 0.3, so duration 0.3 × FadeInDuration. Fading in at 0.6 when Out is requested gives
			// |1 − 0.6| / 1 = 0.4.
			float coefProgress = 1.0f;
			if(fadeValueCurrent < fadeStartValue)
			{
				coefProgress = UnityEngine.Mathf.Abs((fadeStartValue - fadeValueCurrent) / (fadeEndValue - fadeStartValue));
			}
			else
			{
				coefProgress = UnityEngine.Mathf.Abs((fadeValueCurrent - fadeStartValue) / (fadeEndValue - fadeStartValue));
			}

			fadeDurationCurrent = coefProgress * duration;
			fadeStartValue = fadeValueCurrent;
		}
		else
		{
			fadeDurationCurrent = duration;
		}

		fadeStartingTime = Game.Time;
		fadeTypeCurrent = fadeType;

		isFading = true;
	}
	
	/// <summary>
	/// Returns true while the fade is still running.
	/// </summary>
	private bool UpdateFading()
	{
		bool isFinished = false;
		double currentTime = Game.Time;
		double fadeTime = currentTime - fadeStartingTime;
		// Example: a fade-out of 0.25 after 0.1 elapsed gives t = 0.4 and value 0.4 × (0 − 1) + 1
		// = 0.6. A t above 1 is clamped and ends the fade.
		float normalizedTime = (float)fadeTime / fadeDurationCurrent ;
		if(normalizedTime > 1)
		{
			normalizedTime = 1;
			isFinished = true;
		}
		
		fadeValueCurrent = normalizedTime * (fadeEndValue - fadeStartValue) + fadeStartValue;
		
		SetFadingValue(fadeValueCurrent); // will interpolate according to shader used (fading 'tint color' or light intensity for now)
		
		return !isFinished;
	}
	
	/// <summary>
	/// Writes the fade to every cached tint alpha and light, relative to the stored default
	/// intensities.
	/// </summary>
	private void SetFadingValue(float fadingValue)
	{
		for(int i = 0 ; i < statusFxMaterials.Count ; ++ i)
		{
			Color color = statusFxMaterials[i].GetColor("_TintColor");
			color.a = fadingValue;
			statusFxMaterials[i].SetColor("_TintColor", color);
		}
		
		for(int i = 0 ; i < statusFxLights.Length ; ++ i)
		{
			statusFxLights[i].intensity = statusFxLightsDefaultIntensity[statusFxLights[i]] * fadingValue;
		}
	}

	private void UpdatePosition()
	{
		Vector3 targetPosition = GetFxTargetPosition();
		
		if(!WorldBattleUnit.IsMoving)
		{
			statusFxTransform.position = UnityEngine.Vector3.SmoothDamp(statusFxTransform.position, targetPosition, ref positionDampingVelocity, PositionDampingDurationIdle);
		}
		else
		{
			statusFxTransform.position = UnityEngine.Vector3.SmoothDamp(statusFxTransform.position, targetPosition, ref positionDampingVelocity, PositionDampingDurationMoving);
		}
	}
	
	/// <summary>
	/// Follows the pawn barycenter dummy while the unit moves and the unit's own transform when it
	/// is idle.
	/// </summary>
	private Vector3 GetFxTargetPosition()
	{
		Vector3 targetPosition = WorldBattleUnit.transform.position;
		
		if(WorldBattleUnit.IsMoving)
		{
			targetPosition = WorldBattleUnit.PawnBarycenterDummy.transform.position;
		}
		return targetPosition;
	}
}

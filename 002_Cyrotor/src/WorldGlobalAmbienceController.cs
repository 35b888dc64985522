/*
 * Blends the scene's lighting, fog, bloom and a global winter shader value toward parameters
 * stored in a chosen material, and spawns matching particle effects on the ground and on the
 * camera. Load waits for the world view, finds the lights and camera effects by name, snapshots
 * their starting values and subscribes to season events. From then on LateUpdate runs each frame.
 * Season events and debug keypad input only change MaterialIndex; LateUpdate notices the new
 * index, blends over time from the last applied state to that material's values, and writes the
 * result to the scene. Unload restores the snapshot, unsubscribes and destroys the spawned
 * effects.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.SceneEntity;
using Cyrotor.Unity.View;
using Cyrotor.Utilities.Maths;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldGlobalAmbienceController : WorldViewTechniqueAncillary
{
	/// <summary>
	/// Value snapshot of every blended setting. It is read from or written to material properties
	/// by name, blended field by field, and compared with == so unchanged values are not rewritten.
	/// Rotations hold Euler angles in x, y and z.
	/// </summary>
	private struct AmbienceState
	{
		public Color AmbientColor;

		public Color SunColor;

		public float SunIntensity;

		public Vector4 SunRotation;

		public float SunShadowStrength;

		public Color BacklightColor;

		public float BacklightIntensity;

		public Vector4 BacklightRotation;

		public Color CameraLightColor;

		public float CameraLightIntensity;

		public float CameraLightRange;

		public Vector4 CameraLightPosition;

		public Color GlobalFogColor;

		public Vector4 GlobalFogParameter;

		public Vector4 BloomParameter;

		public float WinterShaderParameter;

		/// <summary>
		/// The int argument only selects this overload. Every field starts at black or zero, and
		/// GetAmbienceStateFromGlobalState leaves it that way for any light or effect it did not
		/// find.
		/// </summary>
		public AmbienceState(int dummy)
		{
			AmbientColor = Color.black;
			SunColor = Color.black;
			SunIntensity = 0f;
			SunRotation = Vector3.zero;
			SunShadowStrength = 0f;
			BacklightColor = Color.black;
			BacklightIntensity = 0f;
			BacklightRotation = Vector3.zero;
			CameraLightColor = Color.black;
			CameraLightIntensity = 0f;
			CameraLightRange = 0f;
			CameraLightPosition = Vector4.zero;
			GlobalFogColor = Color.black;
			GlobalFogParameter = Vector4.zero;
			BloomParameter = Vector4.zero;
			WinterShaderParameter = 0f;
		}

		/// <summary>
		/// Reads each field from the shader property of the same name, so every material used as a
		/// source must expose all of these properties.
		/// </summary>
		public AmbienceState(Material material, ref int errorMask)
		{
			AmbientColor = GetColorFromMaterial(material, "_AmbientColor", 0, ref errorMask);
			SunColor = GetColorFromMaterial(material, "_SunColor", 1, ref errorMask);
			SunIntensity = GetFloatFromMaterial(material, "_SunIntensity", 2, ref errorMask);
			SunRotation = GetVectorFromMaterial(material, "_SunRotation", 3, ref errorMask);
			SunShadowStrength = GetFloatFromMaterial(material, "_SunShadowStrength", 4, ref errorMask);
			BacklightColor = GetColorFromMaterial(material, "_BackLightColor", 5, ref errorMask);
			BacklightIntensity = GetFloatFromMaterial(material, "_BackLightIntensity", 6, ref errorMask);
			BacklightRotation = GetVectorFromMaterial(material, "_BackLightRotation", 7, ref errorMask);
			CameraLightColor = GetColorFromMaterial(material, "_CameraLightColor", 8, ref errorMask);
			CameraLightIntensity = GetFloatFromMaterial(material, "_CameraLightIntensity", 9, ref errorMask);
			CameraLightRange = GetFloatFromMaterial(material, "_CameraLightRange", 10, ref errorMask);
			CameraLightPosition = GetVectorFromMaterial(material, "_CameraLightPosition", 11, ref errorMask);
			GlobalFogColor = GetColorFromMaterial(material, "_FogColor", 12, ref errorMask);
			GlobalFogParameter = GetVectorFromMaterial(material, "_FogParameters", 13, ref errorMask);
			BloomParameter = GetVectorFromMaterial(material, "_BloomParameters", 14, ref errorMask);
			WinterShaderParameter = GetFloatFromMaterial(material, "_WinterParameter", 14, ref errorMask);
		}

		public static Color GetColorFromMaterial(Material material, string propertyName, int errorIndex, ref int errorMask)
		{
			return material.GetColor(propertyName);
		}

		public static Vector4 GetVectorFromMaterial(Material material, string propertyName, int errorIndex, ref int errorMask)
		{
			return material.GetVector(propertyName);
		}

		public static float GetFloatFromMaterial(Material material, string propertyName, int errorIndex, ref int errorMask)
		{
			return material.GetFloat(propertyName);
		}

		public static void SetColorFromMaterial(Material material, string propertyName, Color value, int errorIndex, ref int errorMask)
		{
			material.SetColor(propertyName, value);
		}

		public static void SetVectorFromMaterial(Material material, string propertyName, Vector4 value, int errorIndex, ref int errorMask)
		{
			material.SetVector(propertyName, value);
		}

		public static void SetFloatFromMaterial(Material material, string propertyName, float value, int errorIndex, ref int errorMask)
		{
			material.SetFloat(propertyName, value);
		}

		/// <summary>
		/// Colours and vectors go through Unity's Lerp, which clamps the factor to 0..1. Floats use
		/// the unclamped Lerp below. The two rotations go through LerpAsQuaternion. Example:
		/// lerpFactor 0.5 between SunIntensity 1 and 3 gives 2.
		/// </summary>
		public static AmbienceState Lerp(AmbienceState a, AmbienceState b, float lerpFactor)
		{
			return new AmbienceState
			{
				AmbientColor = Lerp(a.AmbientColor, b.AmbientColor, lerpFactor),
				SunColor = Lerp(a.SunColor, b.SunColor, lerpFactor),
				SunIntensity = Lerp(a.SunIntensity, b.SunIntensity, lerpFactor),
				SunRotation = LerpAsQuaternion(a.SunRotation, b.SunRotation, lerpFactor),
				SunShadowStrength = Lerp(a.SunShadowStrength, b.SunShadowStrength, lerpFactor),
				BacklightColor = Lerp(a.BacklightColor, b.BacklightColor, lerpFactor),
				BacklightIntensity = Lerp(a.BacklightIntensity, b.BacklightIntensity, lerpFactor),
				BacklightRotation = LerpAsQuaternion(a.BacklightRotation, b.BacklightRotation, lerpFactor),
				CameraLightColor = Lerp(a.CameraLightColor, b.CameraLightColor, lerpFactor),
				CameraLightIntensity = Lerp(a.CameraLightIntensity, b.CameraLightIntensity, lerpFactor),
				CameraLightRange = Lerp(a.CameraLightRange, b.CameraLightRange, lerpFactor),
				CameraLightPosition = Lerp(a.CameraLightPosition, b.CameraLightPosition, lerpFactor),
				GlobalFogColor = Lerp(a.GlobalFogColor, b.GlobalFogColor, lerpFactor),
				GlobalFogParameter = Lerp(a.GlobalFogParameter, b.GlobalFogParameter, lerpFactor),
				BloomParameter = Lerp(a.BloomParameter, b.BloomParameter, lerpFactor),
				WinterShaderParameter = Lerp(a.WinterShaderParameter, b.WinterShaderParameter, lerpFactor)
			};
		}

		/// <summary>
		/// Color and Vector4 fields use Unity's == operators, which accept very small differences.
		/// Float fields must match exactly.
		/// </summary>
		public static bool Equals(AmbienceState a, AmbienceState b)
		{
			return a.AmbientColor == b.AmbientColor && a.SunColor == b.SunColor && a.SunIntensity == b.SunIntensity && a.SunRotation == b.SunRotation && a.BacklightColor == b.BacklightColor && a.BacklightIntensity == b.BacklightIntensity && a.BacklightRotation == b.BacklightRotation && a.CameraLightColor == b.CameraLightColor && a.CameraLightIntensity == b.CameraLightIntensity && a.CameraLightRange == b.CameraLightRange && a.CameraLightPosition == b.CameraLightPosition && a.GlobalFogColor == b.GlobalFogColor && a.GlobalFogParameter == b.GlobalFogParameter && a.BloomParameter == b.BloomParameter && a.WinterShaderParameter == b.WinterShaderParameter;
		}

		/// <summary>
		/// Delegates to the static field-by-field comparison, which == and != also use.
		/// </summary>
		public override bool Equals(object a)
		{
			return Equals(this, (AmbienceState)a);
		}

		/// <summary>
		/// Folds each field's hash into a running value by multiplying by 23 and adding. C#
		/// arithmetic is unchecked by default, so overflow wraps instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = AmbientColor.GetHashCode();
			hashCode = hashCode * 23 + SunColor.GetHashCode();
			hashCode = hashCode * 23 + SunIntensity.GetHashCode();
			hashCode = hashCode * 23 + SunRotation.GetHashCode();
			hashCode = hashCode * 23 + BacklightColor.GetHashCode();
			hashCode = hashCode * 23 + BacklightIntensity.GetHashCode();
			hashCode = hashCode * 23 + BacklightRotation.GetHashCode();
			hashCode = hashCode * 23 + CameraLightColor.GetHashCode();
			hashCode = hashCode * 23 + CameraLightIntensity.GetHashCode();
			hashCode = hashCode * 23 + CameraLightRange.GetHashCode();
			hashCode = hashCode * 23 + CameraLightPosition.GetHashCode();
			hashCode = hashCode * 23 + GlobalFogColor.GetHashCode();
			hashCode = hashCode * 23 + GlobalFogParameter.GetHashCode();
			hashCode = hashCode * 23 + BloomParameter.GetHashCode();
			return hashCode * 23 + WinterShaderParameter.GetHashCode();
		}

		/// <summary>
		/// Reads the material back first and returns if nothing differs, so a material that already
		/// holds these values is not written again. LateUpdate calls this every frame in write-back
		/// mode.
		/// </summary>
		public void ApplyToMaterial(Material material, ref int errorMask)
		{
			AmbienceState materialState = new AmbienceState(material, ref errorMask);
			// Continues only when the stored values differ from this state.
			if (!(materialState != this))
			{
				return;
			}
			SetColorFromMaterial(material, "_AmbientColor", AmbientColor, 0, ref errorMask);
			SetColorFromMaterial(material, "_SunColor", SunColor, 1, ref errorMask);
			SetFloatFromMaterial(material, "_SunIntensity", SunIntensity, 2, ref errorMask);
			SetVectorFromMaterial(material, "_SunRotation", SunRotation, 3, ref errorMask);
			SetFloatFromMaterial(material, "_SunShadowStrength", SunShadowStrength, 4, ref errorMask);
			SetColorFromMaterial(material, "_BackLightColor", BacklightColor, 5, ref errorMask);
			SetFloatFromMaterial(material, "_BackLightIntensity", BacklightIntensity, 6, ref errorMask);
			SetVectorFromMaterial(material, "_BackLightRotation", BacklightRotation, 7, ref errorMask);
			SetColorFromMaterial(material, "_CameraLightColor", CameraLightColor, 8, ref errorMask);
			SetFloatFromMaterial(material, "_CameraLightIntensity", CameraLightIntensity, 9, ref errorMask);
			SetFloatFromMaterial(material, "_CameraLightRange", CameraLightRange, 10, ref errorMask);
			SetVectorFromMaterial(material, "_CameraLightPosition", CameraLightPosition, 11, ref errorMask);
			SetColorFromMaterial(material, "_FogColor", GlobalFogColor, 12, ref errorMask);
			SetVectorFromMaterial(material, "_FogParameters", GlobalFogParameter, 13, ref errorMask);
			SetVectorFromMaterial(material, "_BloomParameters", BloomParameter, 14, ref errorMask);
			SetFloatFromMaterial(material, "_WinterParameter", WinterShaderParameter, 14, ref errorMask);
		}

		/// <summary>
		/// Unclamped blend. Example: a 2, b 6, l 0.25 gives 1.5 + 1.5 = 3, and l above 1 would
		/// extrapolate.
		/// </summary>
		private static float Lerp(float a, float b, float l)
		{
			return a * (1f - l) + b * l;
		}

		private static Color Lerp(Color a, Color b, float l)
		{
			return Color.Lerp(a, b, l);
		}

		private static Vector4 Lerp(Vector4 a, Vector4 b, float l)
		{
			return Vector4.Lerp(a, b, l);
		}

		/// <summary>
		/// The xyz Euler angles are turned into quaternions, blended there, and converted back. The
		/// results therefore come out in Unity's 0 to 360 degree range even for negative inputs.
		/// The w component is blended as a plain float.
		/// </summary>
		private static Vector4 LerpAsQuaternion(Vector4 a, Vector4 b, float l)
		{
			Quaternion quaternion = Quaternion.Euler(new Vector3(a.x, a.y, a.z));
			Quaternion to = Quaternion.Euler(new Vector3(b.x, b.y, b.z));
			Quaternion blendedRotation = Quaternion.Lerp(quaternion, to, l);
			Vector3 eulerAngles = blendedRotation.eulerAngles;
			float w = Lerp(a.w, b.w, l);
			return new Vector4(eulerAngles.x, eulerAngles.y, eulerAngles.z, w);
		}

		public static bool operator ==(AmbienceState a, AmbienceState b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(AmbienceState a, AmbienceState b)
		{
			return !Equals(a, b);
		}
	}

	/// <summary>
	/// Target index used as soon as a mad season is announced.
	/// </summary>
	private const int MadSeasonPredictionMaterialIndex = 6;

	/// <summary>
	/// Each entry's shader properties describe one target ambience. MaterialIndex picks the entry,
	/// and the prefab arrays are indexed the same way.
	/// </summary>
	public Material[] Materials;

	public GameObject[] OnGroundPrefabs;

	public GameObject[] OnCameraPrefabs;

	/// <summary>
	/// When set, the controller stops driving the scene. It reads the scene each frame and writes
	/// it into this material.
	/// </summary>
	public Material StateMaterialToWriteCurrentState;

	/// <summary>
	/// Blend duration in seconds. LateUpdate uses at least 0.01 so the blend window never has zero
	/// length.
	/// </summary>
	public float InterpolationTime = 10f;

	/// <summary>
	/// Requested target. Season events, the mad season event and the debug keys change it, and
	/// LateUpdate reacts to the change.
	/// </summary>
	public int MaterialIndex;

	public bool AllowDebugRunTimeModification;

	public bool Verbose;

	/// <summary>
	/// Static flag asserted in Load and Unload so only one controller is loaded at a time.
	/// </summary>
	private static bool oneInstance = false;

	/// <summary>
	/// Set only at the end of Load. LateUpdate and Unload do nothing until it is true.
	/// </summary>
	private bool loaded = false;

	private Camera mainCamera;

	private Light directionalLight;

	private Light directionalBackLight;

	private Light cameraPointLight;

	private CyrotorGlobalFog cameraGlobalFog;

	private BloomAndLensFlares cameraBloomAndLensFlares;

	/// <summary>
	/// Scene values captured in Load and restored in Unload.
	/// </summary>
	private AmbienceState originalAmbienceState;

	private AmbienceState fromAmbienceState;

	private AmbienceState toAmbienceState;

	/// <summary>
	/// State applied in the previous frame. A new blend starts from it, so a change in the middle
	/// of a blend continues from what is on screen.
	/// </summary>
	private AmbienceState lastAmbienceState;

	/// <summary>
	/// Index of the material currently blended toward. A MaterialIndex that differs from it starts
	/// a new blend.
	/// </summary>
	private int toAmbianceStateMaterialIndex;

	/// <summary>
	/// Start and end of the blend window, measured on the currentTime clock.
	/// </summary>
	private double fromTime;

	private double toTime;

	/// <summary>
	/// Sum of Time.deltaTime since Load. It starts at 0.1, above the initial toTime of 0, so the
	/// first frame takes the target state directly.
	/// </summary>
	private double currentTime;

	/// <summary>
	/// Key state from the previous frame. A held key therefore changes the index only once.
	/// </summary>
	private bool inputDown;

	private int reportingErrorMask;

	private GameObject onGroundCurrentFx = null;

	private GameObject onCameraCurrentFx = null;

	/// <summary>
	/// Replaced effects whose particles are still fading out. CleanupUselessPreviousPrefabs
	/// destroys them once they are empty.
	/// </summary>
	private List<WeakReference> previousPrefabs;

	/// <summary>
	/// MaterialIndex the current effects were built for. The initial -1 forces them to be built on
	/// the first update.
	/// </summary>
	private int currentPrefabIndex;

	private ISeasonService seasonService;

	public override IEnumerator Load()
	{
		base.Load();
		if (Verbose)
		{
			Diagnostics.Log("WorldGlobalAmbienceController.Load");
		}
		WorldView worldView = null;
		// Polls once per frame until the view service exists and has a current view, which is
		// expected to be a WorldView.
		while (true)
		{
			IViewService viewService = Services.GetService<IViewService>();
			if (viewService != null && viewService.CurrentView != null)
			{
				worldView = (viewService.CurrentView as WorldView);
				Diagnostics.Assert(worldView != null);
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		Diagnostics.Assert(!oneInstance);
		oneInstance = true;
		Diagnostics.Assert(worldView != null);
		Diagnostics.Assert(worldView.transform != null);
		// Lights are matched by exact GameObject name. Others are only logged. A light that is not
		// found stays null, and its part of the state is skipped on both read and write.
		Light[] lights = worldView.transform.GetComponentsInChildren<Light>();
		if (Verbose)
		{
			Diagnostics.Log("WorldGlobalAmbienceController Found {0} lights", lights.Length);
		}
		foreach (Light light in lights)
		{
			string name = light.transform.gameObject.name;
			if (name == "Directional Backlight")
			{
				directionalBackLight = light;
				if (Verbose)
				{
					Diagnostics.Log("WorldGlobalAmbienceController Found Directional Backlight");
				}
			}
			else if (name == "Directional light")
			{
				directionalLight = light;
				if (Verbose)
				{
					Diagnostics.Log("WorldGlobalAmbienceController Found Directional Light");
				}
			}
			else if (Verbose)
			{
				Diagnostics.Log("WorldGlobalAmbienceController Unknown Light [{0}]", name);
			}
		}
		// Without a camera service, the camera light, fog and bloom references all stay null.
		ICameraService cameraService = Services.GetService<ICameraService>();
		if (cameraService != null)
		{
			mainCamera = cameraService.Camera;
			Light[] cameraLights = mainCamera.transform.GetComponentsInChildren<Light>();
			if (Verbose)
			{
				Diagnostics.Log("WorldGlobalAmbienceController Found {0} camera Lights", cameraLights.Length);
			}
			foreach (Light cameraLight in cameraLights)
			{
				string cameraLightName = cameraLight.transform.gameObject.name;
				if (cameraLightName == "Point light")
				{
					cameraPointLight = cameraLight;
					if (Verbose)
					{
						Diagnostics.Log("WorldGlobalAmbienceController Found Camera {0}", "Point light");
					}
				}
				else if (Verbose)
				{
					Diagnostics.Log("WorldGlobalAmbienceController Unknown camera Light [{0}]", cameraLightName);
				}
			}
			cameraGlobalFog = mainCamera.transform.GetComponent<CyrotorGlobalFog>();
			if (cameraGlobalFog != null)
			{
				if (Verbose)
				{
					Diagnostics.Log("WorldGlobalAmbienceController Found Camera {0}", "CyrotorGlobalFog");
				}
			}
			else
			{
				Diagnostics.LogWarning("WorldGlobalAmbienceController didn't Found Camera {0}", "CyrotorGlobalFog");
			}
			cameraBloomAndLensFlares = mainCamera.transform.GetComponent<BloomAndLensFlares>();
			if (cameraBloomAndLensFlares != null)
			{
				if (Verbose)
				{
					Diagnostics.Log("WorldGlobalAmbienceController Found Camera {0}", "BloomAndLensFlares");
				}
			}
			else
			{
				Diagnostics.LogWarning("WorldGlobalAmbienceController didn't Found Camera {0}", "BloomAndLensFlares");
			}
		}
		previousPrefabs = new List<WeakReference>();
		onGroundCurrentFx = null;
		onCameraCurrentFx = null;
		currentPrefabIndex = -1;
		// Must follow the light and effect lookups above, because the snapshot reads those fields.
		originalAmbienceState = GetAmbienceStateFromGlobalState();
		// Both blend endpoints start at the selected material, while lastAmbienceState starts at
		// the scene snapshot.
		Material material = Materials[MaterialIndex];
		fromAmbienceState = new AmbienceState(material, ref reportingErrorMask);
		toAmbienceState = fromAmbienceState;
		lastAmbienceState = originalAmbienceState;
		// Clamps the index into 0..Length-1. Example: 7 materials and MaterialIndex 9 give 6.
		toAmbianceStateMaterialIndex = Math.Max(0, Math.Min((byte)Materials.Length - 1, MaterialIndex));
		fromTime = 0.0;
		toTime = 0.0;
		currentTime = 0.10000000149011612;
		IGameService gameService;
		// Waits frame by frame for a running game, then for its season service, before subscribing
		// to season events.
		while (true)
		{
			gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		while (true)
		{
			seasonService = gameService.Game.Services.GetService<ISeasonService>();
			if (seasonService != null)
			{
				seasonService.SeasonChange += OnSeasonChange;
				seasonService.IncomingMadSeason += OnIncomingMadSeasonEvent;
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		// Set last, so per-frame work starts only after every lookup and subscription has
		// succeeded.
		loaded = true;
	}

	public override void Unload()
	{
		base.Unload();
		// Returns early if Load never finished, so Unload does nothing more in that case.
		if (!loaded)
		{
			return;
		}
		if (Verbose)
		{
			Diagnostics.Log("WorldGlobalAmbienceController.Unload");
		}
		Diagnostics.Assert(oneInstance);
		oneInstance = false;
		// Restores the scene before dropping the references to lights and effects.
		ApplyAmbienceState(originalAmbienceState);
		if (seasonService != null)
		{
			seasonService.SeasonChange -= OnSeasonChange;
			seasonService.IncomingMadSeason -= OnIncomingMadSeasonEvent;
			seasonService = null;
		}
		if (onGroundCurrentFx != null)
		{
			UnityEngine.Object.DestroyImmediate(onGroundCurrentFx);
			onGroundCurrentFx = null;
		}
		if (onCameraCurrentFx != null)
		{
			UnityEngine.Object.DestroyImmediate(onCameraCurrentFx);
			onCameraCurrentFx = null;
		}
		// Live fading effects are destroyed at once instead of waiting for their particles to end.
		if (previousPrefabs != null)
		{
			for (int i = 0; i < previousPrefabs.Count; i++)
			{
				if (previousPrefabs[i].IsAlive)
				{
					UnityEngine.Object.DestroyImmediate(previousPrefabs[i].Target as GameObject);
				}
			}
			previousPrefabs.Clear();
			previousPrefabs = null;
		}
		seasonService = null;
		if (Verbose)
		{
			Diagnostics.Log("WorldGlobalAmbienceController unloaded");
		}
		// Disabling the component stops LateUpdate from running.
		base.enabled = false;
		loaded = false;
	}

	protected virtual void LateUpdate()
	{
		if (!loaded)
		{
			return;
		}
		// The debug keys work only in builds whose accessibility is PlayTest or lower, and only
		// when the flag is set.
		if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.PlayTest && AllowDebugRunTimeModification)
		{
			bool plusKeyDown = Input.GetKey(KeyCode.KeypadPlus);
			bool minusKeyDown = Input.GetKey(KeyCode.KeypadMinus);
			bool keyDown = plusKeyDown || minusKeyDown;
			// Acts only on the frame the key goes down. Example: with 7 materials and
			// MaterialIndex 6, plus is ignored and minus gives 5.
			if (!inputDown && keyDown)
			{
				if (plusKeyDown && MaterialIndex + 1 < Materials.Length)
				{
					MaterialIndex++;
				}
				if (minusKeyDown && MaterialIndex - 1 >= 0)
				{
					MaterialIndex--;
				}
				Material material = Materials[MaterialIndex];
				if (Verbose)
				{
					Diagnostics.Log("Switching global ambient settings : {0}", (!(material != null)) ? "null" : material.name);
				}
			}
			inputDown = keyDown;
		}
		currentTime += Time.deltaTime;
		// Write-back mode keeps lastAmbienceState and a 0.1 second window in step with the scene.
		// If the material is cleared, blending resumes from what is on screen.
		if (StateMaterialToWriteCurrentState != null)
		{
			lastAmbienceState = GetAmbienceStateFromGlobalState();
			lastAmbienceState.ApplyToMaterial(StateMaterialToWriteCurrentState, ref reportingErrorMask);
			fromAmbienceState = lastAmbienceState;
			toAmbienceState = lastAmbienceState;
			fromTime = currentTime - 0.1;
			toTime = currentTime;
		}
		else
		{
			// An out-of-range index or a null material is ignored, and the blend continues toward
			// the previous target.
			if (MaterialIndex >= 0 && MaterialIndex < Materials.Length && Materials[MaterialIndex] != null)
			{
				// A new target opens a window from now. Example: InterpolationTime 10 and
				// currentTime 100 give a window of 100 to 110.
				if (MaterialIndex != toAmbianceStateMaterialIndex)
				{
					toTime = currentTime + Math.Max(InterpolationTime, 0.01);
					fromTime = currentTime;
					fromAmbienceState = lastAmbienceState;
				}
				toAmbianceStateMaterialIndex = MaterialIndex;
			}
			Material targetMaterial = Materials[toAmbianceStateMaterialIndex];
			// The target is read again every frame, so edits to the material show up while it is
			// in use.
			toAmbienceState = new AmbienceState(targetMaterial, ref reportingErrorMask);
			AmbienceState ambienceState = new AmbienceState(0);
			if (currentTime > toTime)
			{
				ambienceState = toAmbienceState;
			}
			else
			{
				// Example: window 100 to 110 at currentTime 104 gives a factor of 0.4. The
				// denominator is at least 0.01 here, because the initial zero-length window is
				// always passed.
				float lerpFactor = (float)((currentTime - fromTime) / (toTime - fromTime));
				ambienceState = AmbienceState.Lerp(fromAmbienceState, toAmbienceState, lerpFactor);
			}
			lastAmbienceState = ambienceState;
			// The scene is updated before the effects, which follow MaterialIndex at once rather
			// than the blend.
			ApplyAmbienceState(ambienceState);
			CreateChangeAndOrUpdatePrefab();
		}
	}

	/// <summary>
	/// Only x of GlobalFogParameter and x, y, z of BloomParameter map to scene values. The other
	/// components stay zero. Rotations come back from localRotation as 0 to 360 degree Euler
	/// angles.
	/// </summary>
	private AmbienceState GetAmbienceStateFromGlobalState()
	{
		AmbienceState result = new AmbienceState(0);
		result.AmbientColor = RenderSettings.ambientLight;
		if (directionalLight != null)
		{
			result.SunColor = directionalLight.color;
			result.SunIntensity = directionalLight.intensity;
			Quaternion localRotation = directionalLight.transform.localRotation;
			result.SunRotation = localRotation.eulerAngles;
			result.SunShadowStrength = directionalLight.shadowStrength;
		}
		if (directionalBackLight != null)
		{
			result.BacklightColor = directionalBackLight.color;
			result.BacklightIntensity = directionalBackLight.intensity;
			result.BacklightRotation = directionalBackLight.transform.localRotation.eulerAngles;
		}
		if (cameraPointLight != null)
		{
			result.CameraLightColor = cameraPointLight.color;
			result.CameraLightIntensity = cameraPointLight.intensity;
			result.CameraLightRange = cameraPointLight.range;
			result.CameraLightPosition = cameraPointLight.transform.localPosition;
		}
		if (cameraGlobalFog != null)
		{
			result.GlobalFogParameter.x = cameraGlobalFog.GlobalDensity;
			result.GlobalFogColor = cameraGlobalFog.GlobalFogColor;
		}
		if (cameraBloomAndLensFlares != null)
		{
			result.BloomParameter.x = cameraBloomAndLensFlares.bloomIntensity;
			result.BloomParameter.y = cameraBloomAndLensFlares.bloomThreshhold;
			result.BloomParameter.z = cameraBloomAndLensFlares.sepBlurSpread;
		}
		return result;
	}

	/// <summary>
	/// Mirrors GetAmbienceStateFromGlobalState and skips every component that was not found. The
	/// global _Winter shader float is set on every call, because it does not depend on a found
	/// component.
	/// </summary>
	private void ApplyAmbienceState(AmbienceState ambienceState)
	{
		RenderSettings.ambientLight = ambienceState.AmbientColor;
		if (directionalLight != null)
		{
			directionalLight.color = ambienceState.SunColor;
			directionalLight.intensity = ambienceState.SunIntensity;
			directionalLight.transform.localRotation = Quaternion.Euler(new Vector3(ambienceState.SunRotation.x, ambienceState.SunRotation.y, ambienceState.SunRotation.z));
			directionalLight.shadowStrength = ambienceState.SunShadowStrength;
		}
		if (directionalBackLight != null)
		{
			directionalBackLight.color = ambienceState.BacklightColor;
			directionalBackLight.intensity = ambienceState.BacklightIntensity;
			directionalBackLight.transform.localRotation = Quaternion.Euler(new Vector3(ambienceState.BacklightRotation.x, ambienceState.BacklightRotation.y, ambienceState.BacklightRotation.z));
		}
		if (cameraPointLight != null)
		{
			cameraPointLight.color = ambienceState.CameraLightColor;
			cameraPointLight.intensity = ambienceState.CameraLightIntensity;
			cameraPointLight.range = ambienceState.CameraLightRange;
			cameraPointLight.transform.localPosition = ambienceState.CameraLightPosition;
		}
		if (cameraGlobalFog != null)
		{
			cameraGlobalFog.GlobalDensity = ambienceState.GlobalFogParameter.x;
			cameraGlobalFog.GlobalFogColor = ambienceState.GlobalFogColor;
		}
		if (cameraBloomAndLensFlares != null)
		{
			cameraBloomAndLensFlares.bloomIntensity = ambienceState.BloomParameter.x;
			cameraBloomAndLensFlares.bloomThreshhold = ambienceState.BloomParameter.y;
			cameraBloomAndLensFlares.sepBlurSpread = ambienceState.BloomParameter.z;
		}
		Shader.SetGlobalFloat("_Winter", ambienceState.WinterShaderParameter);
	}

	/// <summary>
	/// On an index change, each effect is rebuilt only if the prefab asset differs between the old
	/// and new index. If indices 1 and 3 hold the same asset, switching from 1 to 3 keeps the
	/// running instance.
	/// </summary>
	private void CreateChangeAndOrUpdatePrefab()
	{
		if (currentPrefabIndex != MaterialIndex)
		{
			bool recreateGroundFx = true;
			bool recreateCameraFx = true;
			if (MaterialIndex >= 0 && MaterialIndex < OnGroundPrefabs.Length && currentPrefabIndex >= 0 && currentPrefabIndex < OnGroundPrefabs.Length && OnGroundPrefabs[MaterialIndex] == OnGroundPrefabs[currentPrefabIndex])
			{
				recreateGroundFx = false;
			}
			if (MaterialIndex >= 0 && MaterialIndex < OnCameraPrefabs.Length && currentPrefabIndex >= 0 && currentPrefabIndex < OnCameraPrefabs.Length && OnCameraPrefabs[MaterialIndex] == OnCameraPrefabs[currentPrefabIndex])
			{
				recreateCameraFx = false;
			}
			if (recreateGroundFx)
			{
				StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(MaterialIndex, ref onGroundCurrentFx, OnGroundPrefabs);
				if (onGroundCurrentFx != null)
				{
					onGroundCurrentFx.transform.parent = base.transform;
				}
			}
			if (recreateCameraFx)
			{
				StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(MaterialIndex, ref onCameraCurrentFx, OnCameraPrefabs);
				if (onCameraCurrentFx != null)
				{
					// The camera effect is parented to the camera at zero local offset, so it
					// follows the camera without per-frame updates.
					onCameraCurrentFx.transform.parent = mainCamera.transform;
					onCameraCurrentFx.transform.localPosition = Vector3.zero;
				}
			}
			currentPrefabIndex = MaterialIndex;
		}
		// Checks for finished fading effects every tenth frame.
		if (Time.frameCount % 10 == 0)
		{
			CleanupUselessPreviousPrefabs();
		}
		// Keeps the ground effect at height 1, offset from the point under the camera by the
		// camera's height. Example: camera at (10, 21, 5) with forward z 0.8 gives height minus 1
		// of 20 and the position (0, 1, 21).
		if (onGroundCurrentFx != null)
		{
			Vector3 position = mainCamera.transform.position;
			Vector3 forward = mainCamera.transform.forward;
			position.x -= (position.y - 1f) * 0.5f;
			position.z += forward.z * (position.y - 1f);
			position.y = 1f;
			onGroundCurrentFx.transform.position = position;
			onGroundCurrentFx.transform.rotation = Quaternion.identity;
		}
	}

	private void OnSeasonChange(object sender, SeasonChangeEventArgs e)
	{
		if (Verbose)
		{
			Diagnostics.Log("WorldGlobalAmienceController: OnSeasonChange [{0}] ", e.NewSeason.SeasonDefinition.SeasonType);
		}
		ApplySeason(e.NewSeason.SeasonDefinition.SeasonType);
	}

	/// <summary>
	/// Maps season names to material indices. An unknown name logs a warning and keeps the current
	/// index.
	/// </summary>
	private void ApplySeason(string seasonName)
	{
		if (seasonName == "Winter")
		{
			MaterialIndex = 3;
		}
		else if (seasonName == "Summer")
		{
			MaterialIndex = 1;
		}
		else if (seasonName == "HeatWave")
		{
			MaterialIndex = 5;
		}
		else
		{
			Diagnostics.LogWarning("Unknown SeasonName [{0}] in WorldGlobalAmienceController", seasonName);
		}
	}

	private void OnIncomingMadSeasonEvent(object sender, EventArgs arg)
	{
		MaterialIndex = MadSeasonPredictionMaterialIndex;
	}

	/// <summary>
	/// Stops every particle system, including inactive children, and keeps the old instance in
	/// previousPrefabs so its particles can finish instead of vanishing. A null entry in the array
	/// means no effect for that index. A new instance has no parent until the caller sets one.
	/// </summary>
	private void StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(int materialIndex, ref GameObject currentPrefab, GameObject[] prefabArray)
	{
		if (currentPrefab != null)
		{
			ParticleSystem[] particleSystems = currentPrefab.GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem particleSystem in particleSystems)
			{
				particleSystem.Stop();
			}
			previousPrefabs.Add(new WeakReference(currentPrefab));
			currentPrefab = null;
		}
		if (MaterialIndex >= 0 && materialIndex < prefabArray.Length && prefabArray[materialIndex] != null)
		{
			currentPrefab = UnityEngine.Object.Instantiate(prefabArray[MaterialIndex]);
		}
	}

	private void CleanupUselessPreviousPrefabs()
	{
		// Walks backwards so that RemoveAt does not shift entries not yet visited.
		for (int index = previousPrefabs.Count - 1; index >= 0; index--)
		{
			bool removeEntry = false;
			if (previousPrefabs[index].IsAlive)
			{
				GameObject gameObject = previousPrefabs[index].Target as GameObject;
				ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
				// An instance is destroyed once every particle system reports zero particles. One
				// with no particle systems is destroyed on the first check.
				bool allParticlesDone = true;
				int particleSystemIndex = 0;
				while (particleSystemIndex < particleSystems.Length)
				{
					if (particleSystems[particleSystemIndex].particleCount <= 0)
					{
						particleSystemIndex++;
						continue;
					}
					allParticlesDone = false;
					break;
				}
				if (allParticlesDone)
				{
					UnityEngine.Object.Destroy(gameObject);
					removeEntry = true;
				}
			}
			else
			{
				// The referenced object is already gone, so only the list entry is dropped.
				removeEntry = true;
			}
			if (removeEntry)
			{
				previousPrefabs.RemoveAt(index);
			}
		}
	}
}

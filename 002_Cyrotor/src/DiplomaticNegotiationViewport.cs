/*
 * Shows a diplomat model in front of a textured background, rendered by its own camera on a
 * dedicated layer, and fades both in and out through a shader status value. OnLoad (or
 * OnLoadInAViewport) must run first to find the camera and Background child, set up layers and
 * create the diplomat list; OnUnload undoes it. SetApparence picks or creates the nested Diplomat
 * for an affinity mapping, enables only that one and retextures the background. OnShow and OnHide
 * set a fade target that Update moves toward each frame, pushing the value to background and
 * diplomat materials and driving the current diplomat's random alternative idle animation.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiplomaticNegotiationViewport : MonoBehaviour
{
	public static readonly string DefaultPrefabName = "Prefabs/Diplomacy/DiplomaticNegotiationViewport";

	public float MinTimeBetweenAlternativeIdle = 5f;

	public float MaxTimeBetweenAlternativeIdle = 20f;

	public string DiplomatPrefabFormat = "Prefabs/Diplomacy/Diplomat_Faction{0}_01";

	public string DiplomatPosFormat = "Dummy_Diplomat_Faction{0}_Pos";

	public string DefaultDiplomatPos = "Dummy_Diplomat_Pos";

	/// <summary>
	/// Fade value actually applied, kept within 0..1; Update moves it toward
	/// alphaStatusDestination.
	/// </summary>
	private float currentAlphaStatus;

	private float alphaStatusDestination;

	private float alphaAnimationDuration;

	private Color factionColor = Color.white;

	private XmlNamedReference affinityMapping;

	private GameObject backgroundObject;

	private Renderer[] backgroundObjectRenderers;

	/// <summary>
	/// One entry per affinity mapping seen since load, kept so returning to a faction reuses its
	/// model; currentDiplomatIndex points into it, -1 meaning none shown.
	/// </summary>
	private List<Diplomat> diplomats;

	private static string animatorIntegerRandomIdleTriggerName = "RandomIdleTrigger";

	/// <summary>
	/// Shader and animator ids are hashed lazily on first use and cached statically, with -1
	/// meaning not yet computed.
	/// </summary>
	private static int animatorIntegerRandomIdleTriggerId = -1;

	private static string mainTexMaterialPropertyName = "_MainTex";

	private static int mainTexMaterialPropertyId = -1;

	private bool loaded;

	private int currentDiplomatIndex = -1;

	private System.Random randomForAlternativeIdle;

	private string viewportLayer;

	private IGuiPanelHelper guiPanelHelper;

	public Camera Camera { get; private set; }

	public XmlNamedReference AffinityMapping
	{
		get
		{
			return this.affinityMapping;
		}
	}

	public Color FactionColor
	{
		get
		{
			return this.factionColor;
		}
	}

	/// <summary>
	/// A zero duration snaps straight to fully visible; otherwise the fade starts from whatever
	/// alpha is current, so showing mid-hide reverses smoothly.
	/// </summary>
	public void OnShow(float duration)
	{
		Diagnostics.Assert(duration >= 0f);
		this.alphaAnimationDuration = duration;
		base.gameObject.SetActive(true);
		this.alphaStatusDestination = 1f;
		if (duration == 0f)
		{
			this.currentAlphaStatus = 1f;
		}
		this.RefreshAlphaStatus();
	}

	/// <summary>
	/// With a non-zero duration the object stays active and Update fades it, deactivating it only
	/// once alpha reaches zero.
	/// </summary>
	public void OnHide(float duration)
	{
		this.alphaStatusDestination = 0f;
		this.alphaAnimationDuration = duration;
		if (duration == 0f)
		{
			this.currentAlphaStatus = 0f;
			this.RefreshAlphaStatus();
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Yielding the nested enumerator makes the coroutine finish OnLoad before the camera is
	/// switched to clear with a solid color.
	/// </summary>
	public IEnumerator OnLoadInAViewport(string viewportLayer, Color clearColor)
	{
		yield return this.OnLoad(viewportLayer);

		this.Camera.clearFlags = CameraClearFlags.Color;
		this.Camera.backgroundColor = clearColor;

		yield break;
	}

	/// <summary>
	/// The object is deactivated here and stays hidden until OnShow is called.
	/// </summary>
	public IEnumerator OnLoad(string viewportLayer)
	{
		Diagnostics.Assert(!this.loaded);
		base.gameObject.SetActive(false);
		this.viewportLayer = viewportLayer;
		this.Camera = base.GetComponent<Camera>();
		// The camera is looked up on this object first, then on the first child camera, inactive
		// ones included.
		if (null == this.Camera)
		{
			Camera[] cameras = base.GetComponentsInChildren<Camera>(true);
			if (cameras != null && cameras.Length > 0)
			{
				this.Camera = cameras[0];
			}
			else
			{
				Diagnostics.LogError("Can't find no camera.");
			}
		}
		if (null == this.backgroundObject)
		{
			Transform backgroundChildTransform = base.transform.FindChild("Background");
			if (null != backgroundChildTransform)
			{
				this.backgroundObject = backgroundChildTransform.gameObject;
				MeshRenderer meshRenderer = this.backgroundObject.GetComponent<MeshRenderer>();
				Diagnostics.Assert(null != meshRenderer);
			}
			else
			{
				Diagnostics.LogError("Unable to find child object Background");
			}
		}

		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");

		// Seeded from the frame count, this generator is shared by every diplomat to randomise
		// idle delays.
		this.randomForAlternativeIdle = new System.Random(Time.renderedFrameCount);
		this.diplomats = new List<Diplomat>();
		// The camera renders only the named layer, and the whole viewport is moved onto it so
		// other cameras can exclude it.
		if (viewportLayer != null && viewportLayer != string.Empty)
		{
			int layerIndex = LayerMask.NameToLayer(viewportLayer);
			Diagnostics.Assert(layerIndex >= 0);
			this.Camera.cullingMask = 1 << layerIndex;
		}
		GameObjectExtension.SetLayerRecursively(base.gameObject, viewportLayer);

		this.loaded = true;
		// Returns after one frame so callers running it as a coroutine resume on the next frame.
		yield return null;
	}

	/// <summary>
	/// Does nothing unless loaded; afterwards OnLoad may be called again, since it asserts loaded
	/// is false.
	/// </summary>
	public void OnUnload()
	{
		if (this.loaded)
		{
			if (this.diplomats != null)
			{
				for (int i = 0; i < this.diplomats.Count; i++)
				{
					this.diplomats[i].Unload();
				}
				this.diplomats.Clear();
				this.diplomats = null;
			}
			this.affinityMapping = null;
			this.backgroundObject = null;
			this.backgroundObjectRenderers = null;
			this.guiPanelHelper = null;
			this.currentDiplomatIndex = -1;
			this.loaded = false;
		}
	}

	public void Update()
	{
		// Animate the apparence
		if (this.currentAlphaStatus != this.alphaStatusDestination)
		{
			// Step size is the fraction of the full fade covered this frame; the 0.0001 floor
			// avoids division by zero. Example: duration 0.5 and deltaTime 0.05 give a step of
			// 0.1.
			float dif = Time.deltaTime / Math.Max(0.0001f, this.alphaAnimationDuration);
			// Moves by at most one step and stops exactly on the destination. Example: from 0.05
			// toward 0 with step 0.1, Min(0.15, 0) is 0 and Max(-0.05, 0) is 0, so alpha lands on
			// zero.
			float alphaStatus = Math.Max(this.currentAlphaStatus - dif, Math.Min(this.currentAlphaStatus + dif, this.alphaStatusDestination));
			this.currentAlphaStatus = Math.Min(1.0f, Math.Max(0.0f, alphaStatus));
			// Once fully hidden, a null mapping is applied so the current diplomat is disabled,
			// the index returns to -1 and the background texture is cleared.
			if (this.alphaStatusDestination == 0f && this.currentAlphaStatus == 0f)
			{
				base.gameObject.SetActive(false);
				this.InternalSetApparence(null, Color.white, false);
				return;
			}
			else
			{
				this.RefreshAlphaStatus();
			}
		}
		// Only the diplomat on screen gets per-frame updates, so only it fires alternative idles.
		if (this.currentDiplomatIndex != -1)
		{
			this.diplomats[this.currentDiplomatIndex].Update();
		}
	}

	public void SetApparence(XmlNamedReference affinityMapping, Color factionColor)
	{
		this.InternalSetApparence(affinityMapping, factionColor, true);
	}

	/// <summary>
	/// Leaves the stored faction color untouched, and neither background materials nor the diplomat
	/// get a new color.
	/// </summary>
	public void SetApparence(XmlNamedReference affinityMapping)
	{
		this.InternalSetApparence(affinityMapping, Color.white, false);
	}

	/// <summary>
	/// A positive waitTime only postpones the diplomat's next alternative idle; zero fires it now.
	/// </summary>
	public void TriggerAlternativeIdle(float waitTime = 0f)
	{
		Diagnostics.Assert(waitTime >= 0f);
		if (this.currentDiplomatIndex >= 0)
		{
			this.diplomats[this.currentDiplomatIndex].TriggerAlternativeIdle(waitTime);
		}
	}

	private void InternalSetApparence(XmlNamedReference affinityMapping, Color factionColor, bool factionColorIsDefined)
	{
		if (mainTexMaterialPropertyId == -1)
		{
			mainTexMaterialPropertyId = Shader.PropertyToID(mainTexMaterialPropertyName);
		}

		// Apply the faction color if it is defined
		this.affinityMapping = affinityMapping;
		if (factionColorIsDefined)
		{
			this.factionColor = factionColor;
		}

		// DIPLOMAT: Move diplomat and initialize it if necessary
		if (this.diplomats != null)
		{
			// Diplomats are matched to the mapping with ==; a mapping not yet seen gets a new
			// Diplomat appended, which instantiates its prefab once for this load.
			int newDiplomatIndex = -1;
			for (int i = 0; i < this.diplomats.Count; i++)
			{
				if (this.diplomats[i].AffinityMapping == affinityMapping)
				{
					newDiplomatIndex = i;
					break;
				}
			}
			// A null mapping never creates an entry and matches none, so it leaves no diplomat
			// shown.
			if (newDiplomatIndex == -1 && affinityMapping != null)
			{
				this.diplomats.Add(new Diplomat(affinityMapping, this, base.transform, this.Camera.transform.position, this.MinTimeBetweenAlternativeIdle, this.MaxTimeBetweenAlternativeIdle, this.viewportLayer, this.randomForAlternativeIdle));
				newDiplomatIndex = this.diplomats.Count - 1;
			}
			// The previous diplomat is disabled before switching so only one model is active at a
			// time.
			if (newDiplomatIndex != this.currentDiplomatIndex)
			{
				if (this.currentDiplomatIndex != -1)
				{
					this.diplomats[this.currentDiplomatIndex].Enable = false;
				}
				this.currentDiplomatIndex = newDiplomatIndex;
			}
			if (this.currentDiplomatIndex != -1)
			{
				this.diplomats[this.currentDiplomatIndex].Enable = true;
				if (factionColorIsDefined)
				{
					this.diplomats[this.currentDiplomatIndex].FactionColor = factionColor;
				}
			}
		}

		// BACKGROUND OBJECT: Change the texture with the negotiation frame
		if (this.backgroundObject != null)
		{
			Texture2D texture = null;
			// The background texture is the icon of the GuiElement named after the mapping; if the
			// mapping is null or no element is found, null is assigned and the texture is cleared.
			if (affinityMapping != null)
			{
				bool diplomatIsEmpty = this.diplomats != null && this.currentDiplomatIndex >= 0 && !this.diplomats[this.currentDiplomatIndex].Empty;
				GuiElement guiElement = null;
				if (!this.guiPanelHelper.TryGetGuiElement(affinityMapping.Name, out guiElement))
				{
					Diagnostics.LogWarning("Cannot find a GuiElement for the Random Faction");
				}
				if (guiElement != null)
				{
					this.guiPanelHelper.TryGetTextureFromIcon(guiElement, diplomatIsEmpty ? GuiPanel.IconSize.NegotiationEmptyLarge : GuiPanel.IconSize.NegotiationLarge, out texture);
				}
			}

			// Renderers are re-fetched on each call and kept so RefreshAlphaStatus can reach the
			// same set.
			this.backgroundObjectRenderers = this.backgroundObject.GetComponentsInChildren<Renderer>(true);
			for (int j = 0; j < this.backgroundObjectRenderers.Length; j++)
			{
				Renderer renderer = this.backgroundObjectRenderers[j];
				// Unity's Renderer.materials hands back this renderer's own material instances, so
				// these changes do not alter the shared material assets.
				for (int k = 0; k < renderer.materials.Length; k++)
				{
					Material material = renderer.materials[k];
					if (material.HasProperty(mainTexMaterialPropertyId))
					{
						material.SetTexture(mainTexMaterialPropertyId, texture);
					}

					if(factionColorIsDefined)
					{
						DiplomaticViewportUtilities.SetFactionColorMaterialProperty(material, this.factionColor);
					}
				}
			}
		}

		// Pushes the current alpha so a newly selected diplomat starts at the same fade level as
		// the background.
		this.RefreshAlphaStatus();
	}

	private void RefreshAlphaStatus()
	{
		float mainStatus = Math.Max(0f, Math.Min(1f, this.currentAlphaStatus));
		float diplomatStatus = Math.Max(0f, Math.Min(1f, this.currentAlphaStatus));

		// Background material must fade
		if (this.backgroundObject != null)
		{
			Vector4 status = new Vector4(mainStatus, 0f, 0f, 0f);
			DiplomaticViewportUtilities.SetStatusMaterialProperty(this.backgroundObjectRenderers, status);
		}

		// Set material property
		if (this.currentDiplomatIndex != -1)
		{
			Vector4 status = new Vector4(diplomatStatus, 0f, 0f, 0f);
			this.diplomats[this.currentDiplomatIndex].SetAlphaStatus(status);
		}
	}

	/// <summary>
	/// One faction's diplomat model: placed under a named dummy, shown when enabled, faded and
	/// colored through its materials, and firing a random idle trigger at random intervals.
	/// </summary>
	private class Diplomat
	{
		private DiplomaticNegotiationViewport diplomaticNegotiationViewport;
		private XmlNamedReference affinityMapping;
		private Transform diplomaticPos;
		private GameObject diplomatObject;
		private Renderer[] diplomatRenderers;
		private Mesh[] diplomatDuplicatedMeshes;
		private float timeForNextAlternativeIdle = -1f;
		private System.Random random;
		private Animator animator;
		private ISeasonService seasonService;

		private Color factionColor = Color.white;
		private bool factionColorIsDefined;

		private bool enable = false;

		// Diplomat Shifting
		float date0;
		float shiftingFormAtDate0 = 0f;
		float shiftingFormAtDate1 = 0f;
		float date1 = 0.1f;

		public Diplomat(XmlNamedReference affinityMapping, DiplomaticNegotiationViewport diplomaticNegotiationViewport, Transform parent, Vector3 cameraPos, float minTimeBetweenAlternativeIdle, float maxTimeBetweenAlternativeIdle, string viewportLayer, System.Random random)
		{
			this.affinityMapping = affinityMapping;
			this.diplomaticNegotiationViewport = diplomaticNegotiationViewport;
			this.timeForNextAlternativeIdle = -1f;
			this.random = random;

			this.enable = false;

			// Example: a mapping printing as AffinityMappingWinterShifters becomes WinterShifters,
			// which with the default formats gives dummy Dummy_Diplomat_FactionWinterShifters_Pos
			// and prefab Prefabs/Diplomacy/Diplomat_FactionWinterShifters_01.
			string name = affinityMapping.ToString();
			if (name.StartsWith("AffinityMapping"))
			{
				name = name.Substring("AffinityMapping".Length);
			}

			// Find the transform used to place the diplomat
			string diplomatPosName = string.Format(diplomaticNegotiationViewport.DiplomatPosFormat, name);
			string defaultDiplomatPosName = diplomaticNegotiationViewport.DefaultDiplomatPos;

			// Falls back to the shared default dummy, then to the viewport transform itself.
			Transform diplomatPosTransform = parent.FindChild(diplomatPosName);
			if (diplomatPosTransform == null)
			{
				diplomatPosTransform = parent.FindChild(defaultDiplomatPosName);
			}

			if (diplomatPosTransform != null)
			{
				this.diplomaticPos = diplomatPosTransform;
			}
			else
			{
				// Fallback to parent
				this.diplomaticPos = parent;
				Diagnostics.LogError("Unable to find child object {0} or {1}", diplomatPosName, defaultDiplomatPosName);
			}

			string prefabName = string.Format(diplomaticNegotiationViewport.DiplomatPrefabFormat, name);
			GameObject prefab = Resources.Load(prefabName) as GameObject;
			this.factionColor = Color.white;
			if (prefab != null)
			{
				this.diplomatObject = UnityEngine.Object.Instantiate<GameObject>(prefab);

				// Preserve local position
				Vector3 localPosition = this.diplomatObject.transform.localPosition;
				Vector3 localScale = this.diplomatObject.transform.localScale;
				Quaternion localRotation = this.diplomatObject.transform.localRotation;

				// Setting transform.parent keeps the world position, so the prefab's local values
				// are saved and restored to make them relative to the dummy.
				this.diplomatObject.transform.parent = this.diplomaticPos;

				this.diplomatObject.transform.localPosition = localPosition;
				this.diplomatObject.transform.localScale = localScale;
				this.diplomatObject.transform.localRotation = localRotation;

				this.diplomatRenderers = this.diplomatObject.GetComponentsInChildren<Renderer>(true);
				DiplomaticViewportUtilities.OffsetMaterialOrder(this.diplomatRenderers, 4);

				// If Winter shifters, set the update listener
				if (name == "WinterShifters")
				{
					IGameService gameService = Services.GetService<IGameService>();
					if (gameService != null
						&& gameService.Game != null)
					{
						ISeasonService seasonService = gameService.Game.Services.GetService<ISeasonService>();
						Diagnostics.Assert(seasonService != null);
						Season season = seasonService.GetCurrentSeason();
						if (season != null && season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
						{
							shiftingFormAtDate1 = 1f;
						}
						else
						{
							shiftingFormAtDate1 = 0f;
						}
						seasonService.SeasonChange += this.UpdateDiplomatShiftingForm_SeasonChange;
						this.seasonService = seasonService;
					}
					else
					{
						shiftingFormAtDate1 = 0f;
					}
					// Start and end form are equal and both dates are now, so the material shows
					// the current season's form with no transition.
					this.shiftingFormAtDate0 = shiftingFormAtDate1;
					date0 = Time.time;
					date1 = date0;
					DiplomaticViewportUtilities.SetShiftingFormMaterialProperty(this.diplomatObject, new Vector4(shiftingFormAtDate1, date1, shiftingFormAtDate0, date0));

				}

				// Sort meshes for rendering order
				// We need to activate game object to get the meshfilter
				this.diplomatObject.SetActive(true);
				this.diplomatDuplicatedMeshes = DiplomaticViewportUtilities.SortMeshes(cameraPos, this.diplomatObject);
				// Diplomats are created disabled; the viewport enables the chosen one right after
				// creation.
				this.diplomatObject.SetActive(this.enable);

				GameObjectExtension.SetLayerRecursively(this.diplomatObject, viewportLayer);

				this.animator = this.diplomatObject.transform.GetComponent<Animator>();
				if (this.animator == null)
				{
					Diagnostics.LogWarning("No UnityEngine.Animator found in diplomat {0}", prefabName);
				}
			}
			else
			{
				Diagnostics.Log("No prefab found for diplomat {0}", prefabName);
			}
		}

		/// <summary>
		/// True when no prefab was found; such a diplomat still takes part in selection but shows
		/// nothing.
		/// </summary>
		public bool Empty
		{
			get
			{
				return this.diplomatObject == null;
			}
		}

		public XmlNamedReference AffinityMapping
		{
			get
			{
				return this.affinityMapping;
			}
		}

		/// <summary>
		/// Enabling schedules the first alternative idle a random delay from now; disabling resets
		/// the schedule to -1.
		/// </summary>
		public bool Enable
		{
			get
			{
				return this.enable;
			}
			set
			{
				if (value != this.enable)
				{
					this.enable = value;
					if (this.diplomatObject != null)
					{
						this.diplomatObject.SetActive(this.enable);
					}
					if (!this.enable)
					{
						this.timeForNextAlternativeIdle = -1f;
					}
					else
					{
						this.timeForNextAlternativeIdle = Time.time + this.GetNextAlternativeWait();
					}
				}
			}
		}

		public Color FactionColor
		{
			get
			{
				return this.factionColor;
			}
			// Applied to materials only when the value changes, so assigning white to a fresh
			// diplomat does not mark the color as defined.
			set
			{
				if (this.factionColor != value)
				{
					this.factionColor = value;
					this.factionColorIsDefined = true;
					DiplomaticViewportUtilities.SetFactionColorMaterialProperty(this.diplomatRenderers, this.factionColor);
				}
			}
		}

		public bool FactionColorIsDefined
		{
			get
			{
				return this.factionColorIsDefined;
			}
		}

		public void SetAlphaStatus(Vector4 alphaStatus)
		{
			if (this.diplomatObject != null)
			{
				DiplomaticViewportUtilities.SetStatusMaterialProperty(diplomatRenderers, alphaStatus);
			}
		}

		public void Update()
		{
			if (DiplomaticNegotiationViewport.animatorIntegerRandomIdleTriggerId == -1)
			{
				DiplomaticNegotiationViewport.animatorIntegerRandomIdleTriggerId = Animator.StringToHash(DiplomaticNegotiationViewport.animatorIntegerRandomIdleTriggerName);
			}

			float realTimeSinceStartup = Time.time;

			// Fires once the scheduled time has passed; TriggerAlternativeIdle then reschedules,
			// so triggers repeat at random intervals.
			if (this.timeForNextAlternativeIdle < realTimeSinceStartup)
			{
				this.TriggerAlternativeIdle(0f);
			}
		}

		public void TriggerAlternativeIdle(float waitTime = 0f)
		{
			Diagnostics.Assert(waitTime >= 0f);
			float realTimeSinceStartup = Time.time;
			if (waitTime > 0f)
			{
				this.timeForNextAlternativeIdle = realTimeSinceStartup + waitTime;
			}
			else
			{
				float wait = this.GetNextAlternativeWait();
				this.timeForNextAlternativeIdle = realTimeSinceStartup + wait;
				if (this.animator != null)
				{
					this.animator.SetTrigger(DiplomaticNegotiationViewport.animatorIntegerRandomIdleTriggerId);
				}
			}
		}

		/// <summary>
		/// Releases the sorted duplicate meshes and the instantiated model, and unsubscribes from
		/// season changes.
		/// </summary>
		public void Unload()
		{
			if (this.diplomatObject != null)
			{
				DiplomaticViewportUtilities.ReleaseSortedMesh(ref this.diplomatDuplicatedMeshes);
				GameObject.DestroyImmediate(this.diplomatObject);
				this.diplomatObject = null;
				this.diplomatRenderers = null;
			}
			if (this.seasonService != null)
			{
				this.seasonService.SeasonChange -= this.UpdateDiplomatShiftingForm_SeasonChange;
				this.seasonService = null;
			}
			this.affinityMapping = null;
			this.diplomaticPos = null;
			this.diplomaticNegotiationViewport = null;
		}

		/// <summary>
		/// Starts a transition from the last target form to the new season's form, lasting
		/// SeasonChangeShiftingDelay from now; the new target is then remembered as the start for
		/// the next change.
		/// </summary>
		private void UpdateDiplomatShiftingForm_SeasonChange(object sender, SeasonChangeEventArgs e)
		{
			this.shiftingFormAtDate1 = e.NewSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter ? 1 : 0;
			float currentTime = Time.time;
			date0 = currentTime;
			date1 = currentTime + DiplomaticViewportUtilities.SeasonChangeShiftingDelay;
			DiplomaticViewportUtilities.SetShiftingFormMaterialProperty(this.diplomatObject, new Vector4(shiftingFormAtDate1, date1, shiftingFormAtDate0, date0));
			shiftingFormAtDate0 = shiftingFormAtDate1;
		}

		/// <summary>
		/// Uniform delay between the viewport's min and max. Example: min 5, max 20 and NextDouble
		/// 0.5 give 5 + 15 × 0.5 = 12.5 seconds; if max is below min the delay is exactly min.
		/// </summary>
		private float GetNextAlternativeWait()
		{
			return diplomaticNegotiationViewport.MinTimeBetweenAlternativeIdle + Math.Max(0f, diplomaticNegotiationViewport.MaxTimeBetweenAlternativeIdle - diplomaticNegotiationViewport.MinTimeBetweenAlternativeIdle) * (float)random.NextDouble();
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

/// <summary>
/// The world view technique's layers (the Layer components of its object and children) and the
/// camera tuning it is given: the curves the camera follows from zoomed in (de-zoom 0) to zoomed out
/// (1), and the zoom descriptors, ranges given in tiles across the screen that name the layers
/// shown there. As the camera de-zooms, the layers hear of each change of descriptor and fade.
/// </summary>
public class LayerManager : WorldViewTechniqueAncillary, IService, ILayerService
{
	[SerializeField]
	private float angleAtMaximalElevation = 60f;

	[SerializeField]
	private float angleAtMinimalElevation = 30f;

	[SerializeField]
	private float maxAzimutDeltaAtMaximalElevation = 0f;

	[SerializeField]
	private float maxAzimutDeltaAtMinimalElevation = 30f;

	[SerializeField]
	private AnimationCurve cameraElevationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[SerializeField]
	private AnimationCurve cameraOrientationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[SerializeField]
	private AnimationCurve cameraAzimutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[SerializeField]
	private AnimationCurve cameraSpeedCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	[SerializeField]
	private float deltaAzimut = 45f;

	[SerializeField]
	private int maximalHorizontalTilePerScreen = 60;

	[SerializeField]
	private int minimalHorizontalTilePerScreen = 10;

	[SerializeField]
	private float zoomGap = 0.1f;

	[SerializeField]
	private float zoomSmoothSpeed = 0.2f;

	[SerializeField]
	private float zoomSpeedFactor = 0.1f;

	[SerializeField]
	private ZoomDescriptor[] zoomDescriptors = new ZoomDescriptor[0];

	private readonly List<NormalizedDeZoomDescriptor> normalizedDeZoomDescriptors = new List<NormalizedDeZoomDescriptor>();

	private Layer[] layers = new Layer[0];

	private StaticString currentZoomDescriptorName = StaticString.Empty;

	public float AngleAtMaximalElevation
	{
		get { return this.angleAtMaximalElevation; }
	}

	public float AngleAtMinimalElevation
	{
		get { return this.angleAtMinimalElevation; }
	}

	public float MaxAzimutDeltaAtMaximalElevation
	{
		get { return this.maxAzimutDeltaAtMaximalElevation; }
	}

	public float MaxAzimutDeltaAtMinimalElevation
	{
		get { return this.maxAzimutDeltaAtMinimalElevation; }
	}

	public AnimationCurve CameraElevationCurve
	{
		get { return this.cameraElevationCurve; }
	}

	public AnimationCurve CameraOrientationCurve
	{
		get { return this.cameraOrientationCurve; }
	}

	public AnimationCurve CameraAzimutCurve
	{
		get { return this.cameraAzimutCurve; }
	}

	public AnimationCurve CameraSpeedCurve
	{
		get { return this.cameraSpeedCurve; }
	}

	public float DeltaAzimut
	{
		get { return this.deltaAzimut; }
	}

	public int MaximalHorizontalTilePerScreen
	{
		get { return this.maximalHorizontalTilePerScreen; }
	}

	public int MinimalHorizontalTilePerScreen
	{
		get { return this.minimalHorizontalTilePerScreen; }
	}

	public float ZoomGap
	{
		get { return this.zoomGap; }
	}

	public float ZoomSmoothSpeed
	{
		get { return this.zoomSmoothSpeed; }
	}

	public float ZoomSpeedFactor
	{
		get { return this.zoomSpeedFactor; }
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ILayerService>(this);
	}

	public Layer GetLayer<T>() where T : Layer
	{
		return this.layers.OfType<T>().FirstOrDefault();
	}

	public Layer GetLayer<T>(string layerName) where T : Layer
	{
		return this.layers.OfType<T>().FirstOrDefault(layer => layer.LayerName == layerName);
	}

	/// <summary>
	/// Finds the technique's layers and loads them, and brings the zoom descriptors' ranges from
	/// tiles across the screen to de-zooms.
	/// </summary>
	public override IEnumerator Load()
	{
		yield return base.Load();
		this.layers = this.WorldViewTechnique.GetComponentsInChildren<Layer>(true);
		foreach (Layer layer in this.layers)
		{
			yield return layer.Load(this.WorldViewTechnique);
		}

		this.normalizedDeZoomDescriptors.Clear();
		foreach (ZoomDescriptor zoomDescriptor in this.zoomDescriptors)
		{
			this.normalizedDeZoomDescriptors.Add(new NormalizedDeZoomDescriptor(zoomDescriptor, this.ToNormalizedDeZoom(zoomDescriptor.MaximumValue), this.ToNormalizedDeZoom(zoomDescriptor.MinimumValue)));
		}

		this.currentZoomDescriptorName = StaticString.Empty;
	}

	public override void Unload()
	{
		this.layers = new Layer[0];
		this.normalizedDeZoomDescriptors.Clear();
		base.Unload();
	}

	/// <summary>
	/// Drops the descriptors the camera cannot reach and ends the last one reached at the camera's
	/// maximal de-zoom.
	/// </summary>
	public void TrimZoomDescriptors(float maximumNormalizedDeZoom)
	{
		this.normalizedDeZoomDescriptors.RemoveAll(descriptor => descriptor.MinimumValue > maximumNormalizedDeZoom);
		foreach (NormalizedDeZoomDescriptor descriptor in this.normalizedDeZoomDescriptors)
		{
			descriptor.MaximumValue = Mathf.Min(descriptor.MaximumValue, maximumNormalizedDeZoom);
		}
	}

	/// <summary>
	/// Tells every layer when the de-zoom enters the range of another descriptor.
	/// </summary>
	public void UpdateZoomDescriptors(float normalizedDeZoom)
	{
		NormalizedDeZoomDescriptor current = this.normalizedDeZoomDescriptors.FirstOrDefault(descriptor => normalizedDeZoom >= descriptor.MinimumValue && normalizedDeZoom <= descriptor.MaximumValue);
		StaticString name = (current != null) ? new StaticString(current.ZoomDescriptor.Name) : StaticString.Empty;
		if (name == this.currentZoomDescriptorName)
		{
			return;
		}

		StaticString previous = this.currentZoomDescriptorName;
		this.currentZoomDescriptorName = name;
		foreach (Layer layer in this.layers)
		{
			layer.CurrentZoomDescriptorChange(name, previous);
		}
	}

	/// <summary>
	/// The de-zoom that shows that many tiles across the screen.
	/// </summary>
	private float ToNormalizedDeZoom(string horizontalTilePerScreen)
	{
		float tiles = float.Parse(horizontalTilePerScreen, CultureInfo.InvariantCulture);
		return Mathf.Clamp01((tiles - this.minimalHorizontalTilePerScreen) / (this.maximalHorizontalTilePerScreen - this.minimalHorizontalTilePerScreen));
	}
}

using System;
using System.Collections;
using System.Globalization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics.Render;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

/// <summary>
/// The world view technique's layer service: the layers under it (label layers...), the camera's zoom settings, and the
/// zoom descriptors (ranges of the camera's normalized de-zoom); when the de-zoom enters another descriptor's range,
/// each layer is told, and fades in or out.
/// </summary>
public class LayerService : WorldViewTechniqueAncillary, IService, ILayerService
{
	public float AngleAtMaximalElevationValue = 60f;

	public float AngleAtMinimalElevationValue = 40f;

	public AnimationCurve CameraElevationCurveValue = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	/// <summary>
	/// The camera controller evaluates it at its height: from the lowest to the highest elevation of the default movement settings.
	/// </summary>
	public AnimationCurve CameraOrientationCurveValue = AnimationCurve.Linear(10f, 0f, 400f, 1f);

	public float DeltaAzimutValue = 0f;

	public int MaximalHorizontalTilePerScreenValue = 40;

	public int MinimalHorizontalTilePerScreenValue = 10;

	public float ZoomGapValue = 0.1f;

	public float ZoomSmoothSpeedValue = 0.2f;

	public float ZoomSpeedFactorValue = 1f;

	/// <summary>
	/// The zoom descriptors, their minimum and maximum as normalized de-zoom values.
	/// </summary>
	public ZoomDescriptor[] ZoomDescriptors = new ZoomDescriptor[] { new ZoomDescriptor { Name = "Default", MinimumValue = "0", MaximumValue = "1" } };

	private Layer[] layers = new Layer[0];

	private NormalizedDeZoomDescriptor[] normalizedDeZoomDescriptors = new NormalizedDeZoomDescriptor[0];

	private string currentZoomDescriptorName;

	public float AngleAtMaximalElevation { get { return this.AngleAtMaximalElevationValue; } }

	public float AngleAtMinimalElevation { get { return this.AngleAtMinimalElevationValue; } }

	public AnimationCurve CameraElevationCurve { get { return this.CameraElevationCurveValue; } }

	public AnimationCurve CameraOrientationCurve { get { return this.CameraOrientationCurveValue; } }

	public float DeltaAzimut { get { return this.DeltaAzimutValue; } }

	public int MaximalHorizontalTilePerScreen { get { return this.MaximalHorizontalTilePerScreenValue; } }

	public int MinimalHorizontalTilePerScreen { get { return this.MinimalHorizontalTilePerScreenValue; } }

	public float ZoomGap { get { return this.ZoomGapValue; } }

	public float ZoomSmoothSpeed { get { return this.ZoomSmoothSpeedValue; } }

	public float ZoomSpeedFactor { get { return this.ZoomSpeedFactorValue; } }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.layers = base.GetComponentsInChildren<Layer>(true);
		this.normalizedDeZoomDescriptors = Array.ConvertAll(this.ZoomDescriptors, descriptor => new NormalizedDeZoomDescriptor(descriptor, float.Parse(descriptor.MaximumValue, CultureInfo.InvariantCulture), float.Parse(descriptor.MinimumValue, CultureInfo.InvariantCulture)));
		this.currentZoomDescriptorName = null;
		serviceContainer.AddService<ILayerService>(this);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		foreach (Layer layer in this.layers)
		{
			yield return layer.Load(base.WorldViewTechnique);
		}
	}

	public Layer GetLayer<T>() where T : Layer
	{
		return Array.Find(this.layers, layer => layer is T);
	}

	public Layer GetLayer<T>(string layerName) where T : Layer
	{
		return Array.Find(this.layers, layer => layer is T && layer.LayerName == layerName);
	}

	public void UpdateZoomDescriptors(float normalizedDeZoom)
	{
		NormalizedDeZoomDescriptor current = Array.Find(this.normalizedDeZoomDescriptors, descriptor => normalizedDeZoom >= descriptor.MinimumValue && normalizedDeZoom <= descriptor.MaximumValue);
		string name = (current == null) ? null : current.ZoomDescriptor.Name;
		if (name == this.currentZoomDescriptorName)
		{
			return;
		}

		string last = this.currentZoomDescriptorName;
		this.currentZoomDescriptorName = name;
		foreach (Layer layer in this.layers)
		{
			layer.CurrentZoomDescriptorChange(name, last);
		}
	}

	/// <summary>
	/// No descriptor reaches past the camera's maximal de-zoom.
	/// </summary>
	public void TrimZoomDescriptors(float maximumNormalizedDeZoom)
	{
		foreach (NormalizedDeZoomDescriptor descriptor in this.normalizedDeZoomDescriptors)
		{
			descriptor.MaximumValue = Mathf.Min(descriptor.MaximumValue, maximumNormalizedDeZoom);
		}
	}
}

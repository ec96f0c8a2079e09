/*
 * Map layer that fades in or out depending on the camera zoom descriptor. A zoom change sets
 * Direction to +1 or -1 and raises the begin event. Update then moves time by deltaTime in that
 * direction, clamps it to the range 0 to transitionDuration and raises the complete event at
 * either end. Opacity is time divided by duration. For example, with a duration of 2 and a time of
 * 0.5, Opacity is 0.25.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

[Serializable]
public class Layer : global::Cyrotor.Unity.Framework.Behaviour
{
	[SerializeField]
	private float transitionDuration = 1f;

	/// <summary>
	/// Zoom descriptors under which the layer is shown. If the list is null or empty, zoom changes
	/// are ignored and the layer stays as it is.
	/// </summary>
	public string[] ActiveZoomDescriptorNames;

	public string LayerName;

	private float time;

	public float Opacity
	{
		get
		{
			return this.time / this.transitionDuration;
		}
	}

	/// <summary>
	/// +1 while fading in, -1 while fading out, 0 when idle.
	/// </summary>
	protected int Direction { get; private set; }

	protected float TransitionDuration
	{
		get
		{
			return this.transitionDuration;
		}
	}

	public event EventHandler<EventArgs> FadeInBegin;

	public event EventHandler<EventArgs> FadeInComplete;

	public event EventHandler<EventArgs> FadeOutBegin;

	public event EventHandler<EventArgs> FadeOutComplete;

	public void CurrentZoomDescriptorChange(StaticString newZoomDescriptor, StaticString oldZoomDescriptor)
	{
		if (this.ActiveZoomDescriptorNames == null || this.ActiveZoomDescriptorNames.Length == 0)
		{
			return;
		}
		if (Array.Exists<string>(this.ActiveZoomDescriptorNames, (string zoomDescriptorName) => zoomDescriptorName == newZoomDescriptor))
		{
			// Fading in starts only if the layer is not already fully opaque, or if it is
			// currently fading out. A fade that reverses midway continues from the current time.
			if (this.Opacity != 1f || this.Direction < 0)
			{
				this.Direction = 1;
				this.OnFadeInBegin();
			}
		}
		else if ((double)this.Opacity > 0.0 || this.Direction > 0)
		{
			this.Direction = -1;
			this.OnFadeOutBegin();
		}
	}

	public IEnumerator Load(WorldViewTechnique worldViewTechnique)
	{
		yield return this.OnLoad(worldViewTechnique);
		yield break;
	}

	protected virtual void OnFade()
	{
	}

	protected virtual void OnFadeInBegin()
	{
		if (this.FadeInBegin != null)
		{
			this.FadeInBegin(this, new EventArgs());
		}
	}

	protected virtual void OnFadeInComplete()
	{
		if (this.FadeInComplete != null)
		{
			this.FadeInComplete(this, new EventArgs());
		}
	}

	protected virtual void OnFadeOutBegin()
	{
		if (this.FadeOutBegin != null)
		{
			this.FadeOutBegin(this, new EventArgs());
		}
	}

	protected virtual void OnFadeOutComplete()
	{
		if (this.FadeOutComplete != null)
		{
			this.FadeOutComplete(this, new EventArgs());
		}
	}

	protected virtual IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
	{
		yield break;
	}

	protected override void Awake()
	{
		base.Awake();
		this.Direction = 0;
	}

	protected virtual void Update()
	{
		if (this.Direction != 0)
		{
			// Time moves at one unit per second in the current direction, so a full fade takes
			// transitionDuration seconds.
			this.time += Time.deltaTime * this.Direction;
			if (this.Direction > 0)
			{
				if (this.time >= this.transitionDuration)
				{
					this.time = this.transitionDuration;
					this.Direction = 0;
					this.OnFadeInComplete();
				}
			}
			else if (this.Direction < 0 && this.time <= 0f)
			{
				this.time = 0f;
				this.Direction = 0;
				this.OnFadeOutComplete();
			}
			// Runs on every step of a fade, including the step on which it completes.
			this.OnFade();
		}
	}
}

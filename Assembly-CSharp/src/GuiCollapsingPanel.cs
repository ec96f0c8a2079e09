/*
 * Animates a panel between a collapsed and an expanded height when its toggle changes. OnLoad
 * resets the toggle to off and copies both heights from the position modifier.
 * OnApplyHighDefinition rescales them, and OnCollapse writes them back to the modifier before
 * playing its animation forward or in reverse.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;





public class GuiCollapsingPanel : GuiPanel
{
	public AgeModifierPosition PositionModifier;

	public AgeControlToggle CollapseToggle;

	protected float minHeight;

	protected float maxHeight;

	protected virtual void OnApplyHighDefinition(float scale)
	{
		// Scaled heights are rounded to whole pixels, e.g. scale 1.5 turns 41 into 61.5 and then
		// 62.
		this.minHeight = Mathf.Round(scale * this.minHeight);
		this.maxHeight = Mathf.Round(scale * this.maxHeight);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (this.CollapseToggle != null)
		{
			this.CollapseToggle.State = false;
		}
		if (this.PositionModifier != null)
		{
			this.minHeight = this.PositionModifier.StartHeight;
			this.maxHeight = this.PositionModifier.EndHeight;
		}
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		yield break;
	}

	protected virtual void OnCollapse(GameObject obj)
	{
		// The stored heights are written back first, so the modifier animates with any
		// high-definition scaling applied.
		this.PositionModifier.StartHeight = this.minHeight;
		this.PositionModifier.EndHeight = this.maxHeight;
		if (obj.GetComponent<AgeControlToggle>().State)
		{
			this.PositionModifier.StartAnimation();
		}
		else
		{
			this.PositionModifier.StartAnimationReverse();
		}
	}
}

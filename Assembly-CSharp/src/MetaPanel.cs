/*
 * Base panel whose Bind and Unbind do nothing until overridden. Hiding calls Unbind before the
 * base hide runs, and loading sets any attached alpha modifier to fade from 0 to 1.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MetaPanel : GuiPanel
{
	public virtual void Bind(params object[] parameters)
	{
	}

	public virtual AgeTransform GetTooltipAnchor()
	{
		return null;
	}

	public virtual AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return default(AgeTooltipAnchorMode);
	}

	public virtual void Unbind()
	{
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		AgeModifierAlpha modifier = this.GetComponent<AgeModifierAlpha>();
		if (modifier != null)
		{
			modifier.StartAlpha = 0f;
			modifier.EndAlpha = 1f;
		}
	}
}

/*
 * Shows a localized caption centred horizontally under a placement cursor. Bind keeps the cursor
 * only when the first parameter implements the caption interface, and OnShow then calls
 * RefreshContent. RefreshContent localizes the cursor's caption and measures its width with the
 * label's font. It then shifts the width shape left by half that width, and Unbind drops the
 * cursor reference before the base unbinds.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MetaPanelPlacement : MetaPanel
{
	public AgePrimitiveLabel PlacementCaption;

	public AgeTransform WidthShape;

	public IWorldPlacementCursorWithCaption WorldPlacementCursorWithCaption { get; private set; }

	public override AgeTransform GetTooltipAnchor()
	{
		return base.AgeTransform.GetComponent<AgeTransform>();
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.LeftPointed;
	}

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);
		if (parameters.Length == 0)
		{
			return;
		}
		// Any other first parameter leaves the previously bound cursor unchanged.
		if (parameters[0] is IWorldPlacementCursorWithCaption)
		{
			WorldPlacementCursorWithCaption = (parameters[0] as IWorldPlacementCursorWithCaption);
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		PlacementCaption.Text = AgeLocalizer.Instance.LocalizeString(WorldPlacementCursorWithCaption.CaptionText);
		// The text must be assigned before this call, because the width is measured from the
		// label's current text.
		WidthShape.Width = PlacementCaption.Font.ComputeTextWidth(PlacementCaption.Text, false, false);
		// A caption 120 pixels wide gives an offset of -60, so the shape's midpoint sits on its
		// anchor.
		WidthShape.PixelOffsetLeft = -0.5f * WidthShape.Width;
	}

	public override void Unbind()
	{
		if (WorldPlacementCursorWithCaption != null)
		{
			WorldPlacementCursorWithCaption = null;
		}
		base.Unbind();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshContent();
	}
}

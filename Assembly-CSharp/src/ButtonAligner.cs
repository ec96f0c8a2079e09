/*
 * Resizes a button frame to fit its localized label text plus the label's left and right pixel
 * margins. CENTER mode also shifts the frame left by half its new width, so a 120 px frame gets
 * offset -60. Any other mode, or a missing frame, label or font, leaves the frame unchanged.
 */
using Cyrotor.Unity.Localization;
using UnityEngine;

public class ButtonAligner : MonoBehaviour
{
	public AgeTransform ButtonFrame;
	public AgePrimitiveLabel ButtonText;
	public ButtonAlignmentMode AlignmentMode;

	public void Align()
	{
		if (this.ButtonFrame != null && this.ButtonText != null && this.ButtonText.Font)
		{
			if (this.AlignmentMode == ButtonAlignmentMode.LEFT)
			{
				this.ButtonFrame.Width = this.ButtonText.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.ButtonText.Text), false, false) + this.ButtonText.AgeTransform.PixelMarginLeft + this.ButtonText.AgeTransform.PixelMarginRight;
				return;
			}
			if (this.AlignmentMode == ButtonAlignmentMode.CENTER)
			{
				this.ButtonFrame.Width = this.ButtonText.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.ButtonText.Text), false, false) + this.ButtonText.AgeTransform.PixelMarginLeft + this.ButtonText.AgeTransform.PixelMarginRight;
				this.ButtonFrame.PixelOffsetLeft = -0.5f * this.ButtonFrame.Width;
			}
		}
	}
}

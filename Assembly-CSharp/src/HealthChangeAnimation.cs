/*
 * Plays a short floating label showing a signed health change, styled as a gain when the change is
 * positive and as a loss otherwise. Show sets the text, layout and colours, then restarts the
 * position, fade and flash modifiers. Hide makes the whole element transparent.
 */
#region

using UnityEngine;

#endregion

public class HealthChangeAnimation : MonoBehaviour
{
    public AgeTransform AgeTransform;

    public AgePrimitiveImage HealthBackground;
    public AgePrimitiveLabel HealthLabel;
    public AgeModifierPosition GeneralPositionModifier;
    public AgeModifierAlpha GeneralAlphaModifier;

    public AgePrimitiveImage FlashBackground;
    public AgeModifierAlpha FlashAlphaModifier;

    public Color LifeGainColor;
    public Color LifeLossColor;

    public void Show(float healthDiff)
    {
        this.AgeTransform.Alpha = 1.0f;

        this.HealthLabel.Text = GuiFormater.FormatGui(healthDiff, false, true, true, 1);

        // A difference of exactly 0 takes the loss branch.
        if (healthDiff > 0)
        {
            // For a gain, the label is anchored to the bottom and the backgrounds are upright. A
            // loss anchors the label to the top and flips both backgrounds vertically.
            this.HealthLabel.AgeTransform.AttachTop = false;
            this.HealthLabel.AgeTransform.AttachBottom = true;
            this.HealthBackground.FlipVertical = false;
            this.FlashBackground.FlipVertical = false;
            this.HealthBackground.TintColor = this.LifeGainColor;
        }
        else
        {
            this.HealthLabel.AgeTransform.AttachTop = true;
            this.HealthLabel.AgeTransform.AttachBottom = false;
            this.HealthBackground.FlipVertical = true;
            this.FlashBackground.FlipVertical = true;
            this.HealthBackground.TintColor = this.LifeLossColor;
        }

        // Set position modifier
        if (healthDiff > 0)
        {
            // A gain starts at EndY and plays the position animation in reverse; a loss resets X
            // to StartX and plays it forward, so the two cases move in opposite directions.
            this.GeneralPositionModifier.AgeTransform.Y = this.GeneralPositionModifier.EndY;
            this.GeneralPositionModifier.StartAnimationReverse();
        }
        else
        {
            this.GeneralPositionModifier.AgeTransform.X = this.GeneralPositionModifier.StartX;
            this.GeneralPositionModifier.StartAnimation();
        }

        // Set alpha modifier
        this.GeneralAlphaModifier.AgeTransform.Alpha = 0f;
        this.GeneralAlphaModifier.StartAnimation();

        this.FlashAlphaModifier.AgeTransform.Alpha = 1f;
        this.FlashAlphaModifier.StartAnimation();
    }

    public void Hide()
    {
        this.AgeTransform.Alpha = 0.0f;
    }
}

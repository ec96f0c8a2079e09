/*
 * Option row that edits a float option with a slider: Initialize copies range and step from the
 * attribute and picks a number format, RefreshContent moves the slider to the option's value, and
 * drag and release both write the slider value into the option and notify the parent. A click in
 * the surrounding capture area jumps the slider to the cursor and then passes it a mouse-down.
 */
using UnityEngine;

using Cyrotor.Unity.Options;

public class OptionAttributeSlider : OptionAttributeItem
{
    #region Editor fields

    public AgeControlMouseCaptureArea SliderContainer;
    
    public AgeControlSlider Slider;

    #endregion

    public override void Initialize(Option option, OptionsModalPanel parent)
    {
        base.Initialize(option, parent);

        OptionTypeSliderAttribute optionTypeSliderAttribute = this.Option.OptionTypeAttribute as OptionTypeSliderAttribute;

        // Set the range for slider
        this.Slider.MinValue = optionTypeSliderAttribute.MinValue;
        this.Slider.MaxValue = optionTypeSliderAttribute.MaxValue;
        this.Slider.Increment = optionTypeSliderAttribute.Increment;

        // Configure the formated number
        if (this.Slider.MaxValue < 100.0f)
        {
            if (this.Slider.MaxValue < 10.0f)
            {
                this.Slider.ValueFormat = "#####0.00";
            }
            else
            {
                this.Slider.ValueFormat = "#####0.0";
            }
        }
        else 
        {
            this.Slider.ValueFormat = "#####0";
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        this.Slider.CurrentValue = this.Option.GetValue<float>();
    }

    #region Events

    /// <summary>
    /// On mouse down event contained in the slider area.
    /// Allow to use the mouse capture area to change the value of the slider.
    /// </summary>
    /// <param name="obj">
    /// Object which raise the event.
    /// </param>
    private void OnMouseDown(GameObject obj)
    {
        Rect sliderPosition = this.SliderContainer.AgeTransform.GetRenderedPosition();
        // Maps the cursor's horizontal position over the rendered area to a value, e.g. area x
        // 100, width 200 and cursor 150 give 0.25, which over a range of 0 to 40 sets 10.
        float percentValue = (AgeManager.Instance.Cursor.x - sliderPosition.x) / sliderPosition.width;

        this.Slider.CurrentValue = this.Slider.MinValue + (percentValue * (this.Slider.MaxValue - this.Slider.MinValue));

        AgeMouseEventData ageMouseEvent = new AgeMouseEventData();

        // Enter and down are replayed on the slider with a left-button event so the slider
        // receives the click as if it were pressed directly.
        this.Slider.MouseEnter(AgeManager.Instance.Cursor);
        ageMouseEvent.Cursor = AgeManager.Instance.Cursor;
        ageMouseEvent.MouseButtonIndex = (AgeMouseEventData.MouseButtonId)AgeMouseEventData.MouseButtonId.LeftMouseButton;

        this.Slider.MouseDown(ageMouseEvent);
    }

    /// <summary>
    /// On released callback.
    /// Commit the slider value to the option.
    /// </summary>
    /// <param name="obj">
    /// Object which raise the event.
    /// </param>
    private void OnSliderReleasedCB(GameObject obj)
    {
        this.Option.Value = this.Slider.CurrentValue;
        this.parent.OnOptionChanged(this.Option);
    }

    /// <summary>
    /// On dragged callback.
    /// Allow to update option value on the fly.
    /// </summary>
    /// <param name="offset">
    /// Offset.
    /// </param>
    private void OnSliderDraggedCB(Vector2 offset)
    {
        // Every drag step writes and reports the value, so the option changes while dragging, not
        // only on release.
        this.Option.Value = this.Slider.CurrentValue;
        this.parent.OnOptionChanged(this.Option);
    }

    #endregion
}

using UnityEngine;

/// <summary>
/// Tints its element's primitive by the interaction state of its control (normal, hover, on, hover and on),
/// fading from the colour it had to the new one when animated.
/// </summary>
public class AgeModifierColorSwitch : AgeModifier
{
    public Color NormalColor = Color.white;

    public Color HoverColor = Color.white;

    public Color OnColor = Color.white;

    public Color HoverOnColor = Color.white;

    private Color fromColor = Color.white;

    private Color toColor = Color.white;

    /// <summary>
    /// Takes the colour of the state and fades to it.
    /// </summary>
    public void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
    {
        AgePrimitive primitive = this.GetComponent<AgePrimitive>();
        this.fromColor = primitive != null ? primitive.TintColor : this.NormalColor;
        this.toColor = state.On ? (state.Hover ? this.HoverOnColor : this.OnColor) : (state.Hover ? this.HoverColor : this.NormalColor);
        this.StartAnimation();
    }

    /// <summary>
    /// Gives the four colours that RGB, each keeping its alpha, and tints the primitive at once.
    /// </summary>
    public void OverrideRGB(Color color)
    {
        this.NormalColor = new Color(color.r, color.g, color.b, this.NormalColor.a);
        this.HoverColor = new Color(color.r, color.g, color.b, this.HoverColor.a);
        this.OnColor = new Color(color.r, color.g, color.b, this.OnColor.a);
        this.HoverOnColor = new Color(color.r, color.g, color.b, this.HoverOnColor.a);
        this.fromColor = new Color(color.r, color.g, color.b, this.fromColor.a);
        this.toColor = new Color(color.r, color.g, color.b, this.toColor.a);
        this.Apply(1f);
    }

    public override void Apply(float ratio)
    {
        AgePrimitive primitive = this.GetComponent<AgePrimitive>();
        if (primitive != null)
        {
            primitive.TintColor = Color.Lerp(this.fromColor, this.toColor, ratio);
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// A font's metrics. No glyph art ships: every character is a blank cell CharWidth wide and LineHeight high.
/// </summary>
[Serializable]
public class AgeFont
{
    public float LineHeight = 16f;

    /// <summary>
    /// A font tests true when it is set, as the engine's assets do.
    /// </summary>
    public static implicit operator bool(AgeFont font)
    {
        return (object)font != null;
    }

    public float CharWidth = 8f;

    public Material Material;

    /// <summary>
    /// The width of the text in pixels; its colour tags (#RRGGBB#, #REVERT#) count only with withTags.
    /// </summary>
    public float ComputeTextWidth(string text, bool forceCaps, bool withTags)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0f;
        }

        if (!withTags)
        {
            text = AgeUtils.RemoveColorTags(text);
        }

        return text.Length * this.CharWidth;
    }

    /// <summary>
    /// The glyph of the character: its size, its offset from the pen, its place in the font texture (none, as no
    /// glyph art ships) and the pen's advance.
    /// </summary>
    public void GetCharInfo(char character, out Vector2 size, out Vector2 offset, out Rect uv, out float advance)
    {
        size = new Vector2(this.CharWidth, this.LineHeight);
        offset = Vector2.zero;
        uv = new Rect(0f, 0f, 0f, 0f);
        advance = this.CharWidth;
    }
}

using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Helpers of the GUI toolkit: truncating texts to a label's width, colour tags (#RRGGBB# ... #REVERT#), the
/// high-definition scale, roman numerals.
/// </summary>
public static class AgeUtils
{
    private static readonly Regex ColorTag = new Regex("#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|REVERT)#");

    /// <summary>
    /// Whether the GUI is scaled up for high-definition screens.
    /// </summary>
    public static bool HighDefinition { get; set; }

    public static float HighDefinitionFactor
    {
        get { return 1.5f; }
    }

    public static float CurrentUpscaleFactor()
    {
        return AgeUtils.HighDefinition ? AgeUtils.HighDefinitionFactor : 1f;
    }

    public static string RemoveColorTags(string text)
    {
        return AgeUtils.ColorTag.Replace(text, string.Empty);
    }

    /// <summary>
    /// The text without its colour tags, into the builder.
    /// </summary>
    public static void CleanLine(string text, ref StringBuilder cleanLine)
    {
        cleanLine.Length = 0;
        cleanLine.Append(AgeUtils.RemoveColorTags(text ?? string.Empty));
    }

    /// <summary>
    /// The tag that colours the text after it: "#RRGGBB#".
    /// </summary>
    public static void ColorToHexaKey(Color color, out string hexaKey)
    {
        hexaKey = "#" + AgeUtils.ToHexa(color.r) + AgeUtils.ToHexa(color.g) + AgeUtils.ToHexa(color.b) + "#";
    }

    /// <summary>
    /// The text, cut and ended with three truncation characters when it is wider than the label.
    /// </summary>
    public static void TruncateString(string text, AgePrimitiveLabel label, out string truncated, char truncationChar = '.')
    {
        truncated = AgeUtils.Truncate(text ?? string.Empty, string.Empty, label, truncationChar);
    }

    /// <summary>
    /// The localized format with the variable replaced by the value, the value cut so that the whole fits the label.
    /// </summary>
    public static void TruncateStringWithSubst(string format, string variable, string value, AgePrimitiveLabel label, ref string result, char truncationChar)
    {
        string localized = AgeLocalizer.Instance.LocalizeString(format);
        int at = localized.IndexOf(variable);
        if (at < 0)
        {
            result = localized;
            return;
        }

        string before = localized.Substring(0, at);
        string after = localized.Substring(at + variable.Length);
        result = before + AgeUtils.Truncate(value ?? string.Empty, before + after, label, truncationChar) + after;
    }

    /// <summary>
    /// The text followed by the suffix, the text cut so that the whole fits the label.
    /// </summary>
    public static void TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, ref string result, char truncationChar)
    {
        result = AgeUtils.Truncate(text ?? string.Empty, suffix, label, truncationChar) + suffix;
    }

    public static string ToRoman(int number)
    {
        int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
        StringBuilder roman = new StringBuilder();
        for (int index = 0; index < values.Length; index++)
        {
            for (; number >= values[index]; number -= values[index])
            {
                roman.Append(numerals[index]);
            }
        }

        return roman.ToString();
    }

    private static string ToHexa(float component)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(component) * 255f).ToString("X2");
    }

    private static string Truncate(string text, string rest, AgePrimitiveLabel label, char truncationChar)
    {
        float width = label != null && label.AgeTransform != null ? label.AgeTransform.Width : 0f;
        if (width <= 0f || label.Font.ComputeTextWidth(text + rest, label.ForceCaps, false) <= width)
        {
            return text;
        }

        string ellipsis = new string(truncationChar, 3);
        int length = text.Length;
        while (length > 0 && label.Font.ComputeTextWidth(text.Substring(0, length) + ellipsis + rest, label.ForceCaps, false) > width)
        {
            length--;
        }

        return text.Substring(0, length) + ellipsis;
    }
}

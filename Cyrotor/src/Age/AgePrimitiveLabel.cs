using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text. Text holds what the code gives (a "%Key" or a plain text); ComputeText makes the lines shown: the
/// localized text (through AgeLocalizer), in capitals with ForceCaps, split at line breaks and, with WordWrap,
/// wrapped to the element's width; the element grows to the height of the lines.
/// </summary>
public class AgePrimitiveLabel : AgePrimitive
{
    public AgeFont Font = new AgeFont();

    public bool ForceCaps;

    public bool WordWrap = true;

    public bool DontFormatSymbols;

    public AgeTextAnchor Alignement = AgeTextAnchor.MiddleCenter;

    [SerializeField]
    private string text = string.Empty;

    [SerializeField]
    private List<string> textLines = new List<string>();

    public string Text
    {
        get
        {
            return this.text;
        }

        set
        {
            this.text = value ?? string.Empty;
            this.ComputeText();
        }
    }

    /// <summary>
    /// The lines shown.
    /// </summary>
    public List<string> TextLines
    {
        get { return this.textLines; }
    }

    /// <summary>
    /// Sets the text (its lines are computed as when Text is set).
    /// </summary>
    public void ForceText(string value)
    {
        this.Text = value;
    }

    public void ComputeText()
    {
        this.textLines = new List<string>();
        string shown = AgeLocalizer.Instance.LocalizeString(this.text);
        if (this.ForceCaps)
        {
            shown = shown.ToUpperInvariant();
        }

        AgeTransform ageTransform = this.AgeTransform;
        float width = ageTransform != null ? ageTransform.Width : 0f;
        foreach (string paragraph in shown.Replace("\r", string.Empty).Split('\n'))
        {
            if (!this.WordWrap || width <= 0f)
            {
                this.textLines.Add(paragraph);
                continue;
            }

            string line = string.Empty;
            foreach (string word in paragraph.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && this.Font.ComputeTextWidth(longer, this.ForceCaps, false) > width)
                {
                    this.textLines.Add(line);
                    line = word;
                }
                else
                {
                    line = longer;
                }
            }

            this.textLines.Add(line);
        }

        if (ageTransform != null && shown.Length > 0)
        {
            ageTransform.Height = System.Math.Max(ageTransform.Height, this.textLines.Count * this.Font.LineHeight);
        }
    }
}

using System.Collections.Generic;

/// <summary>
/// A text. Text holds what the code gives (a "%Key" or a plain text); ComputeText makes the lines shown: the
/// localized text (through AgeLocalizer), in capitals with ForceCaps, split at line breaks and, with WordWrap,
/// wrapped to the element's width.
/// </summary>
public class AgePrimitiveLabel : AgePrimitive
{
    public AgeFont Font = new AgeFont();

    public bool ForceCaps;

    public bool WordWrap = true;

    public bool DontFormatSymbols;

    public AgeTextAnchor Alignement = AgeTextAnchor.MiddleCenter;

    private string text = string.Empty;

    private List<string> textLines = new List<string>();

    private bool dirty = true;

    public string Text
    {
        get
        {
            return this.text;
        }

        set
        {
            this.text = value ?? string.Empty;
            this.dirty = true;
        }
    }

    /// <summary>
    /// The lines shown, computed from Text when it changed.
    /// </summary>
    public List<string> TextLines
    {
        get
        {
            if (this.dirty)
            {
                this.ComputeText();
            }

            return this.textLines;
        }
    }

    /// <summary>
    /// Sets the text and computes its lines at once.
    /// </summary>
    public void ForceText(string value)
    {
        this.Text = value;
        this.ComputeText();
    }

    public void ComputeText()
    {
        this.dirty = false;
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
    }
}

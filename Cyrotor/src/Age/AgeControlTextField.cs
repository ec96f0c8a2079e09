using UnityEngine;

/// <summary>
/// A text field editing the text of its label (the first AgePrimitiveLabel of its element and children): typed
/// characters are kept when they are among ValidChars (any when empty) and within TextMaxLength; validating
/// (the Enter key) sends OnValidateMethod to OnValidateObject with the field's GameObject.
/// </summary>
public class AgeControlTextField : AgeControl
{
    public string ValidChars = string.Empty;

    public int TextMaxLength = 256;

    public string OnValidateMethod = "OnValidateCB";

    public GameObject OnValidateObject;

    public AgeControlTextField()
    {
        this.IsKeyExclusive = true;
    }

    public AgePrimitiveLabel Label
    {
        get { return this.GetComponentInChildren<AgePrimitiveLabel>(); }
    }

    /// <summary>
    /// Replaces the text of the field.
    /// </summary>
    public void ReplaceInputText(string text)
    {
        AgePrimitiveLabel label = this.Label;
        if (label != null)
        {
            label.Text = string.Empty;
            this.Type(text);
        }
    }

    /// <summary>
    /// Types the characters at the end of the text, as the keyboard does.
    /// </summary>
    public void Type(string characters)
    {
        AgePrimitiveLabel label = this.Label;
        if (label == null || characters == null)
        {
            return;
        }

        string labelText = label.Text;
        foreach (char character in characters)
        {
            if (labelText.Length < this.TextMaxLength && (string.IsNullOrEmpty(this.ValidChars) || this.ValidChars.IndexOf(character) >= 0))
            {
                labelText += character;
            }
        }

        label.Text = labelText;
    }

    public void Validate()
    {
        if (this.IsEnabled())
        {
            this.Send(this.OnValidateObject, this.OnValidateMethod);
        }
    }
}

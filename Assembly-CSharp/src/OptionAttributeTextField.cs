/*
 * Option row that edits a string option in a text field whose length and allowed characters come
 * from the option's attribute. The label's text is shown on refresh and copied back into the
 * option when focus leaves the field, which also tells the parent panel about the change.
 */
using UnityEngine;

using Cyrotor.Unity.Options;

public class OptionAttributeTextField : OptionAttributeItem
{
    #region Editor fields

    public AgeControlTextField TextField;
    
    public AgePrimitiveLabel TextFieldLabel;

    #endregion

    #region Methods

    public override void Initialize(Option option, OptionsModalPanel parent)
    {
        base.Initialize(option, parent);

        OptionTypeTextfieldAttribute optionTypeTextfieldAttribute = this.Option.OptionTypeAttribute as OptionTypeTextfieldAttribute;

        this.TextField.TextMaxLength = optionTypeTextfieldAttribute.MaxLength;
        this.TextField.ValidChars = optionTypeTextfieldAttribute.ValidChars;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        this.TextFieldLabel.Text = this.Option.GetValue<string>();
    }

    #endregion

    #region Events

    /// <summary>
    /// Event triggered on field lost focus.
    /// Validation of user texfield entry.
    /// </summary>
    /// <param name="obj">
    /// GameObject, which raise the event.
    /// </param>
    private void OnTextFieldFocusLost(GameObject obj)
    {
        // The value is read from TextFieldLabel, the same label RefreshContent fills.
        this.Option.Value = this.TextFieldLabel.Text;
        this.parent.OnOptionChanged(this.Option);
    }

    /// <summary>
    /// Event triggered on validation of user textfield entry.
    /// </summary>
    /// <param name="obj">
    /// GameObject, which raise the event.
    /// </param>
    private void OnValidateTextField(GameObject obj)
    {
        // Writes no value itself; only OnTextFieldFocusLost copies the text into the option.
        AgeManager.Instance.FocusedControl = null;
    }

    #endregion
}

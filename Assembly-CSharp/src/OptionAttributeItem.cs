/*
 * Base row for one option in the options dialog: Initialize stores the option and the owning
 * panel, sets the title and an optional tooltip from localization keys built from the option's
 * title, and enables or disables the row from its constraint. Subclasses extend Initialize and
 * RefreshContent and call the base first, so the constraint is checked on both paths.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;

public class OptionAttributeItem : MonoBehaviour
{
    public AgePrimitiveLabel TitleLabel;

    #region Properties

    public Option Option { get; protected set; }

    #endregion

    #region Members

    protected OptionsModalPanel parent;

    #endregion

    #region Methods

    public virtual void Initialize(Option option, OptionsModalPanel parent)
    {
        // Cache the values
        this.Option = option;
        this.parent = parent;

        // Configure the static parts of the control
        TitleLabel.Text = "%Option" + Option.OptionTypeAttribute.Title + "Title";

        // Set the tooltip if exits
        string optionDescription = "%Option" + Option.OptionTypeAttribute.Title + "Description";

        // The tooltip is set only when localizing the description key yields text different from
        // the key itself.
        if (optionDescription != AgeLocalizer.Instance.LocalizeString(optionDescription))
        {
            TitleLabel.AgeTransform.AgeTooltip.Content = optionDescription;
        }

        this.CheckConstraint();
    }

    public virtual void RefreshContent()
    {
        this.CheckConstraint();
    }

    /// <summary>
    /// Check if all dependencies are satisfied.
    /// </summary>
    /// <returns>
    /// Always true.
    /// </returns>
    public virtual bool CheckConstraint()
    {
        // Unconstrained options are never disabled here, so such a row keeps whatever enabled
        // state its transform already had.
        if (this.Option.Constrained)
        {
            // Disable the entire transform
            bool value = this.Option.CheckConstraint();
            this.GetComponent<AgeTransform>().Enable = value;
        }

        return true;
    }

    #endregion

}

/*
 * Tab button for one settings category: Initialize derives its title key and icon name from the
 * category, e.g. "Audio" gives "%OptionToggleAudioTitle" and "OptionToggleAudioIcon", and a switch
 * only forwards to the parent panel, which sets every toggle's state.
 */
using System;
using UnityEngine;

public class OptionsTabToggle : MonoBehaviour 
{
    #region	Editor fields

    public AgeControlToggle Toggle;

    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveImage TitleIcon;

    #endregion

    #region Properties

    public string CategoryName { get; private set; }

    #endregion

    #region Members

    private OptionsModalPanel parent;

    #endregion

    #region Methods

    public void Initialize(string applicationSettingsCategory, OptionsModalPanel parent)
    {
        this.TitleLabel.Text = "%OptionToggle" + applicationSettingsCategory + "Title";
        this.TitleIcon.Image = AgeManager.Instance.FindDynamicTexture("OptionToggle" + applicationSettingsCategory + "Icon");
        this.CategoryName = applicationSettingsCategory;
        // Initialize must run before the first switch, since OnSwitchCB calls through this
        // reference.
        this.parent = parent;
    }

    #endregion

    #region Events

    /// <summary>
    /// Switch event.
    /// Broadcast the notification at the parent.
    /// </summary>
    /// <param name="obj">
    /// Object which raise the event.
    /// </param>
    private void OnSwitchCB(GameObject obj)
    {
        this.parent.OnTabToggleSwitch(this);
    }

    #endregion
}

/*
 * Modal options dialog that builds one tab toggle and one tab panel per settings category, keyed
 * by category name, and keeps one category shown at a time. Show backs up every panel's settings
 * before the user edits, and option rows report edits through OnOptionChanged, which enables the
 * validate button. Validation commits every panel and, when any commit reports a change, asks for
 * confirmation with a timeout; a Cancel answer restores the backup, commits it again and stays
 * open. Cancelling the dialog itself restores only when something changed, then hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.Localization;

public class OptionsModalPanel : GuiModalPanel
{
    #region Editor properties

    public AgeTransform TabTogglesTable;

    public AgeTransform TabPanelsContainer;

    public AgeControlButton CancelButton;

    public AgeControlButton ValidateButton;

    public Transform OptionsTabTogglePrefab;

    public Transform OptionsTabPanelPrefab;

    #endregion

    #region Members

    /// <summary>
    /// Both dictionaries are keyed by category name such as "Video"; OnValidateCB and
    /// OnValidateConfirmation compare those keys to pick out the video panel.
    /// </summary>
    private Dictionary<string, OptionsTabToggle> tabToggles;

    private Dictionary<string, OptionsTabPanel> tabPanels;

    #endregion

    #region Properties

    public Option[] Options { get; private set; }

    /// <summary>
    /// Set during OnValidateCB when at least one panel's CommitSettings returns true, and cleared
    /// again before the confirmation box opens.
    /// </summary>
    private bool ConfirmationRequired { get; set; }

    /// <summary>
    /// Name of the tab currently shown; Load sets it to the first category only if it is still
    /// empty, and both RefreshContent and EnforceRadio follow it.
    /// </summary>
    private string CurrentApplicationSettingsCategory { get; set; }

    /// <summary>
    /// Reset to false on every Show; it becomes true on the first OnOptionChanged and decides
    /// whether HandleCancelRequest restores the backup.
    /// </summary>
    private bool SomeApplicationSettingHasChanged { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Backup the settings of all <see cref="OptionsTabPanel"/>.
    /// </summary>
    public void BackupApplicationSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> tabPanelEntry in this.tabPanels)
        {
            tabPanelEntry.Value.BackupSettings();
        }
    }

    public override bool HandleCancelRequest()
    {
        // With no reported change the backup matches the live settings, so restoring is skipped.
        if (this.SomeApplicationSettingHasChanged)
        {
            this.RestoreSettings();
        }

        this.Hide(false);
        return base.HandleCancelRequest();
    }

    /// <summary>
    /// Load the <see cref="OptionsModalPanel"/> into the GUI.
    /// </summary>
    public override void Load()
    {
        base.Load();
        this.tabPanels = new Dictionary<string, OptionsTabPanel>();
        this.tabToggles = new Dictionary<string, OptionsTabToggle>();

        // Retrieve the tab targets
        Dictionary<string, Type> targets = new Dictionary<string, Type>();
        targets.Add("Audio", typeof(IAudioSettingsService));
        targets.Add("Video", typeof(IVideoSettingsService));
        targets.Add("AdvancedVideo", typeof(IAdvancedVideoSettingsService));
        targets.Add("UI", typeof(IGuiSettingsService));
        targets.Add("Notifications", typeof(IGuiNotificationSettingsService));

        // The index only makes the object names distinct, e.g. "0TabToggle" and "0TabPanel" for
        // the first category.
        int index = 0;
        foreach (KeyValuePair<string, Type> target in targets)
        {
            string settingsCategory = target.Key;
            Type typeOfServiceProvider = target.Value;

            // Check that the service provider is available
            if (typeOfServiceProvider == null)
            {
                continue;
            }

            // Only the first category reached sets the default; later ones leave it alone, and a
            // category kept from an earlier Load is not overwritten.
            if (string.IsNullOrEmpty(this.CurrentApplicationSettingsCategory))
            {
                // Force the default panel
                this.CurrentApplicationSettingsCategory = settingsCategory;
            }

            // Create the matching toggle and panel
            this.AddCategoryToggleAndPanel(index, settingsCategory, typeOfServiceProvider, targets.Count);
            index++;
        }
    }

    /// <summary>
    /// Unload the <see cref="OptionsModalPanel"/> from the GUI.
    /// </summary>
    public override void Unload()
    {
        base.Unload();

        // Destroy GameObjects
        if (this.tabToggles != null)
        {
            foreach (KeyValuePair<string, OptionsTabToggle> tabToggleEntry in this.tabToggles)
            {
                Destroy(tabToggleEntry.Value.gameObject);
            }
        }

        if (this.tabPanels != null)
        {
            foreach (KeyValuePair<string, OptionsTabPanel> tabPanelEntry in this.tabPanels)
            {
                Destroy(tabPanelEntry.Value.gameObject);
            }
        }
    }

    /// <summary>
    /// Event triggered on option changed. Update the panel to manage confirmation.
    /// </summary>
    /// <param name="option">
    /// Option.
    /// </param>
    public void OnOptionChanged(Option option)
    {
        // Only the first change of a session enables the validate button; later changes find the
        // flag already set and do nothing.
        if (!this.SomeApplicationSettingHasChanged)
        {
            this.SomeApplicationSettingHasChanged = true;
            this.ValidateButton.AgeTransform.Enable = true;
        }
    }

    /// <summary>
    /// Event triggered, when the tabtoggle is changed. Update all displayed options.
    /// </summary>
    /// <param name="tabToggle">
    /// Toggle tab.
    /// </param>
    public void OnTabToggleSwitch(OptionsTabToggle tabToggle)
    {
        // Clicking the tab already shown skips the swap, but EnforceRadio still runs so that
        // toggle is forced back on.
        if (tabToggle.CategoryName != this.CurrentApplicationSettingsCategory)
        {
            this.tabPanels[this.CurrentApplicationSettingsCategory].Hide(false);
            this.CurrentApplicationSettingsCategory = tabToggle.CategoryName;
            this.tabPanels[this.CurrentApplicationSettingsCategory].Show();
        }

        this.EnforceRadio();
    }

    /// <summary>
    /// Refresh content.
    /// </summary>
    public override void RefreshContent()
    {
        // Every panel is visited: the current one is shown or refreshed and any other visible one
        // is hidden, so only the current panel remains visible.
        foreach (KeyValuePair<string, OptionsTabPanel> tabPanelEntry in this.tabPanels)
        {
            if (tabPanelEntry.Key == this.CurrentApplicationSettingsCategory)
            {
                // Show the panel
                tabPanelEntry.Value.ShowOrRefresh();
            }
            else if (tabPanelEntry.Value.IsVisible)
            {
                // Hide the panel
                tabPanelEntry.Value.Hide(false);
            }
        }
    }

    public void RestoreSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> tabPanelEntry in this.tabPanels)
        {
            tabPanelEntry.Value.RestoreSettings();
        }
    }

    /// <summary>
    /// Show the <see cref="OptionsModalPanel"/> in the GUI
    /// </summary>
    /// <param name="parameters">
    /// The parameters to be used in the <see cref="OptionsModalPanel"/>
    /// </param>
    public override void Show(params object[] parameters)
    {
        base.Show();

        // The backup is taken before anything can change, so it is the point RestoreSettings
        // returns to on both cancel paths.
        this.BackupApplicationSettings();
        this.RefreshContent();

        this.SomeApplicationSettingHasChanged = false;
        this.CancelButton.AgeTransform.Enable = true;
        // Validate stays disabled until OnOptionChanged reports the first edit.
        this.ValidateButton.AgeTransform.Enable = false;

        this.EnforceRadio();
    }

    #endregion

    #region Overrrides

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    #endregion

    #region Private Methods
    
    /// <summary>
    /// Add a new pair of toggle and panel.
    /// </summary>
    /// <param name="index">
    /// Index.
    /// </param>
    /// <param name="categoryName">
    /// Category name.
    /// </param>
    /// <param name="typeOfServiceProvider">
    /// Type of service provider.
    /// </param>
    /// <param name="numberOfCategories">
    /// Number of categories.
    /// </param>
    private void AddCategoryToggleAndPanel(int index, string categoryName, Type typeOfServiceProvider, int numberOfCategories)
    {
        // Splits the table width evenly after removing the spacing between toggles, e.g. width
        // 600, spacing 10 and 5 categories give floor((600 - 40) / 5) = 112.
        float width = Mathf.Floor((this.TabTogglesTable.Width - (this.TabTogglesTable.HorizontalSpacing * (numberOfCategories - 1))) / numberOfCategories);

        // Configure the GameObject for toggle
        string toggleName = index + "TabToggle";
        AgeTransform child = this.TabTogglesTable.InstanciateChild(this.OptionsTabTogglePrefab, toggleName);
        OptionsTabToggle optionsTab = child.GetComponent<OptionsTabToggle>();
        optionsTab.Initialize(categoryName, this);
        // Dictionary.Add throws if the same category name is added twice.
        this.tabToggles.Add(categoryName, optionsTab);

        child.Width = width;

        // Configure the GameObject for panel
        string panelName = index + "TabPanel";
        AgeTransform panelChild = this.TabPanelsContainer.InstanciateChild(this.OptionsTabPanelPrefab, panelName);
        OptionsTabPanel optionsTabPanel = panelChild.GetComponent<OptionsTabPanel>();
        // The panel receives the service interface type for its category and is loaded right after
        // initialization, before the dialog is first shown.
        optionsTabPanel.Initialize(typeOfServiceProvider, this);
        optionsTabPanel.Load();
        this.tabPanels.Add(categoryName, optionsTabPanel);
    }

    /// <summary>
    /// Makes the toggles behave as a radio group: only the current category's toggle is on and
    /// every other one is switched off.
    /// </summary>
    private void EnforceRadio()
    {
        foreach (KeyValuePair<string, OptionsTabToggle> tabToggleEntry in this.tabToggles)
        {
            tabToggleEntry.Value.Toggle.State = tabToggleEntry.Key == this.CurrentApplicationSettingsCategory;
        }
    }

    #endregion

    #region Event

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// Validate button on click.
    /// </summary>
    /// <param name="obj">
    /// Object which raise the event.
    /// </param>
    private void OnValidateCB(GameObject obj)
    {
        // Every panel is committed, even after one has already reported a change.
        this.ConfirmationRequired = false;

        foreach (var tabPanelEntry in this.tabPanels)
        {
            // A true result marks this panel as needing confirmation; panels returning false are
            // skipped.
            var commit = tabPanelEntry.Value.CommitSettings();
            if (!commit)
            {
                continue;
            }

            this.ConfirmationRequired = true;
            if (tabPanelEntry.Key == "Video")
            {
                // Change the display settings right away, as the confirmation popup is a modal popup displayed in the centre of the screen
                var videoSettingsService = Services.GetService<IVideoSettingsService>();
                videoSettingsService.ChangeDisplaySettings();
            }
        }

        if (this.ConfirmationRequired)
        {
            // Cleared before the box opens, so the flag does not stay set between validations.
            this.ConfirmationRequired = false;

            string message = AgeLocalizer.Instance.LocalizeString("%YouHaveNSecondsToValidate");
            // The answer, including Cancel, is handled by OnValidateConfirmation; the final
            // argument is the timeout given to the box.
            MessagePanel.Instance.ShowWithTimeout(
                message,
                "%Confirmation",
                MessagePanelButtons.OkCancel,
                this.OnValidateConfirmation,
                MessagePanelType.INFORMATIVE,
                10);
        }
        else
        {
            // With nothing to confirm, the dialog closes at once.
            this.Hide(false);
        }
    }

    private void OnValidateConfirmation(object sender, MessagePanelResultEventArgs e)
    {
        // On Cancel the backup is restored and committed again, the display mode is re-applied for
        // the video tab, and the dialog stays open with refreshed rows.
        if (e.Result == MessagePanelResult.Cancel)
        {
            this.RestoreSettings();
            foreach (var tabPanelEntry in this.tabPanels)
            {
                var commit = tabPanelEntry.Value.CommitSettings();
                if (!commit || tabPanelEntry.Key != "Video")
                {
                    continue;
                }

                var videoSettingsService = Services.GetService<IVideoSettingsService>();
                videoSettingsService.ChangeDisplaySettings();
            }

            this.RefreshContent();
        }
        else
        {
            // Any other result keeps the committed settings and closes the dialog.
            this.Hide(false);
        }
    }

    #endregion
}

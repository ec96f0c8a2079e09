/*
 * Shows a unit design's name, portrait, description, affinity and class, and lets the player
 * rename the design. OnShow needs a UnitDesign as its first parameter; Bind supplies the parent
 * modal and the empire whose defense department acts as the design database. In create mode the
 * typed name is checked for blanks, the placeholder and the names of other designs; the result is
 * shown through colors and reported to the parent. On focus loss or confirmation, a valid name is
 * trimmed and stored on the design; otherwise the label reverts.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitInfoPanel : GuiPanel
{
    /// <summary>
    /// Applied on load as the name text field's maximum length.
    /// </summary>
    public static int DesignNameMaxLength = 20;

    private UnitDesignModalPanel parent;

    private IUnitDesignDatabase unitDesignDatabase;

    public AgeControlTextField UnitNameTF;

    public AgePrimitiveLabel UnitName;

    public AgePrimitiveImage UnitNameSelectionFrame;

    public AgeTooltip UnitNameTooltip;

    public AgePrimitiveLabel UnitFaction;

    public AgePrimitiveLabel UnitClass;

    public AgePrimitiveImage UnitPortrait;

    public AgeControlScrollView UnitDescriptionScrollView;

    public AgePrimitiveLabel UnitDescriptionLabel;

    /// <summary>
    /// Receives the truncated class title through the out argument of AgeUtils.TruncateString.
    /// </summary>
    private string truncatedText = string.Empty;

    public UnitDesign UnitDesign
    {
        get;
        private set;
    }

    private bool IsNameValid
    {
        get;
        set;
    }

    public void Bind(UnitDesignModalPanel parent, Empire empire)
    {
        this.parent = parent;
        this.unitDesignDatabase = empire.GetAgency<DepartmentOfDefense>();
    }

    public void Unbind()
    {
        this.unitDesignDatabase = null;
        this.parent = null;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // In create mode a typed name is kept and an empty one is replaced by the localized
        // placeholder; otherwise the label shows the design's title truncated to fit the label.
        if (base.GuiService.GetGuiPanel<UnitDesignModalPanel>().CreateMode)
        {
            if (string.IsNullOrEmpty(this.UnitName.Text))
            {
                this.UnitName.Text = AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName");
            }
        }
        else
        {
            this.UnitName.Text = GuiUnitDesign.GetTruncatedTitle(this.UnitDesign, this.UnitName);
        }
        GuiElement guiElement;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.UnitDesign.UnitBodyDefinition.Name, out guiElement))
        {
            Texture2D image;
            if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
            {
                this.UnitPortrait.Image = image;
            }
            // The label height is reset before the new description is assigned, and the scroll
            // view is then reset to the top.
            this.UnitDescriptionLabel.AgeTransform.Height = 0f;
            this.UnitDescriptionLabel.Text = guiElement.Description;
            this.UnitDescriptionScrollView.ResetUp();
        }
        else
        {
            // Without a GUI element for the body, only the portrait is cleared; the description
            // keeps its previous text.
            this.UnitPortrait.Image = null;
        }
        this.ShowUnitDesignAffinity();
        this.ShowUnitDesignClass();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Disabling the field and clearing the design make ChangeDesignNameIfValid do nothing
        // until the next show.
        this.UnitNameTF.AgeTransform.Enable = false;
        this.UnitDesign = null;
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Called with no parameters this throws; a first parameter that is not a UnitDesign hides
        // the panel instead.
        this.UnitDesign = (parameters[0] as UnitDesign);
        if (this.UnitDesign == null)
        {
            this.Hide(false);
            yield break;
        }
        this.RefreshContent();
        // Validation runs right after the refresh, so the name colors and the parent's valid flag
        // match the name on screen.
        this.ValidateDesignName();
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.UnitNameTF.ValidChars = AgeLocalizer.Instance.LocalizeString("%UnitDesignValidChars");
        this.UnitNameTF.TextMaxLength = UnitInfoPanel.DesignNameMaxLength;
        yield break;
    }

    private void ChangeDesignNameIfValid()
    {
        if (this.UnitDesign == null)
        {
            return;
        }
        // Example: a valid "  Scouts " is stored as "Scouts"; an invalid name puts the stored
        // UserDefinedName back on the label, and if that is empty, the placeholder is shown. Past
        // the null check, the parent is notified in every case.
        if (this.ValidateDesignName())
        {
            this.UnitDesign.UserDefinedName = this.UnitName.Text.Trim();
        }
        else
        {
            this.UnitName.Text = this.UnitDesign.UserDefinedName;
        }
        if (string.IsNullOrEmpty(this.UnitName.Text))
        {
            this.UnitName.Text = AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName");
        }
        this.parent.OnChangeDesignName();
    }

    private bool IsDesignNameAlreadyUsed()
    {
        // The check runs on the trimmed, lower-cased text, and matching the placeholder counts as
        // used, so the placeholder itself can never be saved as a name.
        string designName = this.UnitName.Text.Trim().ToLower();
        if (designName == AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName").ToLower())
        {
            return true;
        }
        IEnumerable<UnitDesign> registeredUnitDesignsAsEnumerable = this.unitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable();
        using (IEnumerator<UnitDesign> enumerator = registeredUnitDesignsAsEnumerable.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                UnitDesign unitDesign = enumerator.Current;
                // The design being edited is skipped so it never conflicts with itself. Each other
                // design is compared by its raw name, its localized name and the localized title
                // of its GUI element, and the first match ends the search.
                if (unitDesign != this.UnitDesign)
                {
                    if (unitDesign.Name.ToString().ToLower() == designName)
                    {
                        return true;
                    }
                    if (unitDesign.LocalizedName.ToLower() == designName)
                    {
                        return true;
                    }
                    GuiElement guiElement;
                    if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unitDesign.Name, out guiElement))
                    {
                        string localizedTitle = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                        if (localizedTitle.ToLower() == designName.ToLower())
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    private void OnChangeNameCB(GameObject obj)
    {
        this.ValidateDesignName();
    }

    private void OnNameFocusCB(GameObject obj)
    {
        // The field is cleared on focus only if it still shows the placeholder, so the player
        // starts typing into an empty field.
        if (this.UnitName.Text == AgeLocalizer.Instance.LocalizeString("%UnitDesignEnterName"))
        {
            this.UnitNameTF.ReplaceInputText(string.Empty);
        }
    }

    private void OnNameFocustLostCB(GameObject obj)
    {
        this.ChangeDesignNameIfValid();
    }

    private void OnValidateNameCB(GameObject obj)
    {
        // Clearing the focused control ends the text editing before the name is applied.
        AgeManager.Instance.FocusedControl = null;
        this.ChangeDesignNameIfValid();
    }

    private void ShowUnitDesignAffinity()
    {
        // Uses the first descriptor of type "Affinity" that has a GUI element; if none has one,
        // the faction text and tooltip keep their previous values.
        IEnumerable<SimulationDescriptor> descriptors = this.UnitDesign.UnitBodyDefinition.GetDescriptors();
        foreach (SimulationDescriptor descriptor in descriptors)
        {
            GuiElement guiElement;
            if (descriptor.Type == "Affinity" && base.GuiService.GuiPanelHelper.TryGetGuiElement(descriptor.Name, out guiElement))
            {
                this.UnitFaction.Text = guiElement.Title;
                this.UnitFaction.AgeTransform.AgeTooltip.Content = guiElement.Description;
                break;
            }
        }
    }

    private void ShowUnitDesignClass()
    {
        GuiElement guiElement;
        if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.UnitDesign.UnitBodyDefinition.SubCategory, out guiElement))
        {
            string inputString = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
            // The localized class title is truncated against the UnitName label, with '.' passed
            // as the truncation character.
            AgeUtils.TruncateString(inputString, this.UnitName, out this.truncatedText, '.');
            this.UnitClass.Text = this.truncatedText;
            this.UnitClass.AgeTransform.AgeTooltip.Content = guiElement.Description;
            return;
        }
        this.UnitClass.Text = string.Empty;
    }

    private bool ValidateDesignName()
    {
        // Outside create mode the name is always reported valid and the selection frame is made
        // fully transparent.
        if (!base.GuiService.GetGuiPanel<UnitDesignModalPanel>().CreateMode)
        {
            this.UnitName.TintColor = Color.white;
            this.UnitNameSelectionFrame.TintColor = new Color(1f, 1f, 1f, 0f);
            this.UnitNameTooltip.Content = null;
            this.parent.SetNameValid(true);
            return true;
        }
        bool nameValid = true;
        // An empty or all-whitespace name fails before the duplicate check runs; the tooltip
        // content set here is a localization key.
        if (this.UnitName.Text.Trim().Length == 0)
        {
            nameValid = false;
            this.UnitNameTooltip.Content = "%UnitDesignNameCannotBeEmptyDescription";
        }
        else if (this.IsDesignNameAlreadyUsed())
        {
            nameValid = false;
            this.UnitNameTooltip.Content = "%UnitDesignNameAlreadyExistsDescription";
        }
        if (nameValid)
        {
            this.UnitName.TintColor = Color.white;
            this.UnitNameSelectionFrame.TintColor = Color.white;
            this.UnitNameTooltip.Content = null;
            this.parent.SetNameValid(true);
        }
        else
        {
            // An invalid name turns the label and frame red and keeps the tooltip message chosen
            // above.
            this.UnitName.TintColor = Color.red;
            this.UnitNameSelectionFrame.TintColor = Color.red;
            this.parent.SetNameValid(false);
        }
        return nameValid;
    }
}

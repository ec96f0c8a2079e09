/*
 * Option row that shows a drop list: Initialize fills the item and tooltip tables from the
 * attribute's Items, RefreshContent selects the entry matching the option's current value, and a
 * selection writes the chosen item back and notifies the parent panel. Items and displayed entries
 * share one index, which lets the selected index map straight to Items.
 */
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;

public class OptionAttributeDropList : OptionAttributeItem
{
    #region Editor fields

    public AgeControlDropList DropList;

    #endregion

    #region Fields

    private OptionTypeDropListAttribute optionTypeDropListAttribute;

    #endregion

    #region Methods

    public override void Initialize(Option option, OptionsModalPanel parent)
    {
        base.Initialize(option, parent);

        // The option's attribute is expected to be an OptionTypeDropListAttribute; every later use
        // of this field relies on it.
        this.optionTypeDropListAttribute = this.Option.OptionTypeAttribute as OptionTypeDropListAttribute;

        List<string> items = new List<string>();
        List<string> tooltips = new List<string>();

        // With no Items the current value becomes the only entry, and OnEntrySelectedCB ignores
        // selections.
        if (optionTypeDropListAttribute.Items.Length == 0)
        {
            items.Add(this.Option.GetValue().ToString());
            tooltips.Add(this.Option.GetValue().ToString());
        }
        else
        {
            for (int i = 0; i < optionTypeDropListAttribute.Items.Length; i++)
            {
                string entry = optionTypeDropListAttribute.Items[i];

                // Resolution entries are shown raw; others become localization keys, e.g. Title
                // "Quality" and entry "High" give "%QualityHighTitle" and
                // "%QualityHighDescription".
                if (this.optionTypeDropListAttribute.Title == "Resolution")
                {
                    items.Add(entry);
                    tooltips.Add(entry);
                }
                else 
                {
                    items.Add("%" + this.optionTypeDropListAttribute.Title + entry + "Title");
                    tooltips.Add("%" + this.optionTypeDropListAttribute.Title + entry + "Description");
                }
            }
        }

        this.DropList.ItemTable = items.ToArray();
        this.DropList.TooltipTable = tooltips.ToArray();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        for (int i = 0; i < this.optionTypeDropListAttribute.Items.Length; i++)
        {
            // If no item matches the value's string, the previous selection is kept.
            if (this.optionTypeDropListAttribute.Items[i] == this.Option.GetValue().ToString())
            {
                this.DropList.SelectedItem = i;
            }
        }
    }

    #endregion

    #region Events

    private void OnEntrySelectedCB(GameObject obj)
    {
        if (optionTypeDropListAttribute.Items.Length == 0)
        {
            return;
        }

        int listIndex = this.DropList.SelectedItem;
        
        // Set the actual selected item
        this.Option.Value = this.optionTypeDropListAttribute.Items[listIndex];
        this.parent.OnOptionChanged(this.Option);
    }

    #endregion
}

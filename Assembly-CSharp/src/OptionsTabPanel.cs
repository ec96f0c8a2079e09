/*
 * Turns the settings of one service into a table of rows, one per option, with the row prefab
 * picked by the kind of the option's type attribute. Initialize must run first: it fetches the
 * options, adds the rows, sizes the table and sorts it by priority. BackupSettings, CommitSettings
 * and RestoreSettings then walk the table's rows rather than the Options array, and call Store,
 * Commit or Restore on each row's option. Rows are destroyed when the panel unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Gui;

public class OptionsTabPanel : GuiPanel
{
	public AgeTransform OptionsTable;

	public Transform OptionCheckboxPrefab;

	public Transform OptionDropListPrefab;

	public Transform OptionSliderPrefab;

	private OptionsModalPanel parent;

	public Option[] Options { get; private set; }

	public IService ServiceProvider { get; private set; }

	public void BackupSettings()
	{
		for (int i = 0; i < OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			optionItem.Option.Store();
		}
	}

	/// <summary>
	/// Only latent options are committed. The |= keeps looping after a true result, so every latent
	/// option is committed, and the method returns true if any Commit did.
	/// </summary>
	public bool CommitSettings()
	{
		bool committed = false;
		for (int i = 0; i < OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			if (optionItem.Option.OptionTypeAttribute.Latent)
			{
				committed |= optionItem.Option.Commit();
			}
		}
		return committed;
	}

	public void RestoreSettings()
	{
		for (int i = 0; i < OptionsTable.GetChildren().Count; i++)
		{
			OptionAttributeItem optionItem = OptionsTable.GetChildren()[i].GetComponent<OptionAttributeItem>();
			optionItem.Option.Restore();
		}
	}

	public void Initialize(Type typeOfServiceProvider, OptionsModalPanel parent)
	{
		if (typeOfServiceProvider == null)
		{
			return;
		}
		IService service = Services.GetService(typeOfServiceProvider);
		if (service == null)
		{
			return;
		}
		// A missing type or service returns early, leaving Options and parent unset and the table
		// empty.
		Options = Option.GetOptions(service, typeOfServiceProvider, true, true);
		this.parent = parent;
		// optionIndex counts every option, including those that get no row, so the index prefixes in row
		// names can have gaps.
		int optionIndex = 0;
		Option[] options = Options;
		foreach (Option option in options)
		{
			AddOptionTypeAttribute(optionIndex, option);
			optionIndex++;
		}
		if (OptionsTable.GetChildren().Count > 0)
		{
			// The row height comes from the first child only, so all rows are taken to be the same
			// height. For example, height 30 with margin 4 and spacing 2 gives 36 per row, and 5
			// rows give a table height of 180.
			float rowHeight = OptionsTable.GetChildren()[0].Height + OptionsTable.VerticalMargin + OptionsTable.VerticalSpacing;
			float height = rowHeight * OptionsTable.GetChildren().Count;
			OptionsTable.Height = height;
		}
		// Sorting runs once, after all rows exist.
		OptionsTable.ChildrenComparer = new AttributeItemsComparer();
		OptionsTable.Sort();
	}

	public override void RefreshContent()
	{
		List<OptionAttributeItem> children = OptionsTable.GetChildren<OptionAttributeItem>(true);
		for (int i = 0; i < children.Count; i++)
		{
			OptionAttributeItem optionAttributeItem = children[i];
			optionAttributeItem.RefreshContent();
		}
	}

	public override void Show(params object[] parameters)
	{
		// The given parameters are dropped and the base receives an empty array.
		base.Show(new object[0]);
		RefreshContent();
	}

	protected override void OnUnload()
	{
		OptionsTable.DestroyAllChildren();
		base.OnUnload();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// An option whose attribute is not a drop list, slider or toggle gets no row. With index 2 and
	/// property Volume, a slider row is named 2VolumeSlider.
	/// </summary>
	private void AddOptionTypeAttribute(int index, Option option)
	{
		Transform transform = null;
		string name = string.Empty;
		if (option.OptionTypeAttribute is OptionTypeDropListAttribute)
		{
			transform = OptionDropListPrefab;
			name = index + option.PropertyName + "DropList";
		}
		else if (option.OptionTypeAttribute is OptionTypeSliderAttribute)
		{
			transform = OptionSliderPrefab;
			name = index + option.PropertyName + "Slider";
		}
		else
		{
			if (!(option.OptionTypeAttribute is OptionTypeToggleAttribute))
			{
				return;
			}
			transform = OptionCheckboxPrefab;
			name = index + option.PropertyName + "Checkbox";
		}
		AgeTransform ageTransform = OptionsTable.InstanciateChild(transform, name);
		OptionAttributeItem optionItem = ageTransform.GetComponent<OptionAttributeItem>();
		optionItem.Initialize(option, parent);
	}

	public OptionsTabPanel()
		: base()
	{
	}

	private class AttributeItemsComparer : IComparer<AgeTransform>
	{
		public int Compare(AgeTransform left, AgeTransform right)
		{
			OptionAttributeItem leftItem = left.GetComponent<OptionAttributeItem>();
			OptionAttributeItem rightItem = right.GetComponent<OptionAttributeItem>();
			// A row with a null Option sorts first. Other rows are ordered by ascending Priority.
			if (leftItem.Option == null)
			{
				return -1;
			}
			if (rightItem.Option == null)
			{
				return 1;
			}
			return leftItem.Option.OptionTypeAttribute.Priority.CompareTo(rightItem.Option.OptionTypeAttribute.Priority);
		}
	}
}

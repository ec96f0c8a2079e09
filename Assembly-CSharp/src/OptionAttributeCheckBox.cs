/*
 * Binds a boolean option to a toggle. RefreshContent copies the stored value into the toggle. The
 * toggle's switch callback writes its state back to the option and tells the parent panel that the
 * option changed.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using UnityEngine;

public class OptionAttributeCheckbox : OptionAttributeItem
{
	public AgeControlToggle Toggle;

	public override void Initialize(Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		OptionTypeToggleAttribute optionTypeToggle = this.Option.OptionTypeAttribute as OptionTypeToggleAttribute;
		if (optionTypeToggle.Group != string.Empty)
		{
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.Toggle.State = this.Option.GetValue<bool>();
	}

	private void OnSwitchCB(GameObject obj)
	{
		this.Option.Value = this.Toggle.State;
		this.parent.OnOptionChanged(this.Option);
	}
}

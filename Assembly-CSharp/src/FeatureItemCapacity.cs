/*
 * Shows an ability's name, localized when it has a GUI element and raw otherwise. A space and the
 * level are appended when the level is above zero; for example, level 2 adds " 2", and level 0
 * adds nothing.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class FeatureItemCapacity : MonoBehaviour
{
	public AgePrimitiveLabel Title;

	public void SetContent(UnitAbilityReference abilityReference, IGuiPanelHelper helper)
	{
		this.Title.Text = abilityReference.Name;
		GuiElement guiElement;
		if (helper.TryGetGuiElement(abilityReference.Name, out guiElement))
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
		}

		if (abilityReference.Level > 0)
		{
			this.Title.Text = this.Title.Text + " " + abilityReference.Level;
		}
	}
}

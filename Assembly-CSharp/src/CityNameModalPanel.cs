/*
 * Renames a city (Show takes the City). The text field starts with the current name; Ok or Enter
 * posts the order that sets the user-defined name of the city's region, an empty name is refused,
 * and Cancel closes the panel unchanged.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Modal box where the player types a new name for one of his cities.
/// </summary>
public class CityNameModalPanel : GuiPlayerControllerModalPanel
{
	public AgeControlTextField NameTextField;
	public AgeTransform OkButton;

	private City city;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.city = (parameters.Length > 0) ? (parameters[0] as City) : null;
		if (this.city == null || base.PlayerController == null)
		{
			base.Hide(false);
			yield break;
		}
		this.NameTextField.OnValidateObject = base.gameObject;
		this.NameTextField.ReplaceInputText(this.city.Region.LocalizedName);
		this.OkButton.Enable = true;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.city = null;
		yield return base.OnHide(instant);
	}

	private void OnValidateCB(GameObject obj)
	{
		this.OnOkCB(obj);
	}

	private void OnOkCB(GameObject obj)
	{
		string name = this.NameTextField.Label.Text.Trim();
		if (this.city == null || string.IsNullOrEmpty(name))
		{
			return;
		}
		if (name != this.city.Region.LocalizedName)
		{
			base.PlayerController.PostOrder(new OrderChangeRegionUserDefinedName(base.Empire.Index, this.city.Region.Index, name));
		}
		base.Hide(false);
	}

	private void OnCancelCB(GameObject obj)
	{
		base.Hide(false);
	}
}

using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

/// <summary>
/// Tooltip feature that lists a unit's abilities, one localized name (with its level) a line.
/// </summary>
public class PanelFeatureCapacities : GuiPanelFeature
{
	public AgePrimitiveLabel CapacitiesLabel;

	public override StaticString InternalName
	{
		get
		{
			return "Capacities";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IUnitAbilityController controller = this.context as IUnitAbilityController;
		// An item without abilities answers null.
		UnitAbilityReference[] abilities = ((controller != null) ? controller.GetAbilities() : null) ?? new UnitAbilityReference[0];
		// An ability of level 2 reads "%UnitAbilityNameTitle 2".
		this.CapacitiesLabel.Text = string.Join("\n", abilities.Select(ability => AgeLocalizer.Instance.LocalizeString("%" + ability.Name + "Title") + ((ability.Level > 0) ? " " + ability.Level : string.Empty)).ToArray());
		this.AgeTransform.Visible = abilities.Length > 0;
		yield return base.OnShow(parameters);
	}
}

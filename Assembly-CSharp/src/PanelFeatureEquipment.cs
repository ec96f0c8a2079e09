/*
 * Shows a unit's equipped items as one line of "slot:item" pairs joined by ", ". The panel is then
 * resized to fit the label's computed height. Slot and item names use the localized GUI element
 * title when one is found and the raw name otherwise.
 */
using System.Collections;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureEquipment : GuiPanelFeature
{
	public AgePrimitiveLabel EquipmentList;

	/// <summary>
	/// This builder is reused on every show and emptied at the start of OnShow.
	/// </summary>
	private StringBuilder equipmentListString = new StringBuilder();

	public override StaticString InternalName
	{
		get
		{
			return "Equipment";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
        GuiElement guiElement = null;
		this.equipmentListString.Length = 0;
		if (this.context is IEquipmentProvider)
		{
            IEquipmentProvider equipmentProvider = this.context as IEquipmentProvider;
			if (equipmentProvider.UnitEquipmentSet.Slots != null)
			{
				string itemName = string.Empty;
				string slotName = string.Empty;
				for (int i = 0; i < equipmentProvider.UnitEquipmentSet.Slots.Length; i++)
				{
					// Empty slots are skipped. The separator goes only before the second and later
					// entries, giving for example "Head:Helm, Body:Armor".
					if (!StaticString.IsNullOrEmpty(equipmentProvider.UnitEquipmentSet.Slots[i].ItemName))
					{
						if (this.equipmentListString.Length > 0)
						{
							this.equipmentListString.Append(", ");
						}
						if (base.GuiService.GuiPanelHelper.TryGetGuiElement(equipmentProvider.UnitEquipmentSet.Slots[i].ItemName, out guiElement))
						{
							itemName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
						}
						else
						{
							itemName = equipmentProvider.UnitEquipmentSet.Slots[i].ItemName;
						}
						if (base.GuiService.GuiPanelHelper.TryGetGuiElement(equipmentProvider.UnitEquipmentSet.Slots[i].Name, out guiElement))
						{
							slotName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
						}
						else
						{
							slotName = equipmentProvider.UnitEquipmentSet.Slots[i].Name;
						}
						this.equipmentListString.AppendFormat("{0}:{1}", slotName, itemName);
					}
				}
			}
		}
		this.EquipmentList.Text = this.equipmentListString.ToString();
		// The height is zeroed before ComputeText so the label takes the height of its text. The
		// panel is then made that height plus the label's top margin.
		this.EquipmentList.AgeTransform.Height = 0f;
		this.EquipmentList.ComputeText();
		base.AgeTransform.Height = this.EquipmentList.AgeTransform.PixelMarginTop + this.EquipmentList.AgeTransform.Height;
		yield return base.OnShow(parameters);
		yield break;
	}
}

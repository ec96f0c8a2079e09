/*
 * Fills one diplomacy score row. The title is a "%" key built from the modifier's definition name;
 * for example, the name Trade gives "%TradeTitle". The value is the modifier's formatted
 * TotalValue.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FeatureItemRelationScoreModifier : MonoBehaviour
{
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Value;
	public AgePrimitiveImage TrendIcon;

	public void SetContent(DiplomaticRelationScore.ModifiersData modifiersData, IGuiPanelHelper helper)
	{
		this.Title.Text = string.Format("%{0}Title", modifiersData.Definition.Name);
		this.Value.Text = GuiFormater.FormatGui(modifiersData.TotalValue, false, false, true, 1);
	}
}

/*
 * One constructible inside the multiple constructibles tooltip: its title, its effects (parsed by
 * the tooltip's simulation parser into a GuiEffectMapper) and its cost. Show sizes the item to its
 * content so the feature can stack the items.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

/// <summary>
/// Tooltip block of one constructible among several.
/// </summary>
public class MultipleConstructibleItem : MonoBehaviour
{
	public AgePrimitiveLabel Title;

	public GuiEffectMapper EffectMapper;

	public AgePrimitiveLabel CostValue;

	private IGuiSimulationParser simulationEffectParser;

	private Cyrotor.Unity.Gui.IGuiService guiService;

	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, IGuiSimulationParser simulationEffectParser)
	{
		this.guiService = guiService;
		this.simulationEffectParser = simulationEffectParser;
		this.EffectMapper.Initialize(guiService as IGuiService, true);
	}

	public void Show(ConstructibleTooltipData tooltipData)
	{
		this.Title.Text = AgeLocalizer.Instance.LocalizeString(tooltipData.Title);
		this.effectDescriptions.Clear();
		this.simulationEffectParser.ParseSimulationDescriptor(tooltipData, this.effectDescriptions, tooltipData.SimulationContext);
		this.EffectMapper.LoadEffects(this.effectDescriptions);
		this.CostValue.AgeTransform.Visible = (tooltipData.Constructible != null);
		if (tooltipData.Constructible != null)
		{
			string costString;
			int turns;
			Empire empire = tooltipData.Empire;
			PanelFeatureCost.ComputeCostAndTurn(this.guiService, tooltipData.Constructible, (empire == null) ? null : empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costString, out turns);
			this.CostValue.Text = costString;
		}
		// The item ends below the effects list, or below the cost when the cost is lower.
		AgeTransform effectsList = this.EffectMapper.EffectsList;
		float height = effectsList.PixelOffsetTop + effectsList.PixelMarginTop + effectsList.Height + effectsList.PixelMarginBottom + effectsList.PixelOffsetBottom;
		if (this.CostValue.AgeTransform.Visible)
		{
			height = System.Math.Max(height, this.CostValue.AgeTransform.Y + this.CostValue.AgeTransform.Height);
		}
		this.AgeTransform.Height = height;
		this.AgeTransform.Visible = true;
	}
}

/*
 * Fills an effects tooltip for one simulation property. It sets a localized title and the
 * property's current value with its symbol, then collects the modifiers acting on each listed
 * property into one list and hands it to the effect mapper. The context must be a
 * SimulationPropertyTooltipData; with any other context only the base show runs.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class PanelFeatureEffects_SimulationProperties : PanelFeatureEffects
{
	public AgePrimitiveLabel Value;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (this.context is SimulationPropertyTooltipData)
		{
			SimulationPropertyTooltipData simulationPropertyTooltipData = this.context as SimulationPropertyTooltipData;
			this.Title.Text = simulationPropertyTooltipData.Title;
			this.Value.Text = string.Empty;
			if (simulationPropertyTooltipData.Context != null)
			{
				SimulationObject simulationObject = simulationPropertyTooltipData.Context.GetSimulationObject();
				// The default format keeps at most one decimal, so 12.34 shows as "12.3". It
				// becomes a whole percent only when the element's tooltip entry asks for it.
				string format = "#####0.#";
				string @string = null;
				// The symbol lookup may leave @string null. string.Concat treats a null element as
				// empty, so the value then ends with a bare trailing space.
				base.GuiService.TryFormatSymbol(simulationPropertyTooltipData.Title, ref @string, true);
				// The value line is filled only when the title names an existing StaticString that
				// the object holds as a property. Otherwise Value stays empty, but the modifiers
				// below are still parsed.
				if (StaticString.Exists(simulationPropertyTooltipData.Title) && simulationObject.ContainsProperty(simulationPropertyTooltipData.Title))
				{
                    GuiElement guiElement = null;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(simulationPropertyTooltipData.Title, out guiElement))
					{
						this.Title.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
						if (guiElement is ExtendedGuiElement)
						{
                            ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
							if (extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Percent)
							{
								format = "#####0%";
							}
						}
					}
					else
					{
						// With no GUI element, the title is localized from the key '%' + title +
						// "Title".
						this.Title.Text = AgeLocalizer.Instance.LocalizeString(string.Concat(new object[]
						{
							'%',
							simulationPropertyTooltipData.Title,
							"Title"
						}));
					}
					// With the percent format, a value of 0.25 shows as "25%" followed by the
					// symbol.
					this.Value.Text = string.Concat(new object[]
					{
						simulationObject.GetPropertyValue(simulationPropertyTooltipData.Title).ToString(format),
						' ',
						@string
					});
				}
				List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
				for (int i = 0; i < simulationPropertyTooltipData.Properties.Length; i++)
				{
					// Each property adds its modifiers to the same list, with its own inverted
					// flag taken by index.
					this.simulationEffectParser.ParseSimulationPropertyModifiers(simulationObject, simulationPropertyTooltipData.Properties[i], effectDescriptions, simulationPropertyTooltipData.IsPropertyInverted(i));
				}
				// This runs only when the tooltip has a Context. Without one, the mapper is not
				// reloaded.
				this.EffectMapper.LoadEffects(effectDescriptions);
			}
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}

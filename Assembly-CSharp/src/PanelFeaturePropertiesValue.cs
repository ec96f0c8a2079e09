/*
 * Builds one line of "value symbol" pairs for a panel and puts it in the Title label. Property
 * names and their display symbols are collected, one pair per Property element, while the feature
 * description is deserialized. OnLoad creates the string builder. OnShow reads each property from
 * the simulation object that the context supplies and joins the formatted pairs. OnShow reuses the
 * builder, so OnLoad must run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeaturePropertiesValue : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	private StringBuilder stringBuilder;

	/// <summary>
	/// Parallel to symbols: entry i here is shown with entry i of symbols.
	/// </summary>
	private List<StaticString> properties = new List<StaticString>();

	private List<StaticString> symbols = new List<StaticString>();

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		// A Property element with an empty Name is skipped, so properties and
		// symbols keep the same length; the symbol falls back to the name.
		if (featureDescription.Name == "Property")
		{
			string attribute = featureDescription.GetAttribute("Name");
			if (string.IsNullOrEmpty(attribute))
			{
				return;
			}
			this.properties.Add(attribute);
			string symbol = featureDescription.GetAttribute("Symbol");
			if (!string.IsNullOrEmpty(symbol))
			{
				this.symbols.Add(symbol);
			}
			else
			{
				this.symbols.Add(attribute);
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.stringBuilder = new StringBuilder();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.Title.Text = string.Empty;
		SimulationObject simulationObject = null;
		if (this.context is IPropertyEffectFeatureProvider)
		{
			IPropertyEffectFeatureProvider propertyEffectFeatureProvider = this.context as IPropertyEffectFeatureProvider;
			simulationObject = propertyEffectFeatureProvider.GetSimulationObject();
			// The builder is cleared only when the context can supply a simulation object, and the
			// title is rebuilt only in that case; otherwise Title stays empty.
			this.stringBuilder.Length = 0;
		}
		if (simulationObject != null)
		{
			for (int i = 0; i < this.properties.Count; i++)
			{
				float propertyValue = simulationObject.GetPropertyValue(this.properties[i]);
				string arg = null;
				// A symbol that cannot be formatted drops its value as well. For example, values 3
				// and 1.5 with symbols that format to x and y give "3 x  1.5 y".
				if (this.GuiService.TryFormatSymbol(this.symbols[i], ref arg, true))
				{
					if (i > 0)
					{
						this.stringBuilder.Append("  ");
					}
					this.stringBuilder.AppendFormat("{0} {1}", propertyValue, arg);
				}
			}
			this.Title.Text = this.stringBuilder.ToString();
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}

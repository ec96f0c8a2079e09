/*
 * Base class for summary features that show a header title and, optionally, a list of simulation
 * effects. DisplayModifiers is read from the feature description. OnLoad prepares the effect
 * mapper and a simulation effect parser for subclasses. Subclasses set the header text and effects
 * and then call OnShow, which sizes and shows the feature from them. An empty header hides the
 * whole feature.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureResume : GuiPanelFeature
{
	public bool DisplayModifiers { get; private set; }

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		if (featureDescription.Name == "DisplayModifiers")
		{
			string attribute = featureDescription.GetAttribute("Value");
			bool displayModifiers = false;
			// A missing or unparsable Value leaves DisplayModifiers as it was.
			if (!string.IsNullOrEmpty(attribute) && bool.TryParse(attribute, out displayModifiers))
			{
				this.DisplayModifiers = displayModifiers;
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.EffectMapper.Initialize(base.GuiService, true);
		this.simulationEffectParser = new SimulationEffectParser();
		// Uses the service's own parser when the service implements IGuiService. Otherwise it
		// creates a parser bound to the current GUI service.
		if (base.GuiService is IGuiService)
		{
			this.simulationEffectParser = (base.GuiService as IGuiService).GuiSimulationParser;
		}
		else
		{
			SimulationEffectParser guiSimulationParser = new SimulationEffectParser();
			guiSimulationParser.GuiService = base.GuiService;
			this.simulationEffectParser = guiSimulationParser;
		}
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// The height is set before the base show runs. It is zero without a header, the list's top
		// and bottom offsets with one, and it also adds the list's margins and height when
		// modifiers are shown. For example, offsets 10+10, margins 4+4 and a list of 100 give 128,
		// or 20 without modifiers.
		base.AgeTransform.Height = 0f;
		if (!string.IsNullOrEmpty(this.HeaderTitle.Text))
		{
			base.AgeTransform.Height = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelOffsetBottom;
			if (this.DisplayModifiers)
			{
				base.AgeTransform.Height += this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom;
			}
		}
		yield return base.OnShow(parameters);
		// The visibility of the effect title, list and background follows DisplayModifiers, but
		// only while a header exists.
		if (!string.IsNullOrEmpty(this.HeaderTitle.Text))
		{
			base.AgeTransform.Visible = true;
			if (this.DisplayModifiers)
			{
				this.EffectTitle.AgeTransform.Visible = true;
				this.EffectMapper.EffectsList.Visible = true;
				this.EffectBackground.Visible = true;
			}
			else
			{
				this.EffectTitle.AgeTransform.Visible = false;
				this.EffectMapper.EffectsList.Visible = false;
				this.EffectBackground.Visible = false;
			}
		}
		else
		{
			base.AgeTransform.Visible = false;
		}
		yield break;
	}

	public AgePrimitiveLabel HeaderTitle;

	public AgePrimitiveLabel EffectTitle;

	public GuiEffectMapper EffectMapper;

	public AgeTransform EffectBackground;

	protected IGuiSimulationParser simulationEffectParser;
}

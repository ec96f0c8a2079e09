/*
 * Base section that lists simulation effects through a GuiEffectMapper under an optional title and
 * sizes itself to the list. OnLoad turns the title on, initializes the mapper and picks an effect
 * parser for subclasses to use. OnShow then sets the title, height and title text from whatever
 * the mapper currently holds, so subclasses load their effects before calling it.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureEffects : GuiPanelFeature
{
    public AgePrimitiveLabel Title;

    public GuiEffectMapper EffectMapper;

    protected IGuiSimulationParser simulationEffectParser;

    public bool DisplayTitle { get; set; }

    public override StaticString InternalName
    {
        get
        {
            return "Effects";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // Initialize Properties
        this.DisplayTitle = true;

        // Initialize Components
        this.EffectMapper.Initialize(this.GuiService, true);

        // Initialize services
        this.simulationEffectParser = new SimulationEffectParser();
        // The GUI service's own parser is used when the service is an IGuiService; otherwise a new
        // parser is bound to this GUI service.
        if (this.GuiService is IGuiService)
        {
            this.simulationEffectParser = (this.GuiService as IGuiService).GuiSimulationParser;
        }
        else
        {
            SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
            simulationEffectParser.GuiService = this.GuiService;

            this.simulationEffectParser = simulationEffectParser;
        }

        // Enable
        this.Enable();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Display or not the title
        if (this.DisplayTitle && !this.Title.AgeTransform.Visible)
        {
            // The list margin moves by the title height only when visibility actually changes, so
            // repeated shows never shift it twice.
            this.EffectMapper.EffectsList.PixelMarginTop += this.Title.AgeTransform.Height;
            this.Title.AgeTransform.Visible = true;
        }
        else if (!this.DisplayTitle && this.Title.AgeTransform.Visible)
        {
            this.EffectMapper.EffectsList.PixelMarginTop -= this.Title.AgeTransform.Height;
            this.Title.AgeTransform.Visible = false;
        }

        // Compute ourselves height
        this.AgeTransform.Height = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom + this.EffectMapper.EffectsList.PixelOffsetBottom;

        // A 30 pixel top margin, a 5 pixel bottom margin and a 100 pixel list with zero offsets
        // make a 135 pixel section; a list of height zero instead switches the title to the
        // no-effects text.
        if (this.EffectMapper.EffectsList.Height == 0)
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoEffectsTitle");
        }
        else
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsTitle");
        }

        yield return base.OnShow(parameters);
    }
}

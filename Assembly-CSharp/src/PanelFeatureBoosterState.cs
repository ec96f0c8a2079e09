/*
 * Shows a booster's effects, whether it is active with its remaining turns, and its cost for the
 * active player's empire. The definition comes from the context in one of several forms. When the
 * context is not already a Booster, the live booster is looked up among the empire's active
 * boosters. Effects are parsed and loaded into the shared EffectMapper before the base effects
 * section runs, so the height and title computed there see the new list; the section is hidden
 * when no definition is found.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class PanelFeatureBoosterState : PanelFeatureEffects
{
    public AgePrimitiveLabel StateTitle;

    public AgePrimitiveLabel CostTitle;

    public AgePrimitiveLabel CostValue;

    public AgeTransform CostGroup;

    public override StaticString InternalName
    {
        get
        {
            return "BoosterState";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Cyrotor.Unity.Game.Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire;

        // Compute booster and state from context
        Booster booster = null;
        BoosterDefinition boosterDefinition = null;

        if (this.context is Booster)
        {
            booster = this.context as Booster;
            boosterDefinition = booster.BoosterDefinition;
        }
        else
        {
            // A bare definition, a constructible tooltip holding a booster definition, or a
            // resource tooltip naming one are accepted. A resource tooltip with no name, or a
            // constructible that is not a booster, leaves the definition null.
            if (this.context is BoosterDefinition)
            {
                boosterDefinition = this.context as BoosterDefinition;
            }
            else if (this.context is ConstructibleTooltipData)
            {
                boosterDefinition = (this.context as ConstructibleTooltipData).Constructible as BoosterDefinition;
            }
            else if (this.context is ResourceTooltipData)
            {
                StaticString boosterDefinitionName = (this.context as ResourceTooltipData).BoosterDefinitionName;
                if (!StaticString.IsNullOrEmpty(boosterDefinitionName))
                {
                    IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
                    boosterDefinition = boosterDatabase.GetValue(boosterDefinitionName);
                }
            }

            if (boosterDefinition != null)
            {
                DepartmentOfPlanificationAndDevelopment planification = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
                // The active booster with this definition's name supplies the remaining-turn
                // state; when none is found, the state below reads inactive.
                booster = planification.GetActiveBooster(boosterDefinition.Name);
            }
        }

        if (boosterDefinition != null)
        {         
            // Build list of EffectDescription to display
            IDescriptorEffectProvider provider = boosterDefinition;

            List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
            IEnumerable<SimulationDescriptor> descriptors = provider.GetDescriptors();
            if (descriptors != null)
            {
                foreach (SimulationDescriptor descriptor in descriptors)
                {
                    // Each descriptor's effects are appended to the same list, using the
                    // definition's default class.
                    this.simulationEffectParser.ParseSimulationDescriptor(descriptor, effectDescriptions, provider.DefaultClass, false, null, true);
                }
            }

            // Display effects
            this.EffectMapper.LoadEffects(effectDescriptions);

            // Update state
            if (booster != null)
            {
                string format = string.Empty;
                // Remaining time is rounded up. For example, 2.3 gives 3 and the plural text, 20
                // gives the text for multiples of ten, and anything below 2, zero included, gives
                // the single text.
                int turn = Mathf.CeilToInt(booster.GetPropertyValue(SimulationProperties.RemainingTime));
                if (turn < 2)
                {
                    format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActiveSingle");
                }
                else if (turn % 10 == 0)
                {
                    format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActiveTen");
                }
                else
                {
                    format = AgeLocalizer.Instance.LocalizeString("%BoosterStateActivePlural");
                }

                this.StateTitle.Text = format.Replace("$(Input)", turn.ToString());
            }
            else
            {
                this.StateTitle.Text = AgeLocalizer.Instance.LocalizeString("%BoosterStateInactive");
            }

            // Update cost
            string costString;
            int costTurns;
            PanelFeatureCost.ComputeCostAndTurn(this.GuiService, boosterDefinition, empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costString, out costTurns);
            this.CostValue.Text = costString;

            // The cost group starts right below the effects list, so it follows the list's offset,
            // margin and height.
            this.CostGroup.PixelMarginTop = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height;
            // When value and title share a row, the value is placed after the title text; a 10
            // pixel title margin and a 40 pixel wide title give a left margin of 60.
            if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
            {
                this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps, false);
            }
        }
        else
        {
            this.Title.Text = string.Empty;

            this.EffectMapper.LoadEffects(null);
        }

        // Runs after the effects are loaded so the base section's height and title reflect them;
        // visibility is set last, from whether a definition was found.
        yield return base.OnShow(parameters);
        this.AgeTransform.Visible = (boosterDefinition != null);
    }
}

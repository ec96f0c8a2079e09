/*
 * Drives one battle-screen special-action button, its per-unit-body icon and count, and its state
 * visuals. SetupAction fills the icons and tooltip, counts the eligible units across the
 * contenders and enables or disables the button. It also records the first matching active action
 * and wires the button's click to OnActionCB on actionClient, with this group as data.
 * UpdateActionState recounts the units, reads the action's state from the contender and applies
 * the matching visuals. The cooldown sweep relies on the activeAction recorded by either method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

[Tag("Gui")]
public class BattleActionGroup : MonoBehaviour
{
    // Fields
    #region "Members"
    public AgeTransform UnitFrame;
    public AgePrimitiveImage UnitIcon;
    public AgePrimitiveLabel UnitNumber;
    public AgePrimitiveImage ActionImage;
    public AgeControlButton ActionButton;
    public AgePrimitiveSector Cooldown;
    public AgeModifierSector CooldownModifier;
    public AgePrimitiveImage StatusFrame;
    public AgeModifierAlpha StatusAlphaModifer;
    public AgeModifierScale StatusScaleModifer;
    public Color ActionIncantationColor;
    public Color ActionInProgressColor;

    /// <summary>
    /// The live action instance that the cooldown branch reads its remaining and total round counts
    /// from.
    /// </summary>
    private ActiveBattleAction activeAction;
    #endregion

    // Properties
    #region "Properties"
    public UnitBodyDefinition UnitBodyDefinition { get; private set; }
    public BattleActionUser BattleActionUser { get; private set; }
    public IEnumerable<Contender> Contenders { get; private set; }
    #endregion

    // Methods
    #region "Methods"
    public void SetupAction(AgeTransform tableitem, IEnumerable<Contender> contenders, UnitBodyDefinition unitBodyDefinition, BattleActionUser battleAction, GameObject actionClient, BattleAction.State forcedState = BattleAction.State.None)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        this.Contenders = contenders;
        this.BattleActionUser = battleAction;
        this.UnitBodyDefinition = unitBodyDefinition;
        Cyrotor.Unity.Gui.GuiElement guiElement;
        Texture2D unitTexture;
        // Both icons are optional; if a gui element or texture is missing, the existing image is
        // kept.
        if (guiPanelHelper.TryGetGuiElement(this.UnitBodyDefinition.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out unitTexture))
        {
            this.UnitIcon.Image = unitTexture;
        }
        Texture2D actionTexture;
        if (guiPanelHelper.TryGetGuiElement(this.BattleActionUser.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out actionTexture))
        {
            this.ActionImage.Image = actionTexture;
        }
        // The unit frame stays hidden until OnActionHoverCB reports a hover.
        this.UnitFrame.Alpha = 0f;
        AgeTooltip ageTooltip = this.ActionButton.AgeTransform.AgeTooltip;
        if (this.ActionButton.AgeTransform.AgeTooltip != null)
        {
            ageTooltip.Content = (string)this.BattleActionUser.Name;
            ageTooltip.ClientData = this.BattleActionUser;
        }
        int unitCount = 0;
        foreach (Contender contender in this.Contenders)
        {
            // A unit counts only if it has a valid world position, is alive or the action can be
            // applied by dead units, and has the same body definition name as this group.
            unitCount += contender.EncounterUnits.Count((EncounterUnit unit) => unit.WorldPosition.IsValid && (unit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f || battleAction.CanBeAppliedByDeadUnit) && unit.Unit.UnitDesign.UnitBodyDefinition.Name == this.UnitBodyDefinition.Name);
        }
        bool hasEligibleUnits = unitCount > 0;
        // Only transitions are handled: an enabled button with no eligible unit is deactivated,
        // and a disabled button with some gets a full state update. Otherwise the button is left
        // as it is.
        if (this.ActionButton.AgeTransform.Enable && !hasEligibleUnits)
        {
            this.DeactivateAction();
        }
        else
        {
            if (!this.ActionButton.AgeTransform.Enable && hasEligibleUnits)
            {
                this.UpdateActionState(tableitem, forcedState);
            }
        }
        bool found = false;
        foreach (Contender contender in this.Contenders)
        {
            for (int i = 0; i < contender.EncounterUnits.Count; i++)
            {
                // The flag checks end all three loops at the first live unit whose active action
                // has this action's name.
                if (found)
                {
                    break;
                }
                for (int j = 0; j < contender.EncounterUnits[i].ActiveBattleActions.Count; j++)
                {
                    if (found)
                    {
                        break;
                    }
                    EncounterUnit encounterUnit = contender.EncounterUnits[i];
                    ActiveBattleAction activeBattleAction = encounterUnit.ActiveBattleActions[j];
                    if (encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f && activeBattleAction.BattleActionName == this.BattleActionUser.Name)
                    {
                        this.activeAction = activeBattleAction;
                        found = true;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            if (found)
            {
                break;
            }
        }
        // A click calls OnActionCB on actionClient and passes this group, so the handler knows
        // which action and body were chosen.
        this.ActionButton.OnActivateMethod = "OnActionCB";
        this.ActionButton.OnActivateObject = actionClient;
        this.ActionButton.OnActivateDataObject = this;
    }

    public void UpdateActionState(AgeTransform tableitem, BattleAction.State forcedState = BattleAction.State.None)
    {
        BattleAction battleAction;
        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);
        // Recounting happens only when the action definition exists, since the dead-unit rule
        // comes from that definition; with no match, the count label is not touched.
        if (database.TryGetValue(this.BattleActionUser.Name, out battleAction))
        {
            int unitCount = 0;
            foreach (Contender contender in this.Contenders)
            {
                unitCount += contender.EncounterUnits.Count((EncounterUnit unit) => unit.WorldPosition.IsValid && (unit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f || battleAction.CanBeAppliedByDeadUnit) && unit.Unit.UnitDesign.UnitBodyDefinition.Name == this.UnitBodyDefinition.Name);
            }
            // For example, three eligible units show "x 3"; zero deactivates the button and skips
            // all the state visuals.
            this.UnitNumber.Text = "x " + unitCount.ToString();
            if (unitCount == 0)
            {
                this.DeactivateAction();
                return;
            }
        }
        tableitem.Visible = true;
        // Animation time given to each remaining cooldown round.
        float roundAnimationDuration = 3f;
        bool found = false;
        // Available is the default when no live unit carries the action.
        BattleAction.State state = BattleAction.State.Available;
        foreach (Contender contender in this.Contenders)
        {
            for (int i = 0; i < contender.EncounterUnits.Count; i++)
            {
                for (int j = 0; j < contender.EncounterUnits[i].ActiveBattleActions.Count; j++)
                {
                    EncounterUnit encounterUnit = contender.EncounterUnits[i];
                    ActiveBattleAction activeBattleAction = encounterUnit.ActiveBattleActions[j];
                    if (encounterUnit.Unit.GetPropertyValue(SimulationProperties.Health) > 0f && activeBattleAction.BattleActionName == this.BattleActionUser.Name)
                    {
                        // The state comes from the contender, not the unit. The search stops at
                        // the first match whose state is neither None nor Finished; otherwise
                        // later matches overwrite the state.
                        contender.TryGetBattleActionUserState(this.BattleActionUser.Name, out state);
                        this.activeAction = activeBattleAction;
                        found = true;
                        if (found && state != BattleAction.State.None && state != BattleAction.State.Finished)
                        {
                            break;
                        }
                    }
                }
                if (found && state != BattleAction.State.None && state != BattleAction.State.Finished)
                {
                    break;
                }
            }
            if (found && state != BattleAction.State.None && state != BattleAction.State.Finished)
            {
                break;
            }
        }
        // A caller-supplied state replaces whatever the search found.
        if (forcedState != BattleAction.State.None)
        {
            state = forcedState;
        }
        // Restores full opacity after a possible earlier DeactivateAction; states without a case
        // below change nothing else.
        this.ActionButton.AgeTransform.Alpha = 1f;
        switch (state)
        {
            case BattleAction.State.Available:
            case BattleAction.State.Finished:
                this.ActionButton.AgeTransform.Enable = true;
                this.Cooldown.AgeTransform.Alpha = 0f;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 0f;
                this.StatusAlphaModifer.Reset();
                this.StatusScaleModifer.Reset();
                break;

            case BattleAction.State.Incantation:
            case BattleAction.State.Selected:
                this.ActionButton.AgeTransform.Enable = false;
                this.Cooldown.AgeTransform.Alpha = 0f;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 1f;
                this.StatusFrame.TintColor = this.ActionIncantationColor;
                this.StatusAlphaModifer.StartAnimationReverse();
                this.StatusScaleModifer.StartAnimationReverse();
                break;

            case BattleAction.State.InProgress:
                this.ActionButton.AgeTransform.Enable = false;
                this.Cooldown.AgeTransform.Alpha = 0f;
                this.CooldownModifier.Reset();
                this.StatusFrame.AgeTransform.Alpha = 1f;
                this.StatusFrame.TintColor = this.ActionInProgressColor;
                this.StatusAlphaModifer.StartAnimation();
                this.StatusScaleModifer.StartAnimation();
                break;

            case BattleAction.State.Cooldown:
                this.ActionButton.AgeTransform.Enable = false;
                this.StatusFrame.AgeTransform.Alpha = 0f;
                this.StatusAlphaModifer.Reset();
                this.StatusScaleModifer.Reset();
                this.Cooldown.AgeTransform.Alpha = 0.7f;
                // For example, with 4 total rounds and 1 remaining, the duration is 1 × 3 = 3 and
                // the sweep starts at 360 × 3/4 = 270 degrees. With 0 remaining the sector shows
                // but does not animate.
                if (this.activeAction.StateRemainingRound != 0)
                {
                    this.CooldownModifier.Duration = (float)this.activeAction.StateRemainingRound * roundAnimationDuration;
                    float elapsedFraction = (float)(this.activeAction.StateRoundDuration - this.activeAction.StateRemainingRound) / (float)this.activeAction.StateRoundDuration;
                    this.CooldownModifier.StartMinAngle = 360f * elapsedFraction;
                    this.CooldownModifier.StartAnimation();
                }
                break;
        }
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Dims and disables the button but leaves the modifiers running; a later UpdateActionState
    /// resets or restarts them.
    /// </summary>
    protected void DeactivateAction()
    {
        this.ActionButton.AgeTransform.Enable = false;
        this.ActionButton.AgeTransform.Alpha = 0.5f;
        this.StatusFrame.AgeTransform.Alpha = 0f;
        this.Cooldown.AgeTransform.Alpha = 0f;
    }

    /// <summary>
    /// Drops the references to battle data so this destroyed component doesn't keep them alive.
    /// </summary>
    protected void OnDestroy()
    {
        this.Contenders = null;
        this.UnitBodyDefinition = null;
        this.BattleActionUser = null;
    }

    private void OnActionHoverCB(GameObject obj)
    {
        // Expects the hover area component on the sender; the unit frame is shown only while it is
        // hovered.
        this.UnitFrame.Alpha = (obj.GetComponent<AgeControlHoverArea>().Hovered ? 1f : 0f);
    }
    #endregion
}

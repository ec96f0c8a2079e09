/*
 * Shows one battle unit as a selectable entry with its icon, faction logo, empire colour and a
 * health label, and keeps the entry in step with the unit while it is bound. Bind attaches the
 * entry to a WorldBattleUnit and its cursor target through property setters that also move the
 * event subscriptions. Unbind releases them through the same setters. Health, defense, status and
 * death events refresh the display or forward a SendMessage call to the selection client. The
 * entry's toggle and the cursor target's selection mirror each other in both directions.
 */
#region

using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

/// <summary>
/// Sorting with CompareTo puts the highest UnitRoundRank first.
/// </summary>
public class BattleUnitItem : MonoBehaviour, IComparable, IComparable<BattleUnitItem>
{
    public AgeControlToggle SelectionToggle;

    public AgeModifierColorSwitch SelectionHighlightModifier;

    public AgeModifierColorSwitch SelectionFrameModifier;

    public AgePrimitiveImage FactionImage;

    public AgePrimitiveImage UnitImage;

    public AgePrimitiveImage HealthIconImage;

    public AgePrimitiveLabel HealthLabel;

    public AgePrimitiveImage ForegroundImage;

    public HealthChangeAnimation HealthChangeAnimation;

    public Color FullLifeColor;

    public Color HalfLifeColor;

    public Color CricitalLifeColor;

    /// <summary>
    /// Only changed through the WorldBattleUnit setter, so the event subscriptions always follow
    /// the bound unit.
    /// </summary>
    private WorldBattleUnit worldBattleUnit;

    private WorldBattleUnitCursorTarget worldBattleUnitCursorTarget;

    private Unit unit;

    /// <summary>
    /// Receives the SendMessage calls; when null, toggles, status changes and deaths are not
    /// forwarded.
    /// </summary>
    private GameObject selectionClient;

    /// <summary>
    /// Fetched in Bind and cleared in Unbind; the image and faction refreshes need it to be set.
    /// </summary>
    private IGuiPanelHelper guiPanelHelper;

    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = base.GetComponent<AgeTransform>();
            if (ageTransform == null)
            {
                return null;
            }

            return ageTransform;
        }
    }

    public WorldBattleUnit WorldBattleUnit
    {
        get
        {
            return this.worldBattleUnit;
        }

        private set
        {
            // The old unit's handlers are removed before the new one is stored, so rebinding
            // leaves no stale handlers, and assigning null, as Unbind does, only detaches.
            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.HealthChanged -= new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_HealthChanged);
                this.worldBattleUnit.DefenseChanged -= new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_DefenseChanged);
                this.worldBattleUnit.StatusChanged -= new EventHandler<WorldBattleUnitStatusChangedEventArgs>(this.WorldBattleUnit_StatusChanged);
                this.worldBattleUnit.UnitDie -= new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
            }

            this.worldBattleUnit = value;
            if (this.worldBattleUnit != null)
            {
                this.worldBattleUnit.HealthChanged += new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_HealthChanged);
                this.worldBattleUnit.DefenseChanged += new EventHandler<WorldBattleUnitDataChangedEventArgs>(this.WorldBattleUnit_DefenseChanged);
                this.worldBattleUnit.StatusChanged += new EventHandler<WorldBattleUnitStatusChangedEventArgs>(this.WorldBattleUnit_StatusChanged);
                this.worldBattleUnit.UnitDie += new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
            }
        }
    }

    public WorldBattleUnitCursorTarget WorldBattleUnitCursorTarget
    {
        get
        {
            return this.worldBattleUnitCursorTarget;
        }

        private set
        {
            // Uses the same detach-then-attach order as the WorldBattleUnit setter, so at most one
            // unit's cursor target drives this entry.
            if (this.worldBattleUnitCursorTarget != null)
            {
                this.worldBattleUnitCursorTarget.HighlightChanged -= new EventHandler<CursorTargetEventArgs>(this.WorldBattleUnitCursorTarget_HighlightChanged);
                this.worldBattleUnitCursorTarget.SelectionChanged -= new EventHandler<CursorTargetEventArgs>(this.WorldBattleUnitCursorTarget_SelectionChanged);
            }

            this.worldBattleUnitCursorTarget = value;
            if (this.worldBattleUnitCursorTarget != null)
            {
                this.worldBattleUnitCursorTarget.HighlightChanged += new EventHandler<CursorTargetEventArgs>(this.WorldBattleUnitCursorTarget_HighlightChanged);
                this.worldBattleUnitCursorTarget.SelectionChanged += new EventHandler<CursorTargetEventArgs>(this.WorldBattleUnitCursorTarget_SelectionChanged);
            }
        }
    }

    public void Bind(WorldBattleUnit worldBattleUnit, GameObject selectionClient)
    {
        // Must run before the refreshes below, which read guiPanelHelper.
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;

        // Set first because the cursor target and the Unit are both read from the bound
        // WorldBattleUnit.
        this.WorldBattleUnit = worldBattleUnit;
        this.WorldBattleUnitCursorTarget = this.WorldBattleUnit.CursorTarget;
        this.unit = this.WorldBattleUnit.Unit;
        this.selectionClient = selectionClient;
        this.RefreshUnitImage();
        this.RefreshUnitFaction();

        // Starts hidden so a new binding does not show an animation left over from an earlier
        // unit.
        this.HealthChangeAnimation.Hide();
    }

    public void Unbind()
    {
        // The two properties are cleared through their setters, which detaches every event handler
        // added in Bind.
        this.unit = null;
        this.WorldBattleUnitCursorTarget = null;
        this.WorldBattleUnit = null;
        this.guiPanelHelper = null;

        this.HealthChangeAnimation.Hide();
    }

    /// <summary>
    /// Refresh current health and readiness display.
    /// </summary>
    public void RefreshContent()
    {
        // Current health is clamped at 0 and maximum health at 1. For example, a unit at -5 of 0
        // health shows as 0 over 1, so the label never shows a negative or zero maximum.
        float healthCurrent = Mathf.Max(this.worldBattleUnit.HealthCurrent, 0f);
        float healthMax = Mathf.Max(this.unit.GetPropertyValue(SimulationProperties.MaximumHealth), 1f);
        this.HealthLabel.Text = GuiFormater.FormatGui(healthCurrent, false, true, false, 1) + "/" + GuiFormater.FormatGui(healthMax, false, true, false, 1);

        // A unit ready to play has its foreground overlay fully transparent; any other unit is
        // covered by an opaque overlay.
        if (this.WorldBattleUnit.IsReadyToPlay)
        {
            this.ForegroundImage.AgeTransform.Alpha = 0f;
        }
        else
        {
            this.ForegroundImage.AgeTransform.Alpha = 1f;
        }
    }

    public int CompareTo(BattleUnitItem other)
    {
        // Negated so that higher ranks come first. For ranks 3 and 1, 3.CompareTo(1) is 1, which
        // becomes -1, so the rank 3 item sorts ahead.
        return -this.WorldBattleUnit.UnitRoundRank.CompareTo(other.WorldBattleUnit.UnitRoundRank);
    }

    public int CompareTo(object obj)
    {
        // Throws InvalidCastException when obj is not a BattleUnitItem.
        return this.CompareTo((BattleUnitItem)obj);
    }

    private void OnToggleUnitItemCB(GameObject obj)
    {
        if (this.selectionClient != null)
        {
            // The Selected checks stop a redundant Select call. If selecting raises
            // SelectionChanged, the handler below finds the toggle and the selection already equal
            // and does nothing, so the two paths do not loop.
            if (this.SelectionToggle.State)
            {
                this.selectionClient.SendMessage("SelectBattleUnit", this.WorldBattleUnit);
                if (!this.WorldBattleUnitCursorTarget.Selected)
                {
                    ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
                    cursorTargetService.Select(this.WorldBattleUnitCursorTarget);
                }
            }
            else
            {
                this.selectionClient.SendMessage("UnselectBattleUnit", this.WorldBattleUnit);
                if (this.WorldBattleUnitCursorTarget.Selected)
                {
                    ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
                    // Unselecting this entry clears the global cursor selection only when this
                    // target holds it, so another unit's selection is left alone.
                    cursorTargetService.Select(null);
                }
            }
        }
    }

    private void RefreshUnitImage()
    {
        IGuiEntity guiEntity = this.unit;
        Texture2D unitIcon;
        // When no small icon is found, the previous image stays in place.
        if (this.guiPanelHelper.TryGetTextureFromIcon(guiEntity.Gui, GuiPanel.IconSize.Small, out unitIcon))
        {
            this.UnitImage.Image = unitIcon;
        }

        // Only called from Bind, so a unit that dies afterwards is not greyed here.
        if (this.WorldBattleUnit.HealthCurrent > 0)
        {
            this.UnitImage.TintColor = Color.white;
        }
        else
        {
            this.UnitImage.TintColor = Color.grey;
        }
    }

    private void RefreshUnitFaction()
    {
        // The logo starts hidden and is shown only if both the affinity element and its small logo
        // texture are found.
        this.FactionImage.AgeTransform.Visible = false;

        // Faction icon
        GuiElement factionGuiElement;
        Texture2D factionIcon;
        if (this.guiPanelHelper.TryGetGuiElement(this.unit.Garrison.Empire.Faction.Affinity.Name, out factionGuiElement) 
            && this.guiPanelHelper.TryGetTextureFromIcon(factionGuiElement, GuiPanel.IconSize.LogoSmall, out factionIcon))
        {
            this.FactionImage.Image = factionIcon;
            this.FactionImage.AgeTransform.Visible = true;
        }

        // Empire color
        Color empireColor = this.unit.Garrison.Empire.Color;
        // The same empire colour tints the logo, both selection modifiers, the health label and
        // the health icon, even when no logo was found.
        this.FactionImage.TintColor = empireColor;
        this.SelectionHighlightModifier.OverrideRGB(empireColor);
        this.SelectionFrameModifier.OverrideRGB(empireColor);
        this.HealthLabel.TintColor = empireColor;
        this.HealthIconImage.TintColor = empireColor;
    }

    /// <summary>
    /// On World Battle Unit Health Changed, refresh Health Label
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WorldBattleUnit_HealthChanged(object sender, WorldBattleUnitDataChangedEventArgs e)
    {
        // The signed difference picks the gain or loss style of the animation before the label
        // shows the new total.
        this.HealthChangeAnimation.Show(e.DiffValue);
        this.RefreshContent();
    }

    /// <summary>
    /// On World Battle Unit Defense Changed, refresh content
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WorldBattleUnit_DefenseChanged(object sender, WorldBattleUnitDataChangedEventArgs e)
    {
        this.RefreshContent();
    }

    /// <summary>
    /// On World Battle Unit Status Changed, show or hide the battle unit card
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WorldBattleUnit_StatusChanged(object sender, WorldBattleUnitStatusChangedEventArgs e)
    {
        if (this.selectionClient != null)
        {
            // Any status other than IsTargetedStart, meaning IsTargetedEnd, hides the card.
            if (e.Status == WorldBattleUnitStatusChangedEventArgs.StatusType.IsTargetedStart)
            {
                this.selectionClient.SendMessage("ShowBattleUnitCard", this.WorldBattleUnit);
            }
            else
            {
                this.selectionClient.SendMessage("HideBattleUnitCard", this.WorldBattleUnit);
            }
        }
    }

    private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs e)
    {
        if (this.selectionClient != null)
        {
            this.selectionClient.SendMessage("OnDyingWorldBattleUnit", this.WorldBattleUnit);
        }
    }

    private void WorldBattleUnitCursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
    {
    }

    /// <summary>
    /// On selection changed on World Battle Unit Cursor Target, repercute changes on toggle
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WorldBattleUnitCursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
    {
        // The guard makes repeated selection events with no real change do nothing. Calling
        // OnToggleUnitItemCB directly sends the same select or unselect message to the client that
        // a click on the toggle would.
        if (this.SelectionToggle.State != this.worldBattleUnitCursorTarget.Selected)
        {
            this.SelectionToggle.State = this.worldBattleUnitCursorTarget.Selected;
            this.OnToggleUnitItemCB(this.SelectionToggle.gameObject);
        }
    }
}

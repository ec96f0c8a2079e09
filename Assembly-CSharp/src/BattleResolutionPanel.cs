/*
 * Shows the running state of a two-sided battle: each side's empire icon and name, its
 * alive-versus-total unit count, and a pair of arc gauges. The back arcs are sized by the two
 * sides' relative maximum health, and the front arcs by current health. Bind attaches the panel to
 * an Encounter and subscribes to its round updates; each update sets Synchronized and calls
 * RefreshContent, and from then on RefreshContent also drives the round progress bar. Unbind,
 * which OnHide also calls, drops the subscription and the references. Icons and colors come from
 * the first two contenders, while unit counts are split by contender Group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleResolutionPanel : GuiPanel
{

    /// <summary>
    /// Arc length given to the side with the larger maximum health; the other side's back arc gets
    /// a proportional share of it.
    /// </summary>
    private const float Spread = 80f;

    public AgePrimitiveLabel BattleStateTitle;

    public AgeTransform DurationProgress;

    public AgePrimitiveImage[] ContenderIcons;

    public AgePrimitiveLabel[] ContenderTitle;

    public AgePrimitiveLabel[] ContenderUnitsNumber;

    public AgePrimitiveSector[] GaugeBack;

    public AgePrimitiveSector[] Gauge;

    public AgePrimitiveImage[] ContenderHealthIcon;

    private IDatabase<BattleSequence> battleSequenceDatabase;

    /// <summary>
    /// Reusable buffer for the localized unit-count template. It is reloaded before each side
    /// because the Replace results are written back into it.
    /// </summary>
    private string format = string.Empty;

    /// <summary>
    /// Stays false after Bind until the first RoundUpdate arrives, so DurationProgress is left
    /// untouched until the encounter has reported a round.
    /// </summary>
    public bool Synchronized { get; set; }

    public Encounter Encounter { get; private set; }

    public List<Contender> PlayerContenders { get; private set; }

    public void Bind(Encounter encounter, List<Contender> playerContenders)
    {
        // Rebinding detaches the previous encounter's handler first, so round updates from an old
        // encounter no longer refresh this panel.
        if (this.Encounter != null)
        {
            this.Unbind();
        }
        this.Encounter = encounter;
        this.PlayerContenders = playerContenders;
        this.Encounter.RoundUpdate += new EventHandler<RoundUpdateEventArgs>(this.Encounter_RoundUpdate);
        this.Synchronized = false;
    }

    public void Unbind()
    {
        if (this.Encounter != null)
        {
            this.Encounter.RoundUpdate -= new EventHandler<RoundUpdateEventArgs>(this.Encounter_RoundUpdate);
            this.PlayerContenders = null;
            this.Encounter = null;
        }
    }

    public override void RefreshContent()
    {
        // Nothing is drawn while unbound or while the encounter is invalid; the previous content
        // stays on screen.
        if (this.Encounter == null || this.Encounter.EncounterState == EncounterState.Invalid)
        {
            return;
        }
        // Assumes Contenders has at least two entries; index 0 drives the first (left) visuals and
        // index 1 the second.
        Empire firstEmpire = this.Encounter.Contenders[0].Empire;
        Empire secondEmpire = this.Encounter.Contenders[1].Empire;
        this.ContenderIcons[0].Image = this.GetEmpireIcon(firstEmpire);
        this.ContenderIcons[0].TintColor = firstEmpire.Color;
        this.ContenderIcons[1].Image = this.GetEmpireIcon(secondEmpire);
        this.ContenderIcons[1].TintColor = secondEmpire.Color;
        this.ContenderTitle[0].Text = this.FormatContenderName(this.ContenderTitle[0], firstEmpire);
        this.ContenderTitle[0].TintColor = firstEmpire.Color;
        this.ContenderTitle[1].Text = this.FormatContenderName(this.ContenderTitle[1], secondEmpire);
        this.ContenderTitle[1].TintColor = secondEmpire.Color;
        this.ContenderHealthIcon[0].TintColor = firstEmpire.Color;
        this.ContenderHealthIcon[1].TintColor = secondEmpire.Color;
        int firstAliveCount = 0;
        int firstUnitCount = 0;
        int secondAliveCount = 0;
        int secondUnitCount = 0;
        float firstHealth = 0f;
        // Maximum health starts at 0.1 instead of 0, so the ratios below never divide by zero when
        // a side has no units; an empty side gives 0 / 0.1 = 0.
        float firstMaximumHealth = 0.1f;
        float secondHealth = 0f;
        float secondMaximumHealth = 0.1f;
        // Every contender is summed, so several contenders in one group add into the same side.
        // Group 0 feeds the first side and any other group value feeds the second.
        for (int i = 0; i < this.Encounter.Contenders.Count; i++)
        {
            ReadOnlyCollection<Unit> standardUnits = this.Encounter.Contenders[i].Garrison.StandardUnits;
            if (this.Encounter.Contenders[i].Group == 0)
            {
                firstUnitCount += standardUnits.Count;
                for (int j = 0; j < standardUnits.Count; j++)
                {
                    float health = standardUnits[j].GetPropertyValue(SimulationProperties.Health);
                    // Dead units (health ≤ 0) still count toward the total and the maximum health,
                    // but not toward the alive count or the current health.
                    if (health > 0f)
                    {
                        firstAliveCount++;
                        firstHealth += health;
                    }
                    firstMaximumHealth += standardUnits[j].GetPropertyValue(SimulationProperties.MaximumHealth);
                }
            }
            else
            {
                secondUnitCount += standardUnits.Count;
                for (int k = 0; k < standardUnits.Count; k++)
                {
                    float health = standardUnits[k].GetPropertyValue(SimulationProperties.Health);
                    if (health > 0f)
                    {
                        secondAliveCount++;
                        secondHealth += health;
                    }
                    secondMaximumHealth += standardUnits[k].GetPropertyValue(SimulationProperties.MaximumHealth);
                }
            }
        }
        // Relocalized for each side because the next line overwrites the buffer with this side's
        // $Current value.
        AgeLocalizer.Instance.LocalizeString("%BattleUnitNumberFormat", ref this.format);
        this.format = this.format.Replace("$Current", firstAliveCount.ToString());
        this.ContenderUnitsNumber[0].Text = this.format.Replace("$Max", firstUnitCount.ToString());
        this.ContenderUnitsNumber[0].TintColor = firstEmpire.Color;
        AgeLocalizer.Instance.LocalizeString("%BattleUnitNumberFormat", ref this.format);
        this.format = this.format.Replace("$Current", secondAliveCount.ToString());
        this.ContenderUnitsNumber[1].Text = this.format.Replace("$Max", secondUnitCount.ToString());
        this.ContenderUnitsNumber[1].TintColor = secondEmpire.Color;
        this.Gauge[0].TintColor = firstEmpire.Color;
        this.Gauge[1].TintColor = secondEmpire.Color;
        // The side with more maximum health gets the full Spread and the other side is scaled by
        // the ratio. For example, 200 versus 100 gives the first arc 80 and the second 80 * 100 /
        // 200 = 40.
        if (firstMaximumHealth >= secondMaximumHealth)
        {
            // The first back arc grows from its MinAngle and the second from its MaxAngle toward
            // smaller angles, so the two gauges extend from opposite ends.
            this.GaugeBack[0].MaxAngle = this.GaugeBack[0].MinAngle + Spread;
            this.GaugeBack[1].MinAngle = this.GaugeBack[1].MaxAngle - Spread * (secondMaximumHealth / firstMaximumHealth);
        }
        else
        {
            this.GaugeBack[0].MaxAngle = this.GaugeBack[0].MinAngle + Spread * (firstMaximumHealth / secondMaximumHealth);
            this.GaugeBack[1].MinAngle = this.GaugeBack[1].MaxAngle - Spread;
        }
        this.Gauge[0].MinAngle = this.GaugeBack[0].MinAngle;
        // The front arc covers current / maximum of its back arc. For example, a 40-wide back arc
        // with 30 health of 100.1 maximum gives about 12.
        this.Gauge[0].MaxAngle = this.Gauge[0].MinAngle + (this.GaugeBack[0].MaxAngle - this.GaugeBack[0].MinAngle) * (firstHealth / firstMaximumHealth);
        this.Gauge[1].MaxAngle = this.GaugeBack[1].MaxAngle;
        this.Gauge[1].MinAngle = this.Gauge[1].MaxAngle - (this.GaugeBack[1].MaxAngle - this.GaugeBack[1].MinAngle) * (secondHealth / secondMaximumHealth);
        if (this.Synchronized)
        {
            // Percent of rounds elapsed; for example, round index 3 of 10 rounds gives 30. A
            // negative index shows a full bar.
            this.DurationProgress.PercentRight = ((this.Encounter.BattleRoundIndex >= 0) ? (100f * this.Encounter.BattleRoundIndex / (float)this.Encounter.BattlePhase.NumberOfRounds) : 100f);
        }
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        // Unbinding on hide means a later show displays nothing new until Bind is called again.
        this.Unbind();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.battleSequenceDatabase = Databases.GetDatabase<BattleSequence>(false);
        yield break;
    }

    private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
    {
        this.Synchronized = true;
        this.RefreshContent();
    }

    private string FormatContenderName(AgePrimitiveLabel label, Empire empire)
    {
        string truncatedName = string.Empty;
        // Cuts the empire's localized name to fit the given label, passing '.' as the truncation
        // character.
        AgeUtils.TruncateString(empire.LocalizedName, label, out truncatedName, '.');
        return truncatedName;
    }

    /// <summary>
    /// Major empires get the large logo of their faction affinity through the panel helper, and any
    /// other empire gets the shared minor-faction logo. Returns null when a major empire's affinity
    /// has no GUI element or no texture.
    /// </summary>
    private Texture2D GetEmpireIcon(Empire empire)
    {
        if (empire is MajorEmpire)
        {
            GuiElement factionIcon;
            Texture2D texture;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(empire.Faction.Affinity.Name, out factionIcon))
            {
                if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(factionIcon, GuiPanel.IconSize.LogoLarge, out texture))
                {
                    return texture;
                }
            }
        }
        else
        {
            return AgeManager.Instance.FindDynamicTexture("MinorFactionLogoSmall", false);
        }
        return null;
    }
}

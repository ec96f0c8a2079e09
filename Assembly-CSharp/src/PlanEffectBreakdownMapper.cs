/*
 * Lists the effects of every level of one empire plan class for an empire, one row per effect,
 * dimming rows above the current level and turning rows whose prerequisites fail into red
 * era-unlock lines. Initialize reads the plan definitions from the empire's planning agency,
 * creates the row refresh delegate and calls ResetLevel, which sets CurrentLevel and calls
 * Refresh. Refresh rebuilds the holder list from scratch and passes it to LoadEffects, which fills
 * EffectsList through RefreshEffectMapperElement. ForceCurrentLevel lets a caller show another
 * level without touching the empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PlanEffectBreakdownMapper : GuiEffectMapper
{
    #region Public Editor Fields

    public AgePrimitiveLabel Title;
    public Color ActiveColor = Color.green;
    public Color DisabledColor = Color.white;

    #endregion

    #region Private Fields

    /// <summary>
    /// Scratch list reused for each definition in Refresh; it is cleared before every parse.
    /// </summary>
    private List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
    private List<EffectDescriptionHolder> effectDescriptionHolders = new List<EffectDescriptionHolder>();
    private EmpirePlanDefinition[] empirePlanDefinitions;
    private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;
    private AgeTransform.RefreshTableItem<EffectDescriptionHolder> refreshEffectMapperElementDelegateOverrride;

    #endregion

    #region Public Fields

    public int CurrentLevel { get; private set; }

    public StaticString EmpirePlanClass { get; private set; }

    #endregion
    
    #region Properties

    protected Empire Empire { get; set; }

    #endregion

    #region Public Methods

    public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, Empire empire, StaticString empirePlanClass)
    {
        this.EffectsList.Width = this.GetComponent<AgeTransform>().Width - this.EffectsList.PixelMarginLeft - this.EffectsList.PixelMarginRight;
        this.Empire = empire;
        GuiElement guiElement;
        if (guiService.GuiPanelHelper.TryGetGuiElement(empirePlanClass, out guiElement))
        {
            this.Title.Text = guiElement.Title;
            this.Title.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }

        this.EmpirePlanClass = empirePlanClass;
        this.departmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.empirePlanDefinitions = this.departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinitionByClass(this.EmpirePlanClass);
        this.Initialize(guiService, false);
        // The delegate must exist before ResetLevel, because ResetLevel ends in Refresh and
        // LoadEffects hands this delegate to the table.
        this.refreshEffectMapperElementDelegateOverrride = new AgeTransform.RefreshTableItem<EffectDescriptionHolder>(this.RefreshEffectMapperElement);
        this.ResetLevel(this.departmentOfPlanificationAndDevelopment, false);
    }

    public void Refresh()
    {
        this.effectDescriptionHolders.Clear();
        List<StaticString> failureTag = new List<StaticString>();
        var service = this.GuiService as IGuiService;
        for (int i = 0; i < this.empirePlanDefinitions.Length; i++)
        {
            EmpirePlanDefinition empirePlanDefinition = this.empirePlanDefinitions[i];

            failureTag.Clear();
            // A non-empty result makes every row of this definition render as a failure.
            DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, empirePlanDefinition, ref failureTag, new string[0]);
            // ToArray gives each definition its own array, so clearing the shared list does not
            // alter holders already stored.
            StaticString[] failureTags = failureTag.ToArray();
            this.effectDescriptions.Clear();
            // Definitions that are not IDescriptorEffectProvider add no rows.
            if (this.empirePlanDefinitions[i] is IDescriptorEffectProvider)
            {
                service.GuiSimulationParser.ParseSimulationDescriptor(this.empirePlanDefinitions[i] as IDescriptorEffectProvider, this.effectDescriptions);
            }

            for (int j = 0; j < this.effectDescriptions.Count; j++)
            {
                // A row is active when its level is at most CurrentLevel, e.g. with CurrentLevel
                // 2, levels 1 and 2 are active and level 3 is dimmed.
                var holder = new EffectDescriptionHolder(this.effectDescriptions[j], (empirePlanDefinition.EmpirePlanLevel <= this.CurrentLevel));
                holder.FailureTags = failureTags;
                this.effectDescriptionHolders.Add(holder);
            }
        }

        this.LoadEffects(this.effectDescriptionHolders);
    }

    public void ForceCurrentLevel(int level)
    {
        this.CurrentLevel = level;
        this.Refresh();
    }

    public void ResetLevel(IEmpirePlanProvider empirePlanProvider, bool forceZero = false)
    {
        EmpirePlanDefinition empirePlanDefinition = empirePlanProvider.GetCurrentEmpirePlanDefinition(this.EmpirePlanClass);
        this.CurrentLevel = 0;

        if (empirePlanDefinition != null)
        {
            // With no current definition, or with forceZero, the level stays 0, so only levels of
            // 0 or below count as active.
            this.CurrentLevel = forceZero ? 0 : empirePlanDefinition.EmpirePlanLevel;
        }

        this.Refresh();
    }

    #endregion

    #region Private Methods

    public void LoadEffects(List<EffectDescriptionHolder> effectMapperElements)
    {
        if (effectMapperElements.Count > 0)
        {
            // height is zeroed before the rows are refreshed and read back afterwards as the
            // list's height.
            this.height = 0;
            this.EffectsList.ReserveChildren(effectMapperElements.Count, this.EffectPrefab, "Item");
            this.EffectsList.RefreshChildrenIList(effectMapperElements, this.refreshEffectMapperElementDelegateOverrride);
            this.EffectsList.Height = this.height;
        }
        else
        {
            // An empty list unloads the rows instead of reserving zero children.
            this.UnloadEffects();
        }
    }

    protected void RefreshEffectMapperElement(AgeTransform tableitem, EffectDescriptionHolder elementDescription, int index)
    {
        GuiEffectItem effectItem = tableitem.GetComponent<GuiEffectItem>();
        effectItem.Value.WordWrap = false;

        // Rows of a definition with failed prerequisites are half transparent, tinted red, and get
        // the era unlock line as their text.
        if (elementDescription.FailureTags != null && elementDescription.FailureTags.Length > 0)
        {
            tableitem.Alpha = 0.5f;
            effectItem.Value.DontFormatSymbols = true;
            effectItem.Value.TintColor = Color.red;
            base.RefreshEffectMapperElement(tableitem, elementDescription.EffectDescription, index);
            string tagText = (string)elementDescription.FailureTags[0];
            // Only the first tag is read, and its last character must be a digit: a tag ending in
            // "3" yields the Roman numeral III, while int.Parse throws on anything else.
            int eraLevel = int.Parse(tagText.Substring(tagText.Length - 1, 1));
            effectItem.Value.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpirePlanEraUnlockFormat"), AgeUtils.ToRoman(eraLevel));
            // Failure rows take the full list width.
            tableitem.Width = this.EffectsList.Width;
        }
        else
        {
            // Set back explicitly, since the failure branch changes these two label settings on
            // the same item type.
            effectItem.Value.DontFormatSymbols = false;
            effectItem.Value.TintColor = Color.white;
            base.RefreshEffectMapperElement(tableitem, elementDescription.EffectDescription, index);
            // Active rows are fully opaque, inactive ones half transparent.
            if (elementDescription.Activated)
            {
                tableitem.Alpha = 1;
            }
            else
            {
                tableitem.Alpha = 0.5f;
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // Drops references and destroys the rows so nothing remains in EffectsList after
        // destruction.
        this.empirePlanDefinitions = new EmpirePlanDefinition[0];
        this.departmentOfPlanificationAndDevelopment = null;
        this.effectDescriptions.Clear();
        this.effectDescriptionHolders.Clear();
        this.EffectsList.DestroyAllChildren();
    }

    #endregion

    /// <summary>
    /// Pairs one effect with whether its plan level is active and the failure tags of its
    /// definition; FailureTags stays null until set, which RefreshEffectMapperElement checks.
    /// </summary>
    public class EffectDescriptionHolder
    {
        #region Properties

        public Cyrotor.Unity.Gui.SimulationEffect.EffectDescription EffectDescription { get; set; }

        public bool Activated { get; set; }

        public StaticString[] FailureTags { get; set; }

        #endregion

        public EffectDescriptionHolder(Cyrotor.Unity.Gui.SimulationEffect.EffectDescription effectDescription, bool activated)
        {
            this.EffectDescription = effectDescription;
            this.Activated = activated;
        }
    }
}

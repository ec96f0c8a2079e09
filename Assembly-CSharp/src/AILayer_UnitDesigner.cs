/*
 * AI layer that rebuilds, on every needs pass, a list of clones of the empire's user-defined unit
 * designs. It then offers each item definition that passes the empire's Technology prerequisite
 * check to those clones. Each offered item is tried against one design only, chosen round-robin by
 * improveUnitDesignIndex, which persists across passes. For that design, every equipped slot whose
 * item is in the database is compared with the candidate by subcategory, tier and material
 * descriptors. The slot's item name is replaced when the comparison approves.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class AILayer_UnitDesigner : AILayer
{
	#pragma warning disable 219, 414, 168
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
        yield return base.Initialize(aiEntity);
        // Caches the empire's unit design database and the global item database, which every later
        // pass uses.
        DepartmentOfDefense agency = base.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        this.empireUnitDesignDataBase = agency.UnitDesignDatabase;
        this.itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>(false);
        this.improvedUnitDesignList = new List<UnitDesign>();
        this.improveUnitDesignIndex = 0;
        // Both passes are registered under the ExecuteNeeds pass name.
        base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_UnitDesigner_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
        base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_UnitDesigner_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
		yield break;
	}
	#pragma warning restore 219, 414, 168

	public override void Release()
	{
        this.empireUnitDesignDataBase = null;
        this.itemDefinitionDatabase = null;
        this.improvedUnitDesignList.Clear();
        this.improvedUnitDesignList = null;
        base.Release();
	}

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        base.CreateLocalNeeds(context, pass);
        // The list is refilled from scratch on every pass, in the same order as
        // UserDefinedUnitDesigns, so an index into it also addresses the matching database design.
        this.improvedUnitDesignList.Clear();
        ReadOnlyCollection<UnitDesign> userDefinedUnitDesigns = this.empireUnitDesignDataBase.UserDefinedUnitDesigns;
        for (int i = 0; i < userDefinedUnitDesigns.Count; i++)
        {
            this.improvedUnitDesignList.Add(userDefinedUnitDesigns[i].Clone() as UnitDesign);
        }
        using (IEnumerator<ItemDefinition> enumerator = this.itemDefinitionDatabase.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ItemDefinition itemDefinition = enumerator.Current;
                // Items that fail the Technology-category prerequisite check for the empire are
                // skipped.
                if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.AIEntity.Empire, itemDefinition, new string[]
                {
                    TechnologyDefinition.ReadOnlyCategory
                }))
                {
                    continue;
                }
                this.UpdateUnitDesignImprovment(itemDefinition);
            }
        }
    }

    protected override void ExecuteNeeds(StaticString context, StaticString pass)
    {
        base.ExecuteNeeds(context, pass);
    }

    private IUnitDesignDatabase empireUnitDesignDataBase;
    private IDatabase<ItemDefinition> itemDefinitionDatabase;
    private List<UnitDesign> improvedUnitDesignList;
    private int improveUnitDesignIndex;

    private void UpdateUnitDesignImprovment(ItemDefinition candidateItem)
    {
        // With no designs there is nothing to upgrade, and the index is left unchanged.
        if (this.improvedUnitDesignList.Count == 0)
        {
            return;
        }
        // The index advances before use, so the first design tried is index 1. With 3 designs,
        // successive calls pick 1, 2, 0, 1; with 1 design, they always pick 0.
        this.improveUnitDesignIndex++;
        if (this.improveUnitDesignIndex >= this.improvedUnitDesignList.Count)
        {
            this.improveUnitDesignIndex = 0;
        }
        for (int i = 0; i < this.improvedUnitDesignList[this.improveUnitDesignIndex].UnitEquipmentSet.Slots.Length; i++)
        {
            StaticString itemName = this.improvedUnitDesignList[this.improveUnitDesignIndex].UnitEquipmentSet.Slots[i].ItemName;
            // The part of the item name before the first DepartmentOfDefense.ItemSeparators
            // character is the database key. Slots whose key is not found are left unchanged.
            StaticString key = itemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
            ItemDefinition itemDefinition = null;
            if (!this.itemDefinitionDatabase.TryGetValue(key, out itemDefinition))
            {
                continue;
            }
            // The Discard-category check runs against the original design's simulation object at
            // the same index, which relies on the order match set up in CreateLocalNeeds.
            if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empireUnitDesignDataBase.UserDefinedUnitDesigns[this.improveUnitDesignIndex].GetSimulationObject(), candidateItem, new string[]
            {
                "Discard"
            }))
            {
                continue;
            }
            if (this.IsImprovingItem(itemDefinition, candidateItem))
            {
                // When a design is visited again in the same pass, its slots are looked up by the
                // names written here.
                this.improvedUnitDesignList[this.improveUnitDesignIndex].UnitEquipmentSet.Slots[i].ItemName = candidateItem.Name;
            }
        }
    }

    private bool IsImprovingItem(ItemDefinition currentItem, ItemDefinition candidateItem)
    {
        StaticString itemTier = StaticString.Empty;
        StaticString itemMaterial = StaticString.Empty;
        StaticString candidateTier = StaticString.Empty;
        StaticString candidateMaterial = StaticString.Empty;
        // Only items of the same subcategory are compared.
        if (currentItem.SubCategory != candidateItem.SubCategory)
        {
            return false;
        }
        // For each item, the last descriptor name containing ItemMaterial becomes its material and
        // the last containing Tier becomes its tier. A name containing both counts as material,
        // because that test comes first; anything not found stays empty.
        for (int i = 0; i < currentItem.Descriptors.Length; i++)
        {
            if (currentItem.Descriptors[i].Name.ToString().Contains("ItemMaterial"))
            {
                itemMaterial = currentItem.Descriptors[i].Name.ToString();
            }
            else if (currentItem.Descriptors[i].Name.ToString().Contains("Tier"))
            {
                itemTier = currentItem.Descriptors[i].Name.ToString();
            }
        }
        for (int j = 0; j < candidateItem.Descriptors.Length; j++)
        {
            if (candidateItem.Descriptors[j].Name.ToString().Contains("ItemMaterial"))
            {
                candidateMaterial = candidateItem.Descriptors[j].Name.ToString();
            }
            else if (candidateItem.Descriptors[j].Name.ToString().Contains("Tier"))
            {
                candidateTier = candidateItem.Descriptors[j].Name.ToString();
            }
        }
        return this.IsItemBetter(itemTier, itemMaterial, candidateTier, candidateMaterial);
    }

    private bool IsItemBetter(StaticString itemTier, StaticString itemMaterial, StaticString candidateTier, StaticString candidateMaterial)
    {
        return false;
    }
}

/*
 * Shows a table of attribute values for the tooltip's context, with rows laid out by a
 * GuiAttributesDefinition chosen by class name. The class comes from a Class element in the
 * feature description or from ForceAttributesClass. OnLoad reads the matching definition into
 * attributeNames and reserves one table item per row. OnShow picks a value provider from the
 * context, refreshes each row through RefreshAttribute and resizes the panel, and OnHide drops the
 * provider again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureAttributes : GuiPanelFeature
{
    public AgePrimitiveLabel Title;

    public AgeTransform AttributesTable;

    public Transform AttributePrefab;

    private AgeTransform.RefreshTableItem<GuiAttributesDefinition.PanelFeatureAttributeDescription> refreshAttributeDelegate;

    /// <summary>
    /// Rows of the current definition in data-file order; each becomes one table item filled by
    /// RefreshAttribute.
    /// </summary>
    private List<GuiAttributesDefinition.PanelFeatureAttributeDescription> attributeNames = new List<GuiAttributesDefinition.PanelFeatureAttributeDescription>();

    private IAttributeFeatureProvider attributeFeatureProvider;

    private StaticString defaultClass = StaticString.Empty;

    public override StaticString InternalName
    {
        get
        {
            return "Attributes";
        }
        protected set
        {
        }
    }

    /// <summary>
    /// The new class is always stored, but rows are reloaded only when some are already loaded;
    /// with an empty list the class waits for OnLoad. If the class is not in the database, the rows
    /// end up empty.
    /// </summary>
    public void ForceAttributesClass(StaticString attributesClass)
    {
        this.defaultClass = attributesClass;

        if (this.attributeNames.Count > 0)
        {
            this.attributeNames.Clear();

            IDatabase<GuiAttributesDefinition> database = Databases.GetDatabase<GuiAttributesDefinition>(false);
            if (database != null && database.ContainsKey(this.defaultClass))
            {
                GuiAttributesDefinition attributeDefinition = database.GetValue(this.defaultClass);

                this.attributeNames.AddRange(attributeDefinition.Attributes);
                this.AttributesTable.ReserveChildren(this.attributeNames.Count, this.AttributePrefab, "Item");
            }
        }
    }

    protected override void DeserializeFeatureDescription(XmlElement featureDescription)
    {
        base.DeserializeFeatureDescription(featureDescription);

        // Only a Class element with a non-empty Name changes the default class; every other
        // element only goes through the base handler.
        if (featureDescription.Name == "Class")
        {
            string className = featureDescription.GetAttribute("Name");
            if (string.IsNullOrEmpty(className) == false)
            {
                this.defaultClass = className;
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.refreshAttributeDelegate = new AgeTransform.RefreshTableItem<GuiAttributesDefinition.PanelFeatureAttributeDescription>(this.RefreshAttribute);

        IDatabase<GuiAttributesDefinition> attributeDefinitionDatatable = Databases.GetDatabase<GuiAttributesDefinition>(false);
        if (attributeDefinitionDatatable != null && attributeDefinitionDatatable.ContainsKey(this.defaultClass))
        {
            this.attributeNames.Clear();

            GuiAttributesDefinition attributeDefinition = attributeDefinitionDatatable.GetValue(this.defaultClass);

            this.attributeNames.AddRange(attributeDefinition.Attributes);
            this.AttributesTable.ReserveChildren(this.attributeNames.Count, this.AttributePrefab, "Item");
        }
    }

    protected override void OnUnload()
    {
        this.refreshAttributeDelegate = null;
        base.OnUnload();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // A context implementing IAttributeFeatureProvider is used directly, while a plain
        // SimulationObjectWrapper is adapted so values come from its properties. Any other context
        // leaves the provider null, since OnHide clears it.
        if (this.context is IAttributeFeatureProvider)
        {
            this.attributeFeatureProvider = this.context as IAttributeFeatureProvider;
        }
        else if (this.context is SimulationObjectWrapper)
        {
            AttributeProviderWrapper provider = new AttributeProviderWrapper();
            provider.Wrapper = this.context as SimulationObjectWrapper;

            this.attributeFeatureProvider = provider;
        }

        this.AttributesTable.RefreshChildrenIList(this.attributeNames, this.refreshAttributeDelegate, true, false);
        // Height is zeroed before ArrangeChildren, and the table height read back below is the one
        // arranging produced.
        this.AttributesTable.Height = 0;
        this.AttributesTable.ArrangeChildren();

        int visibleLines = this.AttributesTable.ComputeVisibleChildren();

        // With margins of 8 top and 4 bottom and a 60 pixel table, the panel becomes 72 pixels
        // high; with no visible rows, only the 8 pixel top margin remains.
        if (visibleLines > 0)
        {
            this.AgeTransform.Height = this.AttributesTable.PixelMarginTop + this.AttributesTable.Height + this.AttributesTable.PixelMarginBottom;
        }
        else
        {
            this.AgeTransform.Height = this.AttributesTable.PixelMarginTop;
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);

        this.attributeFeatureProvider = null;
    }

    private void RefreshAttribute(AgeTransform tableitem, GuiAttributesDefinition.PanelFeatureAttributeDescription attribute, int index)
    {
        FeatureItemAttribute attributeItem = tableitem.GetComponent<FeatureItemAttribute>();
        attributeItem.SetContent(attribute.Value, attribute.MaximumValue, this.GuiService.GuiPanelHelper, this.attributeFeatureProvider);
    }

    /// <summary>
    /// Adapts a SimulationObjectWrapper to IAttributeFeatureProvider by reading the property whose
    /// name matches the requested attribute name.
    /// </summary>
    private class AttributeProviderWrapper : IAttributeFeatureProvider
    {
        public SimulationObjectWrapper Wrapper { get; set; }

        public float GetAttributeValue(StaticString attributeName)
        {
            return this.Wrapper.GetPropertyValue(attributeName);
        }
    }
}

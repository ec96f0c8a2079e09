/*
 * Holds a faction trait read from XML: its name, level, family, tooltip override, commands, and
 * references to simulation descriptors and sub-traits. Properties marked XmlIgnore turn those
 * references into descriptor and trait objects, using private fields passed by reference to the
 * resolver helpers. EnumerableTraits expands a set of traits into that set plus all sub-traits
 * found by following SubTraits level by level. GetDescriptors returns the resolved descriptors one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor;
using UnityEngine;

public class FactionTrait : IDatatableElement, ICategoryProvider, IDescriptorEffectProvider
{
    #region Class Command
    /// <summary>
    /// Command arguments are kept as an array in memory but written to XML as one joined attribute
    /// string.
    /// </summary>
    [global::System.Serializable]
    public class Command
    {
        [global::System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        [global::System.Xml.Serialization.XmlIgnore]
        public string[] Arguments { get; set; }

        [global::System.Xml.Serialization.XmlAttribute("Arguments")]
        public string XmlSerializableArguments
        {
            // Appends each argument and puts the first shared separator between neighbours, not
            // after the last one, so the arguments a and b become a, separator, b; a null array
            // gives an empty string.
            get
            {
                if (this.Arguments != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int i = 0; i < this.Arguments.Length; i++)
                    {
                        stringBuilder.Append(this.Arguments[i]);
                        if (i < this.Arguments.Length - 1)
                        {
                            stringBuilder.Append(Cyrotor.StringHelper.Separators[0]);
                        }
                    }
                    return stringBuilder.ToString();
                }
                return string.Empty;
            }
            // Splits on every shared separator and drops empty pieces, so an empty argument, or
            // one that contains a separator, will not read back as it was written.
            set
            {
                this.Arguments = value.Split(Cyrotor.StringHelper.Separators, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
    #endregion

    [global::System.AttributeUsage(AttributeTargets.All)]
    public class GuiAttributeAttribute : global::System.Attribute
    {
    }

    [global::System.Xml.Serialization.XmlElement(ElementName = "Command", Type = typeof(Command))]
    public Command[] Commands { get; set; }

    [global::System.Xml.Serialization.XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            return "ClassEmpire";
        }
    }

    [global::System.Xml.Serialization.XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        // Resolved from SimulationDescriptorReferences by the helper, which gets the private
        // descriptors field by reference.
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [global::System.Xml.Serialization.XmlElement(ElementName = "FactionTraitTooltipOverride", Type = typeof(FactionTraitTooltipOverride))]
    [GuiAttribute]
    public FactionTraitTooltipOverride TooltipOverride { get; set; }

    [global::System.Xml.Serialization.XmlElement(ElementName = "Family", Type = typeof(XmlNamedReference))]
    [GuiAttribute]
    public XmlNamedReference Family { get; set; }

    [global::System.Xml.Serialization.XmlAttribute("Hidden")]
    public bool IsHidden { get; set; }

    [global::System.Xml.Serialization.XmlAttribute]
    public float Level { get; set; }

    [global::System.Xml.Serialization.XmlIgnore]
    public StaticString Name { get; set; }

    /// <summary>
    /// XML-facing string form of Name, converted to and from StaticString on each get and set.
    /// </summary>
    [global::System.Xml.Serialization.XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    [global::System.Xml.Serialization.XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            return this.SubCategory;
        }
        set
        {
            this.SubCategory = value;
        }
    }

    public StaticString Category
    {
        get
        {
            return "FactionTrait";
        }
    }

    /// <summary>
    /// Filled from XmlSerializableSubCategory during deserialization, or by subclasses through the
    /// protected setter.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnore]
    public virtual StaticString SubCategory { get; protected set; }

    [global::System.Xml.Serialization.XmlElement(ElementName = "SubTrait", Type = typeof(XmlNamedReference))]
    public XmlNamedReference[] SubTraitReferences { get; set; }

    [global::System.Xml.Serialization.XmlIgnore]
    public FactionTrait[] SubTraits
    {
        // Resolved from SubTraitReferences by the helper, which gets the private subtraits field
        // by reference.
        get
        {
            return XmlNamedReference.GetInstancesFromXmlReferences<FactionTrait>(this.SubTraitReferences, ref this.subtraits);
        }
    }

    [global::System.Xml.Serialization.XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    private SimulationDescriptor[] descriptors;

    [global::System.Xml.Serialization.XmlIgnore]
    private FactionTrait[] subtraits;

    /// <summary>
    /// The cast sends the call to the IEnumerable overload, because a plain array argument would
    /// bind to this params method again.
    /// </summary>
    public static IEnumerable<FactionTrait> EnumerableTraits(params FactionTrait[] factionTraits)
    {
        if (factionTraits == null)
        {
            throw new global::System.ArgumentNullException("factionTraits");
        }
        return FactionTrait.EnumerableTraits((IEnumerable<FactionTrait>)factionTraits);
    }

    /// <summary>
    /// Breadth-first closure over sub-traits that returns a new list starting with the input items
    /// in order. With input A, where A has sub-traits B and C and B has sub-trait A: the first pass
    /// appends B and C, the second finds only A, which is already listed, and the third scans
    /// nothing and ends the loop.
    /// </summary>
    public static IEnumerable<FactionTrait> EnumerableTraits(IEnumerable<FactionTrait> factionTraits)
    {
        if (factionTraits == null)
        {
            throw new global::System.ArgumentNullException("factionTraits");
        }
        // Works on a copy, so the caller's collection is not changed; null entries and duplicates
        // in the input stay in the result.
        List<FactionTrait> traits = new List<FactionTrait>(factionTraits);
        // Each pass scans only the entries appended by the pass before, because nextIndex is never
        // reset.
        int nextIndex = 0;
        List<FactionTrait> subTraits = new List<FactionTrait>();
        do
        {
            subTraits.Clear();
            while (nextIndex < traits.Count)
            {
                FactionTrait factionTrait = traits[nextIndex];
                if (factionTrait != null)
                {
                    if (factionTrait.SubTraitReferences != null && factionTrait.SubTraitReferences.Length > 0)
                    {
                        subTraits.AddRange(factionTrait.SubTraits);
                    }
                }
                nextIndex++;
            }
            // Distinct and then Except make each newly found trait appended once, and skip traits
            // that are already in the list.
            subTraits = subTraits.Distinct<FactionTrait>().ToList<FactionTrait>();
            traits.AddRange(subTraits.Except<FactionTrait>(traits));
        }
        while (subTraits.Count != 0);
        return traits;
    }

    /// <summary>
    /// Reads the Descriptors property again on every step instead of copying the array first.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        int index = 0;
        while (index < this.Descriptors.Length)
        {
            yield return this.Descriptors[index];
            index++;
        }
        yield break;
    }
}

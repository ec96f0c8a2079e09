/*
 * A diplomatic term's cost: a resource name, an amount, and which party to the term pays it. It
 * loads from XML, and Serialize and Deserialize write and read the payer as a byte, the name as a
 * string and the amount as a float, in that fixed order. GetValueFor returns the amount only to
 * the empire filling the responsible role and zero to every other empire. GetValue is virtual, so
 * a subclass can make the amount depend on the relation.
 */
using Cyrotor.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Cyrotor;
[DebuggerDisplay("Instance of type {GetType().Name}: Responsible={Responsible}, ResourceName={ResourceName}, Value={Value}")]
public class DiplomaticCost : IBinarySerializable, IDiplomaticCost
{
    public DiplomaticCost()
    {
    }

    /// <summary>
    /// Used only by Clone.
    /// </summary>
    private DiplomaticCost(DiplomaticCostResponsible responsible, StaticString resourceName, float value)
    {
        this.Responsible = responsible;
        this.ResourceName = resourceName;
        this.Value = value;
    }

    #region Properties

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlAttribute("Responsible")]
    public DiplomaticCostResponsible Responsible { get; set; }

    [XmlText]
    public float Value { get; set; }

    #endregion

    #region Serialization Properties

    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get
        {
            return this.ResourceName;
        }

        set
        {
            this.ResourceName = value;
        }
    }

    #endregion

    #region Public Methods

    public IDiplomaticCost Clone()
    {
        // Clone always builds a plain DiplomaticCost from these three fields.
        return new DiplomaticCost(this.Responsible, this.ResourceName, this.Value);
    }

    public void Deserialize(BinaryReader reader)
    {
        // The byte is cast straight to the enum, so every payer value must fit in a byte to
        // round-trip.
        this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
        // This goes through the string setter, which turns the name into a StaticString.
        this.XmlSerializableResourceName = reader.ReadString();
        this.Value = reader.ReadSingle();
    }

    public virtual float GetValue(DiplomaticRelation diplomaticRelation)
    {
        return this.Value;
    }

    public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
    {
        if (referenceEmpire == null)
        {
            throw new ArgumentNullException("referenceEmpire");
        }

        if (diplomaticTerm == null)
        {
            throw new ArgumentNullException("diplomaticTerm");
        }

        // The counterpart is the other side of the term. For example, with provider 2 and receiver
        // 5, a reference of 2 gives 5 and a reference of 5 gives 2.
        Empire counterPart = (referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) ? diplomaticTerm.EmpireWhichReceives : diplomaticTerm.EmpireWhichProvides;
        DepartmentOfForeignAffairs refemperiresource = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
        // The relation is looked up from the reference empire's side before the payer is checked.
        DiplomaticRelation diplomaticRelation = refemperiresource.GetDiplomaticRelation(counterPart);

        // For example, if the payer is EmpireWhichProvides and the provider is 2, empire 2 gets
        // GetValue and empire 5 gets 0.
        if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes)
        {
            if (referenceEmpire.Index == diplomaticTerm.EmpireWhichProposes.Index)
            {
                return this.GetValue(diplomaticRelation);
            }
        }
        else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides)
        {
            if (referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index)
            {
                return this.GetValue(diplomaticRelation);
            }
        }
        else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives)
        {
            if (referenceEmpire.Index == diplomaticTerm.EmpireWhichReceives.Index)
            {
                return this.GetValue(diplomaticRelation);
            }
        }

        // This is also the result for any payer value not handled above.
        return 0f;
    }

    public void Serialize(BinaryWriter writer)
    {
        // The write order must match the read order in Deserialize.
        writer.Write((byte)this.Responsible);
        writer.Write(this.XmlSerializableResourceName);
        writer.Write(this.Value);
    }

    #endregion
}

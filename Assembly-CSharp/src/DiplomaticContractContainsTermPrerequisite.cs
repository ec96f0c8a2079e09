/*
 * A prerequisite that passes when the contract already contains a term whose definition has the
 * name given in the XML text. Setting Inverted negates the result.
 */
using Cyrotor;
using System;
using System.Linq;
using System.Xml.Serialization;

public class DiplomaticContractContainsTermPrerequisite : DiplomaticPrerequisite
{
    [XmlIgnore]
    public virtual StaticString DiplomaticTermName { get; protected set; }

    [XmlText]
    public string XmlSerializableDiplomaticTermName
    {
        get
        {
            return this.DiplomaticTermName;
        }

        set
        {
            this.DiplomaticTermName = value;
        }
    }

    public override bool Check(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
    {
        // The check reads the contract's terms, so a null contract is rejected.
        if (diplomaticContract == null)
        {
            throw new ArgumentNullException("diplomaticContract");
        }

        // Any stops at the first matching term. An empty term list gives false, or true when
        // Inverted is set.
        return this.Inverted ^ diplomaticContract.Terms.Any(term => term.Definition.Name == this.DiplomaticTermName);
    }
}

using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Definition for technology exchange terms; it adds nothing to the base definition.
/// </summary>
public class DiplomaticTermTechnologyExchangeDefinition : DiplomaticTermDefinition
{
	#region Constructors

	#endregion
}

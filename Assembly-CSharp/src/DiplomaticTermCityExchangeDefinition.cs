/*
 * Term definition for city exchanges, adding nothing to its base.
 */
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticTermCityExchangeDefinition : DiplomaticTermDefinition
{
	#region Constructors

	#endregion
}

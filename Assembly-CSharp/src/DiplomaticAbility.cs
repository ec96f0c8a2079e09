using Cyrotor;

/// <summary>
/// An ability that a diplomatic relation gives (to see the other's map, to trade...), added and removed by the
/// DiplomaticAbilityChange of the relation states and terms, found by its name.
/// </summary>
public class DiplomaticAbility
{
	public DiplomaticAbility(StaticString name)
	{
		this.Name = name;
	}

	public StaticString Name { get; private set; }
}

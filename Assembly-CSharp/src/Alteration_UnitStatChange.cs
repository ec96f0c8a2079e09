using Cyrotor;

/// <summary>
/// The stat-change alteration of a battle unit: it gathers, for the pop-ups shown over the unit, the damage, heal and
/// defense changes that the other alterations report in the current round, and whether the unit holds the higher
/// ground over its target, with the altitude difference.
/// </summary>
public class Alteration_UnitStatChange : Alteration
{
	public static StaticString EventAltitude = "Alteration_UnitStatChange_Altitude";

	public static StaticString EventDamage = "Alteration_UnitStatChange_Damage";

	public static StaticString EventDefense = "Alteration_UnitStatChange_Defense";

	public static StaticString EventHeal = "Alteration_UnitStatChange_Heal";

	private readonly StaticString name = new StaticString("Alteration_UnitStatChange");

	public override StaticString Name
	{
		get
		{
			return this.name;
		}
	}

	public float RoundDamage { get; private set; }

	public bool RoundCriticalHit { get; private set; }

	public float RoundHeal { get; private set; }

	public float RoundDefense { get; private set; }

	public bool HasAltitudeAdvantage { get; private set; }

	public float AltitudeDifference { get; private set; }

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Events.RoundStart)
		{
			this.RoundDamage = 0f;
			this.RoundCriticalHit = false;
			this.RoundHeal = 0f;
			this.RoundDefense = 0f;
		}
		else if (eventName == EventDamage)
		{
			this.RoundDamage += System.Convert.ToSingle(parameters[0]);
			this.RoundCriticalHit |= parameters.Length > 1 && (bool)parameters[1];
		}
		else if (eventName == EventHeal)
		{
			this.RoundHeal += System.Convert.ToSingle(parameters[0]);
		}
		else if (eventName == EventDefense)
		{
			this.RoundDefense += System.Convert.ToSingle(parameters[0]);
		}
		else if (eventName == EventAltitude)
		{
			this.HasAltitudeAdvantage = (bool)parameters[0];
			this.AltitudeDifference = (this.HasAltitudeAdvantage && parameters.Length > 1) ? System.Convert.ToSingle(parameters[1]) : 0f;
		}
		return Response.Pass;
	}
}

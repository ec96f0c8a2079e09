using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The empire layer that holds the empire's attitude toward each other empire: a score made of named modifiers,
/// each in a category, that the diplomacy agents sum by name or by category.
/// </summary>
public class AILayer_Attitude : AILayer
{
	private readonly Dictionary<int, AILayer_Attitude.Attitude> attitudes = new Dictionary<int, AILayer_Attitude.Attitude>();

	/// <summary>
	/// Gets the attitude toward an empire (made on the first request); null for no empire.
	/// </summary>
	public AILayer_Attitude.Attitude GetAttitude(Empire empire)
	{
		if (empire == null)
		{
			return null;
		}
		AILayer_Attitude.Attitude attitude;
		if (!this.attitudes.TryGetValue(empire.Index, out attitude))
		{
			attitude = new AILayer_Attitude.Attitude(empire);
			this.attitudes.Add(empire.Index, attitude);
		}
		return attitude;
	}

	public override void Release()
	{
		base.Release();
		this.attitudes.Clear();
	}

	/// <summary>
	/// The attitude toward one empire.
	/// </summary>
	public class Attitude
	{
		public Attitude(Empire empire)
		{
			this.Empire = empire;
			this.Score = new DiplomaticRelationScore();
		}

		public Empire Empire { get; private set; }

		public DiplomaticRelationScore Score { get; private set; }
	}
}

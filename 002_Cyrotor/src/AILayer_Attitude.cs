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
			this.Score = new AILayer_Attitude.AttitudeScore();
		}

		public Empire Empire { get; private set; }

		public AILayer_Attitude.AttitudeScore Score { get; private set; }
	}

	/// <summary>
	/// The modifiers of an attitude.
	/// </summary>
	public class AttitudeScore
	{
		private readonly List<AILayer_Attitude.AttitudeModifier> modifiers = new List<AILayer_Attitude.AttitudeModifier>();

		/// <summary>
		/// Gets the sum of the modifiers of that name; 0 when there is none.
		/// </summary>
		public float GetScoreByName(StaticString name)
		{
			float score = 0f;
			for (int index = 0; index < this.modifiers.Count; index++)
			{
				if (this.modifiers[index].Name == name)
				{
					score += this.modifiers[index].Value;
				}
			}
			return score;
		}

		/// <summary>
		/// Gets the sum of the modifiers of that category; 0 when there is none.
		/// </summary>
		public float GetScoreByCategory(StaticString category)
		{
			float score = 0f;
			for (int index = 0; index < this.modifiers.Count; index++)
			{
				if (this.modifiers[index].Category == category)
				{
					score += this.modifiers[index].Value;
				}
			}
			return score;
		}
	}

	public class AttitudeModifier
	{
		public AttitudeModifier(StaticString name, StaticString category, float value)
		{
			this.Name = name;
			this.Category = category;
			this.Value = value;
		}

		public StaticString Name { get; private set; }

		public StaticString Category { get; set; }

		public float Value { get; set; }
	}
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;

/// <summary>
/// What one empire holds toward another: the state of their relation (war, peace...), since which turn, the abilities
/// it gives and the score of the relation.
/// </summary>
public class DiplomaticRelation : IDiplomaticRelationManagment
{
	private readonly List<DiplomaticAbility> diplomaticAbilities = new List<DiplomaticAbility>();

	private readonly DiplomaticRelationScore score = new DiplomaticRelationScore();

	public DiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex)
	{
		this.OwnerEmpireIndex = ownerEmpireIndex;
		this.OtherEmpireIndex = otherEmpireIndex;
		this.DiplomaticAbilities = this.diplomaticAbilities.AsReadOnly();
	}

	public ReadOnlyCollection<DiplomaticAbility> DiplomaticAbilities { get; private set; }

	public int OtherEmpireIndex { get; private set; }

	public int OwnerEmpireIndex { get; private set; }

	/// <summary>
	/// The score of the relation (its modifiers' values, within its bounds), as the AI agents and the diplomatic costs read it.
	/// </summary>
	public float Score
	{
		get { return this.score.Value; }
	}

	/// <summary>
	/// The score with its modifiers, as the save writes and reads it.
	/// </summary>
	public DiplomaticRelationScore RelationScore
	{
		get { return this.score; }
	}

	public DiplomaticRelationState State { get; private set; }

	/// <summary>
	/// The turn when the present state began (the automatic transitions count their turns from it).
	/// </summary>
	public int TurnAtTheBeginningOfTheState { get; set; }

	public bool HasAbility(StaticString diplomaticAbilityName)
	{
		return this.diplomaticAbilities.Exists(ability => ability.Name == diplomaticAbilityName);
	}

	public void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility)
	{
		this.diplomaticAbilities.Add(diplomaticAbility);
	}

	public int AddScoreModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1f)
	{
		return this.score.AddModifier(definition, multiplier);
	}

	public void EndTurnUpdate()
	{
		this.score.EndTurnUpdate();
	}

	public int GetNumberOfScoreModifiersOfType(StaticString modifierName)
	{
		return this.score.CountModifiers(modifier => modifier.Definition.Name == modifierName);
	}

	public int RemoveAllScoreModifiers()
	{
		return this.score.RemoveModifiers(modifier => true);
	}

	/// <summary>
	/// Removes one ability of the name (an ability given twice stays once).
	/// </summary>
	public bool RemoveDiplomaticAbility(DiplomaticAbility diplomaticAbility)
	{
		int index = this.diplomaticAbilities.FindIndex(ability => ability.Name == diplomaticAbility.Name);
		if (index < 0)
		{
			return false;
		}
		this.diplomaticAbilities.RemoveAt(index);
		return true;
	}

	public bool RemoveScoreModifier(int modifierId)
	{
		return this.score.RemoveModifiers(modifier => modifier.Id == modifierId) > 0;
	}

	public int RemoveScoreModifiersByType(StaticString modifierName)
	{
		return this.score.RemoveModifiers(modifier => modifier.Definition.Name == modifierName);
	}

	public void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState)
	{
		this.State = diplomaticRelationState;
	}
}

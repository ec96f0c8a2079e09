/// <summary>
/// Management of a diplomatic relation: adding and removing abilities, setting its state, and
/// running an end-of-turn update. It also handles score modifiers: AddScoreModifier returns an int
/// and takes a multiplier defaulting to 1, RemoveScoreModifier takes an int modifier ID, and
/// modifiers can be counted or removed by type or all at once.
/// </summary>
public interface IDiplomaticRelationManagment
{
    void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility);

    int AddScoreModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1f);

    void EndTurnUpdate();

    int GetNumberOfScoreModifiersOfType(Cyrotor.StaticString modifierName);

    int RemoveAllScoreModifiers();

    bool RemoveDiplomaticAbility(DiplomaticAbility diplomaticAbility);

    bool RemoveScoreModifier(int modifierId);

    int RemoveScoreModifiersByType(Cyrotor.StaticString modifierName);

    void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState);
}

/// <summary>
/// Foreign affairs management toward another empire. It applies an ability change, adds or removes
/// an ability by reference name, adds a score modifier by reference name, and sets the relation
/// state by name with notify defaulting to true.
/// </summary>
public interface IForeignAffairsManagment
{
    void ApplyDiplomaticRelationAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange);

    void AddDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, Cyrotor.StaticString diplomaticAbilityReference);

    void AddDiplomaticRelationScoreModifier(Empire empireWithWhichTheAbilityChange, Cyrotor.StaticString diplomaticRelationScoreModifierReference);

    void RemoveDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, Cyrotor.StaticString diplomaticAbilityReference);

    void SetDiplomaticRelationState(Empire empireWithWhichTheStatusChange, Cyrotor.StaticString diplomaticRelationStateName, bool notify = true);
}

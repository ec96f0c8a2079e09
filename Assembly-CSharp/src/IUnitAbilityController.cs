/*
 * Checks a named unit ability at an optional level, -1 by default, and lists abilities.
 */
using Cyrotor;

public interface IUnitAbilityController
{
    bool CheckUnitAbility(StaticString unitAbilityName, int level = -1);

    UnitAbilityReference[] GetAbilities();
}

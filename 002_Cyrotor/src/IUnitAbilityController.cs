/*
 * Lists unit abilities, reads an ability's parameters by name, and checks an ability by name with
 * a level that defaults to -1.
 */
using Cyrotor;

public interface IUnitAbilityController
{
    bool CheckUnitAbility(StaticString unitAbilityName, int level = -1);

    UnitAbilityReference[] GetAbilities();

    StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName);
}

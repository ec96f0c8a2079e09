/*
 * Contract exposing a named reference to a battle action.
 */
using Cyrotor.Unity.Xml;

public interface IBattleActionProvider
{
    XmlNamedReference BattleActionName { get; }
}

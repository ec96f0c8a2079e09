/*
 * BattleAction subtype with no members of its own; the battle state passes it to the simulation
 * when a contender executes a user action.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class BattleActionUser : BattleAction
{
}

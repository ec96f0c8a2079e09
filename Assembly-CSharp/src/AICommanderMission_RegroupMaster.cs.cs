/*
 * Declares an empty class with no members and no base type.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class AICommanderMission_RegroupMaster
{

}

/*
 * What the end of the game says about one major empire, read back from the session lobby: the
 * victory conditions it met, stored as the names of VictoryCondition rows separated by ';' under
 * the lobby key "VictoryConditions<empire index>".
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// End-of-game result of one major empire, as published in the session lobby.
/// </summary>
public class EmpireInfo
{
	public static readonly string VictoryConditionsKeyFormat = "VictoryConditions{0}";

	public VictoryCondition[] VictoryConditions { get; private set; }

	public static EmpireInfo Read(Cyrotor.Unity.Session.Session session, int empireIndex)
	{
		List<VictoryCondition> victoryConditions = new List<VictoryCondition>();
		string names = session.GetLobbyData<string>(string.Format(EmpireInfo.VictoryConditionsKeyFormat, empireIndex), null);
		IDatabase<VictoryCondition> database = Databases.GetDatabase<VictoryCondition>(false);
		if (!string.IsNullOrEmpty(names) && database != null)
		{
			foreach (string name in names.Split(';'))
			{
				VictoryCondition victoryCondition;
				if (name.Length > 0 && database.TryGetValue(name, out victoryCondition))
				{
					victoryConditions.Add(victoryCondition);
				}
			}
		}
		return new EmpireInfo
		{
			VictoryConditions = victoryConditions.ToArray()
		};
	}
}

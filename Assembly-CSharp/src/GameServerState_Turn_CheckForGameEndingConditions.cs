using System;

/// <summary>
/// Server state that has the victory service check the victory and defeat conditions for this turn: a condition raised
/// leads to dealing with the game's end, else the turn goes on with the AI. Each condition raised is published in the
/// lobby, where the game-ended notification reads it (EmpireInfo's "VictoryConditions{i}", and "Victory").
/// </summary>
public class GameServerState_Turn_CheckForGameEndingConditions : GameServerState
{
	private bool victoryConditionRaised;

	public GameServerState_Turn_CheckForGameEndingConditions(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.victoryConditionRaised = false;
		IVictoryManagementService victoryManagementService = base.GameServer.Game.Services.GetService<IVictoryManagementService>();
		if (victoryManagementService != null)
		{
			victoryManagementService.VictoryConditionRaised += this.VictoryManagementService_VictoryConditionRaised;
			victoryManagementService.CheckForVictoryConditions(base.GameServer.Game.Turn);
			victoryManagementService.VictoryConditionRaised -= this.VictoryManagementService_VictoryConditionRaised;
		}
	}

	public override void Run()
	{
		base.Run();
		if (this.victoryConditionRaised)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_DealWithGameEndingConditions), new object[0]);
			return;
		}
		base.GameServer.PostStateChange(typeof(GameServerState_Turn_AI), new object[0]);
	}

	private void VictoryManagementService_VictoryConditionRaised(object sender, VictoryConditionRaisedEventArgs e)
	{
		this.victoryConditionRaised = true;
		Session session = base.GameServer.Session;
		string key = string.Format(EmpireInfo.VictoryConditionsKeyFormat, e.Empire.Index);
		string name = e.VictoryCondition.Name;
		string names = session.GetLobbyData<string>(key, null);
		session.SetLobbyData(key, string.IsNullOrEmpty(names) ? name : (names + ";" + name));
		session.SetLobbyData(VictoryCondition.ReadOnlyVictory, name);
	}
}

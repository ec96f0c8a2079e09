using System.Globalization;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

/// <summary>
/// The game's console commands (the developers' cheats, open in Dev builds only).
/// </summary>
public class CommandManager : Cyrotor.Unity.Gui.CommandManager
{
	public const float DefaultMoney = 1000f;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.RegisterCommand(new Command("/ShowMeTheMoney", Accessibility.Dev, this.ShowMeTheMoney));
	}

	/// <summary>
	/// Gives the active player's empire money: the amount given, else DefaultMoney.
	/// </summary>
	private string ShowMeTheMoney(string[] arguments)
	{
		float amount;
		if (arguments.Length == 0 || !float.TryParse(arguments[0], NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
		{
			amount = CommandManager.DefaultMoney;
		}

		Empire empire = CommandManager.GetActiveEmpire();
		if (empire == null)
		{
			return "No game is running.";
		}

		DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (treasury == null || !treasury.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, amount))
		{
			return "The money could not be given.";
		}

		return string.Format(CultureInfo.InvariantCulture, "{0} money given to {1}.", amount, empire.Name);
	}

	private static Empire GetActiveEmpire()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}

		IPlayerControllerRepositoryService repository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		return repository != null && repository.ActivePlayerController != null ? repository.ActivePlayerController.Empire as Empire : null;
	}
}

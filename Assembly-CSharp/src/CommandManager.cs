/*
 * Adds the game's own console commands to the base command manager. BindServices registers six
 * commands, each limited to Dev accessibility. Two of them only return a fixed message, two force
 * a season through ChangeSeason, and the other two act on the active player's empire found by
 * GetActiveEmpire. Each handler returns the text shown as its result and reports failure as a
 * message instead of throwing.
 */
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
	/// <summary>
	/// Used by ShowMeTheMoney when no amount is given or the argument does not parse.
	/// </summary>
	public const float DefaultMoney = 1000f;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.RegisterCommand(new Command("/ShowMeTheMoney", Accessibility.Dev, this.ShowMeTheMoney));
		base.RegisterCommand(new Command("/ShowMeTheWay", Accessibility.Dev, arguments => "This game has no edicts to make progress."));
		base.RegisterCommand(new Command("/WinterIsComing", Accessibility.Dev, arguments => CommandManager.ChangeSeason("Winter")));
		base.RegisterCommand(new Command("/LetTheSunshineIn", Accessibility.Dev, arguments => CommandManager.ChangeSeason("Summer")));
		base.RegisterCommand(new Command("/LightMeUp", Accessibility.Dev, this.LightMeUp));
		base.RegisterCommand(new Command("/IAmACheater", Accessibility.Dev, arguments => "This game has no keyboard shortcuts for cheaters to change."));
	}

	/// <summary>
	/// Forces the season of that name through the season service (which orders the change of season).
	/// </summary>
	private static string ChangeSeason(string seasonName)
	{
		IGameService gameService = Services.GetService<IGameService>();
		// Any step of this lookup may be missing, and a null at any step ends in the refusal
		// message below.
		ISeasonService seasonService = (gameService == null || gameService.Game == null) ? null : gameService.Game.Services.GetService<ISeasonService>();
		Season season = (seasonService == null) ? null : seasonService.GetSeasonByName(seasonName);
		// The change is refused unless the named season exists and some season is already current.
		if (season == null || seasonService.GetCurrentSeason() == null)
		{
			return "No season can change now.";
		}

		seasonService.ForceCurrentSeason(season);
		return string.Format("The season changes to {0}.", seasonName);
	}

	/// <summary>
	/// Unlocks every technology (and technology era) of the game for the active player's empire.
	/// </summary>
	private string LightMeUp(string[] arguments)
	{
		Empire empire = CommandManager.GetActiveEmpire();
		if (empire == null)
		{
			return "No game is running.";
		}

		DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
		int count = 0;
		// With no database the loop runs over an empty array and reports 0 technologies.
		foreach (ConstructibleElement element in (database == null) ? new ConstructibleElement[0] : database.GetValues())
		{
			// Only science elements not yet researched are unlocked and counted, so running the
			// command a second time reports 0.
			if (element is DepartmentOfScience.ConstructibleElement && science.GetTechnologyState(element) != DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				science.UnlockTechnology(element);
				count++;
			}
		}

		return string.Format("{0} technologies given to {1}.", count, empire.Name);
	}

	/// <summary>
	/// Gives the active player's empire money: the amount given, else DefaultMoney.
	/// </summary>
	private string ShowMeTheMoney(string[] arguments)
	{
		float amount;
		// Parsing uses the invariant culture, so "250.5" gives 250.5 whatever the system locale;
		// no argument or text like "abc" falls back to 1000.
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
		// A missing treasury and a refused transfer both give the same failure message.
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
		// Null when there is no game, no player controller service, no active controller, or when
		// its empire is not an Empire.
		return repository != null && repository.ActivePlayerController != null ? repository.ActivePlayerController.Empire as Empire : null;
	}
}

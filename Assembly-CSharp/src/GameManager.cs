using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The game's application manager: the game preferences and the diagnostics of the current game (a Json dump of the
/// turn and the empires' simulation trees, and its checksum), which the clients send at each turn's end.
/// </summary>
public class GameManager : Manager, IGameDiagnosticsService
{
	private static DumpingMethod dumpingMethod = DumpingMethod.Checksum;

	public static DumpingMethod DumpingMethod
	{
		get
		{
			return GameManager.dumpingMethod;
		}
		set
		{
			GameManager.dumpingMethod = value;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IGameDiagnosticsService>(this);
	}

	/// <summary>
	/// A 32-bit FNV-1a hash of the Json dump, as eight hexadecimal digits.
	/// </summary>
	public string ComputeChecksum()
	{
		uint hash = 2166136261u;
		foreach (byte value in Encoding.UTF8.GetBytes(this.Dump(string.Empty)))
		{
			hash = (hash ^ value) * 16777619u;
		}
		return hash.ToString("x8");
	}

	public string Dump(string tag)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("{{\"Tag\":\"{0}\"", tag);
		if (game != null)
		{
			stringBuilder.AppendFormat(",\"Turn\":{0},\"Empires\":[", game.Turn);
			for (int i = 0; i < game.Empires.Length; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(',');
				}
				GameManager.Dump(stringBuilder, game.Empires[i].SimulationObject);
			}
			stringBuilder.Append(']');
		}
		stringBuilder.Append('}');
		return stringBuilder.ToString();
	}

	private static void Dump(StringBuilder stringBuilder, SimulationObject simulationObject)
	{
		stringBuilder.AppendFormat("{{\"Name\":\"{0}\",\"Properties\":{{", simulationObject.Name);
		for (int i = 0; i < simulationObject.Properties.Count; i++)
		{
			SimulationProperty simulationProperty = simulationObject.Properties.Data[i];
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}\"{1}\":{2}", (i > 0) ? "," : string.Empty, simulationProperty.Name, simulationProperty.Value);
		}
		stringBuilder.Append("},\"Children\":[");
		for (int i = 0; i < simulationObject.Children.Count; i++)
		{
			if (i > 0)
			{
				stringBuilder.Append(',');
			}
			GameManager.Dump(stringBuilder, simulationObject.Children[i]);
		}
		stringBuilder.Append("]}");
	}

	/// <summary>
	/// The player's battle preferences.
	/// </summary>
	public static class Preferences
	{
		public static bool DisplayEnemyTargeting { get; set; }

		public static bool EnableSkipBattleTargetingPhases { get; set; }

		public static bool EnableStepByStepBattle { get; set; }

		/// <summary>
		/// How the world is drawn: the renderers read these switches.
		/// </summary>
		public static class GameGraphicSettings
		{
			public static bool DisableCombineMesh { get; set; }

			public static bool DisableInstancing { get; set; }

			public static bool DontDeactivateObjectInFOW { get; set; }

			public static bool StartUnitVanishingImmediatly { get; set; }

			public static bool UseCopyOfMaterialThatCouldBeChanged { get; set; }
		}

		/// <summary>
		/// What the player chose to see on the map; the fog of war is on unless turned off.
		/// </summary>
		public static class GameplayGraphicOptions
		{
			public static bool DisplayFidsEverywhere { get; set; }

			public static bool DisplayHexaGrid { get; set; }

			public static bool EnableEnhanceVisibility { get; set; }

			public static bool EnableFogOfWar { get; set; } = true;
		}
	}
}

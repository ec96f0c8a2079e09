using System.Globalization;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Turns numbers and costs into the GUI's text: values with at most the given decimals (trailing zeros dropped),
/// percents, signs, resource symbols, and costs the empire cannot pay in red.
/// </summary>
public static class GuiFormater
{
	public const char Infinite = '\u221E';

	private const string Unaffordable = "#FF0000#";

	private const string Revert = "#REVERT#";

	public static string FormatGui(int value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public static string FormatGui(float value)
	{
		return GuiFormater.FormatGui(value, false, false, false, 1);
	}

	/// <summary>
	/// percent shows value * 100 followed by %; round shows the nearest integer; sign puts + before a positive value.
	/// </summary>
	public static string FormatGui(float value, bool percent, bool round, bool sign, int decimals = 1)
	{
		if (percent)
		{
			value *= 100f;
		}
		string formatted = round ? System.Math.Round(value).ToString(CultureInfo.InvariantCulture) : System.Math.Round(value, decimals).ToString("0." + new string('#', System.Math.Max(decimals, 0)), CultureInfo.InvariantCulture);
		if (sign && value > 0f && formatted != "0")
		{
			formatted = "+" + formatted;
		}
		return percent ? formatted + "%" : formatted;
	}

	/// <summary>
	/// The quantity followed by the resource's symbol.
	/// </summary>
	public static string FormatQuantity(float value, StaticString resourceName, int decimals)
	{
		return GuiFormater.FormatGui(value, false, false, false, decimals) + Services.GetService<IGuiService>().FormatSymbol(resourceName);
	}

	public static string FormatStock(float stock, StaticString resourceName, int decimals)
	{
		return GuiFormater.FormatQuantity(stock, resourceName, decimals);
	}

	/// <summary>
	/// "stock symbol (+net)", the net always signed.
	/// </summary>
	public static string FormatStockAndNet(float stock, float net, StaticString resourceName, int decimals)
	{
		return GuiFormater.FormatQuantity(stock, resourceName, decimals) + " (" + GuiFormater.FormatGui(net, false, false, true, decimals) + ")";
	}

	/// <summary>
	/// A cost of one resource paid at once; unless plain, red when the empire's stock cannot pay it.
	/// </summary>
	public static string FormatInstantCost(Empire empire, float cost, StaticString resourceName, bool plain, int decimals)
	{
		return GuiFormater.FormatCost(empire, new ConstructionCost[] { new ConstructionCost(resourceName, cost, true) }, plain, decimals);
	}

	/// <summary>
	/// The costs, each as value and symbol separated by spaces; unless plain, each that the empire cannot pay is red.
	/// </summary>
	public static string FormatCost(Cyrotor.Unity.Game.Empire empire, ConstructionCost[] costs, bool plain, int decimals)
	{
		StringBuilder stringBuilder = new StringBuilder();
		DepartmentOfTheTreasury departmentOfTheTreasury = (empire == null) ? null : empire.GetAgency<DepartmentOfTheTreasury>();
		for (int index = 0; index < costs.Length; index++)
		{
			float value = (empire == null) ? costs[index].GetValue() : costs[index].GetValue(empire.SimulationObject);
			bool red = !plain && departmentOfTheTreasury != null && !departmentOfTheTreasury.CanAfford(new ConstructionCost[] { costs[index] });
			if (index > 0)
			{
				stringBuilder.Append(" ");
			}
			stringBuilder.Append(red ? Unaffordable : string.Empty).Append(GuiFormater.FormatQuantity(value, costs[index].ResourceName, decimals)).Append(red ? Revert : string.Empty);
		}
		return stringBuilder.ToString();
	}
}

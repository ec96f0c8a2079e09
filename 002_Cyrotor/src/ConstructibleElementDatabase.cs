using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The constructibles of one empire (what its cities can build): the rows of the department of industry's database
/// whose prerequisites hold on the empire, by category; the department of industry answers through it. The static
/// part lists the constructibles of every kind (industry, science and the others) for lookups across them.
/// </summary>
public class ConstructibleElementDatabase : IConstructibleElementDatabase
{
	public ConstructibleElementDatabase(global::Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		this.Empire = empire;
	}

	public global::Empire Empire { get; private set; }

	/// <summary>
	/// The rows of the constructible databases of every kind, each name once.
	/// </summary>
	public static IEnumerable<ConstructibleElement> GetAllConstructibleElements()
	{
		HashSet<string> names = new HashSet<string>();
		IEnumerable<ConstructibleElement>[] sources = new IEnumerable<ConstructibleElement>[]
		{
			ConstructibleElementDatabase.GetRows<DepartmentOfIndustry.ConstructibleElement>(),
			ConstructibleElementDatabase.GetRows<DepartmentOfScience.ConstructibleElement>(),
			ConstructibleElementDatabase.GetRows<ConstructibleElement>()
		};
		for (int index = 0; index < sources.Length; index++)
		{
			foreach (ConstructibleElement element in sources[index])
			{
				if (names.Add(element.Name))
				{
					yield return element;
				}
			}
		}
	}

	public DepartmentOfIndustry.ConstructibleElement[] GetAvailableConstructibleElements(params StaticString[] categories)
	{
		return new List<DepartmentOfIndustry.ConstructibleElement>(this.GetAvailableConstructibleElementsAsEnumerable(categories)).ToArray();
	}

	/// <summary>
	/// One array a category, in the order of the categories.
	/// </summary>
	public void GetAvailableConstructibleElements(StaticString[] categories, out DepartmentOfIndustry.ConstructibleElement[][] collections)
	{
		collections = new DepartmentOfIndustry.ConstructibleElement[categories.Length][];
		for (int index = 0; index < categories.Length; index++)
		{
			collections[index] = this.GetAvailableConstructibleElements(categories[index]);
		}
	}

	/// <summary>
	/// The rows whose prerequisites hold on the empire, of the given categories (all of them when none is given).
	/// </summary>
	public IEnumerable<DepartmentOfIndustry.ConstructibleElement> GetAvailableConstructibleElementsAsEnumerable(params StaticString[] categories)
	{
		foreach (DepartmentOfIndustry.ConstructibleElement element in ConstructibleElementDatabase.GetRows<DepartmentOfIndustry.ConstructibleElement>())
		{
			if (categories != null && categories.Length > 0 && Array.FindIndex(categories, category => category == element.Category) < 0)
			{
				continue;
			}
			if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, element, new string[] { ConstructionFlags.Prerequisite }))
			{
				yield return element;
			}
		}
	}

	public bool TryGetValue(StaticString constructibleElementName, out DepartmentOfIndustry.ConstructibleElement constructibleElement)
	{
		IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
		constructibleElement = null;
		return database != null && database.TryGetValue(constructibleElementName, out constructibleElement);
	}

	private static IEnumerable<ConstructibleElement> GetRows<T>() where T : ConstructibleElement
	{
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		return database == null ? new T[0] : database.GetValues();
	}
}

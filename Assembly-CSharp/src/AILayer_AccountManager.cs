using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Runtime;

/// <summary>
/// The empire layer that shares the empire's stocks among the AI's spending accounts: an account's credit in a
/// resource is the empire's stock of it times the account's share, read from the registry
/// (AI/MajorEmpire/AIEntity_Empire/AILayer_AccountManager/&lt;account&gt;Ratio, the whole stock by default).
/// </summary>
public class AILayer_AccountManager : AILayer
{
	public static readonly StaticString EmpirePlanAccountName = new StaticString("EmpirePlan");

	private const string RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AILayer_AccountManager/";

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private float empirePlanRatio = 1f;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.departmentOfTheTreasury = this.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.empirePlanRatio = Runtime.Registry.GetValue<float>(AILayer_AccountManager.RegistryPath + AILayer_AccountManager.EmpirePlanAccountName + "Ratio", this.empirePlanRatio);
	}

	public override void Release()
	{
		base.Release();
		this.departmentOfTheTreasury = null;
	}

	/// <summary>
	/// Gets the credit of an account in a resource; false for an unknown account or a resource the empire does not
	/// stock.
	/// </summary>
	public bool TryGetAccountCredit(StaticString accountName, StaticString resourceName, out float credit)
	{
		credit = 0f;
		if (accountName != AILayer_AccountManager.EmpirePlanAccountName.ToString())
		{
			return false;
		}
		float stock;
		if (!this.departmentOfTheTreasury.TryGetResourceStockValue(this.AIEntity.Empire.SimulationObject, resourceName, out stock, true))
		{
			return false;
		}
		credit = stock * this.empirePlanRatio;
		return true;
	}
}

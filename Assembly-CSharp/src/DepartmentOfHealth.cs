#region Header
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
#endregion

/// <summary>
/// The approval of the empire and its cities: each gets the descriptors of the ApprovalStatus band (of its class) in
/// which its net approval lies.
/// </summary>
public class DepartmentOfHealth : Agency
{
	public DepartmentOfHealth(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// The band of the city's net approval, null when no band holds it.
	/// </summary>
	public ApprovalStatus GetApprovalStatusFor(City city)
	{
		return DepartmentOfHealth.GetApprovalStatus("ClassCity", city.GetPropertyValue(SimulationProperties.NetCityApproval));
	}

	/// <summary>
	/// Puts on the empire and on each of its cities the descriptors of their present band, in place of those of the
	/// former one.
	/// </summary>
	public void RefreshApprovalStatus()
	{
		global::Empire empire = base.Empire as global::Empire;
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			foreach (City city in departmentOfTheInterior.Cities)
			{
				DepartmentOfHealth.ApplyApprovalStatus(city, this.GetApprovalStatusFor(city));
			}
		}
		DepartmentOfHealth.ApplyApprovalStatus(empire, DepartmentOfHealth.GetApprovalStatus("ClassEmpire", empire.GetPropertyValue(SimulationProperties.NetEmpireApproval)));
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshApprovalStatus", new Agency.Action(this.GameClientState_Turn_End_RefreshApprovalStatus), new string[0]);
	}

	private static ApprovalStatus GetApprovalStatus(StaticString targetClass, float approval)
	{
		IDatabase<ApprovalStatus> database = Databases.GetDatabase<ApprovalStatus>(false);
		if (database == null)
		{
			return null;
		}
		return database.GetValues().FirstOrDefault(status => status.TargetClass == targetClass && approval >= status.MinimalApproval && approval <= status.MaximalApproval);
	}

	private static void ApplyApprovalStatus(SimulationObjectWrapper wrapper, ApprovalStatus approvalStatus)
	{
		wrapper.RemoveDescriptorByType("ApprovalStatus");
		if (approvalStatus != null)
		{
			foreach (SimulationDescriptor descriptor in approvalStatus.SimulationDescriptors)
			{
				wrapper.AddDescriptor(descriptor, false);
			}
		}
		wrapper.Refresh(false);
	}

	private IEnumerator GameClientState_Turn_End_RefreshApprovalStatus(string context, string name)
	{
		this.RefreshApprovalStatus();
		yield break;
	}
}

using Cyrotor.Unity.Game;

/// <summary>
/// The empire's diplomacy agency. Only its place among the agencies is here (the interior looks it up); its relations,
/// contracts and terms come with the diplomacy work.
/// </summary>
public class DepartmentOfForeignAffairs : Agency
{
	public DepartmentOfForeignAffairs(global::Empire empire)
		: base(empire)
	{
	}
}

/// <summary>
/// Serializable Steam manager that only calls the base constructor.
/// </summary>
[System.Serializable]
public class SteamManager : Cyrotor.Unity.Steam.SteamManager
{
	#region Constructors and Destructors

    public SteamManager() : base ()
    { }

	#endregion
}

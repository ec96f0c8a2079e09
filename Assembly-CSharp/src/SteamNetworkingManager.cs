/// <summary>
/// Serializable Steam networking manager that only calls the base constructor.
/// </summary>
[System.Serializable]
public class SteamNetworkingManager : Cyrotor.Unity.Steam.SteamNetworkingManager
{
	#region Constructors and Destructors

    public SteamNetworkingManager() : base ()
    { }

	#endregion
}

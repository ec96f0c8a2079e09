/*
 * Repository of players with a count and lookups by Steam user ID or by empire index.
 */
using Cyrotor.Unity.Framework;

public interface IPlayerRepositoryService : IService, IRepositoryService<Player>
{
    int Count { get; }

    Player GetPlayerBySteamID(Cyrotor.Interop.Steamworks.SteamID steamIDUser);

    /// <summary>
    /// Returns an array, so one empire index can map to several players.
    /// </summary>
    Player[] GetPlayersByEmpireIndex(int empireIndex);
}

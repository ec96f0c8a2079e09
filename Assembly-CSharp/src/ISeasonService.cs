/*
 * Season service that gives the current, next and following seasons, lookup by name, exact start
 * and end turns, and per-empire estimated start-turn bounds. It can also force the current season
 * and offers a SeasonChange event.
 */
using System;
using Cyrotor.Unity.Framework;

public interface ISeasonService : IService
{
    event EventHandler<SeasonChangeEventArgs> SeasonChange;

    void ForceCurrentSeason(Season season);

    Season GetCurrentSeason();

    /// <summary>
    /// Estimates take an Empire and come as a minimum and a maximum start turn, while the exact
    /// turn methods take no empire.
    /// </summary>
    int GetEstimatedSeasonMinimumStartTurn(Season season, Empire empire);

    int GetEstimatedSeasonMaximumStartTurn(Season season, Empire empire);

    int GetExactSeasonEndTurn(Season season);

    int GetExactSeasonStartTurn(Season season);

    Season GetFollowingSeason(Season season);

    Season GetNextSeason();

    Season GetSeasonByName(string seasonName);

    bool HasBeenInitialized();

    bool IsCurrentSeason(Season season);
}

/*
 * Keeps named scores, each a value with a rank. The dictionary is created on the first Set, and
 * later Sets update existing entries in place.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameScores
{
    private Dictionary<StaticString, GameScore> scores;

    public GameScores()
    {
    }

    public void Set(StaticString name, float value, Int32 rank)
    {
        // Null or empty names are ignored without any error.
        if (StaticString.IsNullOrEmpty(name))
        {
            return;
        }

        if (this.scores == null)
        {
            this.scores = new Dictionary<StaticString, GameScore>();
        }
        else if (this.scores.ContainsKey(name))
        {
            // The stored GameScore is a reference, so changing it updates the entry without adding
            // it again.
            GameScore hydra = this.scores[name];
            hydra.Rank = rank;
            hydra.Value = value;
            return;
        }

        this.scores.Add(name, new GameScore(value, rank));
    }

    public bool TryGetValue(StaticString name, out GameScore score)
    {
        if (this.scores != null)
        {
            return this.scores.TryGetValue(name, out score);
        }

        // Before any Set the dictionary is null, so every lookup fails.
        score = null;
        return false;
    }

    public static class Names
    {
        public static readonly StaticString GlobalScore = new StaticString("GlobalScore");
    }
}

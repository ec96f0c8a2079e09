/*
 * Builds a diplomacy evaluation agent tree for one computer-controlled major empire, with one
 * relation agent group for each other major empire. The constructor looks up both definitions.
 * Initialize then prepares and loads the tree as a coroutine, Run re-evaluates it on demand, and
 * Release frees it.
 */
using System;
using System.Collections;

using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;

public class DiplomacyEvaluationAmas
{
    /// <summary>
    /// Stays null if a definition lookup fails, and Initialize then ends at once.
    /// </summary>
    private readonly Amas amas;

    private readonly AgentGroupDefinition relationAgentGroupDefinition;

    // Methods
    public DiplomacyEvaluationAmas(AIPlayer_MajorEmpire player, Empire[] majorEmpires)
    {
        if (player == null)
        {
            throw new ArgumentNullException("player");
        }

        this.AIPlayer = player;

        IDatabase<AgentGroupDefinition> database = Databases.GetDatabase<AgentGroupDefinition>(false);
        AgentGroupDefinition agentGroupDefinition;

        // A missing or mistyped definition ends construction silently, leaving the tree or the
        // relation group unset instead of throwing.
        if (database.TryGetValue("DiplomacyEvaluationAmas", out agentGroupDefinition) == false)
        {
            return;
        }

        AmasDefinition amasDefinition = agentGroupDefinition as AmasDefinition;

        if (amasDefinition == null)
        {
            return;
        }

        this.amas = new Amas(amasDefinition, player);

        if (database.TryGetValue("RelationAgentGroup", out agentGroupDefinition) == false)
        {
            return;
        }

        this.relationAgentGroupDefinition = agentGroupDefinition;

        for (int i = 0; i < majorEmpires.Length; i++)
        {
            Empire empire = majorEmpires[i];

            // Skips the player's own empire by comparing Index, so with four major empires three
            // children are added.
            if (player.MajorEmpire.Index == empire.Index)
            {
                continue;
            }

            this.amas.AddChild(this.relationAgentGroupDefinition, empire);
        }
    }

    ~DiplomacyEvaluationAmas()
    {
    }

    public Amas AMAS
    {
        get
        {
            return this.amas;
        }
    }

    public AIPlayer_MajorEmpire AIPlayer { get; private set; }

    public IEnumerator Initialize()
    {
        if (this.amas == null)
        {
            yield break;
        }

        // Yielding each step makes the caller's coroutine wait for Initialize to finish before
        // Load starts.
        yield return this.amas.Initialize();
        yield return this.amas.Load();
    }

    public void Release()
    {
        this.amas.Release();
        this.relationAgentGroupDefinition.Release();
        this.AIPlayer = null;
    }

    public void Run()
    {
        // Resetting first makes every run start over instead of continuing from the last
        // evaluation.
        this.amas.Reset();
        this.amas.Run(-1);
    }
}

/*
 * Collects the AI entities of major-empire AI players that implement IAIDrawDebugger and asks each
 * of them to draw its debug output every frame while Activated. Awake must run before
 * Initialize, since Awake creates the list and sets the static Instance.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides debug for the behavior tree.
/// </summary>
public class AIDrawDebugger : Cyrotor.Unity.Framework.Behaviour
{
    public static AIDrawDebugger Instance { get; private set; }

    public bool Activated { get; set; }

    private List<IAIDrawDebugger> aiDrawDebuggerList;




    /// <summary>
    /// Only entities present at this call are collected, and repeated calls append duplicates
    /// because the list is not cleared here.
    /// </summary>
    public void Initialize(Game game, List<AIPlayer_MajorEmpire> aiPlayerMajorEmpires)
    {
        for (int i = 0; i < aiPlayerMajorEmpires.Count; i++)
        {
            for (int j = 0; j < aiPlayerMajorEmpires[i].AIEntities.Count; j++)
            {
                if (aiPlayerMajorEmpires[i].AIEntities[j] is IAIDrawDebugger)
                {
                    aiDrawDebuggerList.Add(aiPlayerMajorEmpires[i].AIEntities[j] as IAIDrawDebugger);
                }
            }
        }
    }

    public void Update()
    {
        // Passes Activated, so Update draws only while Activated is true.
        this.DrawDebug(this.Activated);
    }

    public void Release()
    {
        // Empties the list; a later Initialize call fills it again.
        this.aiDrawDebuggerList.Clear();
    }

    #region DrawDebug

    public void DrawDebug(bool activate)
    {
        if (!activate)
        {
            return;
        }

        for (int i = 0; i < aiDrawDebuggerList.Count; i++)
        {
            aiDrawDebuggerList[i].DrawDebug(activate);
        }
    }
    #endregion
    #region Cyrotor.Unity.Framework.Behaviour
    protected override void Awake()
    {
        AIDrawDebugger.Instance = this;
        aiDrawDebuggerList = new List<IAIDrawDebugger>();
    }
    #endregion
}

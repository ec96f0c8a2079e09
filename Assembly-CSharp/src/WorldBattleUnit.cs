/*
 * Drives one battle unit's presence on the map: it turns hits into running health and defense
 * totals, maps the remaining health onto how many of its pawns stay alive, plays its queued battle
 * events one at a time, and draws its ground socle and highlight. Damage enters through
 * DealDamage, which either applies the hit at once or parks it in the attacker's
 * HitInformationGiven list until the attacker's attack end, action end or a matching visual-effect
 * end sends it to the alteration controller as AlterationResolveHit. Each frame Update runs the
 * event queue, then the state machine, then any pawn deaths or resurrections held back after a
 * hit, then the highlight fade. Ignite has to finish first, because it builds the state machine,
 * the hit list and the cursor target and only then enables the component. RoundStart then resets
 * all per-round state, including the MainStatesFinished and AllEventsFinished subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Pawns live in the inherited WorldPawns array as WorldBattlePawn instances. The unit keeps its
/// own queue of WorldBattleEvent objects, filled through Enqueue and played head-first in
/// EventUpdate.
/// </summary>
public class WorldBattleUnit : BaseWorldUnit<WorldBattlePawn>, IWorldBattleEventQueue<WorldBattleUnit>, IWorldBattleEventCompliant
{
    #region Unity Editor Part

    public UnityEngine.Object HpBarPrefab;
    /// <summary>
    /// Instantiated once in InitializeGUI as a child marker tinted with guiColor. When it is left
    /// null no socle exists, so ShowSocle, HideSocle and ShowHighlight do nothing.
    /// </summary>
    public UnityEngine.Object SoclePrefab;
    /// <summary>
    /// Instantiated once in InitializeGUI and kept inactive. ShowHighlight switches it on at full
    /// alpha, and OnGuiPartUpdate fades it out and switches it off again.
    /// </summary>
    public UnityEngine.Object HighlightSoclePrefab;

    private GameObject socle;
    private GameObject highlightSocle;
    /// <summary>
    /// Alpha of the highlight socle: 1 while the cursor highlights the unit, then decaying toward 0
    /// each frame after the highlight ends.
    /// </summary>
    private float highlightIntensity;
    private Camera camera;
    /// <summary>
    /// The owning army's empire color at half alpha, or plain cyan when the garrison is not an
    /// Army; it tints the socle.
    /// </summary>
    private Color guiColor;

    /// <summary>
    /// Raised from OnUnitDie after the pawns have been queued to die, and before Dead is set to
    /// true.
    /// </summary>
    public event EventHandler<WorldBattleUnitDieEventArgs> UnitDie;

    /// <summary>
    /// Raised at most once per round, from OnMainActionsFinished. RoundStart sets it to null, so
    /// subscribers must attach again every round.
    /// </summary>
    public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> MainStatesFinished;

    /// <summary>
    /// Raised when the queue is empty, the unit is idle and no visual effect is running, and only
    /// while IsActive. Like MainStatesFinished, it is cleared by RoundStart.
    /// </summary>
    public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> AllEventsFinished;

    /// <summary>
    /// Raised by OnAttackEnd after the OnHit hits of this attacker have been sent for resolution.
    /// </summary>
    public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> AttackEnded;

    /// <summary>
    /// The diff passed is the negated hit damage, so damage gives a negative diff and a heal
    /// (negative damage) gives a positive one.
    /// </summary>
    public event EventHandler<WorldBattleUnitDataChangedEventArgs> HealthChanged;

    public event EventHandler<WorldBattleUnitDataChangedEventArgs> DefenseChanged;

    public event EventHandler<WorldBattleUnitActionsFinishedEventArgs> MoveEnded;

    /// <summary>
    /// Carries IsTargetedStart or IsTargetedEnd from StartBeingTargeted and StopBeingTargeted.
    /// </summary>
    public event EventHandler<WorldBattleUnitStatusChangedEventArgs> StatusChanged;

    /// <summary>
    /// Unity calls OnGUI for each GUI event. Unity draws a higher GUI.depth further back, and
    /// DrawDamageTaken uses depth 5.
    /// </summary>
    [ToutePourrite]
    protected virtual void OnGUI()
    {
        // This ensure that the highlight fx is behind the iconic GUI
        GUI.depth = 10;
        // This only switches the highlight on; the fade-out is done per frame in OnGuiPartUpdate,
        // so a call while not highlighted changes nothing.
        ShowHighlight();
    }

    /// <summary>
    /// Called once near the end of Ignite, after Unit is set, because the tint comes from
    /// Unit.Garrison; it also caches the camera used by DrawDamageTaken.
    /// </summary>
    [ToutePourrite]
    void InitializeGUI()
    {
        ICameraService cameraService = Services.GetService<ICameraService>();
        camera = cameraService.Camera;

        // A garrison that is not an Army has no empire to take a color from, so the unit falls
        // back to cyan.
        Army army = Unit.Garrison as Army;
        if (army != null)
        {
            // Copies the empire's red, green and blue and forces alpha to 0.5, whatever alpha the
            // empire color has.
            guiColor = new Color(army.Empire.Color.r, army.Empire.Color.g, army.Empire.Color.b, 0.5f);
        }
        else
        {
            guiColor = Color.cyan;
        }

        // Socle initialization
        if (SoclePrefab != null)
        {
            socle = Instantiate(SoclePrefab) as GameObject;
            socle.transform.parent = transform;
            socle.transform.localPosition = new Vector3(0.0f, 0.01f, 0.0f);
            socle.renderer.material.color = guiColor;
        }
        if (HighlightSoclePrefab != null)
        {
            highlightSocle = Instantiate(HighlightSoclePrefab) as GameObject;
            highlightSocle.transform.parent = transform;
            highlightSocle.transform.localPosition = new Vector3(0.0f, 0.01f, 0.0f);
            // Created hidden; it becomes visible only through ShowHighlight while Highlighted is
            // true.
            highlightSocle.SetActive(false);
        }
    }

    [ToutePourrite]
    private void HideSocle()
    {
        if (socle != null)
        {
            socle.renderer.enabled = false;
        }
    }

    [ToutePourrite]
    private void ShowSocle()
    {
        if (socle != null)
        {
            socle.renderer.enabled = true;
        }
    }

    [ToutePourrite]
    private void ShowHighlight()
    {
        // The socle check comes first. The socle exists only after InitializeGUI, which runs after
        // CursorTarget is set in Ignite, so this also keeps Highlighted from being read too early.
        // Without a SoclePrefab the highlight never shows.
        if ( socle == null )
        {
            return;
        }

        // Each OnGUI call while highlighted resets the alpha to full, so the fade in
        // OnGuiPartUpdate starts only once Highlighted turns false.
        if ( Highlighted )
        {
            highlightIntensity = 1.0f;
            if ( highlightSocle != null )
            {
                highlightSocle.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, highlightIntensity);
                highlightSocle.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Called at the end of every Update. It fades the highlight only when some alpha remains and
    /// the cursor has left, so it does nothing while the unit stays highlighted.
    /// </summary>
    void OnGuiPartUpdate()
    {
        if (highlightSocle != null)
        {
            // Highlight part
            if (highlightIntensity > 0.0f && !Highlighted)
            {
                float deltaTime = Time.deltaTime;
                // The alpha decays exponentially, with a small linear term so it reaches exactly
                // zero instead of only approaching it. At 60 fps (deltaTime about 0.0167), 1.0
                // becomes about 1.0 * 0.846 - 0.00008, so about 0.846 per frame. The Max clamp
                // stops it from going below zero.
                highlightIntensity = Math.Max(0.0f, highlightIntensity * (float)Math.Exp(-10.0f * deltaTime) - 0.005f * deltaTime);
                if (highlightIntensity > 0.0f)
                {
                    highlightSocle.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, highlightIntensity);
                }
                else
                {
                    // Once the alpha hits zero the socle object is switched off, so later frames
                    // skip the fade through the outer intensity check.
                    highlightIntensity = 0.0f;
                    highlightSocle.SetActive(false);
                }
            }
        }
    }

    
    /// <summary>
    /// Draws one colored label per DamageTaken entry. Each label is placed on screen from the
    /// attacker's orientation around the unit's position and shows the damage value.
    /// </summary>
    void DrawDamageTaken()
    {
        for (int i = 0; i < damageTaken.Count; i++)
        {
            // Compute screenpoint
            Vector3 screenPoint = Vector3.zero;
            // An entry with an undefined orientation is drawn at the unit's own position.
            if (damageTaken[i].WorldOrientation != WorldOrientation.Undefined)
            {
                Vector3 attackerDirection = damageTaken[i].WorldOrientation.ToQuaternion() * Vector3.forward;
                attackerDirection.Normalize();
                // The label sits 0.8 hexagon radius from the unit toward the attacker's side;
                // ranged hits halve that to 0.4 radius, drawing them nearer the unit.
                screenPoint = attackerDirection * Cyrotor.Unity.Math.Hexagon.One.Radius * 0.8f;
                if (damageTaken[i].Ranged)
                {
                    screenPoint *= 0.5f;
                }
            }
            // WorldToScreenPoint measures y from the bottom of the screen, while GUI rectangles
            // measure from the top, hence the Screen.height minus y when drawing.
            Vector3 targetPoint = camera.WorldToScreenPoint(this.gameObject.transform.position + screenPoint);
            

            // Draw GUI
            GUI.depth = 5;
            GUI.color = damageTaken[i].AttackerColor;
            GUI.backgroundColor = damageTaken[i].AttackerColor;
            GUI.contentColor = damageTaken[i].AttackerColor;

            // The shared label skin is enlarged by 20 percent for one label and restored right
            // after, so other GUI text keeps its size. A size of 20 becomes 24.
            int initialFontSize = GUI.skin.label.fontSize;
            GUI.skin.label.fontSize = (int)(initialFontSize * 1.2f);
            GUI.Label(new Rect(targetPoint.x, Screen.height - targetPoint.y, 50, 20), damageTaken[i].Damage.ToString());

            GUI.depth = 0;

            GUI.skin.label.fontSize = initialFontSize;
        }
    }

    /// <summary>
    /// Runs when the garbage collector finalizes the object. It drops the encounter reference and
    /// clears the state machine only if Ignite created one.
    /// </summary>
    ~WorldBattleUnit()
    {
        this.WorldEncounter = null;
        if (this.finiteStateMachine != null)
        {
            this.finiteStateMachine.Clear();
        }
    }

    #endregion //  Unity Editor Part

    // Battle Logic
    public List<HitInformation> HitInformationGiven { get; set; }

    /// <summary>
    /// The head of the event queue while it plays. It is null between events and after RoundStart.
    /// </summary>
    public WorldBattleEvent<WorldBattleUnit> CurrentRunningEvent { get; private set; }

    /// <summary>
    /// Both targets are reset to null by RoundStart.
    /// </summary>
    public WorldBattleUnit TargetCurrent { get; set; }

    public WorldBattleUnit TargetTheorical { get; set; }

    public WorldBattleUnitCursorTarget CursorTarget { get; private set; }

    /// <summary>
    /// Snapshot of maximum defense minus the reduction taken so far, taken in RoundStart and again
    /// in TargetingPhaseStart, while DefenseCurrent follows every ApplyHit.
    /// </summary>
    public float DefenseAtRoundStart { get; private set; }

    public float DefenseCurrent { get; private set; }

    public float HealthAtRoundStart { get; private set; }

    /// <summary>
    /// Computed in ApplyHit as maximum health minus the accumulated damage and not clamped there,
    /// so it can drop below zero. KillOrResurrectPawns clamps only its own local copy.
    /// </summary>
    public float HealthCurrent { get; private set; }

    public EncounterUnit EncounterUnit { get; set; }

    public Encounter Encounter { get; set; }

    public WorldContender WorldContender { get; set; }

    /// <summary>
    /// The stage the unit was deployed in: on the ground, back from a retreat or flying.
    /// </summary>
    public WorldBattleUnitState.Stage UnitState { get; set; }

    /// <summary>
    /// EventUpdate starts a new queued event only while both this and IsActive are true. An event
    /// that has already started keeps playing whatever this flag says.
    /// </summary>
    public bool CheckNewBattleEvents { get; set; }

    /// <summary>
    /// Set true by RoundStart, TargetingPhaseStart, SetActiveForDeployment and Ignite, and cleared
    /// by OnAllEventsFinished after it has raised AllEventsFinished once.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// This and MainStatesDoneThisRoundCount are both zeroed in RoundStart. HasPlayedMainStates and
    /// IsReadyToPlay compare them.
    /// </summary>
    public int MainStatesToPlayThisRoundCount { get; set; }

    public int MainStatesDoneThisRoundCount { get; set; }

    /// <summary>
    /// Ready outside a round, when nothing is scheduled, or while states remain. With 2 to play, a
    /// count of 1 done is ready and 2 done is not; with 0 to play it is ready even though
    /// HasPlayedMainStates is true.
    /// </summary>
    public bool IsReadyToPlay
    {
        get
        {
            return !EncounterUnit.Contender.IsInARound || MainStatesToPlayThisRoundCount == 0 || !HasPlayedMainStates;
        }
    }

    public bool HasPlayedMainStates
    {
        get
        {
            // The comparison uses greater-or-equal, so a done count past the planned count still
            // counts as finished, and zero planned states count as played.
            return MainStatesDoneThisRoundCount >= MainStatesToPlayThisRoundCount;
        }
    }

    public bool HasRunningBattleVisualEffects
    {
        get
        {
            // A plain counter raised by StartBattleVisualEffect and lowered by
            // EndBattleVisualEffect. There is no floor at zero, so callers must pair the two
            // calls; RoundStart resets it to zero.
            return runningBattleVisualEffectsCount > 0;
        }
    }

    private int runningBattleVisualEffectsCount = 0;

    /// <summary>
    /// Stops OnMainActionsFinished from repeating its work every frame once the main states are
    /// done. It is reset only by RoundStart.
    /// </summary>
    public bool RoundActionsFinished { get; private set; }

    public RoundUnitReport UnitReport
    {
        get
        {
            return this.unitReport;
        }
        set
        {
            // Assigning a report, including null in RoundStart, restarts reading at instruction 0.
            this.unitReport = value;
            this.UnitReportNextInstructionIndex = 0;
        }
    }

    public int UnitReportNextInstructionIndex { get; set; }

    public int UnitRoundRank { get; set; }

    public WorldEncounter WorldEncounter { get; set; }

    public ContenderState ContenderState
    {
        get
        {
            // Falls back to Invalid when there is no encounter unit or contender, as before Ignite
            // or after Release.
            if (EncounterUnit != null && (EncounterUnit.Contender != null))
            {
                return EncounterUnit.Contender.ContenderState;
            }
            return ContenderState.Invalid;
        }
    }

    // Focus logic for the battle
    public bool IsInAction
    {
        get
        {
            // Any state other than Idle counts as in action, including Wait. It reads the state
            // machine built in Ignite.
            return !(finiteStateMachine.CurrentState as WorldBattleUnitState_Idle != null);
        }
    }

    public bool IsMoving
    {
        get
        {
            return (finiteStateMachine.CurrentState as WorldBattleUnitState_Move != null);
        }
    }

    /// <summary>
    /// Pawn deaths and resurrections after a non-instant hit wait in Update until this is true, so
    /// the visible pawn count lags the health total until then.
    /// </summary>
    public bool PawnsCanBeInterrupted { get; set; }

    /// <summary>
    /// Set at the end of OnUnitDie, so UnitDie handlers still see it as false.
    /// </summary>
    public bool Dead { get; private set; }

    // Utility 

    public List<TakeDamage> DamageTaken
    {
        // Hands out the live list rather than a copy. RoundStart clears it.
        get
        {
            return damageTaken;
        }
    }

    /// <summary>
    /// This and the two movement properties below read the simulation value afresh on each call, so
    /// they follow any change in the unit's properties.
    /// </summary>
    public float MaximumHealth
    {
        get
        {
            return Unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        }
    }

    public float BattleMovement
    {
        get
        {
            return Unit.GetPropertyValue(SimulationProperties.BattleMovement);
        }
    }

    public float BattleMaximumMovement
    {
        get
        {
            return Unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement);
        }
    }

    public bool Highlighted
    {
        get
        {
            return CursorTarget.Highlighted;
        }
    }


    /// <summary>
    /// Fixed to false for battle units, whatever the base class would return.
    /// </summary>
    public override bool CanDeactivateAnimatorConstraint
    {
        get
        {
            return false;
        }
    }


    public WorldBattleUnit()
    {
        // The queue and the damage list exist from construction, so Enqueue and DamageTaken work
        // before Ignite. HitInformationGiven is only created in Ignite.
        worldBattleEventQueue = new Queue<WorldBattleEvent<WorldBattleUnit>>();
        damageTaken = new List<TakeDamage>();
    }

    /// <summary>
    /// Returns the formation slots that no live pawn occupies. It starts from every index 0 to
    /// WorldPawns.Length - 1 and removes each live pawn's FormationIndex. With 4 pawns and live
    /// pawns in slots 0 and 2, it returns [1, 3].
    /// </summary>
    private List<int> GetFreeFormationIndices()
    {
        List<int> indices = new List<int>(WorldPawns.Length);

        // Start by adding all indices to the return value
        for (int i = 0; i < WorldPawns.Length; i++)
        {
            indices.Add(i);
        }

        // Remove all live pawns you find
        for (int i = 0; i < WorldPawns.Length; i++)
        {
            if (WorldPawns[i].IsAlive)
            {
                // List.Remove drops only the first match, so two live pawns sharing one index
                // remove it only once.
                indices.Remove(WorldPawns[i].FormationIndex);
            }
        }

        return indices;
    }

    /// <summary>
    /// Resolves every stored hit not yet marked applied, and then empties the list.
    /// </summary>
    public void ApplyHitInformationGiven()
    {
        // Entries already marked applied are skipped, and the ones sent here are not marked,
        // because the whole list, applied or not, is cleared right after the loop.
        if (HitInformationGiven != null)
        {
            for (int i = 0; i < HitInformationGiven.Count; i++)
            {
                if (HitInformationGiven[i].HasBeenApplied)
                {
                    continue;
                }
                AlterationController.NotifyEvent(Alteration.Events.AlterationResolveHit, HitInformationGiven[i]);
            }
            HitInformationGiven.Clear();
        }
    }

    /// <summary>
    /// Sends only the pending hits whose instruction uses the given method and marks them applied
    /// without removing them. Hits with other methods stay pending for a later trigger. OnAttackEnd
    /// passes OnHit and OnMainActionsFinished passes OnUnitActionEnd.
    /// </summary>
    public void ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod applicationMethod)
    {
        if (HitInformationGiven != null)
        {
            for (int i = HitInformationGiven.Count - 1; i >= 0; i--)
            {
                if (HitInformationGiven[i].HasBeenApplied)
                {
                    continue;
                  }
                if (HitInformationGiven[i].BattleEffectInstruction.RealizationApplicationMethod == applicationMethod)
                {
                    AlterationController.NotifyEvent(Alteration.Events.AlterationResolveHit, HitInformationGiven[i]);
                    // Marking the hit keeps a later call for the same method, or for a visual
                    // effect, from sending it twice; the entry stays until the list is cleared.
                    HitInformationGiven[i].HasBeenApplied = true;
                }
            }
        }
    }

    public void ApplyHitInformationGivenByBattleVisualEffect(StaticString battleVisualEffectName, WorldBattleUnit target)
    {
        if (HitInformationGiven != null)
        {
            for (int i = HitInformationGiven.Count - 1; i >= 0; i--)
            {
                if (HitInformationGiven[i].HasBeenApplied)
                {
                    continue;
                }
                // A hit matches only when it waits for the end of a visual effect and its
                // instruction's application data, read as a StaticString, names the effect that
                // just ended.
                if (HitInformationGiven[i].BattleEffectInstruction.RealizationApplicationMethod == BattleEffect.BattleEffectRealizationApplicationMethod.OnVisualEffectEnd
                    && (StaticString)HitInformationGiven[i].BattleEffectInstruction.RealizationApplicationData == battleVisualEffectName)
                {
                    // Effects flagged to ignore the target resolve on the first matching effect
                    // end whatever target is passed. Otherwise only hits aimed at that target
                    // resolve, so one area effect ending on several units resolves each unit's hit
                    // in turn.
                    if (HitInformationGiven[i].BattleEffectInstruction.RealizationApplicationIgnoreTarget ||
                        target == HitInformationGiven[i].TargetUnit)
                    {
                        AlterationController.NotifyEvent(Alteration.Events.AlterationResolveHit, HitInformationGiven[i]);
                        HitInformationGiven[i].HasBeenApplied = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the hit to the running totals, recomputes current defense and health as maximum minus
    /// those totals, raises the change events, and notifies the battle director of any visual
    /// effect. It returns the same hit, possibly with its defense reduction zeroed.
    /// </summary>
    public HitInformation ApplyHit(HitInformation hitInformation, bool instantKill = false)
    {
        // Update damages for tooltips
        float maxHealth = Unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        float maxDefense = Unit.GetPropertyValue(SimulationProperties.MaximumDefense);


        // Once defense is fully stripped, further reduction is dropped, but a negative reduction
        // that restores defense still passes. With maximum defense 10 and 10 already removed, a
        // reduction of 3 becomes 0 and one of -3 is kept.
        if (maxDefense - overallDefenseReductionGet <= 0.0f && hitInformation.DefenseReduction > 0.0f)
        {
            hitInformation.DefenseReduction = 0.0f;
        }


        // Heals arrive as negative damage or negative reduction and lower these totals.
        overallDamageGet += hitInformation.Damage;
        overallDefenseReductionGet += hitInformation.DefenseReduction;

        DefenseCurrent = maxDefense - overallDefenseReductionGet;
        if (hitInformation.DefenseReduction != 0.0f)
        {
            OnDefenseChanged(-hitInformation.DefenseReduction, DefenseCurrent);
        }

        HealthCurrent = maxHealth - overallDamageGet;
        if (hitInformation.Damage != 0.0f)
        {
            OnHealthChanged(-hitInformation.Damage, HealthCurrent);
        }


        // Totals are kept at zero or above, so a heal on an unhurt unit cannot bank extra health
        // for later hits. The clamp comes after the events, which report the unclamped values of
        // this hit.
        if (overallDamageGet < 0.0f)
        {
            overallDamageGet = 0.0f;
        }


        if (overallDefenseReductionGet < 0.0f)
        {
            overallDefenseReductionGet = 0.0f;
        }


        // Only hits carrying a battle effect instruction reach the director. It needs
        // WorldEncounter set, and the hit's attacker is passed as the source.
        if (hitInformation.BattleEffectInstruction != null)
        {
            this.WorldEncounter.WorldBattleDirector.NotifyBattleVisualEffectToUnitAndPawns(
                hitInformation.AttackerUnit,
                this,
                global::Alteration.Events.BattleActionApplied,
                hitInformation.BattleEffectInstruction.BattleEffectName,
                hitInformation.BattleEffectInstruction);
        }

        // An instant kill updates the pawns right away. Otherwise the flag leaves the pawn update
        // to Update, which waits until PawnsCanBeInterrupted is true.
        if (instantKill)
        {
            KillOrResurrectPawns(instantKill);
        }
        else
        {
            hasJustAppliedHit = true;
        }

        return hitInformation;
    }

    /// <summary>
    /// Brings the number of dead pawns in line with the health left, killing or resurrecting only
    /// the difference from numberOfDeadPawns, and fires the death path when health is gone.
    /// </summary>
    public void KillOrResurrectPawns(bool instantKill = false)
    {
        float maxHealth = Unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        float maxDefense = Unit.GetPropertyValue(SimulationProperties.MaximumDefense);
        float currentHealth = maxHealth - overallDamageGet;
        currentHealth = Mathf.Max(currentHealth, 0f);
        float currentDefense = maxDefense - overallDefenseReductionGet;
        currentDefense = Mathf.Max(currentDefense, 0f);
        // Update the pawns to display
        // NOTE : Assume a linear correlation between the overall health and the number of pawns that can stay
        //        on the battlefield.
        int pawnsAliveCount = Mathf.CeilToInt(currentHealth / maxHealth * WorldPawns.Length);
        // With maximum health 100, 55 damage and 4 pawns: 45 / 100 * 4 = 1.8, rounded up to 2
        // alive and 2 dead, so with 1 already dead one more is killed. Healing to 80 gives 3.2, so
        // 4 alive, 0 dead, and 2 are resurrected. Rounding up keeps a pawn alive while any of its
        // share of health remains.
        int deadPawnCount = WorldPawns.Length - pawnsAliveCount;
        if (deadPawnCount > numberOfDeadPawns)
        {
            int pawnsToKillCount = deadPawnCount - numberOfDeadPawns;
            KillPawns(pawnsToKillCount, instantKill);
        }
        else if (deadPawnCount < numberOfDeadPawns)
        {
            int pawnsToResurrectCount = numberOfDeadPawns - deadPawnCount;
            ResurrectPawns(pawnsToResurrectCount);
        }

        // Just Die
        if (currentHealth <= 0f)
        {
            // Reached whenever clamped health is zero, after the pawn counts have been adjusted.
            OnUnitDie();
        }
    }

    /// <summary>
    /// Builds the hit record. An instant hit is applied to this unit at once with instant kill on.
    /// Otherwise it joins the attacker's HitInformationGiven and waits for one of the attacker's
    /// resolution triggers.
    /// </summary>
    public void DealDamage(WorldBattleUnit attackerUnit, int pawnAttackerIndex, float damage, float defenseReduction, bool instant = false, BattleEffectUpdateInstruction battleEffectInstruction = null)
    {
        HitInformation hitInformation = new HitInformation();

        // Update the damages to deal
        hitInformation.Damage = damage;
        hitInformation.DefenseReduction = defenseReduction;
        hitInformation.TargetUnit = this;
        hitInformation.AttackerUnit = attackerUnit;
        hitInformation.HasBeenApplied = false;
        hitInformation.BattleEffectInstruction = battleEffectInstruction;

        // Ignite uses this instant path with a null attacker to carry over damage the unit already
        // had.
        if (instant)
        {
            ApplyHit(hitInformation, true);
        }
        else
        {
            // A non-instant hit with no attacker has no list to wait in, so nothing is recorded.
            if (attackerUnit != null)
            {
                attackerUnit.HitInformationGiven.Add(hitInformation);
            }
        }
    }

    public void Enqueue(WorldBattleEvent<WorldBattleUnit> worldBattleEvent)
    {
        worldBattleEventQueue.Enqueue(worldBattleEvent);
    }

    /// <summary>
    /// Returns false only when the queue is empty, which Update reads as one of the conditions for
    /// AllEventsFinished. The head event is peeked rather than removed, so it stays queued while it
    /// plays and is removed only when it reports IsFinished.
    /// </summary>
    public bool EventUpdate()
    {
        if (worldBattleEventQueue.Count == 0)
        {
            return false;
        }

        // A new event is picked up only when none is running and the unit is both active and
        // allowed to check for events.
        if (CurrentRunningEvent == null && IsActive && CheckNewBattleEvents)
        {
            CurrentRunningEvent = worldBattleEventQueue.Peek();
        }

        if (CurrentRunningEvent != null)
        {
            // Checked every frame, so Execute runs whenever the event reports that it needs it.
            if (CurrentRunningEvent.NeedExecution)
            {
                CurrentRunningEvent.Execute();
            }

            if (CurrentRunningEvent.IsFinished)
            {
                worldBattleEventQueue.Dequeue();
                CurrentRunningEvent = null;
            }
        }

        // True even when no event could start, because the queue still holds work.
        return true;
    }

    /// <summary>
    /// Passes the request to the state machine, which exists only after Ignite.
    /// </summary>
    public void PostStateChange(Type type, params object[] parameters)
    {
        finiteStateMachine.PostStateChange(type, parameters);
    }

    /// <summary>
    /// Tells the alteration controller, when there is one, and then every pawn that the round is
    /// over.
    /// </summary>
    public void RoundEnd()
    {
        if (AlterationController != null)
        {
            AlterationController.NotifyEvent(Alteration.Events.RoundEnd);
        }

        // Round End for pawns
        for (int i = 0; i < WorldPawns.Length; i++)
        {
            WorldPawns[i].RoundEnd();
        }
    }

    /// <summary>
    /// Resets every per-round field, clears the event queue, pending hits and damage list, and
    /// snapshots defense and health before the alteration controller and the pawns hear about the
    /// new round.
    /// </summary>
    public void RoundStart()
    {
        UnitReport = null;
        IsActive = true;
        RoundActionsFinished = false;
        worldBattleEventQueue.Clear();
        CurrentRunningEvent = null;
        MainStatesDoneThisRoundCount = 0;
        MainStatesToPlayThisRoundCount = 0;
        // Dropping these handlers means listeners from the previous round are no longer called;
        // each round's subscribers must attach after RoundStart.
        AllEventsFinished = null;
        MainStatesFinished = null;
        hasJustAppliedHit = false;
        runningBattleVisualEffectsCount = 0;
        currentTargetersCount = 0;
        isSelectedAsTarget = false;

        TargetCurrent = null;
        TargetTheorical = null;

        // The snapshots are taken from the current maxima minus the totals, so a maximum changed
        // since the last hit is reflected here.
        DefenseAtRoundStart = Unit.GetPropertyValue(SimulationProperties.MaximumDefense) - overallDefenseReductionGet;
        HealthAtRoundStart = Unit.GetPropertyValue(SimulationProperties.MaximumHealth) - overallDamageGet;
        
        
        if (AlterationController != null)
        {
            AlterationController.NotifyEvent(Alteration.Events.RoundStart);
        }

        // Round Start for pawns
        for (int i = 0; i < WorldPawns.Length; i++)
        {
            WorldPawns[i].RoundStart();
        }

        damageTaken.Clear();
      
        // Hits still waiting from the previous round are discarded without being resolved.
        HitInformationGiven.Clear();
        AlterationController.NotifyEvent(Alteration.Events.HideUnitTargeting);
      
    }

    public void SetActiveForDeployment()
    {
        IsActive = true;
    }

    /// <summary>
    /// Counts the units targeting this one. The targeted effect and IsTargetedStart fire only for
    /// the first targeter. Two targeters give a count of 2 with one effect, and it ends after both
    /// call StopBeingTargeted.
    /// </summary>
    public void StartBeingTargeted()
    {
        currentTargetersCount++;
        if (currentTargetersCount == 1 && !isSelectedAsTarget)
        {
            AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, true);
            OnStatusChanged(WorldBattleUnitStatusChangedEventArgs.StatusType.IsTargetedStart);
            isSelectedAsTarget = true;
        }
    }

    public void StopBeingTargeted()
    {
        // A call with no targeter counted is ignored, so extra stop calls cannot push the count
        // below zero.
        bool wasBeingTargetedPriorToCall = currentTargetersCount > 0;
        if (wasBeingTargetedPriorToCall)
        {
            currentTargetersCount--;
            if (currentTargetersCount < 0)
            {
                currentTargetersCount = 0; // This should not happend, but sanity first.
            }

            if (currentTargetersCount <= 0 && isSelectedAsTarget)
            {
                OnStatusChanged(WorldBattleUnitStatusChangedEventArgs.StatusType.IsTargetedEnd);
                AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, false);
                isSelectedAsTarget = false;
            }
        }
        
    }

    /// <summary>
    /// Like RoundStart, it reactivates the unit, takes fresh snapshots and drops pending hits, but
    /// it keeps the event queue, the counters and the subscribers.
    /// </summary>
    public void TargetingPhaseStart()
    {
        IsActive = true;
        DefenseAtRoundStart = Unit.GetPropertyValue(SimulationProperties.MaximumDefense) - overallDefenseReductionGet;
        HealthAtRoundStart = Unit.GetPropertyValue(SimulationProperties.MaximumHealth) - overallDamageGet;

        HitInformationGiven.Clear();

        if (AlterationController != null)
        {
            AlterationController.NotifyEvent(Alteration.Events.TargetingPhaseStart);
        }
    }

    /// <summary>
    /// Coroutine that makes sure each alteration component exists once, waits for the base unit to
    /// ignite, then builds the state machine, hooks up the cursor target and targeting events,
    /// syncs health to the unit's current value, places the unit and draws its GUI. The component
    /// is enabled only at the end.
    /// </summary>
    public IEnumerator Ignite(EncounterUnit encounterUnit, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        Alteration_UnitTargeting unitTargeting = GetComponent<Alteration_UnitTargeting>();
        if (unitTargeting == null)
        {
            gameObject.AddComponent<Alteration_UnitTargeting>();
        }

        Alteration_UnitStatusFx_Initiative unitStatusFx_Initiative = GetComponent<Alteration_UnitStatusFx_Initiative>();
        if (unitStatusFx_Initiative == null)
        {
            gameObject.AddComponent<Alteration_UnitStatusFx_Initiative>();
        }

        Alteration_UnitStatusFx_Targeted unitStatusFx_Targeted =
            GetComponent<Alteration_UnitStatusFx_Targeted>();
        if (unitStatusFx_Targeted == null)
        {
            gameObject.AddComponent<Alteration_UnitStatusFx_Targeted>();
        }

        Alteration_Projectile projectile = GetComponent<Alteration_Projectile>();
        if (projectile == null)
        {
            gameObject.AddComponent<Alteration_Projectile>();
        }

        Alteration_BattleVisualEffect battleVisualEffect = GetComponent<Alteration_BattleVisualEffect>();
        if (battleVisualEffect == null)
        {
            gameObject.AddComponent<Alteration_BattleVisualEffect>();
        }

        // Waits until the base coroutine has finished before anything here reads Unit.
        yield return base.Ignite(encounterUnit.Unit, serviceProvider);
        if (this.Unit == null)
        {
            // It may occur, if the game has been switched off to a new game
            yield break;
        }

        // Finite state machine
        finiteStateMachine = new FiniteStateMachine();
        // Idle is the initial state, so the unit starts out not in action; the other four states
        // are reached through PostStateChange.
        finiteStateMachine.RegisterInitialState(new WorldBattleUnitState_Idle(this));
        finiteStateMachine.RegisterState(new WorldBattleUnitState_Wait(this));
        finiteStateMachine.RegisterState(new WorldBattleUnitState_Move(this));
        finiteStateMachine.RegisterState(new WorldBattleUnitState_Attack(this));
        finiteStateMachine.RegisterState(new WorldBattleUnitState_Defense(this));

        // The initial state is posted as a change rather than entered directly.
        if (finiteStateMachine.InitialStateType != null)
        {
            finiteStateMachine.PostStateChange(finiteStateMachine.InitialStateType);
        }

        // The hit list is created here and not in the constructor, so DealDamage, RoundStart and
        // TargetingPhaseStart need Ignite to have run.
        HitInformationGiven = new List<HitInformation>();
        EncounterUnit = encounterUnit;
        EncounterUnit.WorldPosition = WorldPosition;
        CursorTarget = GetComponent<WorldBattleUnitCursorTarget>();
        if (CursorTarget == null)
        {
            CursorTarget = gameObject.AddComponent<WorldBattleUnitCursorTarget>();
        }

        // Highlight and selection changes from the cursor both go to the same handler below.
        CursorTarget.HighlightChanged += this.CursorTarget_HighlightChanged;
        CursorTarget.SelectionChanged += this.CursorTarget_SelectionChanged;
        // Initialize internal variables for pawns management

        float initialHealth = Unit.GetPropertyValue(SimulationProperties.Health);
        // Damage the unit already carries is maximum health minus current health. With a maximum
        // of 100, a current 70 and 4 pawns, 30 damage is applied instantly, ceil(2.8) = 3 pawns
        // stay and one dies at once.
        float damage = Unit.GetPropertyValue(SimulationProperties.MaximumHealth) - initialHealth;

        HealthCurrent = initialHealth;
        DefenseCurrent = Unit.GetPropertyValue(SimulationProperties.Defense);
        float defenseReduction = 0.0f;
        overallDamageGet = 0.0f;
        overallDefenseReductionGet = 0.0f;
        // Totals are zeroed just before, so the instant hit starts both accumulators from scratch.
        DealDamage(null, 0, damage, defenseReduction, true);

        PositionUpdated();

        // Runs after the health sync, so InitializeGUI can read Unit.Garrison.
        InitializeGUI();

        IsActive = true;
        EncounterUnit.TargetingIntentionChanged += EncounterUnit_TargetingIntentionChanged;

        // Awake disables the component, so Update and the event loop stay idle until this point.
        enabled = true;
    }

    public void OnAttackEnd()
    {
        // OnHit hits are sent for resolution before AttackEnded is raised, so handlers run after
        // the hits have been notified.
        ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.OnHit);
        if (AttackEnded != null)
        {
            AttackEnded(this, new WorldBattleUnitActionsFinishedEventArgs(this));
        }
    }

    public void OnMoveEnd()
    {
        if (MoveEnded != null)
        {
            MoveEnded(this, new WorldBattleUnitActionsFinishedEventArgs(this));
        }
    }

    public override void OnWorldPositionChange(WorldPosition worldPosition)
    {
        base.OnWorldPositionChange(worldPosition);
        PositionUpdated();
    }


    /// <summary>
    /// Moves the unit to a new cell, optionally turns it and its formation, and moves the pawns by
    /// the same world-space delta so they keep their offsets.
    /// </summary>
    public void MoveTo(WorldPosition worldPosition, WorldOrientation worldOrientation)
    {
        // Store values before
        Vector3 oldPosition = this.transform.position;

        // OnWorldPositionChange calls PositionUpdated, which moves the transform, so the delta
        // below measures the actual move. An invalid position deactivates the unit instead.
        OnWorldPositionChange(worldPosition);

        // Undefined keeps the current facing and formation.
        if (worldOrientation != WorldOrientation.Undefined)
        {
            this.WorldOrientation = worldOrientation;
            this.WorldFormation = this.WorldFormation.Rotate(worldOrientation);
        }

        // Move pawns accordingly
        Vector3 relativeMove = this.transform.position - oldPosition;
        // The alteration controller is told the delta before the pawns move.
        this.AlterationController.NotifyEvent(Alteration.Events.UnitPositionChanged, relativeMove);
        TranslatePawns(relativeMove);
    }

    public void OnHealthChanged(float diff, float newValue)
    {
        if (HealthChanged != null)
        {
            HealthChanged(this, new WorldBattleUnitDataChangedEventArgs(this, diff, newValue));
        }
    }

    public void OnDefenseChanged(float diff, float newValue)
    {
        if (DefenseChanged != null)
        {
            DefenseChanged(this, new WorldBattleUnitDataChangedEventArgs(this, diff, newValue));
        }
    }

    public void OnStatusChanged(WorldBattleUnitStatusChangedEventArgs.StatusType newStatus)
    {
        if (StatusChanged != null)
        {
            StatusChanged(this, new WorldBattleUnitStatusChangedEventArgs(this, newStatus));
        }
    }

    /// <summary>
    /// Moves live back-row pawns into empty front slots, picking for each empty slot the nearest
    /// back pawn by squared distance from the slot position to the pawn's local position. Only
    /// FormationIndex changes; pawns are not moved here. It returns true if at least one pawn
    /// changed slot.
    /// </summary>
    public bool FillFormationFrontPositions(WorldFormation formation)
    {
        bool result = false;
        // A front slot is empty when no live pawn has its index. With front slots 0 and 1 and the
        // pawn in slot 1 dead, only 1 is listed.
        List<int> frontIndexes = new List<int>();
        for (int i = 0; i < formation.WorldFormationPositions.Length; i++)
        {
            if (formation.WorldFormationPositions[i].IsFront)
            {
                bool pawnFound = false;
                for (int j = 0; j < WorldPawns.Length; j++)
                {
                    if (WorldPawns[j].FormationIndex == i && WorldPawns[j].IsAlive)
                    {
                        pawnFound = true;
                        break;
                    }
                }
                if (!pawnFound)
                {
                    frontIndexes.Add(i);
                }
            }
        }

        // We list the back pawns
        List<WorldBattlePawn> backPawns = new List<WorldBattlePawn>(WorldPawns);
        // Dead pawns and pawns already in front slots are excluded, so front pawns are never
        // shuffled between front slots.
        backPawns.RemoveAll(match => !match.IsAlive || formation.WorldFormationPositions[match.FormationIndex].IsFront);

        // We try to move the back pawns to the seeked locations
        for (int i = 0; i < frontIndexes.Count; ++i)
        {
            WorldBattlePawn seekedPawn = null;
            float squareDistance = float.MaxValue;
            // Each chosen pawn is taken out of the candidates, so no pawn fills two slots. Between
            // back pawns at squared distances 1 and 4, the first is picked.
            backPawns.ForEach(match =>
                              {
                                  float currentSquareDistance = Vector3.SqrMagnitude(
                                      (Vector3)formation.WorldFormationPositions[frontIndexes[i]]
                                      - (match).transform.localPosition);
                                  if (currentSquareDistance < squareDistance)
                                  {
                                      seekedPawn = match;
                                      squareDistance = currentSquareDistance;
                                  }
                              });

            if (seekedPawn != null)
            {
                seekedPawn.FormationIndex = frontIndexes[i];
                backPawns.Remove(seekedPawn);
                result = true;
            }
            else
            {
                // No back pawns remain, so the remaining front slots stay empty.
                break;
            }
        }
        

        return result;
    }

    // Utility
    public void Spawn(WorldPosition spawnPosition)
    {
        // The encounter unit is told first; then the view position syncs, the collider and socle
        // come back, and every pawn plays its spawn.
        EncounterUnit.SpawnUnit(spawnPosition);

        // Sync position
        WorldPosition = spawnPosition;
        PositionUpdated();

        // Active visual representation
        collider.enabled = true;
        ShowSocle();

        // Spawn
        if (WorldPawns != null)
        {
            for (int i = 0; i < WorldPawns.Length; ++i)
            {
                WorldPawns[i].PerformSpawn();
            }
        }
    }

    /// <summary>
    /// Each call must be matched by EndBattleVisualEffect, or HasRunningBattleVisualEffects stays
    /// true and AllEventsFinished and the main-states check are blocked.
    /// </summary>
    public void StartBattleVisualEffect()
    {
        runningBattleVisualEffectsCount++;
    }

    public void EndBattleVisualEffect()
    {
        runningBattleVisualEffectsCount--;
    }

    protected override void Awake()
    {
        base.Awake();
        // Disabled so Update does not run before Ignite has built what it reads; Ignite enables it
        // at the end.
        enabled = false;
    }

    /// <summary>
    /// Turns off clicking and the socle, queues a dying trigger on every live pawn, notifies the
    /// alteration controller, raises UnitDie and finally sets Dead.
    /// </summary>
    protected void OnUnitDie()
    {
        collider.enabled = false;
        HideSocle();

        for (int i = 0; i < WorldPawns.Length; i++)
        {
            if (WorldPawns[i].IsAlive)
            {
                // Delays are staggered by array index with random steps between 0.05 and 0.1
                // seconds. Pawn 0 dies at once and pawn 3 after 0.15 to 0.3 seconds.
                float delay = i * UnityEngine.Random.Range(0.05f, 0.1f);
                WorldBattleEventPawnTriggerFlags pawnEvent
                    = new WorldBattleEventPawnTriggerFlags(WorldPawns[i], WorldPawnAnimatorConstraint.PawnTriggerFlags.Dying, delay);
                WorldPawns[i].Enqueue(pawnEvent);
                // The death flag is set right away, while the dying trigger waits for its delay in
                // the pawn's queue.
                WorldPawns[i].WorldPawnAnimatorConstraint.Death = true;
            }
        }
        AlterationController.NotifyEvent(Alteration.Events.UnitDead);

        if (UnitDie != null)
        {
            UnitDie(this, new WorldBattleUnitDieEventArgs(this));
        }

        Dead = true;
    }

    /// <summary>
    /// Restores the collider and socle and notifies the alteration controller; pawns come back
    /// through ResurrectPawns.
    /// </summary>
    protected void OnUnitRevive()
    {
        collider.enabled = true;
        ShowSocle();

        AlterationController.NotifyEvent(Alteration.Events.UnitRevived);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // When the positioning service is available, the unit snaps to the terrain height at its
        // cell.
        if (GlobalPositionningService != null)
        {
            Vector3 worldPosition = GlobalPositionningService.Get3DPosition(WorldPosition);

            // Get y position on terrain

            float yTerrain = GlobalPositionningService.GetYPosition(worldPosition);

            transform.position = new Vector3(worldPosition.x, yTerrain, worldPosition.z);
        }

        // Cheap component to fade in pawns transform when spawning
        WorldPawnFadeIn pawnFadeIn = this.GetComponent<WorldPawnFadeIn>();
        // Adds the fade-in component only once, even across repeated enables.
        if (pawnFadeIn == null)
        {
            pawnFadeIn = this.gameObject.AddComponent<WorldPawnFadeIn>();
        }
    }

    /// <summary>
    /// The order matters: events first, then the main-states check, then the state machine update,
    /// then the deferred pawn update, then the highlight fade.
    /// </summary>
    protected override void Update()
    {
        // Base update
        base.Update();

        // Event update
        if (!EventUpdate() && !IsInAction && !HasRunningBattleVisualEffects)
        {
            // Fires when no queued event remains, the unit is idle and no effect runs;
            // OnAllEventsFinished acts only while IsActive.
            OnAllEventsFinished();
        }

        // Automatic behaviour update
        if (finiteStateMachine != null)
        {
            // Check if states must be left
            if (!IsInAction && HasPlayedMainStates && !HasRunningBattleVisualEffects)
            {
                // Runs every idle frame after the main states are played, but
                // OnMainActionsFinished acts only once per round.
                OnMainActionsFinished();
            }

            // State update
            finiteStateMachine.Update();
        }

        // A hit applied earlier is turned into pawn deaths or resurrections only once pawns may be
        // interrupted; the flag is then cleared.
        if (hasJustAppliedHit && PawnsCanBeInterrupted)
        {
            KillOrResurrectPawns();
            hasJustAppliedHit = false;
        }

        // Runs last, so the fade uses the highlight state as it is at the end of this frame.
        OnGuiPartUpdate();
    }


    /// <summary>
    /// Drops the encounter references after the base release.
    /// </summary>
    public override void Release()
    {
        base.Release();
        EncounterUnit = null;
        WorldEncounter = null;
    }

    /// <summary>
    /// Highlight and selection changes are forwarded the same way, with the cursor target as the
    /// argument.
    /// </summary>
    private void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
    {
        OnCusorTargetStateChange(CursorTarget);
    }

    private void CursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
    {
        OnCusorTargetStateChange(CursorTarget);
    }

    private void OnMainActionsFinished()
    {
        // The guard makes resolution and the event happen once per round; RoundStart clears it.
        if (!RoundActionsFinished)
        {
            ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.OnUnitActionEnd);
            if (MainStatesFinished != null)
            {
                MainStatesFinished(this, new WorldBattleUnitActionsFinishedEventArgs(this));
            }
            
            RoundActionsFinished = true;
        }
    }

    /// <summary>
    /// Raises AllEventsFinished once and then deactivates, which also stops EventUpdate from
    /// starting new events until something sets IsActive again.
    /// </summary>
    private void OnAllEventsFinished()
    {
        if (IsActive)
        {
            if (AllEventsFinished != null)
            {
                AllEventsFinished(this, new WorldBattleUnitActionsFinishedEventArgs(this));
            }

            IsActive = false;
        }
    }

    /// <summary>
    /// Kills up to the requested number of live pawns, front-row pawns first, either at once or
    /// with staggered dying triggers, and adds the count killed to numberOfDeadPawns. Then every
    /// pawn still alive gets a hit reaction, even when none died.
    /// </summary>
    void KillPawns(int pawnsToKillCount, bool instantKill = false)
    {
        if (pawnsToKillCount > 0)
        {
            List<WorldBattlePawn> pawns = new List<WorldBattlePawn>(WorldPawns.Length);
            for (int i = 0; i < WorldPawns.Length; i++)
            {
                if (WorldPawns[i].IsAlive)
                {
                    pawns.Add(WorldPawns[i]);
                }
            }
            // Comparing right against left puts front-slot pawns first, since true sorts above
            // false. List.Sort is not stable, so the order within a row is not kept.
            pawns.Sort(delegate(WorldBattlePawn left, WorldBattlePawn right)
                    {
                        return
                            WorldFormation.WorldFormationPositions[right.FormationIndex].IsFront.CompareTo(
                                WorldFormation.WorldFormationPositions[left.FormationIndex].IsFront);
                    });

            // Asking for more deaths than there are live pawns kills them all and counts only
            // those.
            pawnsToKillCount = Mathf.Min(pawnsToKillCount, pawns.Count);

            // Use of events on pawns will delay the destruction of the pawns
            for (int i = 0; i < pawnsToKillCount; i++)
            {
                WorldBattlePawn candidatePawn = pawns[i];
                if (instantKill)
                {
                    candidatePawn.WorldPawnAnimatorConstraint.Death = true;
                    candidatePawn.PerformDeath(true);
                }
                else
                {
                    // Same staggering as in OnUnitDie: the i-th pawn waits i times a random 0.05
                    // to 0.1 seconds.
                    float delay = i * UnityEngine.Random.Range(0.05f, 0.1f);
                    WorldBattleEventPawnTriggerFlags pawnEvent = new WorldBattleEventPawnTriggerFlags(candidatePawn, WorldPawnAnimatorConstraint.PawnTriggerFlags.Dying, delay);
                    candidatePawn.Enqueue(pawnEvent);
                    candidatePawn.WorldPawnAnimatorConstraint.Death = true;
                }
            }

            // Increased by the clamped count, so it matches the pawns actually marked dead.
            numberOfDeadPawns += pawnsToKillCount;
        }

        for (int i = 0; i < WorldPawns.Length; i++)
        {
            if (WorldPawns[i].IsAlive)
            {
                WorldPawns[i].WorldPawnAnimatorConstraint.Hit = true;
            }
        }
    }

    // Note: numberOfDeadPawns has to be updated at the same time as resurrectPawns
    void ResurrectPawns(int pawnsToResurrectCount)
    {
        // Brings back up to the requested number of pawns whose objects are inactive, placing each
        // in the lowest free formation slot and lowering numberOfDeadPawns by the count revived.
        if (pawnsToResurrectCount > 0)
        {
            List<WorldBattlePawn> pawns = new List<WorldBattlePawn>(WorldPawns.Length);
            for (int i = 0; i < WorldPawns.Length; i++)
            {
                // Candidates are picked by their object being inactive, not by IsAlive.
                if (!WorldPawns[i].gameObject.activeSelf)
                {
                    pawns.Add(WorldPawns[i]);
                }
            }

            pawnsToResurrectCount = Mathf.Min(pawnsToResurrectCount, pawns.Count);
            // Free slots are taken in order and removed as used. With free slots [1, 3], the first
            // pawn revived goes to 1 and the second to 3.
            List<int> freeFormationIndices = GetFreeFormationIndices();

            for (int i = 0; i < pawnsToResurrectCount; i++)
            {
                WorldBattlePawn pawnToResurrect = pawns[i];

                WorldFormationPosition worldFormationPosition = WorldFormation.WorldFormationPositions[freeFormationIndices[0]];

                pawnToResurrect.PerformResurrection(freeFormationIndices[0], (Vector3)worldFormationPosition);
                freeFormationIndices.RemoveAt(0);
            }

            numberOfDeadPawns -= pawnsToResurrectCount;
        }
    }

    /// <summary>
    /// A valid position parents the unit under its world patch, places it at terrain height and
    /// activates it. An invalid one deactivates the whole object, which also stops its Update.
    /// </summary>
    private void PositionUpdated()
    {
        // Get WorldPosition
        if (this.WorldPosition.IsValid)
        {
            WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(WorldPosition);
            this.transform.parent = worldPatch.transform;

            Vector3 worldPosition = GlobalPositionningService.Get3DPosition(WorldPosition);

            // Get y position on terrain
            float yTerrain = GlobalPositionningService.GetYPosition(worldPosition);
            transform.position = new Vector3(worldPosition.x, yTerrain, worldPosition.z);
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

    }

    #region Nested

    /// <summary>
    /// Mutable record of one hit. The same object sits in the attacker's pending list and is passed
    /// on to resolution, and HasBeenApplied marks that it has been sent.
    /// </summary>
    public class HitInformation
    {
        public float Damage;
        public float DefenseReduction;
        public WorldBattleUnit TargetUnit;
        public WorldBattleUnit AttackerUnit;

        public BattleEffectUpdateInstruction BattleEffectInstruction { get; set; }
        public bool Critical
        {
            get
            {
                if (BattleEffectInstruction != null)
                {
                    return BattleEffectInstruction.Critical;
                }
                return false;
            }
        }

        public bool IsHealing
        {
            get
            {
                // Counts as healing when either value is negative; damage -10 with reduction 5
                // counts.
                return Damage < 0.0f || DefenseReduction < 0.0f;
            }
        }

        /// <summary>
        /// Set by the application-method and visual-effect paths. ApplyHitInformationGiven skips
        /// entries with it set and does not set it.
        /// </summary>
        public bool HasBeenApplied { get; set; }

        public override string ToString()
        {
            // Needs TargetUnit and its Unit to be set.
            return string.Format("Hit : damage={0} defense={1} on {2}", Damage, DefenseReduction, TargetUnit.Unit.Name);
        }
    }

    /// <summary>
    /// One entry for DrawDamageTaken, holding the attacker's color, the amounts and the direction
    /// the hit came from.
    /// </summary>
    public class TakeDamage
    {
        public Color AttackerColor { get; set; }

        public float Damage { get; set; }

        public float DefenseReduction { get; set; }

        public bool Ranged { get; set; }

        // WorldOrientation helps to deduce the screen point from where the damage is dealt
        public WorldOrientation WorldOrientation { get; set; }
        /// <summary>
        /// RoundStart clears the list that holds these entries.
        /// </summary>
        public WorldBattleUnit AttackerUnit { get; set; }
    }
    #endregion

    #region Private
    /// <summary>
    /// Passes the new targeting intention to the alteration controller; Ignite subscribes this to
    /// the encounter unit.
    /// </summary>
    private void EncounterUnit_TargetingIntentionChanged(object sender, EncounterUnitTargetingIntentionChangedEventArgs args)
    {
        AlterationController.NotifyEvent(Alteration.Events.UnitTargetingChanged, args.TargetingIntention);
    }

    #endregion


    #region Editor
    // HP Bar

    List<TakeDamage> damageTaken;
    #endregion // Editor


    #region Battle Lie
    // Battle events
    Queue<WorldBattleEvent<WorldBattleUnit>> worldBattleEventQueue;

    /// <summary>
    /// Set by a non-instant ApplyHit and cleared once Update has run the pawn update.
    /// </summary>
    bool hasJustAppliedHit;

    // Battle Conception
    float overallDamageGet;
    /// <summary>
    /// Must change exactly as pawns are killed or resurrected, since KillOrResurrectPawns works
    /// only from its difference with the dead count derived from health.
    /// </summary>
    int numberOfDeadPawns;
    /// <summary>
    /// Running defense reduction, kept at zero or above; current defense is maximum defense minus
    /// this.
    /// </summary>
    float overallDefenseReductionGet;

    /// <summary>
    /// Number of units targeting this one, never below zero. RoundStart resets it together with
    /// isSelectedAsTarget.
    /// </summary>
    int currentTargetersCount;

    /// <summary>
    /// True while the targeted effect is on, so the effect starts and stops once however many
    /// targeters come and go.
    /// </summary>
    bool isSelectedAsTarget;

    int waitingActivePawnsCount;

    /// <summary>
    /// Backing field of UnitReport; always set through the property so the instruction index
    /// restarts.
    /// </summary>
    RoundUnitReport unitReport;
    #endregion


    /// <summary>
    /// Null until Ignite creates it; IsInAction, IsMoving and PostStateChange need it.
    /// </summary>
    FiniteStateMachine finiteStateMachine;
}

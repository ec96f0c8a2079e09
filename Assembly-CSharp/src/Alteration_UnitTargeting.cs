using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

/// <summary>
/// Alteration that creates the feedback for a <see cref="UnitTargetingIntention" />.
/// </summary>
public class Alteration_UnitTargeting : Alteration
{
    #region Nested types
    public enum TargetingType
    {
        Position,
        Ally,
        Enemy
    }
    #endregion

    #region Feedback gameobject.

    /// <summary>
    /// A reference to the instanciated object.
    /// </summary>
    public GameObject TargetingGameObject { get; private set; }

    /// <summary>
    /// Name of the instancied object.
    /// </summary>
    public static string ArrowPrefabName = "Prefabs/Armies/WorldUnit_Targeting";

    #endregion

    #region Properties.

    /// <summary>
    /// Current targeting intention.
    /// </summary>
    public UnitTargetingIntention TargetingIntention { get; private set; }

    /// <summary>
    /// Tells if the targeting is on an ally or an enemy.
    /// </summary>
    public TargetingType CurrentTargetingType { get; private set; }

    /// <summary>
    /// The corresponding <see cref="WorldBattleUnit" />.
    /// </summary>
    public WorldBattleUnit WorldBattleUnit { get; private set; }

    #region Alteration Name

    private readonly StaticString name = new StaticString("Alteration_UnitTargeting");

    /// <summary>
    /// The name of the "Alteration_UnitTargeting".
    /// </summary>
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    #endregion

    #endregion
    
    #region Private variables.

    /// <summary>
    /// Tells if the unit is selectected or hovered.
    /// </summary>
    private bool mustBeDisplayed = false;

    /// <summary>
    /// Tells if the targeting arrow is visible.
    /// </summary>
    private bool isVisible = false;

    /// <summary>
    /// Reference to the instanciated arrow's line renderer.
    /// </summary>
    private BattleArrowRenderer lineRenderer;

    #endregion

    #region Alteration values

    /// <summary>
    /// Altitude difference between the unit and the target.
    /// </summary>
    private float altitudeDifferenceWithTarget = 0f;

    #endregion

    #region Game behaviour methods.

    /// <summary>
    /// See <see cref="Game_Behaviour.OnAlterationAdded" />
    /// </summary>
    public override void OnAlterationAdded()
    {
        // call the inherited version.
        base.OnAlterationAdded();
        
        // save the WorldBattleUnit
        this.WorldBattleUnit = gameObject.GetComponent<WorldBattleUnit>();

        // prepare variables.
        this.TargetingIntention = null;
        this.mustBeDisplayed = false;
        this.isVisible = false;
        this.lineRenderer = null;
    }

    #endregion

    #region HandleEvent

    /// <summary>
    /// Handles the receptions of the alteration events.
    /// </summary>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="parameters">Parameters associated to the event.</param>
    /// <returns>Returns <see cref="Response.Pass" />.</returns>
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        // get the game service
        IGameService gameService = Services.GetService<IGameService>();

        // Any other empire's unit ignores every targeting event, including targeting changes,
        // unless the preference to display enemy targeting is on.
        IPlayerControllerRepositoryService playerController = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

        if (this.WorldBattleUnit.EncounterUnit.Contender.Empire != playerController.ActivePlayerController.Empire && !GameManager.Preferences.DisplayEnemyTargeting)
        {
            return Response.Pass;
        }

        // if the event name is show feedbacks.
        if (eventName == Events.DisplayUnitTargeting)
        {
            // 'ShowFeedbacks' event.
            if (!this.mustBeDisplayed && this.TargetingGameObject != null)
            {
                // make the feedback visible if TargetingIntention != null.
                SetTargetingFeedbackVisibility(this.TargetingIntention != null);
            }

            // stores the must be displayed status.
            this.mustBeDisplayed = true;
        }
        else if (eventName == Events.HideUnitTargeting)
        {
            // 'HideFeedbacks' event.
            if (this.mustBeDisplayed && this.TargetingGameObject != null)
            {
                // hide the arrow.
                SetTargetingFeedbackVisibility(false);
            }

            // stores the must be displayed status.
            this.mustBeDisplayed = false;
        }
        else if (eventName == Events.UnitTargetingChanged)
        {
            // 'UnitTargetingChanged' event.
            UnitTargetingIntention targetingIntention = null;

            // if the first parameter is non-null and is a unit targeting intention, use it.
            if (parameters.Length >= 1 && parameters[0] != null && parameters[0] is UnitTargetingIntention)
            {
                // set the targeting intention reference.
                targetingIntention = parameters[0] as UnitTargetingIntention;
            }

            // save the confirmed targeting intention.
            this.TargetingIntention = targetingIntention;

            // build the feedback.
            BuildTargetingIntentionFeedback(this.TargetingIntention);
        }

        // return pass.
        return Response.Pass;
    }

    #endregion

    /// <summary>
    /// Builds the component's feedback for the given targeting intention.
    /// </summary>
    /// <param name="targetingIntention">Targeting intention received.</param>
    private void BuildTargetingIntentionFeedback(UnitTargetingIntention targetingIntention)
    {
        // if the targeting intention is null, we have to hide the old feedbacks.
        if (targetingIntention == null)
        {
            // if the arrow renderer is instanciated.
            if (this.TargetingGameObject != null)
            {
                // hide the arrow.
                SetTargetingFeedbackVisibility(false);
            }

            // ok, there is nothing else to do.
            return;
        }

        // switch the visibility only when the mustBeDispay variable is changed.
        bool forceChange = false;

        // if the arrow is not instanciated.
        if (this.TargetingGameObject == null)
        {
            // ok, we have to instanciate it.
            forceChange = true;

            // load the arrow object.
            UnityEngine.Object arrowPrefab = Resources.Load(Alteration_UnitTargeting.ArrowPrefabName);

            // check out if the object was loaded correctly.
            if (arrowPrefab != null)
            {
                // instantiate the arrow object.
                this.TargetingGameObject = UnityEngine.Object.Instantiate(arrowPrefab) as GameObject;

                // get the instanciated gameobject's transform.
                Transform gameObjectTransform = this.TargetingGameObject.transform;

                // set is as child of this object (thus its visibility will also depend on this unit visibility).
                gameObjectTransform.parent = this.WorldBattleUnit.transform;

                // save in the line renderer the instanciated renderer.
                this.lineRenderer = gameObjectTransform.GetComponent<BattleArrowRenderer>();
            }
        }

        // get the start world position.
        WorldPosition startPosition = this.WorldBattleUnit.WorldPosition;

        // get the target world position. 
        WorldPosition targetPosition = targetingIntention.TargetPosition;

        // branch whether the targeting is on a unit or just a world position.
        if (targetingIntention.TargetingOnUnit)
        {
            // get the target unit guid.
            GameEntityGUID targetGUID = targetingIntention.TargetUnitGUID;

            // iterate over all the contenders.
            for (int index = 0; index < this.WorldBattleUnit.WorldEncounter.WorldContenders.Count; index++)
            {
                // Set once the target unit is found in a contender, so the outer loop over
                // contenders also stops.
                bool found = false;

                // retrieve the contender.
                WorldContender contender = this.WorldBattleUnit.WorldEncounter.WorldContenders[index];

                // iterate over all the units of the contender
                for (int battleUnitIndex = 0; battleUnitIndex < contender.WorldBattleUnits.Count; battleUnitIndex++)
                {
                    // if the management temporaries targetGUID is the same as the current battle unit guid.
                    if (contender.WorldBattleUnits[battleUnitIndex].Unit.GUID == targetGUID)
                    {
                        // check if the target world position is valid, else we use the target position from targeting intention.
                        if (contender.WorldBattleUnits[battleUnitIndex].WorldPosition.IsValid && contender.WorldBattleUnits[battleUnitIndex].WorldPosition != targetPosition)
                        {
                            // store the new target position.
                            targetPosition = contender.WorldBattleUnits[battleUnitIndex].WorldPosition;
                        }

                        // if the empire of the contender is the same as the one on the current battle world unit.
                        if (contender.Contender.Empire == this.WorldBattleUnit.EncounterUnit.Contender.Empire)
                        {
                            // that will be an ally targeting.
                            this.CurrentTargetingType = TargetingType.Ally;
                        }
                        else
                        {
                            // that will be an enemy targeting.
                            this.CurrentTargetingType = TargetingType.Enemy;
                        }

                        // Only a found target updates the altitude; if the GUID matches no unit,
                        // the targeting type keeps its previous value.
                        found = true;

                        // we can leave both foreach loops.
                        break;
                    }
                }
                
                // The altitude difference and its notification are only refreshed when the target
                // unit exists in this encounter.
                if (found)
                {
                    // compute the altitude difference
                    ComputeAltitudeDifferenceWithTarget(startPosition, targetPosition);

                    // impact the altitude notification
                    RefreshAltitudeStatusVisibility();

                    // we can leave both foreach loops.
                    break;
                }
            }
        }
        else
        {
            // ok, that's not a unit alteration.
            this.CurrentTargetingType = TargetingType.Position;
            
            // the only target is on position.
            targetPosition = targetingIntention.TargetPosition;

            // altitude status
            this.WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
        }

        // check out if the line renderer was instanciated.
        if (this.lineRenderer != null)
        {
            // set the from and the to positions.
            Vector3 offset = Vector3.up * 0.1f;

            // The 0.1 upward offset lifts both arrow ends slightly above the computed 3D
            // positions.
            this.lineRenderer.StartPos = positionService.Get3DPosition(startPosition) + offset;
            this.lineRenderer.EndPos = positionService.Get3DPosition(targetPosition) + offset;

            // the color of the arrows
            Color colorStart = this.lineRenderer.StartColor;
            Color colorEnd = this.lineRenderer.EndColor;

            // branch current targeting type.
            switch (this.CurrentTargetingType)
            {
                // Only RGB is replaced in each case; the alpha already set on the renderer is
                // kept.
                case TargetingType.Position:
                    {
                        // white arrow.
                        colorStart = new Color(1.0f, 1.0f, 1.0f, colorStart.a);
                        colorEnd = new Color(1.0f, 1.0f, 1.0f, colorEnd.a);
                        break;
                    }
                case TargetingType.Ally:
                    {
                        // green arrow.
                        colorStart = new Color(0.2f, 1.0f, 0.4f, colorStart.a);
                        colorEnd = new Color(0.2f, 1.0f, 0.4f, colorEnd.a);
                        break;
                    }
                case TargetingType.Enemy:
                    {
                        // red arrow as a warning.
                        colorStart = new Color(1.0f, 0.2f, 0.0f, colorStart.a);
                        colorEnd = new Color(1.0f, 0.2f, 0.0f, colorEnd.a);
                        break;
                    }
            }

            // Colours are written back as a pair so both arrow ends always share the same hue.
            this.lineRenderer.StartColor = colorStart;
            this.lineRenderer.EndColor = colorEnd;
        }

        // check out if the must be displayed has changed and apply it.
        if (forceChange || isVisible != mustBeDisplayed)
        {
            // apply changes on the arrows.
            SetTargetingFeedbackVisibility(mustBeDisplayed);
        }
    }

    /// <summary>
    /// Computes the altitude difference between the start position and the target position.
    /// </summary>
    /// <param name="startPosition">Start position.</param>
    /// <param name="targetPosition">Target position.</param>
    private void ComputeAltitudeDifferenceWithTarget(WorldPosition startPosition, WorldPosition targetPosition)
    {
        // get the 3D positions
        Vector3 fromPos = this.positionService.GetAbsoluteWorldPosition2D(startPosition);
        Vector3 toPos = this.positionService.GetAbsoluteWorldPosition2D(targetPosition);
        
        // get their altitude.
        float fromAltitude = this.positionService.GetAltitudeFromAbsoluteWorldPosition(fromPos);
        float toAltitude = this.positionService.GetAltitudeFromAbsoluteWorldPosition(toPos);

        // compute the difference.
        float altitudeDifference = fromAltitude - toAltitude;

        // store the altitude difference.
        this.altitudeDifferenceWithTarget = altitudeDifference;
    }

    /// <summary>
    /// Refreshes whether the notification altitude can be displayed or not.
    /// </summary>
    private void RefreshAltitudeStatusVisibility()
    {
        // While the arrow is hidden the altitude notification is switched off, so it never shows
        // without the arrow.
        if (this.isVisible)
        {
            this.WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, true, this.altitudeDifferenceWithTarget);
        }
        else
        {
            this.WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
        }
    }

    /// <summary>
    /// Display or hide the feedbacks.
    /// </summary>
    /// <param name="visible">Is the arrow visible?</param>
    private void SetTargetingFeedbackVisibility(bool visible)
    {
        // check out if the arrow must change from visible to unvisible.
        if (this.isVisible != visible)
        {
            // store the visibility we are applying.
            this.isVisible = visible;

            // refresh the altitude status visibility.
            RefreshAltitudeStatusVisibility();
            
            // if we hide it, auto deactivation, reset sequence and forget the targeting intention.
            if (this.isVisible == false)
            {
                // Hiding collapses the end onto the start and lets the renderer deactivate its
                // object once that animation ends.
                this.lineRenderer.AutoDeactivateGameObjectAtEndOfAnimation = true;
                this.lineRenderer.EndPos = this.lineRenderer.StartPos;
                // Hiding drops the intention, so a later display event keeps the arrow hidden
                // until a new targeting arrives.
                this.TargetingIntention = null;
            }
            else
            {
                // Showing again must clear auto-deactivation, or the object would switch itself
                // off after the next animation.
                this.lineRenderer.AutoDeactivateGameObjectAtEndOfAnimation = false;
                this.TargetingGameObject.SetActive(true);
            }
        }
    }
}

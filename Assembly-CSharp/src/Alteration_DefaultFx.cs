/*
 * Plays, repositions and stops fx described by DefaultFxDefinition entries on a unit, a pawn or a
 * world position. A request arrives as an event named after this alteration, and HandleEvent
 * records where the fx should appear. HandleDefaultFx then resolves the definition and an
 * FxService id, and PlayFx places the fx through UpdateFxTransform, fills in the sound event name
 * and starts it. Looping fx are remembered by name so a later stop request reaches the same
 * instance. Looping fx bound to the unit are kept in a list that Update moves onto it each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Alteration_DefaultFx : Alteration
{
    #region Fields
    protected AudioEmitter audioEmitter;
    protected IDatabase<DefaultFxDefinition> defaultFxDatabase;
    /// <summary>
    /// Facing applied to the fx only when it is placed at an explicit world position; set by the
    /// three-parameter form of the event.
    /// </summary>
    protected Vector3 direction;
    /// <summary>
    /// Maps an fx name to the FxService id of its playing looping instance; a non-looping fx is
    /// never stored here.
    /// </summary>
    protected Dictionary<StaticString, ulong> loopingFxIds;
    /// <summary>
    /// WorldPosition.Invalid means the fx is placed on the unit or on a bone rather than at a world
    /// position.
    /// </summary>
    protected WorldPosition worldPosition;
    // List of all FX transforms that should follow the unit with looping behavior. This is used to update the
    // position of loops if the world unit is moved (a unit change patch, the viewer pan, etc). We use this good'ol
    // fashioned list with a Update instead of a listenner (that would happen when the unit is moved), because it seems
    // there are many other script that move the unit, such as frustum quadtree management.
    private List<Transform> linkedToUnitFxTransforms;
    private readonly StaticString name = new StaticString("Alteration_DefaultFx");
    #endregion

    #region Contructor
    public Alteration_DefaultFx()
        : base()
    {
    }
    #endregion

    #region Properties
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }
    public WorldBattleUnit WorldBattleUnit { get; set; }
    public WorldPawn WorldPawn { get; set; }
    #endregion
    
    #region Methods
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == this.Name)
        {
            if (parameters.Length == 1)
            {
                // Resetting the position makes UpdateFxTransform attach this fx to the unit or a
                // bone. Without it, a position left by an earlier three-parameter request would be
                // reused.
                this.worldPosition = WorldPosition.Invalid;
                if (parameters[0] is string)
                {
                    this.HandleDefaultFx(new StaticString((string)parameters[0]));
                }
                else if (parameters[0] is StaticString)
                {
                    this.HandleDefaultFx((StaticString)parameters[0]);
                }
            }
            else if (parameters.Length == 3)
            {
                // Three parameters are the fx name, the WorldPosition and the direction vector.
                // Other counts are ignored but are still answered with Stop.
                this.worldPosition = (WorldPosition)parameters[1];
                this.direction = (Vector3)parameters[2];
                if (parameters[0] is string)
                {
                    this.HandleDefaultFx(new StaticString((string)parameters[0]));
                }
                else if (parameters[0] is StaticString)
                {
                    this.HandleDefaultFx((StaticString)parameters[0]);
                }
            }
            return Response.Stop;
        }

        if (eventName == Events.StopAllFx)
        {
            this.StopAllFxs();
        }
        else if (eventName == Events.UnitPositionChanged)
        {
            Vector3 posOffset = Vector3.zero;
            if (parameters.Length >= 1 && parameters[0] is Vector3)
            {
                posOffset = (Vector3)parameters[0];
            }

            // The offset is subtracted from each linked fx, so an offset of (1, 0, 0) moves an fx
            // at (5, 0, 2) to (4, 0, 2).
            this.TranslateLinkedToUnitFx(posOffset);
        }

        return Response.Pass;
    }

    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
        this.WorldPawn = base.GetComponent<WorldPawn>();
        this.loopingFxIds = new Dictionary<StaticString, ulong>();
        this.defaultFxDatabase = Databases.GetDatabase<DefaultFxDefinition>(false);
        this.audioEmitter = base.GetComponent<AudioEmitter>();
        this.linkedToUnitFxTransforms = new List<Transform>();
    }

    public override void OnDisable()
    {
        this.StopAllFxs();
    }

    protected void HandleDefaultFx(StaticString currentStaticFxName)
    {
        bool stop = false;
        var attributes = currentStaticFxName.ToString();
        // A name may carry an option after a semicolon. "Fx_A;stop" splits into ["Fx_A", "stop"],
        // so stop becomes true and the lookup uses "Fx_A". Only the first and last parts are read.
        if (attributes.Contains(';'))
        {
            var names = currentStaticFxName.ToString().Split(new char[] { ';' });
            stop = names.Last().Equals("stop");
            currentStaticFxName = new StaticString(names.First());
        }
        DefaultFxDefinition definition;
        this.defaultFxDatabase.TryGetValue(currentStaticFxName, out definition);
        // An unknown name leaves definition null, and the request is ignored.
        if (definition != null)
        {
            var fxId = 0UL;
            // A looping fx already playing under this name reuses its stored id, so a stop or
            // repeat request acts on that instance instead of getting a new one from
            // FxService.Get.
            if (!this.loopingFxIds.TryGetValue(currentStaticFxName, out fxId))
            {
                fxId = FxService.Get(currentStaticFxName, this.audioEmitter);
            }

            if (fxId != 0UL) // We found the fx ID for the fx we want to play
            {
                if (stop)
                {
                    if (FxService.IsLooping(fxId))
                    {
                        // The looping fx is forgotten before it is stopped. That lets the name
                        // start again, and Update no longer moves its transform.
                        if (this.loopingFxIds.ContainsValue(fxId))
                        {
                            this.loopingFxIds.Remove(currentStaticFxName);
                        }
                        Transform t = null;
                        if (FxService.TryGetTransform(fxId, out t) && this.linkedToUnitFxTransforms.Contains(t))
                        {
                            this.linkedToUnitFxTransforms.Remove(t);
                        }
                    }
                    FxService.Stop(fxId);
                }
                else if (FxService.IsLooping(fxId))
                {
                    // A looping fx whose id is already recorded is left running rather than
                    // restarted, so repeated requests keep a single instance per name.
                    if (!this.loopingFxIds.ContainsValue(fxId))
                    {
                        this.loopingFxIds.Add(currentStaticFxName, fxId);
                        this.PlayFx(definition, fxId);
                    }
                }
                else
                {
                    this.PlayFx(definition, fxId);
                }
            }
        }
    }

    protected void PlayFx(DefaultFxDefinition currentFx, ulong fxId)
    {
        var fxTransform = default(Transform);
        if (FxService.TryGetTransform(fxId, out fxTransform))
        {
            // The transform is only positioned when FxService exposes one; the sound setup and
            // Play below run either way.
            this.UpdateFxTransform(currentFx, fxId, ref fxTransform);
        }

        string soundEventName = currentFx.SoundEventName;

        // Only a pawn whose definition names a reference slot gets the placeholder replaced. The
        // audio id falls back to "Default" when the slot holds no item or the item has no AudioID.
        if (this.WorldPawn != null && !string.IsNullOrEmpty((string)currentFx.ReferenceUnitMainSlotName))
        {
            string audioID = "Default";
            UnitEquipmentSet.Slot slot = this.WorldPawn.Unit.UnitDesign.UnitEquipmentSet.Slots.FirstOrDefault(match => match.Name == currentFx.ReferenceUnitMainSlotName);
            ItemDefinition itemDefinition = null;
            IDatabase<ItemDefinition> itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>(false);
            if (slot.ItemName != null)
            {
                // The slot's item name may hold several parts joined by
                // DepartmentOfDefense.ItemSeparators; only the first part is looked up in the item
                // database.
                StaticString itemName = (StaticString)slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
                if (itemDefinitionDatabase.TryGetValue(itemName, out itemDefinition) && !string.IsNullOrEmpty(itemDefinition.AudioID))
                {
                    audioID = itemDefinition.AudioID;
                }
            }

            soundEventName = currentFx.SoundEventName.Replace("$(UnitMainSlotItemAudioID)", audioID);
        }

        // FxService is only given a new sound event name when the placeholder was actually
        // replaced.
        if (soundEventName != currentFx.SoundEventName)
        {
            FxService.SetSoundEventName(fxId, soundEventName);
        }

        FxService.Play(fxId);
    }

    protected void UpdateFxTransform(DefaultFxDefinition currentFx, ulong fxId, ref Transform fxTransform)
    {
        // Placement is chosen in this order: an explicit world position, then the battle unit's
        // pawn barycenter, then a named bone on this object.
        if (this.worldPosition != WorldPosition.Invalid)
        {
            if (this.positionService != null)
            {
                var worldPatch = this.positionService.GetWorldPatch(this.worldPosition);
                if (worldPatch != null)
                {
                    // Parenting to the world patch that holds the position keeps the fx with that
                    // patch. Nothing is moved if the position service or the patch is missing.
                    fxTransform.parent = worldPatch.transform;
                    fxTransform.position = this.positionService.Get3DPosition(this.worldPosition);
                    fxTransform.forward = this.direction;
                }
            }
        }
        else if (this.WorldBattleUnit != null)
        {
            fxTransform.position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;

            if (currentFx.StartWithBoneOrientation)
            {
                fxTransform.forward = this.WorldBattleUnit.PawnBarycenterDummy.transform.forward;
            }

            // Bound fx are parented to the unit with identity rotation. Looping ones also join
            // linkedToUnitFxTransforms, so Update keeps them on the barycenter and
            // UnitPositionChanged can shift them.
            if (currentFx.BindToBone)
            {
                fxTransform.parent = this.WorldBattleUnit.transform;
                fxTransform.position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;
                fxTransform.rotation = Quaternion.identity;

                if (FxService.IsLooping(fxId))
                {
                    this.linkedToUnitFxTransforms.Add(fxTransform);
                }
            }
            else if (this.positionService != null)
            {
                // An unbound fx is parented to the world patch under its own position, so it stays
                // where it started.
                var worldPatch = this.positionService.GetWorldPatch(this.positionService.GetWorldPosition(fxTransform.position));
                if (worldPatch != null)
                {
                    fxTransform.parent = worldPatch.transform;
                }
            }
        }
        else
        {
            // Without a battle unit the fx uses the bone named in the definition. If no such bone
            // is found, the transform keeps whatever placement it already had.
            var bone = base.gameObject.transform.Search(currentFx.ReferenceBoneName);
            if (bone != null)
            {
                fxTransform.position = bone.position;
                if (currentFx.StartWithBoneOrientation)
                {
                    fxTransform.eulerAngles = bone.eulerAngles;
                }

                if (currentFx.BindToBone)
                {
                    fxTransform.parent = bone;
                    // Zero local position and angles put the fx exactly on the bone and aligned
                    // with it, replacing the orientation copied above.
                    fxTransform.localPosition = Vector3.zero;
                    fxTransform.localEulerAngles = Vector3.zero;
                }
                else if (this.positionService != null)
                {
                    var worldPatch = this.positionService.GetWorldPatch(this.positionService.GetWorldPosition(bone.position));
                    if (worldPatch != null)
                    {
                        fxTransform.parent = worldPatch.transform;
                    }
                }
            }
        }
    }

    protected void StopAllFxs()
    {
        // The dictionary is created in OnAlterationAdded, so an earlier call, such as from
        // OnDisable, returns here.
        if (this.loopingFxIds == null)
        {
            return;
        }
        foreach (var kp in this.loopingFxIds)
        {
            FxService.Stop(kp.Value);
        }
        this.loopingFxIds.Clear();
        // Clearing the linked list as well stops Update from moving transforms of fx that were
        // just stopped.
        this.linkedToUnitFxTransforms.Clear();
    }

    protected void Update()
    {
        if (this.linkedToUnitFxTransforms.Count > 0)
        {
            this.UpdateLinkedToUnitFx();
        }
    }

    private void TranslateLinkedToUnitFx(Vector3 difference)
    {
        for (int i = 0; i < this.linkedToUnitFxTransforms.Count; ++i)
        {
            this.linkedToUnitFxTransforms[i].position = this.linkedToUnitFxTransforms[i].position - difference;
        }
    }

    private void UpdateLinkedToUnitFx()
    {
        if (this.WorldBattleUnit != null)
        {
            for (int i = 0; i < this.linkedToUnitFxTransforms.Count; ++i)
            {
                // Only the position follows the barycenter; rotation is left as it was.
                this.linkedToUnitFxTransforms[i].position = this.WorldBattleUnit.PawnBarycenterDummy.transform.position;
            }
        }
    }
    #endregion
}

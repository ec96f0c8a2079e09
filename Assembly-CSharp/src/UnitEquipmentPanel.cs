/*
 * Shows a unit design's equipment slots grouped into tables, lets the player drag items onto or
 * off those slots, and renders a rotatable 3D model of the bound unit in a viewport. Bind stores
 * the design, unit and active empire, and OnShow calls RefreshContent, which sorts slot indices
 * into per-table lists, rebuilds the slot widgets through RefreshEquipmentSlot, collects the
 * visible ones into allSlots and rebuilds the model in UpdateViewport. The slot lists, allSlots
 * and the refresh delegate are created in OnLoadGame, so RefreshContent relies on that having run
 * first. Drag callbacks use allSlots for hit tests and highlights, and every slot change is
 * reported through the ItemChange event instead of editing the design here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using UnityEngine;

public class UnitEquipmentPanel : GuiPanel
{
    #region SerializedFields

    /// <summary>
    /// One table per equipment level; the index of each table is the level read from a slot type's
    /// symbol string in RefreshContent.
    /// </summary>
    public AgeTransform[]           EquipmentSlotTables;
    public Transform                EquipmentSlotPrefab;
    public AgeTransform             TitleGroup;
    /// <summary>
    /// Receives SendMessage notifications when a drag of an equipped item starts or completes; may
    /// be left null.
    /// </summary>
    public GameObject               DragReceiver;

    /// <summary>
    /// The target of the panel where you can drag the 3d model.
    /// </summary>
    public AgeTransform    UnitViewport;
    /// <summary>
    /// Background prefab to set as part of the unit viewport
    /// </summary>
    public GameObject      UnitViewportBackground;
    /// <summary>
    /// Its image is loaded by path in OnLoad and released by name in OnUnload.
    /// </summary>
    public AgePrimitiveImage     ViewportForeground;

    /// <summary>
    /// Raised by OnItemChange with the item name (or StaticString.Empty to clear), slot name and
    /// slot type; listeners apply the change.
    /// </summary>
    public event EventHandler<ItemChangeEventArgs> ItemChange;


    #endregion

    #region Fields

    /// <summary>
    /// One list per entry of EquipmentSlotTables, holding indices into
    /// UnitDesign.UnitEquipmentSet.Slots.
    /// </summary>
    private List<int>[]                             slotLists;
    /// <summary>
    /// Only the slot widgets that were visible with non-zero alpha after the last RefreshContent;
    /// drag hit tests and auto-assign search this list.
    /// </summary>
    private List<EquipmentGuiSlot>                  allSlots;

    private Empire                                  empire = null;

    private IDatabase<ItemDefinition>               itemDefinitionDatabase = null;
    private IWorldEntityMappingService              worldEntityMappingService;
    private IViewService                            viewService;
    private WorldView                               worldView;
    private GameObject                              unitGameObject;
    private WorldPawn                               worldPawn;
    private GameObject                              unitBackground = null;
    /// <summary>
    /// Source of the accessory slot count in RefreshContent and of the model shown in the viewport;
    /// UpdateViewport enables the camera only while this is set.
    /// </summary>
    private Unit                                    temporaryUnit = null;

    /// <summary>
    /// Set from OnShow parameters; when true every slot widget is disabled in RefreshEquipmentSlot.
    /// </summary>
    private bool                                    readOnly = false;

    #endregion
    
    #region Delegates

    private AgeTransform.RefreshTableItem<int> refreshEquipmentSlotDelegate = null;

    #endregion

    #region Properties

    public AgeTransform AgeTransform
    {
        get
        {
            // Looked up on every access, not cached.
            return GetComponent<AgeTransform>();
        }
    }

    public UnitDesign UnitDesign { get; private set; }

    /// <summary>
    /// Gets or sets the layer where the object displayed in the UnitViewport will go.
    /// </summary>
    /// <remarks>
    /// Removing references to StaticStrings allow us to re-use these panels for other purposes (district generator for example).
    /// </remarks>
    public string ViewPortLayer { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Replaces any previous binding by unbinding first, so the old model is torn down; content is
    /// only rebuilt on the next RefreshContent.
    /// </summary>
    public void Bind(UnitDesign unitDesign,Unit unit)
    {
        if (this.UnitDesign != null || (temporaryUnit != null))
        {
            this.Unbind();
        }

        this.UnitDesign = unitDesign;
        this.temporaryUnit = unit;

        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

        // The empire of the active player controller, passed to every slot widget when it
        // refreshes.
        this.empire = playerRepositoryService.ActivePlayerController.Empire as Empire;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // With no design bound, the tables keep their previous children.
        if (this.UnitDesign == null)
        {
            return;
        }

        UnitEquipmentSet equipementSet = this.UnitDesign.UnitEquipmentSet;


        // Read from the bound unit, so a design bound with a null unit cannot be refreshed.
        float accessorySlotCount = this.temporaryUnit.GetPropertyValue(SimulationProperties.AccessoriesSlotCount);


        if (equipementSet.Slots != null)
        {

            // group equipement slots into tables
            for (int i = 0; i < EquipmentSlotTables.Length; i++)
            {
                // Lists are reused across refreshes, so clearing them keeps indices from stacking
                // up.
                slotLists[i].Clear();
            }

            allSlots.Clear();

            for (int i = 0; i < equipementSet.Slots.Length; i++)
            {

                int level = 0;
                GuiElement ge;
                

                // Slots whose type has no GUI element, or no extended element, stay at level 0.
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(equipementSet.Slots[i].SlotType, out ge))
                {
                    ExtendedGuiElement xge = ge as ExtendedGuiElement;

                    if (xge != null)
                    {
                        // Level is the first letter.
                        level = xge.SymbolString[0] - 48;
                    }
                }

                // skip out any empty accessory slots if we've already added all we can accomodate for just yet
                
                if (equipementSet.Slots[i].SlotType == UnitEquipmentSet.AccessoryType && 
                    StaticString.IsNullOrEmpty(equipementSet.Slots[i].ItemName)  &&
                    slotLists[level].Count >= accessorySlotCount)
                {
                    continue;
                }
                
                else
                {
                slotLists[level].Add(i);
            }
            }

            // then refresh slots in tabled display
            for (int i = 0; i < EquipmentSlotTables.Length; i++)
            {

                // A table anchored at 50 percent from the top grows vertically, so its height is
                // reset; any other table grows horizontally and its width is reset before
                // ArrangeChildren measures it again.
                if (EquipmentSlotTables[i].PercentTop == 50f)
                {
                    EquipmentSlotTables[i].Height = 0f;
                }
                else
                {
                    EquipmentSlotTables[i].Width = 0f;
                }

                // Makes sure enough children exist, then the delegate fills each child from the
                // slot index at the same position.
                EquipmentSlotTables[i].ReserveChildren(slotLists[i].Count, this.EquipmentSlotPrefab, "Item");
                EquipmentSlotTables[i].RefreshChildrenIList<int>(slotLists[i], this.refreshEquipmentSlotDelegate, true, true);
                EquipmentSlotTables[i].Sort();
                EquipmentSlotTables[i].ArrangeChildren();

                if (EquipmentSlotTables[i].PercentTop == 50f)
                {
                    // Centres the table on its anchor: a table arranged to 120 pixels high gets an
                    // offset of -60.
                    EquipmentSlotTables[i].PixelOffsetTop = -0.5f * EquipmentSlotTables[i].Height;
                }
                else
                {
                    EquipmentSlotTables[i].PixelOffsetLeft = -0.5f * EquipmentSlotTables[i].Width;
                }

                // put all the slots into a fixed array for faster parsing in events
                for (int j = 0; j < EquipmentSlotTables[i].GetChildren().Count; j++)
                {
                    AgeTransform child = EquipmentSlotTables[i].GetChildren()[j];

                    // Children left over from a larger earlier refresh are treated as disabled and
                    // kept out of allSlots.
                    if (child.Visible && child.Alpha > 0) // disabled slots
                    {
                        this.allSlots.Add(child.GetComponent<EquipmentGuiSlot>());
                    }
                }
            }
        }

        // Runs even when the design has no slots, so the model still tracks the bound unit.
        this.UpdateViewport();
    }

    public void Unbind()
    {
        this.empire = null;
        this.UnitDesign = null;
        this.temporaryUnit = null;
        // With no unit bound, this removes the model and turns off the viewport camera.
        this.UpdateViewport();
    }

    #endregion

    #region Methods

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>(false);

        this.viewService = Services.GetService<IViewService>();

        // The world view supplies the entity mapping service used to build the model and the
        // services passed to Ignite.
        this.worldView = this.viewService.FindByType(typeof(WorldView)) as WorldView;

        this.worldView.WorldViewTechniqueChange += this.WorldView_WorldViewTechniqueChanged;
        // Picks up a technique that already exists, since the change event only reports later
        // ones.
        if (this.worldView.CurrentWorldViewTechnique != null)
        {
            this.WorldViewTechniqueChange(this.worldView.CurrentWorldViewTechnique);
        }

        AgeControlMouseCaptureArea mouseCaptureArea = UnitViewport.GetComponent<AgeControlMouseCaptureArea>();
        if (mouseCaptureArea != null)
        {
            // The capture area calls OnViewportDragMoved on this object by name, so renaming that
            // method breaks model rotation.
            mouseCaptureArea.OnDragMovedMethod = "OnViewportDragMoved";
            mouseCaptureArea.OnDragMovedObject = base.gameObject;
        }


        unitBackground = Instantiate(UnitViewportBackground) as GameObject;
        if (unitBackground != null)
        {
            unitBackground.transform.parent = UnitViewport.transform; // transform
            // Faces the background toward -Z, matching the default rotation UpdateViewport gives
            // the model.
            unitBackground.transform.forward = -Vector3.forward;
            unitBackground.SetLayerRecursively(ViewPortLayer);
        }

        AgePrimitiveViewport viewport = UnitViewport.GetComponent<AgePrimitiveViewport>();
        // The camera renders only the one named layer; for layer 9 the mask is 1 << 9 = 512, which
        // is why the model and background are moved onto that layer.
        viewport.ViewportCamera.cullingMask = 1 << LayerMask.NameToLayer(ViewPortLayer);

        ViewportForeground.Image = AgeManager.Instance.FindDynamicTexture("GUI/DynamicBitmaps/Backdrop/UnitViewportMask", false);
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        // One list per table, matching the length of EquipmentSlotTables.
        this.slotLists = new List<int>[this.EquipmentSlotTables.Length];
        for (int i = 0; i < this.EquipmentSlotTables.Length; i++)
        {
            this.slotLists[i] = new List<int>();
        }

        this.allSlots = new List<EquipmentGuiSlot>();

        // Stored once so the same delegate instance is handed to every RefreshChildrenIList call.
        this.refreshEquipmentSlotDelegate = this.RefreshEquipmentSlot;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        UnitViewport.Visible = false;
        if (unitBackground != null)
        {
            unitBackground.SetActive(false);
        }

        // The unit stays bound here, so if one is still set the model is rebuilt and the camera
        // stays enabled.
        this.UpdateViewport();

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Only a first parameter equal to the string "readonly" makes the panel read-only; any
        // other or no parameter makes it editable.
        this.readOnly = parameters.Length > 0
            && (parameters[0] as string) == "readonly";

        // Refreshes before the viewport is made visible so the model is already rebuilt when it
        // appears.
        this.RefreshContent();
        UnitViewport.Visible = true;
        if (unitBackground != null)
        {
            unitBackground.SetActive(true);
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.refreshEquipmentSlotDelegate = null;

        // Unbinding before the lists are dropped removes the model while the viewport is still
        // intact.
        this.Unbind();

        this.allSlots.Clear();
        this.allSlots = null;

        for (int i = 0; i < this.EquipmentSlotTables.Length; i++)
        {
            this.EquipmentSlotTables[i].DestroyAllChildren();
            this.slotLists[i].Clear();
            this.slotLists[i] = null;
        }

        this.slotLists = null;
        base.OnUnloadGame(game);
    }

    protected override void OnUnload()
    {
        // Releases the texture by the name it was loaded under in OnLoad.
        AgeManager.Instance.ReleaseDynamicTexture(ViewportForeground.Image.name);
        ViewportForeground.Image = null;


        this.itemDefinitionDatabase = null;

        if (this.worldView != null)
        {
            // Clears the mapping service before unsubscribing so no reference to the technique's
            // services remains.
            this.WorldViewTechniqueChange(null);
            this.worldView.WorldViewTechniqueChange -= this.WorldView_WorldViewTechniqueChanged;

            this.worldView = null;
            this.viewService = null;
        }

        base.OnUnload();
    }

    // assigns an item to the first equipment slot with a matching type
    private void OnAutoAssignItem(ItemDefinition itemDefinition)
    {
        // Item slot types are tried in order, and for each one the panel slots in allSlots order;
        // the first match wins.
        for (int i = 0; i < itemDefinition.Slots.Length; i++)
        {
            for (int j = 0; j < this.allSlots.Count; j++)
            {
                if (this.allSlots[j].EquipementSlot.SlotType == itemDefinition.Slots[i].SlotType)
                {
                    this.OnItemChange(itemDefinition, this.allSlots[j].EquipementSlot.Name, this.allSlots[j].EquipementSlot.SlotType);

                    // get out of those nested loops
                    j = this.allSlots.Count;
                    // Pushing both counters past their limits ends both loops after exactly one
                    // ItemChange.
                    i = itemDefinition.Slots.Length;
                }
            }
        }
    }

    /// <summary>
    /// The double-clicked button carries the slot name in OnDoubleClickData; every visible slot
    /// with that name is reported as cleared.
    /// </summary>
    private void OnAutoUnassignCB(GameObject obj)
    {
        AgeControlButton ageControlButton = obj.GetComponent<AgeControlButton>();

        string slotName = ageControlButton.OnDoubleClickData;
        for (int i = 0; i < this.allSlots.Count; i++)
        {
            if (this.allSlots[i].EquipementSlot.Name == (StaticString)slotName)
            {
                this.OnItemChange(null, this.allSlots[i].EquipementSlot.Name, this.allSlots[i].EquipementSlot.SlotType);
            }
        }
    }

    private void OnEquipmentDragStartedCB(GameObject obj)
    {
        EquipmentGuiSlot slot = obj.GetComponent<EquipmentGuiSlot>();

        // An empty slot does not start a drag; it is told to reset its interaction instead.
        if (slot != null && string.IsNullOrEmpty(slot.EquipementSlot.ItemName) == false)
        {
                ImageDragPanel imageDragPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
                // The stored item name may carry extra parts after a separator; only the part
                // before the first separator is the database key.
                string itemName = slot.EquipementSlot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
                ItemDefinition itemDefinition = this.itemDefinitionDatabase.GetValue(itemName);
                if (itemDefinition == null)
                {
                    return;
                }

                imageDragPanel.Show(itemDefinition);

                AgeTransform imageDragPanelTransform = imageDragPanel.GetComponent<AgeTransform>();
                imageDragPanelTransform.X = AgeManager.Instance.Cursor.x - 0.5f * imageDragPanelTransform.Width;
                imageDragPanelTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * imageDragPanelTransform.Height;


                // notifiy forge that a drag has started
                if (this.DragReceiver != null)
                {
                    this.DragReceiver.SendMessage("OnEquipmentDragStartedCB", SendMessageOptions.DontRequireReceiver);
                }
         

                // Each pass over the item's slot types rewrites every slot's highlight and enabled
                // state, so the final state reflects the last entry in itemDefinition.Slots.
                for (int i = 0; i < itemDefinition.Slots.Length; i++)
                {
                    for (int j = 0; j < this.allSlots.Count; j++)
                    {
                        bool enabled = (this.allSlots[j].EquipementSlot.SlotType == itemDefinition.Slots[i].SlotType);
                        this.allSlots[j].DropHighlight.Visible = enabled;
                        this.allSlots[j].AgeTransform.Enable = enabled;
                    }
                }

                // remove item from slot so the 3d model can properly refresh
                this.OnItemChange(null, slot.EquipementSlot.Name, slot.EquipementSlot.SlotType);
        }
        else
        {
            obj.SendMessage("OnResetInteraction", SendMessageOptions.RequireReceiver); // send it to box container
        }
    }

    private void OnEquipmentDragCompletedCB(GameObject obj)
    {
        // notifiy forge that a drag has completed
        if (this.DragReceiver != null)
        {
            this.DragReceiver.SendMessage("OnEquipmentDragCompletedCB", SendMessageOptions.DontRequireReceiver);
        }
        

        Rect rect = new Rect();
        bool itemRemoved = false;
        // A slot counts as a drop target only if the cursor lies in its global rectangle and it
        // was left enabled by the drag-start highlighting.
        for (int i = 0; i < this.allSlots.Count; i++)
        {
            this.allSlots[i].AgeTransform.ComputeGlobalPosition(ref rect);
            if (rect.Contains(AgeManager.Instance.Cursor) && (this.allSlots[i].AgeTransform.Enable == true))
            {
                ImageDragPanel imageDragPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
                ItemDefinition item = imageDragPanel.DraggedObject as ItemDefinition;
                if (item != null)
                {
                    this.OnItemChange(item, this.allSlots[i].EquipementSlot.Name, this.allSlots[i].EquipementSlot.SlotType);

                    itemRemoved = true;
                }
            }

            // Every slot's highlight and enabled state is reset whether or not it received the
            // item.
            this.allSlots[i].DropHighlight.Visible = false;
            this.allSlots[i].AgeTransform.Enable = true;
        }

        // When no slot received the item, the slot the drag started from is reported again as
        // empty.
        if (!itemRemoved)
        {
            // if nothing was replaced - put back the item where it was
            EquipmentGuiSlot slot = obj.GetComponent<EquipmentGuiSlot>();

            this.OnItemChange(null, slot.EquipementSlot.Name, slot.EquipementSlot.SlotType);
        }

        // Rebuilds the tables so they reflect whatever the ItemChange listeners changed.
        this.RefreshContent();

        base.GuiService.GetGuiPanel<ImageDragPanel>().Hide(true);
    }

    // those delegates are used to pass to messages from the forge to the equipment panel
    private void OnForgeDragStartedCB(ItemDefinition item)
    {
        // Same highlighting rule as a drag from a slot: the last slot type of the item decides
        // each slot's final state.
        for (int i = 0; i < item.Slots.Length; i++)
        {
            for (int j = 0; j < this.allSlots.Count; j++)
            {
                bool enabled = (this.allSlots[j].EquipementSlot.SlotType == item.Slots[i].SlotType);
                this.allSlots[j].DropHighlight.Visible = enabled;
                this.allSlots[j].AgeTransform.Enable = enabled;
            }
        }
    }

    /// <summary>
    /// Like OnEquipmentDragCompletedCB but without a source slot to restore and without hiding the
    /// drag image.
    /// </summary>
    private void OnForgeDragCompletedCB()
    {

        Rect rect = new Rect();
        for (int i = 0; i < this.allSlots.Count; i++)
        {
            this.allSlots[i].AgeTransform.ComputeGlobalPosition(ref rect);
            if (rect.Contains(AgeManager.Instance.Cursor) && (this.allSlots[i].AgeTransform.Enable == true))
            {
                ImageDragPanel imageDragPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
                ItemDefinition item = imageDragPanel.DraggedObject as ItemDefinition;
                if (item != null)
                {
                    this.OnItemChange(item, this.allSlots[i].EquipementSlot.Name, this.allSlots[i].EquipementSlot.SlotType);
                }
            }

            this.allSlots[i].DropHighlight.Visible = false;
            this.allSlots[i].AgeTransform.Enable = true;
        }

        this.RefreshContent();
    }

    private void OnViewportDragMoved(Vector2 offset)
    {
        if (this.worldPawn != null)
        {
            // Horizontal drag spins the model and its background together around the vertical
            // axis, so they stay aligned.
            this.worldPawn.transform.Rotate(Vector3.up, -offset.x);
        }

        if (this.unitBackground != null)
        {
            this.unitBackground.transform.Rotate(Vector3.up, -offset.x);
        }
    }

    /// <summary>
    /// Delegate for RefreshChildrenIList: slotIndex is the value from slotLists, index its position
    /// in the table.
    /// </summary>
    private void RefreshEquipmentSlot(AgeTransform tableitem, int slotIndex, int index)
    {
        EquipmentGuiSlot slot = tableitem.GetComponent<EquipmentGuiSlot>();
        GuiElement guiElement;
        if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.UnitDesign.UnitEquipmentSet.Slots[slotIndex].SlotType, out guiElement))
        {
            ExtendedGuiElement xge = guiElement as ExtendedGuiElement;
            if (xge != null)
            {
                // Naming the widget after its symbol string gives the table's Sort call a key that
                // starts with the level digit.
                slot.name = xge.SymbolString;
            }
        }


        slot.RefreshContent(this.empire, this.UnitDesign.UnitEquipmentSet, slotIndex, this.gameObject);
        
        slot.AgeTransform.Enable = !readOnly;
    }

    private void UpdateViewport()
    {
        AgePrimitiveViewport viewport = UnitViewport.GetComponent<AgePrimitiveViewport>();
        // The viewport camera only renders while a unit is bound.
        viewport.ViewportCamera.enabled = (this.temporaryUnit != null);

        // Default facing is toward -Z, used when no previous model exists.
        Quaternion localRotation = Quaternion.LookRotation(-Vector3.forward);

        if (this.unitGameObject != null)
        {
            // keep local rotation of last model on Unit change .. 
            localRotation = this.unitGameObject.transform.localRotation;

            Destroy(this.unitGameObject);
            this.unitGameObject = null;
            this.worldPawn = null;
        }

        if (this.temporaryUnit != null)
        {
            // Context is required to properly load the unit model
            InterpreterContext context = new InterpreterContext(this.temporaryUnit.SimulationObject);
            // The body definition name is registered so the mapping service can resolve which
            // model to load.
            context.Register("BodyDefinitionName", this.temporaryUnit.UnitDesign.UnitBodyDefinitionReference.Name);

            // Needs the mapping service from the current world view technique; it is cleared when
            // the technique is released.
            this.unitGameObject = this.worldEntityMappingService.Instantiate(this.temporaryUnit, "WorldPawn", context);

            if (this.unitGameObject != null)
            {
                this.worldPawn = this.unitGameObject.GetComponent<WorldPawn>();
                if (this.worldPawn == null)
                {
                    // Adds a WorldPawn when the instantiated object lacks one, since rotation and
                    // Ignite both need it.
                    this.worldPawn = this.unitGameObject.AddComponent<WorldPawn>();
                }     

                WorldPawnInterfaceConstraint interfaceConstraint = this.unitGameObject.GetComponent<WorldPawnInterfaceConstraint>();

                // this is a bit overcedurally heavy for computing the enligment of the object within the cad panel - but at least it is dynamic
                float inclination = Mathf.Deg2Rad*UnitViewport.transform.localEulerAngles.x;

                // Example: with an inclination of 30 degrees and a SelectorFXHeight of 2, width is
                // 2 × sin 30° = 1 and depth is 2 × cos 30° ≈ 1.732.
                float defaultHeight = interfaceConstraint.SelectorFXHeight;
                float defaultWidth = (defaultHeight*Mathf.Sin(inclination));
                float defaultDepth = (defaultHeight*Mathf.Cos(inclination));

                // With a 60 degree field of view, atan(0.5236) ≈ 0.4825, so the example gives a
                // viewport size of about 0.4825.
                float viewportSize = defaultWidth*Mathf.Atan(Mathf.Deg2Rad*viewport.ViewportCamera.fieldOfView/2f);

                float objectSize = viewportSize + defaultDepth;
                // In the example, objectSize ≈ 2.2145 and A ≈ 2.657.
                float A = objectSize*1.2f; // 20% margin

                // z = A/2*tan(H/2) 
                float z = (A/2f)/Mathf.Atan(Mathf.Deg2Rad*viewport.ViewportCamera.fieldOfView/2f);

                this.unitGameObject.transform.parent = UnitViewport.transform;
                this.unitGameObject.transform.localRotation = localRotation;
                // The model is lowered by half its computed size so it sits centred vertically:
                // about (0, -1.107, 2.754) in the example.
                this.unitGameObject.transform.localPosition = new Vector3(0, -objectSize/2, z);

                // Moves the model onto the only layer the viewport camera renders.
                this.unitGameObject.SetLayerRecursively(ViewPortLayer);

                // Ignite runs as a coroutine with the services of the current world view
                // technique.
                UnityCoroutine.StartCoroutine(this, this.worldPawn.Ignite(this.temporaryUnit, 0, true, this.worldView.CurrentWorldViewTechnique.Services), null);

                // attach the row graphics as well to the viewport
                if (this.unitBackground != null)
                {
                    this.unitBackground.transform.localRotation = localRotation;
                    // The background follows the model's rotation and position so they appear as
                    // one scene.
                    this.unitBackground.transform.localPosition = this.unitGameObject.transform.localPosition;
                }
            }
        }
    }

    private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
    {
        // Both the releasing and released actions drop the mapping service.
        if (e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
        {
            this.WorldViewTechniqueChange(null);
        }
        else
        {
            this.WorldViewTechniqueChange(e.WorldViewTechnique);
        }
    }

    private void WorldViewTechniqueChange(WorldViewTechnique worldViewTechnique)
    {
        if (worldViewTechnique == null)
        {
            this.worldEntityMappingService = null;
        }
        else
        {
            this.worldEntityMappingService = worldViewTechnique.Services.GetService<IWorldEntityMappingService>();
        }
    }

    /// <summary>
    /// Always returns true; raises ItemChange only when there are listeners.
    /// </summary>
    private bool OnItemChange(ItemDefinition item, StaticString slotName, StaticString slotType)
    {
        if (this.ItemChange != null)
        {
            if (item == null)
            {
                // empty string, if we keep it null some serialization might have troubles
                this.ItemChange(this, new ItemChangeEventArgs(StaticString.Empty, slotName, slotType));
            }
            else
            {
                this.ItemChange(this, new ItemChangeEventArgs(item.Name, slotName, slotType));
            }
        }

        // reset unit body stance, to take avantages of the new equiped item
        if (this.worldPawn != null)
        {
            // Resets the model's stance after any slot change, whether or not an event was raised.
            this.worldPawn.ResetBodyStance();
        }


        return true;
    }

    #endregion
}

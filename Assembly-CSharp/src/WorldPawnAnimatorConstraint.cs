/*
 * Keeps a pawn's Animator and its gameplay state in step, in both directions. Awake uses
 * reflection to map each property tagged with AnimatorStateName to its state names. Each Update
 * then writes whether layer 0's current or next state matches into those properties, copies Flags
 * into Animator bool parameters of the same names when Flags changed, fires each set TriggerFlags
 * member as a trigger before clearing them, and refreshes the RandomAttack integer. LateUpdate,
 * after animation, lifts the listed child transforms to the ground height given by the world's
 * positioning service.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;

[RequireComponent(typeof(Animator))]
public class WorldPawnAnimatorConstraint : MonoBehaviour
{
   [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
   public class AnimatorStateNameAttribute : Attribute
   {
      public string Name;
   }

   /// <summary>
   /// Animator bool parameters must carry these member names. Idle is 0 and has no parameter, so
   /// setting Flags to Idle clears every bool at the next Update.
   /// </summary>
   [Flags]
   public enum PawnFlags
   {
      Idle = 0,

      Attack = 1,

      Distance = 2,

      Reserve = 4,

      Invoke = 8,

      Death = 16,

      AirDefense = 32,
   }

   /// <summary>
   /// Each nonzero member names an Animator trigger; setting it fires that trigger once, at the
   /// next Update.
   /// </summary>
   [Flags]
   public enum PawnTriggerFlags
   {
      None = 0,

      Dying = 1,

      Hit = 2,
   }

   [Serializable]
   public class ConstrainedAnimatorController
   {
      public RuntimeAnimatorController Controller;

      public string[] ItemClasses = new string[] { };

      public string SlotName = "MainHand";
   }

   public RuntimeAnimatorController DefaultAnimatorController;

   public ConstrainedAnimatorController[] ConstrainedAnimatorControllers;

   /// <summary>
   /// Child names resolved in Start to the transforms that LateUpdate keeps on the ground.
   /// </summary>
   public string[] AutoYPlacement;

   public String AttachmentClass = string.Empty;

   public bool Walking;

   public bool Idle;

   public bool Turning;

   public float WalkingSpeedConstraint;

   /// <summary>
   /// Bounds, in seconds, of the random delay between RandomAttack changes; the next change comes
   /// at Time.time plus a value drawn between the two fields.
   /// </summary>
   protected float maximumTimeBetweenAttackChange = 0.5f;

   protected float minimumTimeBetweenAttackChange = 1f;

   protected float timeAtLastRandomAttackSelection;

   /// <summary>
   /// Maps each tagged property to the Animator state names that make it true; filled once in
   /// Awake.
   /// </summary>
   private Dictionary<System.Reflection.PropertyInfo, List<StaticString>> controls = new Dictionary<System.Reflection.PropertyInfo, List<StaticString>>();

   #region PRIVATE VARIABLE
   private string[] flagNames;

   private string[] triggerFlagNames;

   /// <summary>
   /// Flags as last pushed to the Animator. It starts at Idle, so nothing is pushed until Flags
   /// first differs from 0.
   /// </summary>
   private PawnFlags lastFlags;

   private PawnFlags[] flags;

   private PawnTriggerFlags[] triggerFlags;

   private Transform[] autoYPlacement;

   private IGlobalPositionningService globalPositionningService;
   #endregion

   /// <summary>
   /// Reads and toggles only the Death bit, leaving the other flags as they are.
   /// </summary>
   public bool Death
   {
      get
      {
         return (this.Flags & PawnFlags.Death) > 0;
      }

      set
      {
         if (value)
         {
            this.Flags = this.Flags | PawnFlags.Death;
         }
         else
         {
            this.Flags = this.Flags & ~PawnFlags.Death;
         }
      }
   }

   /// <summary>
   /// Setting Dying makes the next Update fire the Dying trigger. That Update clears the bit, so
   /// the getter reads true only until then.
   /// </summary>
   public bool Dying
   {
      get
      {
         return (this.TriggerFlags & PawnTriggerFlags.Dying) > 0;
      }

      set
      {
         if (value)
         {
            this.TriggerFlags = this.TriggerFlags | PawnTriggerFlags.Dying;
         }
         else
         {
            this.TriggerFlags = this.TriggerFlags & ~PawnTriggerFlags.Dying;
         }
      }
   }

   /// <summary>
   /// Works like Dying, for the Hit trigger.
   /// </summary>
   public bool Hit
   {
      get
      {
         return (this.TriggerFlags & PawnTriggerFlags.Hit) > 0;
      }
      set
      {
         if (value)
         {
            this.TriggerFlags = this.TriggerFlags | PawnTriggerFlags.Hit;
         }
         else
         {
            this.TriggerFlags = this.TriggerFlags & ~PawnTriggerFlags.Hit;
         }
      }
   }

   public Animator Animator { get; set; }

   public PawnFlags Flags { get; set; }

   public PawnTriggerFlags TriggerFlags { get; set; }

   /// <summary>
   /// Rewritten every Update from the Animator state, so a value set from outside lasts only until
   /// the next frame.
   /// </summary>
   [AnimatorStateName(Name = "Walk_StateMachine.Walk")]
   [AnimatorStateName(Name = "Walk_StateMachine.Run")]
   [AnimatorStateName(Name = "Walk_StateMachine.Walk_2")]
   public bool IsWalking
   {
      get
      {
         return this.Walking;
      }

      set
      {
         this.Walking = value;
      }
   }

   [AnimatorStateName(Name = "War_StateMachine.IdleWar")]
   [AnimatorStateName(Name = "Idle_StateMachine.Idle")]
   public bool IsIdle
   {
      get
      {
         return this.Idle;
      }

      set
      {
         this.Idle = value;
      }
   }

   [AnimatorStateName(Name = "Turn_StateMachine.Turn_Left")]
   [AnimatorStateName(Name = "Turn_StateMachine.Turn_Left_War")]
   [AnimatorStateName(Name = "Turn_StateMachine.Turn_Right_War")]
   [AnimatorStateName(Name = "Turn_StateMachine.Turn_Right")]
   public bool IsTurning
   {
      get
      {
         return this.Turning;
      }

      set
      {
         this.Turning = value;
      }
   }

   protected virtual void Awake()
   {
      this.Animator = this.GetComponent<Animator>();
      if (this.Animator == null)
      {
         UnityEngine.Object.Destroy(this);
         return;
      }

      // Non-public properties are scanned too. GetType returns the runtime type, so a derived
      // component's tagged properties are picked up as well.
      System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
      foreach (System.Reflection.PropertyInfo property in properties)
      {
         WorldPawnAnimatorConstraint.AnimatorStateNameAttribute[] attributes = (property.GetCustomAttributes(typeof(WorldPawnAnimatorConstraint.AnimatorStateNameAttribute), false) as WorldPawnAnimatorConstraint.AnimatorStateNameAttribute[]);
         if (attributes != null && attributes.Length > 0)
         {
            List<StaticString> names = new List<StaticString>();

            for (int i = 0; i < attributes.Length; i++)
            {
               names.Add(attributes[i].Name);
            }

            this.controls.Add(property, names);
         }
      }

      // Enum.GetNames and Enum.GetValues list members in the same order, by value, so index i of
      // each array refers to the same member and index 0 is the zero member.
      this.flagNames = Enum.GetNames(typeof(PawnFlags));
      this.triggerFlagNames = Enum.GetNames(typeof(PawnTriggerFlags));
      this.flags = (PawnFlags[])Enum.GetValues(typeof(PawnFlags));
      this.triggerFlags = (PawnTriggerFlags[])Enum.GetValues(typeof(PawnTriggerFlags));
   }

   protected virtual void Start()
   {
      // Starting at a random point in the current state keeps pawns created together from playing
      // the same frame.
      this.Animator.ForceStateNormalizedTime(UnityEngine.Random.Range(0f, 1f));

      for (int i = 0; i < this.Animator.layerCount; i++)
      {
         this.Animator.SetLayerWeight(i, 1);
      }

      if (this.AutoYPlacement != null && this.AutoYPlacement.Length > 0)
      {
         this.autoYPlacement = new Transform[this.AutoYPlacement.Length];
         for (int index = 0; index < this.autoYPlacement.Length; index++)
         {
            this.autoYPlacement[index] = this.transform.Search(this.AutoYPlacement[index]);
         }
      }

      // The positioning service is found only when the current view is a WorldView; otherwise it
      // stays null and LateUpdate does nothing.
      var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
      if (viewService != null)
      {
         var view = viewService.CurrentView as WorldView;
         if (view != null)
         {
            this.globalPositionningService = view.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
         }
      }

      // The first RandomAttack pick comes on a later frame, once Time.time has passed this value.
      this.timeAtLastRandomAttackSelection = Time.time;
   }

   protected virtual void Update()
   {
      AnimatorStateInfo currentInfo = this.Animator.GetCurrentAnimatorStateInfo(0);
      AnimatorStateInfo nextInfo = this.Animator.GetNextAnimatorStateInfo(0);

      // A property is true when any of its names matches either the current or the next state, so
      // it turns true already during a transition into that state.
      foreach (KeyValuePair<System.Reflection.PropertyInfo, List<StaticString>> pair in this.controls)
      {
         bool matches = false;

         for (int i = 0; i < pair.Value.Count; i++)
         {
            if (currentInfo.IsName(pair.Value[i]))
            {
               matches = true;
               break;
            }
            if (nextInfo.IsName(pair.Value[i]))
            {
               matches = true;
               break;
            }
         }

         pair.Key.SetValue(this, matches, null);
      }

      // Bools are pushed only when Flags changed, and the loop starts at 1 to skip Idle. Example:
      // going from Idle to Attack and Distance sets those two bools true, calls OnSetFlag for
      // each, and sets every other bool false.
      if (this.lastFlags != this.Flags)
      {
         for (int i = 1; i < this.flagNames.Length; i++)
         {
            PawnFlags enumValue = this.flags[i];
            if ((this.Flags & enumValue) > 0)
            {
               this.Animator.SetBool(this.flagNames[i], true);
               this.OnSetFlag(enumValue);
            }
            else
            {
               this.Animator.SetBool(this.flagNames[i], false);
               this.OnUnsetFlag(enumValue);
            }
         }

         this.lastFlags = this.Flags;
      }

      // Triggers are one-shot: each set bit fires once and then all are cleared, so setting Hit
      // twice before an Update fires it once.
      if (this.TriggerFlags != PawnTriggerFlags.None)
      {
         for (int i = 1; i < this.triggerFlagNames.Length; i++)
         {
            PawnTriggerFlags enumValue = this.triggerFlags[i];
            if ((this.TriggerFlags & enumValue) > 0)
            {
               this.Animator.SetTrigger(this.triggerFlagNames[i]);
            }
         }

         this.TriggerFlags = PawnTriggerFlags.None;
      }

      this.UpdateRandomAttack();
   }

   /// <summary>
   /// Acts only once the stored time has passed. Integer Random.Range excludes the upper bound, so
   /// a forced pick gives 0 or 1 and a free pick gives -1, 0 or 1. A negative current value forces
   /// the next pick, so -1 is never chosen twice in a row.
   /// </summary>
   protected void UpdateRandomAttack(bool allowToTrigIdle = true)
   {
      if (this.timeAtLastRandomAttackSelection < Time.time)
      {
         if (allowToTrigIdle == false || this.Animator.GetInteger("RandomAttack") < 0)
         {
            // force attack
            this.Animator.SetInteger("RandomAttack", UnityEngine.Random.Range(0, 2));
         }
         else
         {
            this.Animator.SetInteger("RandomAttack", UnityEngine.Random.Range(-1, 2));
         }
         this.timeAtLastRandomAttackSelection = Time.time + UnityEngine.Random.Range(this.minimumTimeBetweenAttackChange, this.maximumTimeBetweenAttackChange);
      }
   }

   /// <summary>
   /// Entering Attack forces a 0 or 1 pick, but only if the delay since the last pick has run out.
   /// </summary>
   protected void OnSetFlag(PawnFlags flag)
   {
      if (flag == PawnFlags.Attack)
      {
         this.UpdateRandomAttack(false);
      }
   }

   protected void OnUnsetFlag(PawnFlags flag)
   {
   }

   /// <summary>
   /// Runs after animation has posed the bones, so the listed transforms end each frame at ground
   /// height plus 0.1. Example: ground at 5 puts a transform at y 5.1 and keeps its x and z.
   /// </summary>
   protected virtual void LateUpdate()
   {
      if (this.autoYPlacement == null || this.autoYPlacement.Length == 0 || this.globalPositionningService == null)
      {
         return;
      }

      float groundHeight = 0f;
      for (int i = 0; i < this.autoYPlacement.Length; i++)
      {
         groundHeight = this.globalPositionningService.GetYPosition(this.autoYPlacement[i].position);
         this.autoYPlacement[i].position = new Vector3(this.autoYPlacement[i].position.x, groundHeight + 0.1f, this.autoYPlacement[i].position.z);
      }
   }
}

/*
 * Keeps a Unity Animator in step with a pawn's state. Awake uses reflection to map each bool
 * property tagged with AnimatorStateName to its state names, and fills name and value arrays for
 * both flag enums. Each Update then writes those properties from layer 0's current or next state.
 * It forwards Flags as animator bools, but only when Flags changed, fires pending TriggerFlags
 * once as animator triggers, and rerolls the "RandomAttack" integer on a timer. LateUpdate lifts
 * the transforms named in AutoYPlacement to the ground height given by the positioning service
 * that Start looks up.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class WorldPawnAnimatorConstraint : MonoBehaviour
{
    /// <summary>
    /// Each non-zero member is one bit, and ForwardFlagsToAnimator forwards it as an animator bool
    /// with the member's own name, for example "Attack". Idle is zero, meaning no bit is set, and
    /// the forwarding loop skips it.
    /// </summary>
    [Flags]
    public enum PawnFlags
    {
        Idle = 0x00,
        Attack = 0x01,
        Distance = 0x02,
        Reserve = 0x04,
        Invoke = 0x08,
        Death = 0x10,
        AirDefense = 0x20
    }

    /// <summary>
    /// These bits are one-shot: Update fires each set bit as an animator trigger named after the
    /// member, such as "Hit", then resets TriggerFlags to None.
    /// </summary>
    [Flags]
    public enum PawnTriggerFlags
    {
        None = 0x00,
        Dying = 0x01,
        Hit = 0x02
    }

    public RuntimeAnimatorController DefaultAnimatorController;

    public ConstrainedAnimatorController[] ConstrainedAnimatorControllers;

    /// <summary>
    /// Awake reads every instance of this attribute on each property of the runtime type. Update
    /// then sets that bool property to true while layer 0's current or next state matches any of
    /// the Names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class AnimatorStateNameAttribute : Attribute
    {
        public string Name;
    }

    /// <summary>
    /// Update writes this every frame through reflection, so a value that other code assigns to
    /// Walking lasts only until the next Update.
    /// </summary>
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Walk_StateMachine.Run")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Walk_StateMachine.Walk_2")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Walk_StateMachine.Walk")]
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

    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Idle_StateMachine.Idle")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "War_StateMachine.IdleWar")]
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

    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Turn_StateMachine.Turn_Left")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Turn_StateMachine.Turn_Right_War")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Turn_StateMachine.Turn_Right")]
    [WorldPawnAnimatorConstraint.AnimatorStateName(Name = "Turn_StateMachine.Turn_Left_War")]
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

    public bool Walking;

    public bool Idle;

    public bool Turning;

    public bool NeedRise;

    public float WalkingSpeedConstraint;

    /// <summary>
    /// Start resolves these child transform names with GameObjectExtension.Search. LateUpdate then
    /// places each found transform 0.1 above the ground height.
    /// </summary>
    public string[] AutoYPlacement;

    public AnimatorSpeedScaleChangedHandler AnimatorSpeedScaleChanged;

    public WorldPawnAnimatorConstraint.PawnFlags Flags { get; set; }

    public WorldPawnAnimatorConstraint.PawnTriggerFlags TriggerFlags { get; set; }

    /// <summary>
    /// Death lives in Flags, so it stays set and keeps the "Death" animator bool true until it is
    /// cleared. Dying, by contrast, fires once as a trigger.
    /// </summary>
    public bool Death
    {
        get
        {
            return (this.Flags & PawnFlags.Death) > PawnFlags.Idle;
        }

        set
        {
            if (value)
            {
                this.Flags |= PawnFlags.Death;
            }
            else
            {
                this.Flags &= ~PawnFlags.Death;
            }
        }
    }

    /// <summary>
    /// Setting this queues the "Dying" trigger. Update fires it on its next run and clears the bit,
    /// so the getter reads false afterwards.
    /// </summary>
    public bool Dying
    {
        get
        {
            return (this.TriggerFlags & PawnTriggerFlags.Dying) > PawnTriggerFlags.None;
        }

        set
        {
            if (value)
            {
                this.TriggerFlags |= PawnTriggerFlags.Dying;
            }
            else
            {
                this.TriggerFlags &= ~PawnTriggerFlags.Dying;
            }
        }
    }

    public bool Hit
    {
        get
        {
            return (this.TriggerFlags & PawnTriggerFlags.Hit) > PawnTriggerFlags.None;
        }

        set
        {
            if (value)
            {
                this.TriggerFlags |= PawnTriggerFlags.Hit;
            }
            else
            {
                this.TriggerFlags &= ~PawnTriggerFlags.Hit;
            }
        }
    }

    public Animator Animator { get; set; }

    /// <summary>
    /// WorldPawnAttachment compares this with its ClassController entries to choose the parent's
    /// animator controller.
    /// </summary>
    public string AttachmentClass = string.Empty;

    /// <summary>
    /// Despite the name, this holds the time at which UpdateRandomAttack may next pick, because it
    /// stores Time.time plus a random delay.
    /// </summary>
    protected float timeAtLastRandomAttackSelection;

    protected float maximumTimeBetweenAttackChange = 0.5f;

    protected float minimumTimeBetweenAttackChange = 1f;

    /// <summary>
    /// This only reaches the animator when Flags goes from Idle to non-zero. A change made while
    /// Flags is already non-idle waits until Flags returns to Idle and leaves it again.
    /// </summary>
    public float AnimationSpeedScaleFactorWanted { get; set; }

    public float AnimationSpeedScaleFactorCurrent { get; private set; }

    [Serializable]
    public class ConstrainedAnimatorController
    {
        public string[] ItemClasses = new string[0];

        public string SlotName = "MainHand";

        public RuntimeAnimatorController Controller;
    }

    public delegate void AnimatorSpeedScaleChangedHandler(float newSpeed);

    #region Private Fields

    /// <summary>
    /// Maps each tagged property to its state names; Awake fills it once and every Update reads it.
    /// </summary>
    private Dictionary<PropertyInfo, List<StaticString>> controls = new Dictionary<PropertyInfo, List<StaticString>>();

    /// <summary>
    /// Enum.GetNames and Enum.GetValues both order members by value, so flagNames[i] is the name of
    /// flags[i]. Index 0 is the zero member, which the loops skip by starting at 1.
    /// </summary>
    private string[] flagNames;

    private string[] triggerFlagNames;

    /// <summary>
    /// Starts at Idle, so a pawn whose Flags stay Idle never enters the forwarding pass.
    /// </summary>
    private WorldPawnAnimatorConstraint.PawnFlags lastFlags;

    private WorldPawnAnimatorConstraint.PawnFlags[] flags;

    private WorldPawnAnimatorConstraint.PawnTriggerFlags[] triggerFlags;

    private Transform[] autoYPlacement;

    #endregion Private Fields
    
    /// <summary>
    /// Does nothing unless Flags changed since the last call. It then writes every non-zero flag's
    /// bool and calls OnSetFlag or OnUnsetFlag for each one. So OnSetFlag(Attack) runs on any
    /// change while Attack is set, not only when Attack is newly set.
    /// </summary>
    public void ForwardFlagsToAnimator()
    {
        Animator animator = this.Animator;
        if (this.lastFlags != this.Flags)
        {
            for (int i = 1; i < this.flagNames.Length; i++)
            {
                global::WorldPawnAnimatorConstraint.PawnFlags pawnFlags = this.flags[i];
                if ((this.Flags & pawnFlags) > PawnFlags.Idle)
                {
                    animator.SetBool(this.flagNames[i], true);
                    this.OnSetFlag(pawnFlags);
                }
                else
                {
                    animator.SetBool(flagNames[i], false);
                    this.OnUnsetFlag(pawnFlags);
                }
            }

            // Speed changes only at the Idle boundaries. Example: Idle→Attack with a wanted factor
            // of 1.5 sets speed to 1.5; Attack→Attack|Distance leaves it at 1.5; a change back to
            // Idle resets it to 1 and notifies listeners.
            bool speedModified = false;
            if (Flags == PawnFlags.Idle)
            {
                AnimationSpeedScaleFactorCurrent = 1f;
                speedModified = true;
            }
            else if (lastFlags == PawnFlags.Idle)
            {
                AnimationSpeedScaleFactorCurrent = AnimationSpeedScaleFactorWanted;
                speedModified = true;
            }

            if (speedModified)
            {
                animator.speed = AnimationSpeedScaleFactorCurrent;
                OnAnimatorSpeedScaleChanged(AnimationSpeedScaleFactorCurrent);
            }

            lastFlags = Flags;
        }
    }

    /// <summary>
    /// Once Time.time passes the stored time, this picks a new "RandomAttack" value. Random.Range
    /// with int arguments excludes the upper bound: Range(0, 2) gives 0 or 1, and Range(-1, 2)
    /// gives -1, 0 or 1.
    /// </summary>
    protected void UpdateRandomAttack(bool allowToTrigIdle = true)
    {
        if (this.timeAtLastRandomAttackSelection < Time.time)
        {
            // Sometimes codurinel stays on lvl1 posture when doing a counter attack
            // -> we don't it to switch to idle when there is a special attack
            if (!allowToTrigIdle || this.Animator.GetInteger("RandomAttack") < 0)
            {
                this.Animator.SetInteger("RandomAttack", UnityEngine.Random.Range(0, 2));
            }
            else
            {
                this.Animator.SetInteger("RandomAttack", UnityEngine.Random.Range(-1, 2));
            }

            // The next pick is delayed by a random float drawn between the two time fields.
            timeAtLastRandomAttackSelection = Time.time + UnityEngine.Random.Range(this.minimumTimeBetweenAttackChange, this.maximumTimeBetweenAttackChange);
        }
    }

    protected void OnAnimatorSpeedScaleChanged(float newSpeedScale)
    {
        if (this.AnimatorSpeedScaleChanged != null)
        {
            this.AnimatorSpeedScaleChanged(newSpeedScale);
        }
    }

    /// <summary>
    /// Passing false means an attack flag never picks -1.
    /// </summary>
    protected void OnSetFlag(WorldPawnAnimatorConstraint.PawnFlags flag)
    {
        if (flag == WorldPawnAnimatorConstraint.PawnFlags.Attack)
        {
            this.UpdateRandomAttack(false);
        }
    }

    protected void OnUnsetFlag(WorldPawnAnimatorConstraint.PawnFlags flag)
    {
    }

    /// <summary>
    /// Must run before Update and ForwardFlagsToAnimator, which use the controls map and the enum
    /// arrays built here.
    /// </summary>
    protected virtual void Awake()
    {
        this.Animator = base.GetComponent<Animator>();
        if (this.Animator == null)
        {
            Cyrotor.Diagnostics.LogError("Parent game object '{0}' does not have an animator attached to it.", new object[]
            {
                base.name
            });
            // Only this component is removed; the game object stays.
            UnityEngine.Object.Destroy(this);
            return;
        }

        this.AnimationSpeedScaleFactorWanted = 1f;
        this.AnimationSpeedScaleFactorCurrent = 1f;

        // base.GetType() returns the runtime type, so properties tagged in derived classes are
        // collected too.
        PropertyInfo[] properties = base.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        for (int i = 0; i < properties.Length; i++)
        {
            WorldPawnAnimatorConstraint.AnimatorStateNameAttribute[] attributes = properties[i].GetCustomAttributes(typeof(WorldPawnAnimatorConstraint.AnimatorStateNameAttribute), false) as WorldPawnAnimatorConstraint.AnimatorStateNameAttribute[];
            if (attributes != null && attributes.Length > 0)
            {
                List<StaticString> stateNames = new List<StaticString>();
                for (int j = 0; j < attributes.Length; j++)
                {
                    stateNames.Add(attributes[j].Name);
                }
                this.controls.Add(properties[i], stateNames);
            }
        }

        this.flagNames = System.Enum.GetNames(typeof(WorldPawnAnimatorConstraint.PawnFlags));
        this.triggerFlagNames = System.Enum.GetNames(typeof(WorldPawnAnimatorConstraint.PawnTriggerFlags));
        this.flags = ((WorldPawnAnimatorConstraint.PawnFlags[])System.Enum.GetValues(typeof(WorldPawnAnimatorConstraint.PawnFlags)));
        this.triggerFlags = ((WorldPawnAnimatorConstraint.PawnTriggerFlags[])System.Enum.GetValues(typeof(WorldPawnAnimatorConstraint.PawnTriggerFlags)));
    }

    protected virtual void Start()
    {
        // A random start point in the Idle cycle keeps pawns spawned together from playing it in
        // lockstep.
        float normalizedTimeOffset = UnityEngine.Random.Range(0f, 1f);

        if(NeedRise)
        {
            this.Animator.Play("Born_To_Be_Alive");
        }
        else
        {
            // With layer -1, the Animator plays the first state named "Idle" that it finds.
            this.Animator.Play("Idle", -1, normalizedTimeOffset);
        }

        for (int i = 0; i < this.Animator.layerCount; i++)
        {
            this.Animator.SetLayerWeight(i, 1f);
        }

        //Init the auto Y placement
        if (this.AutoYPlacement != null && this.AutoYPlacement.Length > 0)
        {
            this.autoYPlacement = new Transform[this.AutoYPlacement.Length];

            for (int i = 0; i < this.autoYPlacement.Length; i++)
            {
                this.autoYPlacement[i] = Cyrotor.Extensions.GameObjectExtension.Search(this.transform, this.AutoYPlacement[i]);
            }
        }

        // The ground service is only found when the current view is a WorldView. LateUpdate reads
        // it whenever AutoYPlacement has entries.
        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            WorldView worldView = viewService.CurrentView as WorldView;
            if (worldView != null)
            {
                Cyrotor.Diagnostics.Assert(worldView.CurrentWorldViewTechnique != null);
                this.globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
            }
        }

        // Update compares with a strict less-than, so the first pick happens on a later frame,
        // once Time.time has advanced.
        timeAtLastRandomAttackSelection = Time.time;
    }

    protected virtual void Update()
    {
        // Only layer 0 is checked, so states on other layers never set the tagged properties.
        AnimatorStateInfo currentAnimatorStateInfo = this.Animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextAnimatorStateInfo = this.Animator.GetNextAnimatorStateInfo(0);
        foreach (KeyValuePair<PropertyInfo, List<StaticString>> control in this.controls)
        {
            bool isInState = false;
            // Matching the next state as well makes a property true as soon as a transition into
            // one of its states starts.
            for (int i = 0; i < control.Value.Count; i++)
            {
                if (currentAnimatorStateInfo.IsName(control.Value[i]))
                {
                    isInState = true;
                    break;
                }
                if (nextAnimatorStateInfo.IsName(control.Value[i]))
                {
                    isInState = true;
                    break;
                }
            }
            // SetValue goes through the property's setter, which stores the value in the public
            // field behind it.
            control.Key.SetValue(this, isInState, null);
        }

        // Flags are forwarded after the state properties are refreshed and before the triggers
        // fire, all within the same frame.
        this.ForwardFlagsToAnimator();

        if (this.TriggerFlags != WorldPawnAnimatorConstraint.PawnTriggerFlags.None)
        {
            // Starts at 1 to skip None, which sorts first by value.
            for (int j = 1; j < this.triggerFlagNames.Length; j++)
            {
                global::WorldPawnAnimatorConstraint.PawnTriggerFlags pawnTriggerFlags = this.triggerFlags[j];
                if ((this.TriggerFlags & pawnTriggerFlags) > PawnTriggerFlags.None)
                {
                    this.Animator.SetTrigger(this.triggerFlagNames[j]);
                }
            }
            // Clearing here makes each queued trigger fire exactly once, however many times it was
            // set before this Update.
            this.TriggerFlags = global::WorldPawnAnimatorConstraint.PawnTriggerFlags.None;
        }
        this.UpdateRandomAttack(true);
    }

    /// <summary>
    /// Runs after animation has been applied each frame, so the placed Y overrides the animated
    /// height while x and z are kept.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (this.autoYPlacement == null || this.autoYPlacement.Length == 0)
        {
            return;
        }

        float newY = 0.0f;
        for (int i = 0; i < this.autoYPlacement.Length; i++)
        {
            newY = globalPositionningService.GetYPosition(this.autoYPlacement[i].position);
            this.autoYPlacement[i].position = new Vector3(this.autoYPlacement[i].position.x, newY + 0.1f, this.autoYPlacement[i].position.z);
        }
    }

    private IGlobalPositionningService globalPositionningService;
}

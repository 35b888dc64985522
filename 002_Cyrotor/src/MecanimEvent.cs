/*
 * Describes one animation event as serialized data: its type, a normalized time, one typed
 * parameter selected by ParamType, Animator parameter conditions and a Critical flag.
 * EventCondition.Test checks the conditions against a live Animator. SetContext stores a context
 * on an event and points its Current back at that event. SetCurrentContext copies that context
 * into the static Context for whoever handles the event.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

[Serializable]
public class MecanimEvent
{
    /// <summary>
    /// A new event defaults to Alteration_DefaultFx, with its name and static name taken from that
    /// value; StaticStringParam is left unset.
    /// </summary>
    public MecanimEvent()
    {
        this.Condition = new EventCondition();
        this.EventType = MecanimEventTypes.Alteration_DefaultFx;
        this.EventName = this.EventType.ToString();
        this.EventStaticName = new StaticString(EventName);
    }

    /// <summary>
    /// Copies only the parameter field that ParamType selects, and the others keep their defaults.
    /// EventName is rebuilt from the type rather than copied, and the private context is not
    /// copied.
    /// </summary>
    public MecanimEvent(MecanimEvent other)
    {
        this.NormalizedTime = other.NormalizedTime;
        this.EventType = other.EventType;
        this.EventName = other.EventType.ToString();
        this.EventStaticName = new StaticString(EventName);
        this.ParamType = other.ParamType;

        switch (ParamType)
        {
            case MecanimEventParamTypes.Int32:
                this.IntParam = other.IntParam;
                break;
            case MecanimEventParamTypes.Float:
                this.FloatParam = other.FloatParam;
                break;
            case MecanimEventParamTypes.String:
                this.StringParam = other.StringParam;
                break;
            case MecanimEventParamTypes.Boolean:
                this.BoolParam = other.BoolParam;
                break;
        }

        // Built from StringParam, which stays null here unless ParamType is String.
        this.StaticStringParam = new StaticString(StringParam);
        this.Condition = new EventCondition();
        // A new list holding the same EventConditionEntry objects, so changing an entry through
        // one event changes it for the other too.
        this.Condition.Conditions = new List<EventConditionEntry>(other.Condition.Conditions);
        this.Critical = other.Critical;
    }

    public enum MecanimEventTypes
    {
        Alteration_DefaultFx = 0,
        Alteration_FootStep,
        Alteration_Death,
        Alteration_Hit,
        Alteration_WeaponTrail_Start,
        Alteration_WeaponTrail_Stop,
        Alteration_DeathEnd,
        Alteration_Projectile,
        Alteration_AttackEnd
    }
    
    /// <summary>
    /// Static and shared: it holds whichever context SetCurrentContext set last, for any event on
    /// any object.
    /// </summary>
    public static EventContext Context
    {
        get;
        protected set;
    }

    /// <summary>
    /// Returns the parameter boxed according to ParamType, or null for None.
    /// </summary>
    public object Parameter
    {
        get
        {
            switch (ParamType)
            {
                case MecanimEventParamTypes.Int32:
                    return IntParam;
                case MecanimEventParamTypes.Float:
                    return FloatParam;
                case MecanimEventParamTypes.String:
                    return StringParam;
                case MecanimEventParamTypes.Boolean:
                    return BoolParam;
            }
            return null;
        }
    }

    public static void SetCurrentContext(MecanimEvent e)
    {
        Context = e.context;
    }

    /// <summary>
    /// EventContext is a struct, so Current is set on the stored copy. A context later published
    /// through SetCurrentContext therefore names this event.
    /// </summary>
    public void SetContext(EventContext context)
    {
        this.context = context;
        this.context.Current = this;
    }

    public enum MecanimEventParamTypes
    {
        None = 0,
        Int32,
        Float,
        String,
        Boolean
    }

    public enum EventConditionParamTypes
    {
        Int = 0,
        Float,
        Boolean,
    }

    public enum EventConditionModes
    {
        Equal = 0,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterEqualThan,
        LessEqualThan,
    }

    [Serializable]
    public class EventCondition
    {
        public List<EventConditionEntry> Conditions = new List<EventConditionEntry>();

        /// <summary>
        /// Returns true only when every entry passes. An empty list passes, and entries without a
        /// parameter name are skipped. Example: entries Speed GreaterThan 0.5 and Grounded == true
        /// fail as soon as either check fails.
        /// </summary>
        public bool Test(Animator animator)
        {
            if (Conditions.Count == 0)
            {
                return true;
            }

            foreach (EventConditionEntry condition in Conditions)
            {
                if (string.IsNullOrEmpty(condition.ConditionParam))
                {
                    continue;
                }

                switch (condition.ConditionParamType)
                {
                    // Integer parameters support all six comparison modes.
                    case EventConditionParamTypes.Int:
                        {
                            Int32 value = animator.GetInteger(condition.ConditionParam);
                            switch (condition.ConditionMode)
                            {
                                case EventConditionModes.Equal:
                                    if (value != condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.NotEqual:
                                    if (value == condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.GreaterThan:
                                    if (value <= condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.LessThan:
                                    if (value >= condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.GreaterEqualThan:
                                    if (value < condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.LessEqualThan:
                                    if (value > condition.IntValue)
                                    {
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        }
                    // Float parameters are compared only with GreaterThan and LessThan; an entry
                    // with any other mode passes without a check.
                    case EventConditionParamTypes.Float:
                        {
                            Single value = animator.GetFloat(condition.ConditionParam);
                            switch (condition.ConditionMode)
                            {
                                case EventConditionModes.GreaterThan:
                                    if (value <= condition.FloatValue)
                                    {
                                        return false;
                                    }
                                    break;
                                case EventConditionModes.LessThan:
                                    if (value >= condition.FloatValue)
                                    {
                                        return false;
                                    }
                                    break;
                            }
                            break;
                        }
                    // Boolean parameters ignore ConditionMode and pass only when equal to
                    // BoolValue.
                    case EventConditionParamTypes.Boolean:
                        {
                            Boolean value = animator.GetBool(condition.ConditionParam);
                            if (value != condition.BoolValue)
                            {
                                return false;
                            }
                            break;
                        }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// One condition: the Animator parameter name, its type, the comparison mode and the value
    /// field matching the type; the other value fields are not read.
    /// </summary>
    [Serializable]
    public class EventConditionEntry
    {
        public string ConditionParam;

        public EventConditionParamTypes ConditionParamType;

        public EventConditionModes ConditionMode;

        public Single FloatValue;

        public Int32 IntValue;

        public Boolean BoolValue;
    }

    /// <summary>
    /// Carries the controller id, layer, and state and tag hashes, together with the event the
    /// context belongs to.
    /// </summary>
    public struct EventContext
    {
        public Int32 ControllerId;

        public Int32 Layer;

        public Int32 StateHash;

        public Int32 TagHash;

        public MecanimEvent Current;
    }

    private EventContext context;

    public string EventName;

    public StaticString EventStaticName;

    public MecanimEventTypes EventType;

    public Single NormalizedTime;

    /// <summary>
    /// Selects which of IntParam, FloatParam, StringParam and BoolParam holds the parameter.
    /// </summary>
    public MecanimEventParamTypes ParamType;

    public Int32 IntParam;

    public Single FloatParam;

    /// <summary>
    /// MecanimEventEmitter passes StaticStringParam with the event whenever this string is not
    /// empty, whatever ParamType is.
    /// </summary>
    public string StringParam;

    public Boolean BoolParam;

    public StaticString StaticStringParam;


    public EventCondition Condition;

    public Boolean Critical;

}

/*
 * Base class for one state of the state machine, with empty hooks for initialization, Begin, End,
 * Update and Release. By default a state never asks to change and saves no content. Its definition
 * is held in a settable property.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class AIStateMachine_State<TStateDefinition> : IXmlSerializable, IAIStateMachine_State<TStateDefinition> where TStateDefinition : IDatatableElement
{
    public TStateDefinition StateDefinition { get; set; }

    public abstract StaticString Name { get; }

    public TStateDefinition GetStateDefinition()
    {
        return this.StateDefinition;
    }

    public virtual void Initialize(AIEntity entity)
    {
    }

    public virtual bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        nextStateName = StaticString.Empty;
        return false;
    }

    public virtual void Begin()
    {
    }

    public virtual void End()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Release()
    {
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // Reading only consumes the element's start tag. Overrides that read more content still
        // have to consume that tag first.
        reader.ReadStartElement();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
    }
}

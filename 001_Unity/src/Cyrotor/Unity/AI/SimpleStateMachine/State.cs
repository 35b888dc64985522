/*
 * Base state whose lifecycle hooks do nothing, and which by default never asks to switch, giving
 * an empty next name. Reading XML only consumes the start element and writing emits nothing, so a
 * subclass's own data is not serialized unless it overrides both.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI.SimpleStateMachine
{
    public abstract class State : IState, IXmlSerializable
    {
        public abstract StaticString Name { get; }

        protected State()
        {
        }

        public virtual void Initialize()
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
            reader.ReadStartElement();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
        }
    }
}

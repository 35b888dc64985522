using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI.SimpleStateMachine
{
    /// <summary>
    /// A state that a <see cref="StateMachine"/> can hold, find by name and save with its current
    /// state.
    /// </summary>
    public interface IState : IXmlSerializable
    {
        StaticString Name { get; }

        void Initialize();

        bool NeedToChangeTheCurrentState(out StaticString nextStateName);

        void Begin();

        void End();

        void Update();

        void Release();
    }
}

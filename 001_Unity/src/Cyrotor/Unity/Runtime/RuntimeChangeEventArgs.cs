/*
 * Event data pairing a RuntimeChangeAction with the Runtime instance it concerns; both are fixed
 * at construction and read-only afterward.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeChangeEventArgs : EventArgs
    {
        public RuntimeChangeEventArgs(RuntimeChangeAction action, Cyrotor.Unity.Runtime.Runtime runtime)
        {
            this.Action = action;
            this.Runtime = runtime;
        }

        public RuntimeChangeAction Action
        {
            get;
            private set;
        }

        public Cyrotor.Unity.Runtime.Runtime Runtime
        {
            get;
            private set;
        }
    }
}

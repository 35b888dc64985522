/*
 * Event data describing a RuntimeModuleDatabaseUpdateAction and the RuntimeModule it applies to;
 * both values are set in the constructor and are read-only afterward.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleDatabaseUpdateEventArgs : EventArgs
    {
        public RuntimeModuleDatabaseUpdateEventArgs(RuntimeModuleDatabaseUpdateAction action, RuntimeModule runtimeModule)
        {
            this.Action = action;
            this.RuntimeModule = runtimeModule;
        }

        public RuntimeModuleDatabaseUpdateAction Action
        {
            get;
            private set;
        }

        public RuntimeModule RuntimeModule
        {
            get;
            private set;
        }
    }
}

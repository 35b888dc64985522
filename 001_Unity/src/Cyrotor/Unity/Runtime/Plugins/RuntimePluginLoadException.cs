/*
 * Exception type for failures while loading a runtime plugin; it derives from RuntimeException, so
 * handlers for RuntimeException also catch it.
 */
namespace Cyrotor.Unity.Runtime.Plugins
{
    using System;

    public class RuntimePluginLoadException : RuntimeException
    {
        public RuntimePluginLoadException(string message)
            : base(message)
        {
        }

        public RuntimePluginLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

/*
 * A two-level exception hierarchy under RuntimeException: RuntimeModuleException for module errors
 * and RuntimeModuleLoadException for load failures. A handler for either base type also catches
 * the more specific ones.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleException : RuntimeException
    {
        public RuntimeModuleException(string message)
            : base(message)
        {
        }

        public RuntimeModuleException(string message, Exception innerException)
            : base(message, innerException) 
        {
        }
    }

    public class RuntimeModuleLoadException : RuntimeModuleException
    {
        public RuntimeModuleLoadException(string message)
            : base(message)
        {
        }

        public RuntimeModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

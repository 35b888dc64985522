/*
 * Base exception for the runtime layer, with the three usual constructors; the load coroutines in
 * Runtime throw it for invalid configurations.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeException : Exception
    {
        public RuntimeException()
            : base()
        {
        }

        public RuntimeException(string message)
            : base(message)
        {
        }

        public RuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

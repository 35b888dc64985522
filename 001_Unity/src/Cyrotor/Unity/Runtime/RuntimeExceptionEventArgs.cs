/*
 * Event data wrapping an exception; its setter is public, so handlers may replace the exception.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeExceptionEventArgs : EventArgs
    {
        public RuntimeExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception
        {
            get;
            set;
        }
    }
}

/*
 * Marks a static method as the utility function for a named output. The attribute can be repeated,
 * so one method can serve several outputs, and it is not inherited.
 */
using System;

namespace Cyrotor.Unity.AI
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class UtilityFunctionAttribute : Attribute
    {
        public UtilityFunctionAttribute(string aiParameterName)
        {
            this.AIParameterName = aiParameterName;
        }

        public string AIParameterName { get; private set; }
    }
}

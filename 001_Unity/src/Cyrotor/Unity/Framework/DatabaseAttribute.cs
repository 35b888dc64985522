/*
 * Marker attribute, allowed once per property, carrying no data.
 */
namespace Cyrotor.Unity.Framework
{
    using System;

    [AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple=false)]
    public class DatabaseAttribute : System.Attribute
    {
    }
}

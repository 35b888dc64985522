/*
 * Caches a single XmlSerializer together with the element type and the override and extra-type
 * arrays it was made for. GetXmlSerializer returns it only for those same inputs and gives null
 * otherwise, SetXmlSerializer overwrites the one slot, and Clear empties it.
 */
namespace Cyrotor.Unity.Framework
{
    using System;
    using System.Xml.Serialization;
    using Cyrotor;

    public static class Datatable
    {
        public static class XmlSerialization
        {
            /// <summary>
            /// Held as object, so the == checks in GetXmlSerializer compare array references, not
            /// contents.
            /// </summary>
            private static object extraTypes = null;

            private static object overrides = null;

            private static System.Type DataType
            {
                get;
                set;
            }

            private static System.Xml.Serialization.XmlSerializer XmlSerializer
            {
                get;
                set;
            }

            public static void Clear()
            {
                DataType = null;
                overrides = null;
                extraTypes = null;
                XmlSerializer = null;
            }

            internal static System.Xml.Serialization.XmlSerializer GetXmlSerializer<T>(Cyrotor.Xml.Serialization.XmlAttributeOverride[] overrides, Cyrotor.Xml.Serialization.XmlExtraType[] extraTypes)
            {
                // A hit needs the same T and the very same array instances; an equal but separate
                // array misses, while null arguments match a cache stored with nulls.
                if (DataType == typeof(T) && Datatable.XmlSerialization.overrides == overrides && Datatable.XmlSerialization.extraTypes == extraTypes)
                {
                    return XmlSerializer;
                }

                return null;
            }
            internal static void SetXmlSerializer<T>(Cyrotor.Xml.Serialization.XmlAttributeOverride[] overrides, Cyrotor.Xml.Serialization.XmlExtraType[] extraTypes, System.Xml.Serialization.XmlSerializer serializer)
            {
                DataType = typeof(T);
                Datatable.XmlSerialization.overrides = overrides;
                Datatable.XmlSerialization.extraTypes = extraTypes;
                XmlSerializer = serializer;
            }
        }
    }
}

/*
 * Hands out XmlSerializer instances for types, building each one only once and reusing it
 * afterward. Serializers for a type alone are cached by Type. Serializers built with extra types
 * are cached under a string key made from the assembly-qualified names of the type and each extra
 * type. The manager registers itself as the ISerializationService once its base services are
 * bound.
 */
namespace Cyrotor.Unity.Serialization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;
    using Unity;
    using Unity.Framework;
    using Unity.Runtime;

    [Diagnostics.Tag("Serialization")]
    public class SerializationManager : Manager, IService, ISerializationService
    {
        /// <summary>
        /// Keyed by the bare type; only serializers built without extra types go here.
        /// </summary>
        private Dictionary<Type, XmlSerializer> cache = new Dictionary<Type, XmlSerializer>();
        private Dictionary<string, XmlSerializer> cacheWithExtraTypes = new Dictionary<string, XmlSerializer>();

        public SerializationManager()
        {
        }

        #region IService Members

        /// <summary>
        /// Lets the base bind first, then registers this instance so other code can find it as
        /// ISerializationService.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            Services.AddService<ISerializationService>(this);
        }

        #endregion

        #region ISerializationService Members

        public XmlSerializer GetXmlSerializer<T>()
        {
            return this.GetXmlSerializerForType(typeof(T));
        }

        public XmlSerializer GetXmlSerializer<T>(Type[] extraTypes)
        {
            return this.GetXmlSerializerForType(typeof(T), extraTypes);
        }

        public XmlSerializer GetXmlSerializerForType(Type type)
        {
            Diagnostics.Assert(null != type, "[SerializationManager] GetXmlSerializerForType: invalid null type.");

            XmlSerializer serializer = null;

            if (false == this.cache.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(type);

                this.cache.Add(type, serializer);
            }

            return serializer;
        }

        /// <summary>
        /// A null or empty extraTypes array uses the plain per-type cache instead. Order matters in
        /// the key, so [A, B] and [B, A] get separate serializers. A null entry contributes an
        /// empty segment: Foo with [Bar, null] keys as Foo's name, "|", Bar's name, "|".
        /// </summary>
        public XmlSerializer GetXmlSerializerForType(Type type, Type[] extraTypes)
        {
            Diagnostics.Assert(null != type, "[SerializationManager] GetXmlSerializerForType: invalid null type.");

            if (extraTypes == null || extraTypes.Length == 0)
            {
                return this.GetXmlSerializerForType(type);
            }

            XmlSerializer serializer = null;

            // The framework does not cache serializers built with extra types and generates a new
            // assembly for each one, so this cache keeps it to one per type and extra type list.
            string key = type.AssemblyQualifiedName + "|" + string.Join("|", Array.ConvertAll(extraTypes, t => t == null ? string.Empty : t.AssemblyQualifiedName));
            if (false == this.cacheWithExtraTypes.TryGetValue(key, out serializer))
            {
                serializer = new XmlSerializer(type, extraTypes);

                this.cacheWithExtraTypes.Add(key, serializer);
            }

            return serializer;
        }

        #endregion
    }
}

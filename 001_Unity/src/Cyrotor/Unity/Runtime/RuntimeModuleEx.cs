/*
 * XML root "RuntimeModule" lets module documents deserialize as this subclass. It adds FolderName
 * and PublishedFileId, neither of which is serialized, and redeclares Name with a public setter
 * that forwards to the base class's protected setter.
 */
namespace Cyrotor.Unity.Runtime
{
    using System.Xml.Serialization;

    [XmlRoot("RuntimeModule")]
    [Diagnostics.Tag("Runtime")]
    public class RuntimeModuleEx : RuntimeModule
    {
        public RuntimeModuleEx()
        {
        }

        #region Properties

        [XmlIgnore]
        public string FolderName
        {
            get;
            set;
        }

        [XmlIgnore]
        public new StaticString Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        [XmlIgnore]
        public ulong PublishedFileId
        {
            get;
            set;
        }

        #endregion
    }
}

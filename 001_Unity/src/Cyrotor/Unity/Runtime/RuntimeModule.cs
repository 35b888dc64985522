/*
 * Describes one runtime module as read from XML: descriptive metadata, a Type attribute that
 * Runtime's configuration check depends on, and a Plugins list. Each plugin element is matched by
 * its element name to one of three plugin classes. The Name is held as a StaticString but is
 * written and read through the string attribute "Name". Properties marked XmlIgnore are not filled
 * from XML and must be set by the code that loads the module.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Runtime.Plugins;

    [Diagnostics.Tag("Runtime")]
    public class RuntimeModule : IDatatableElement
    {
        #region Fields

        private Tags tags = null;

        #endregion

        public RuntimeModule()
        {
        }

        #region Properties

        /// <summary>
        /// Each author is written as a repeated Author element, with no wrapping element.
        /// </summary>
        [XmlElement("Author")]
        public string[] Authors
        {
            get;
            set;
        }

        [XmlElement]
        public string Description
        {
            get;
            set;
        }

        [XmlIgnore]
        public string DirectoryName
        {
            get;
            set;
        }

        [XmlElement]
        public string Homepage
        {
            get;
            set;
        }

        /// <summary>
        /// Only subclasses or the XmlSerializableName setter can assign this; RuntimeModuleEx adds
        /// a public setter.
        /// </summary>
        [XmlIgnore]
        public StaticString Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// Inside the Plugins wrapper, the element name picks the class: RuntimeRegistryPlugin,
        /// LocalizationPlugin or DatabasePlugin. Runtime calls LoadPlugin on these in array order.
        /// </summary>
        [XmlArray("Plugins")]
        [XmlArrayItem(ElementName = "RuntimeRegistryPlugin", Type = typeof(RuntimeRegistryPlugin))]
        [XmlArrayItem(ElementName = "LocalizationPlugin", Type = typeof(LocalizationPlugin))]
        [XmlArrayItem(ElementName = "DatabasePlugin", Type = typeof(DatabasePlugin))]
        public RuntimePlugin[] Plugins
        {
            get;
            set;
        }

        [XmlElement]
        public string PreviewImageFile
        {
            get;
            set;
        }

        [XmlElement]
        public string ReleaseNotes
        {
            get;
            set;
        }

        [XmlIgnore]
        public DirectoryInfo ResourcesFolder
        {
            get;
            set;
        }


        [XmlElement]
        public Tags Tags
        {
            // Never returns null: the first read creates an empty Tags, and assigning null makes
            // the next read create a new one.
            get
            {
                if (this.tags == null)
                {
                    this.tags = new Tags();
                }

                return this.tags;
            }

            set
            {
                this.tags = value;
            }
        }

        [XmlElement(Type = typeof(string), ElementName = "Thumbnail")]
        public string[] Thumbnails
        {
            get;
            set;
        }

        [XmlElement]
        public string Title
        {
            get;
            set;
        }

        [XmlAttribute]
        public RuntimeModuleType Type
        {
            get;
            set;
        }

        [XmlElement]
        public Cyrotor.Unity.Framework.Version Version
        {
            get;
            set;
        }

        /// <summary>
        /// Bridges the string "Name" XML attribute to the StaticString Name; the setter converts
        /// the string when it assigns it.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name.ToString();
            }

            set
            {
                this.Name = value;
            }
        }

        #endregion
    }
}

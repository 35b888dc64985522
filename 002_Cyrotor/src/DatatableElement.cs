/*
 * Base for datatable entries whose StaticString Name is read and written as an XML attribute
 * string.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;


public abstract class DatatableElement : IDatatableElement
{
	/// <summary>
	/// Left out of XML serialization; XmlSerializableName carries the value by casting in both
	/// directions.
	/// </summary>
	[XmlIgnore]
	public virtual  Cyrotor.StaticString Name {
        get;
        protected set;
    }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name =  (Cyrotor.StaticString)value;
		}
	}
}

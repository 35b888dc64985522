namespace Cyrotor.Query.Xml
{
	/// <summary>
	/// Keeps the first item of the items of its source.
	/// </summary>
	public class XmlQueryFirst : XmlQuery
	{
	}
}

namespace Cyrotor.Query.Xml
{
	/// <summary>
	/// Tells whether its source gives any item.
	/// </summary>
	public class XmlQueryAny : XmlQuery
	{
	}
}

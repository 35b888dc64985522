namespace Cyrotor.Query.Xml
{
	/// <summary>
	/// Counts the items of its source.
	/// </summary>
	public class XmlQueryCount : XmlQuery
	{
	}
}

namespace Cyrotor.Query.Xml
{
	/// <summary>
	/// Keeps the last item of the items of its source.
	/// </summary>
	public class XmlQueryLast : XmlQuery
	{
	}
}

namespace Cyrotor.Query
{
	/// <summary>
	/// A query of the quest data: where it takes its items from (Source, a dotted path of
	/// variables and properties), and the query it refines, if any.
	/// </summary>
	public interface IQuery
	{
		string Source { get; }

		IQuery SubQuery { get; }
	}
}

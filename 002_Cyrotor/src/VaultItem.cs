/*
 * Game entity wrapping a constructible element under a GUID; category, subcategory and ToString
 * read through to it.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class VaultItem : IGameEntity, ICategoryProvider
{
	public VaultItem(GameEntityGUID guid, ConstructibleElement constructibleElement)
	{
		GUID = guid;
		Constructible = constructibleElement;
	}

	public StaticString Category => Constructible.Category;

	public ConstructibleElement Constructible { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	/// <summary>
	/// Only publicly settable property; the constructor leaves it default.
	/// </summary>
	public GameEntityGUID Owner { get; set; }

	public StaticString SubCategory => Constructible.SubCategory;

	public override string ToString()
	{
		return Constructible.Name;
	}
}

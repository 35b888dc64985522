using Cyrotor;

/// <summary>
/// What a camp may build: its units and its actions (see ConstructionOptionsPanel).
/// </summary>
public class CampOptionsPanel : ConstructionOptionsPanel
{
	private static readonly StaticString[] CampCategories = new StaticString[]
	{
		UnitDesign.ReadOnlyCategory,
		CampConstructibleActionDefinition.ReadOnlyCategory
	};

	public Camp Camp
	{
		get
		{
			return base.Context as Camp;
		}
	}

	protected override StaticString[] Categories
	{
		get
		{
			return CampOptionsPanel.CampCategories;
		}
	}

	public void Bind(Camp camp)
	{
		base.BindContext(camp);
	}

	public void Unbind()
	{
		base.UnbindContext();
	}
}

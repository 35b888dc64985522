using UnityEngine;

/// <summary>
/// The ambassador of another empire in the diplomacy screen: the empire it stands for, and the
/// effects that empire is subject to (its view effects button shows them).
/// </summary>
public class AmbassadorInteractionPanel : GuiPanel
{
	public AgePrimitiveLabel EmpireName;

	public Empire AmbassadorEmpire { get; private set; }

	public void Bind(Empire ambassadorEmpire)
	{
		this.AmbassadorEmpire = ambassadorEmpire;
		base.NeedRefresh = true;
	}

	public void Unbind()
	{
		this.AmbassadorEmpire = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = (this.AmbassadorEmpire != null) ? GuiEmpire.Colorize(this.AmbassadorEmpire, this.AmbassadorEmpire.LocalizedName) : string.Empty;
		}
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void OnViewEffectsCB(GameObject obj)
	{
		if (this.AmbassadorEmpire != null && base.GuiService != null)
		{
			base.GuiService.Show(typeof(ViewEffectsModalPanel), new object[]
			{
				base.gameObject,
				false
			});
		}
	}
}

/*
 * Labels a toggle with an empire's colored faction symbol, with "???" for an unknown empire or
 * with an all-empires title when no empire is given, and forwards toggle callbacks to the client
 * GameObject set by SetContent; UnsetContent clears that client so later toggles send nothing.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EmpireFilterToggle : MonoBehaviour
{
	public AgePrimitiveLabel EmpireLabel;

	private GameObject client;

	public Empire Empire
	{
		get;
		private set;
	}

	/// <summary>
	/// Looks the component up on every access and asserts that it exists.
	/// </summary>
	public AgeControlToggle Toggle
	{
		get
		{
			AgeControlToggle component = base.GetComponent<AgeControlToggle>();
			global::Cyrotor.Diagnostics.Assert(component != null, "The {0} does not contain a AgeControlToggle component", new object[]
			{
				base.name
			});
			return component;
		}
	}

	private Empire PlayerEmpire
	{
		get;
		set;
	}

	public void SetContent(Empire empire, Empire playerEmpire, GameObject client, bool unknown = false)
	{
		this.Empire = empire;
		this.PlayerEmpire = playerEmpire;
		this.client = client;
		if (this.Empire != null)
		{
			if (unknown)
			{
				this.EmpireLabel.Text = GuiEmpire.Colorize(this.Empire, "???");
			}
			else
			{
				this.EmpireLabel.Text = GuiEmpire.Colorize(this.Empire, GuiEmpire.GetFactionSymbolString(this.Empire, this.PlayerEmpire));
			}
		}
		else
		{
			// A null empire represents the filter entry that covers every empire.
			this.EmpireLabel.Text = "%EspionageCityListAllFilterTitle";
		}
	}

	public void UnsetContent()
	{
		this.EmpireLabel.Text = string.Empty;
		this.Empire = null;
		this.PlayerEmpire = null;
		this.client = null;
	}

	private void OnToggleFilterCB(GameObject obj)
	{
		if (this.client != null)
		{
			// The client receives this toggle as the argument, so it can read Empire to know which
			// filter changed.
			this.client.SendMessage("OnToggleEmpireFilter", this);
		}
	}
}

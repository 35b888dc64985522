using Cyrotor;
using UnityEngine;

/// <summary>
/// One fortress of an oceanic region's list: its name, its garrison, its facilities and who
/// occupies it. The fortress the player chose is shared by every line (CurrentFortress); a click
/// selects the line and tells the client ("OnSelectFortress"), the shortcut buttons ask the client
/// to show the fortress ("OnFortressLocationShortcut") or its garrison ("OnFortressGarrisonShortcut").
/// </summary>
public class FortressLine : MonoBehaviour
{
	public static Fortress CurrentFortress;

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveImage Backdrop;

	public AgePrimitiveLabel FortressName;

	public AgePrimitiveLabel GarrisonSize;

	public AgePrimitiveLabel FacilitiesCount;

	public AgePrimitiveLabel OccupantName;

	public AgeControlButton LocationShortcutButton;

	public AgeControlButton GarrisonShortcutButton;

	private GameObject selectionClient;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public Fortress Fortress { get; private set; }

	public Empire Empire { get; private set; }

	/// <summary>
	/// Whether the line shows who occupies the fortress (the lines of the regions' list do; the
	/// lines of one region's panel, of the occupant's own region, don't).
	/// </summary>
	public bool ShowOccupant { get; private set; }

	public void Bind(Fortress fortress, Empire empire, GameObject client, bool showOccupant)
	{
		if (this.Fortress != null)
		{
			this.Unbind();
		}
		this.Fortress = fortress;
		this.Empire = empire;
		this.selectionClient = client;
		this.ShowOccupant = showOccupant;
		if (this.Fortress != null)
		{
			this.Fortress.OccupantChange += this.Fortress_OccupantChange;
		}
		if (this.LocationShortcutButton != null)
		{
			this.LocationShortcutButton.OnActivateObject = base.gameObject;
		}
		if (this.GarrisonShortcutButton != null)
		{
			this.GarrisonShortcutButton.OnActivateObject = base.gameObject;
		}
	}

	public void Unbind()
	{
		if (this.Fortress != null)
		{
			this.Fortress.OccupantChange -= this.Fortress_OccupantChange;
		}
		this.Fortress = null;
		this.Empire = null;
		this.selectionClient = null;
		if (this.LocationShortcutButton != null)
		{
			this.LocationShortcutButton.OnActivateObject = null;
		}
		if (this.GarrisonShortcutButton != null)
		{
			this.GarrisonShortcutButton.OnActivateObject = null;
		}
	}

	public void RefreshContent()
	{
		if (this.Fortress == null)
		{
			return;
		}
		if (this.FortressName != null)
		{
			this.FortressName.Text = this.Fortress.LocalizedName;
		}
		if (this.GarrisonSize != null)
		{
			this.GarrisonSize.Text = GuiFormater.FormatGui(this.Fortress.CurrentUnitSlot) + "/" + GuiFormater.FormatGui(this.Fortress.MaximumUnitSlot);
		}
		if (this.FacilitiesCount != null)
		{
			this.FacilitiesCount.Text = GuiFormater.FormatGui((this.Fortress.Facilities != null) ? this.Fortress.Facilities.Count : 0);
		}
		if (this.OccupantName != null)
		{
			this.OccupantName.AgeTransform.Visible = this.ShowOccupant;
			this.OccupantName.Text = (this.Fortress.Occupant != null) ? this.Fortress.Occupant.LocalizedName : string.Empty;
			if (this.Fortress.Occupant != null)
			{
				this.OccupantName.TintColor = this.Fortress.Occupant.Color;
			}
		}
		if (this.SelectionToggle != null)
		{
			this.SelectionToggle.State = (this.Fortress == FortressLine.CurrentFortress);
		}
	}

	protected virtual void OnDestroy()
	{
		this.Unbind();
	}

	private void Fortress_OccupantChange(object sender, System.EventArgs e)
	{
		this.RefreshContent();
	}

	private void Select()
	{
		FortressLine.CurrentFortress = this.Fortress;
		if (this.SelectionToggle != null)
		{
			this.SelectionToggle.State = true;
		}
	}

	private void OnSwitchLine(GameObject obj)
	{
		this.Select();
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnSelectFortress", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnLocationShortcutCB(GameObject obj)
	{
		this.Select();
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnFortressLocationShortcut", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnGarrisonShortcutCB(GameObject obj)
	{
		this.Select();
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnFortressGarrisonShortcut", SendMessageOptions.DontRequireReceiver);
		}
	}
}

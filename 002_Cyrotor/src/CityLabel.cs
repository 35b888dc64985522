/*
 * Bind only stores the city and the panel helper and subscribes to nothing, so the label changes
 * only when its owner calls RefreshContent. The label's color follows the city's empire, and white
 * is used when the city has none. The callbacks reach the view, GUI and cursor services through
 * the global Services lookup. Entering the label adds a cursor key named after the label's type,
 * and leaving it removes that same key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// The label of a city on the map: its name and population in its empire's color, a mark when it
/// is under siege, and its pin line down to the city. A click selects the city (and centers the
/// view on it); the view effects button shows what the city is subject to.
/// </summary>
public class CityLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage FrameAndBackgroundImage;

	public AgePrimitiveLabel CityName;

	public AgePrimitiveLabel PopulationValue;

	public AgeTransform SiegeIcon;

	public AgePrimitiveImage PinLine;

	public AgeControlButton SelectionButton;

	private IGuiPanelHelper guiPanelHelper;

	public City City { get; private set; }

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	public float LeftOffset
	{
		get
		{
			// The horizontal point the label attaches at: the pin line's X when there is a pin
			// line, the label's middle otherwise.
			return (this.PinLine != null) ? this.PinLine.AgeTransform.X : 0.5f * this.Width;
		}
	}

	public void Bind(City city, IGuiPanelHelper guiPanelHelper)
	{
		this.Unbind();
		this.City = city;
		this.guiPanelHelper = guiPanelHelper;
	}

	public void Unbind()
	{
		this.City = null;
		this.guiPanelHelper = null;
	}

	public void RefreshContent()
	{
		if (this.City == null)
		{
			return;
		}
		// One color tints both the frame and the pin line.
		Color color = (this.City.Empire != null) ? this.City.Empire.Color : Color.white;
		if (this.CityName != null)
		{
			this.CityName.Text = this.City.LocalizedName;
		}
		if (this.PopulationValue != null)
		{
			this.PopulationValue.Text = GuiFormater.FormatGui(this.City.GetPropertyValue(SimulationProperties.Population), false, true, false, 0);
		}
		if (this.SiegeIcon != null)
		{
			this.SiegeIcon.Visible = (this.City.BesiegingEmpire != null);
		}
		if (this.FrameAndBackgroundImage != null)
		{
			this.FrameAndBackgroundImage.TintColor = color;
		}
		if (this.PinLine != null)
		{
			this.PinLine.TintColor = color;
		}
		if (this.SelectionButton != null && this.SelectionButton.AgeTransform.AgeTooltip != null)
		{
			// The tooltip is emptied when the city is not besieged, so it doesn't keep an old
			// siege text.
			this.SelectionButton.AgeTransform.AgeTooltip.Content = (this.City.BesiegingEmpire != null) ? "%CityUnderSiegeDescription" : string.Empty;
		}
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	private void OnSelectCityCB(GameObject obj)
	{
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && this.City != null)
		{
			viewService.SelectAndCenter(this.City, true);
		}
	}

	private void OnViewEffectsCB(GameObject obj)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService != null && this.City != null)
		{
			// The modal panel receives this label's game object and true.
			guiService.Show(typeof(ViewEffectsModalPanel), new object[]
			{
				base.gameObject,
				true
			});
		}
	}

	private void OnMouseEnterCB()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			// The key is the type name, so a leave removes exactly what the enter added.
			mouseCursorService.AddKey(base.GetType().ToString());
		}
	}

	private void OnMouseLeaveCB()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey(base.GetType().ToString());
		}
	}
}

/*
 * Clickable icon label for an improvement on a point of interest. Bind stores the point and
 * improvement in a pair object that the selection button passes along when activated, and it sets
 * the icon and a constructible tooltip for the city. The mouse callbacks add and remove a cursor
 * key named after the component's type.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GeoConstructibleLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

    public AgeControlButton SelectionButton;

    public AgePrimitiveImage ConstructibleIcon;

    public AgeTransform Foreground;

    /// <summary>
    /// The same instance is handed to the button as its data object; Bind and Unbind overwrite its
    /// fields and never replace it, so the button's reference stays current.
    /// </summary>
    public PointOfInterestPair PointOfInterestInfo = new PointOfInterestPair();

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

    public class PointOfInterestPair
    {
        public PointOfInterest PointOfInterest;

        public PointOfInterestImprovementDefinition PointOfInterestImprovementDefinition;
    }

	/// <summary>
	/// A label that is already bound is unbound first. The icon changes only when the helper finds
	/// both the GUI element and a small texture; otherwise the previous image remains.
	/// </summary>
	public void Bind(PointOfInterest pointOfInterest, PointOfInterestImprovementDefinition improvement, City city, GameObject client, IGuiPanelHelper helper)
	{
		if (this.PointOfInterestInfo.PointOfInterest != null)
		{
			this.Unbind();
		}
        this.PointOfInterestInfo.PointOfInterest = pointOfInterest;
        this.PointOfInterestInfo.PointOfInterestImprovementDefinition = improvement;
		this.SelectionButton.OnActivateObject = client;
		this.SelectionButton.OnActivateDataObject = PointOfInterestInfo;


        GuiElement guiElement;
        Texture2D image;
        if (helper.TryGetGuiElement(PointOfInterestInfo.PointOfInterestImprovementDefinition.Name, out guiElement) && helper.TryGetTextureFromIcon(guiElement, global::GuiPanel.IconSize.Small, out image))
        {
            this.ConstructibleIcon.Image = image;
        }
        this.AgeTransform.AgeTooltip.Class = improvement.TooltipClass;
        this.AgeTransform.AgeTooltip.Content = improvement.Name;
		// Tooltip data uses the city's own empire together with the city and the improvement.
		this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, improvement);
	}

    public void Unbind()
    {
        this.PointOfInterestInfo.PointOfInterest = null;
        this.PointOfInterestInfo.PointOfInterestImprovementDefinition = null;
    }

	public void RefreshContent()
	{
	}

	private void OnDestroy()
	{
		this.Unbind();
	}


	private void OnMouseEnterCB()
	{
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(service != null);
		// The key is the runtime type name, so it matches the one removed in OnMouseLeaveCB.
		service.AddKey(base.GetType().ToString());
	}

	private void OnMouseLeaveCB()
	{
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(service != null);
		service.RemoveKey(base.GetType().ToString());
	}
}

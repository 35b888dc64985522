/*
 * Places a label for a diplomatic relation state over a screen area given as bounds, and sets a
 * localized tooltip of title and description.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class RelationStateItem : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveLabel Label;

	public void RefreshContentWith3DView(DiplomaticRelationState relationState, Bounds position)
	{
		// The bounds are read as screen pixels with y growing upward. Y is flipped so it measures
		// from the top of the screen down to the rect's top edge.
		Rect rect = new Rect(position.center.x - position.extents.x, position.center.y - position.extents.y, position.size.x, position.size.y);
		AgeTransform.X = rect.xMin;
		AgeTransform.Y = Screen.height - rect.yMin - rect.height;
		AgeTransform.Width = rect.width;
		AgeTransform.Height = rect.height;
		IGuiPanelHelper guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GuiPanelHelper;
		Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		// When no GUI element exists for the state, the label and tooltip keep their previous
		// content. The unknown state gets a label but an empty tooltip.
		if (guiPanelHelper.TryGetGuiElement(relationState.Name, out var guiElement))
		{
			Label.Text = guiElement.Title;
			if (relationState.Name != DiplomaticRelationState.Names.Unknown)
			{
				AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Title) + "\r\n\r\n" + AgeLocalizer.Instance.LocalizeString(guiElement.Description);
			}
			else
			{
				AgeTransform.AgeTooltip.Content = string.Empty;
			}
		}
	}
}

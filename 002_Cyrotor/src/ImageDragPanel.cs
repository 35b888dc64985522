/*
 * Shows the small icon of a dragged object and makes it follow the cursor while the panel is
 * visible. The object is the single OnShow parameter. Its GUI element comes from the object itself
 * when it is an IGuiEntity, or is looked up by datatable name otherwise. Sucess is reset on show,
 * hide and destroy.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class ImageDragPanel : GuiPanel
{
	public AgePrimitiveImage Image;

	private bool doUpdate;

	/// <summary>
	/// Settable from outside; this class only ever resets it to false.
	/// </summary>
	public bool Sucess { get; set; }

	public object DraggedObject { get; private set; }

	protected virtual void OnDestroy()
	{
		this.DraggedObject = null;
		this.Sucess = false;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.DraggedObject = null;
		this.doUpdate = false;
		this.Sucess = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Sucess = false;
		if (parameters.Length == 1)
		{
			this.DraggedObject = parameters[0];
			GuiElement guiElement = null;
			if (this.DraggedObject is IGuiEntity)
			{
				guiElement = (this.DraggedObject as IGuiEntity).Gui;
			}
			else if (this.DraggedObject is IDatatableElement)
			{
				IDatatableElement datatableElement = this.DraggedObject as IDatatableElement;
				IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
				if (guiPanelHelper.TryGetGuiElement(datatableElement.Name, out guiElement))
				{
				}
			}
			// When no GUI element is found, the panel stays shown but does not move, and
			// DraggedObject is kept.
			if (guiElement != null)
			{
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out UnityEngine.Texture2D texture))
				{
					this.Image.Image = texture;
				}
				Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.UpdateLoop(), null);
			}
		}
		yield break;
	}

	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			yield return null;
			// Uses the same centring as HeroDragPanel; the panel's middle is placed on the cursor
			// each frame, starting after the first.
			base.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * base.AgeTransform.Width;
			base.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * base.AgeTransform.Height;
			continue;
		}
		yield break;
	}
}

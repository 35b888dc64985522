/*
 * Shows a hero's small portrait that follows the cursor while the panel is visible, taking the
 * hero as the single OnShow parameter and clearing it on hide.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class HeroDragPanel : GuiPanel
{
	public AgePrimitiveImage HeroPortrait;

	private bool doUpdate;

	public Unit Unit
	{
		get;
		private set;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.Unit = null;
		this.doUpdate = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// With any other parameter count nothing is bound and the follow loop does not start; a
		// null or non-Unit parameter still starts the loop, without a portrait.
		if (parameters.Length == 1)
		{
			this.Unit = (parameters[0] as Unit);
			if (this.Unit != null)
			{
				GuiElement guiElement = null;
				if (this.Unit is IGuiEntity)
				{
					guiElement = (this.Unit as IGuiEntity).Gui;
					if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out UnityEngine.Texture2D texture))
					{
						this.HeroPortrait.Image = texture;
					}
				}
			}
			Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.UpdateLoop(), null);
		}
		yield break;
	}

	private IEnumerator UpdateLoop()
	{
		this.doUpdate = true;
		while (this.doUpdate)
		{
			yield return null;
			// Centres the panel on the cursor: with a width of 40 and a cursor x of 100, X becomes
			// 80.
			base.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * base.AgeTransform.Width;
			base.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * base.AgeTransform.Height;
			continue;
		}
		yield break;
	}
}

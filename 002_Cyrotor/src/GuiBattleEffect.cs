/*
 * Base for battle-effect entries shown in the GUI, giving a title, description and icon texture
 * from a GuiElement. Subclasses choose the element name by overriding the parameterless
 * GenerateGuiElement, which calls the protected overload with that name. That overload looks the
 * name up through the lazily cached panel helper and stores the result. The element is resolved on
 * first use of any member and, while the lookup keeps failing, again on each later use.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public abstract class GuiBattleEffect : IImageFeatureProvider, ITitleFeatureProvider
{
	private IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				global::Cyrotor.Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}

	private GuiElement BattleEffectGuiElement
	{
		get
		{
			if (this.battleEffectGuiElement == null)
			{
				this.GenerateGuiElement();
			}
			return this.battleEffectGuiElement;
		}
	}

	public virtual string Description
	{
		get
		{
			if (this.BattleEffectGuiElement != null)
			{
				return this.BattleEffectGuiElement.Description;
			}
			return "Missing BattleEffect GuiElement";
		}
	}

	public virtual string Title
	{
		get
		{
			if (this.BattleEffectGuiElement != null)
			{
				return this.BattleEffectGuiElement.Title;
			}
			return "Missing BattleEffect GuiElement";
		}
	}

	protected abstract void GenerateGuiElement();

	public Texture2D GetImageTexture(StaticString size)
	{
		Texture2D result = null;
		this.TryGetTextureFromIcon(size, out result);
		return result;
	}

	public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
	{
		if (this.GuiPanelHelper.TryGetTextureFromIcon(this.BattleEffectGuiElement, size, out texture))
		{
			return true;
		}
		// Forces the out value to null on failure, so GetImageTexture returns null when no icon is
		// found.
		texture = null;
		return false;
	}

	protected void GenerateGuiElement(string guiElementName)
	{
		if (!this.GuiPanelHelper.TryGetGuiElement(guiElementName, out this.battleEffectGuiElement))
		{
			global::Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the BattleEffect {0}", new object[]
			{
				guiElementName
			});
		}
	}

	private GuiElement battleEffectGuiElement;

	private IGuiPanelHelper guiPanelHelper;
}

using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// One entry of the empire's booster list: a stack of the boosters of one kind that the empire
/// keeps in its vault, with their icon and count, and a button that sets off the first of them
/// (enabled while the empire meets the booster's prerequisites).
/// </summary>
public class BoosterStock : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage BoosterImage;

	public AgePrimitiveLabel QuantityLabel;

	public AgeControlButton ActivateButton;

	private Empire empire;

	public GuiStackedBooster GuiStackedBooster { get; private set; }

	public void Bind(Empire empire)
	{
		this.empire = empire;
	}

	public void Unbind()
	{
		this.empire = null;
	}

	public void SetContent(GuiStackedBooster guiStackedBooster)
	{
		this.GuiStackedBooster = guiStackedBooster;
	}

	public void UnsetContent()
	{
		this.GuiStackedBooster = null;
		if (this.BoosterImage != null)
		{
			this.BoosterImage.Image = null;
		}
		if (this.AgeTransform != null && this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Class = string.Empty;
			this.AgeTransform.AgeTooltip.Content = string.Empty;
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	/// <summary>
	/// Shows the stack (SetContent first): its icon, its count, its tooltip, and whether the
	/// empire may set off one of its boosters now.
	/// </summary>
	public void RefreshContent()
	{
		if (this.GuiStackedBooster == null)
		{
			return;
		}
		this.BoosterImage.Image = this.GuiStackedBooster.IconTexture;
		this.BoosterImage.TintColor = this.GuiStackedBooster.IconColor;
		this.QuantityLabel.Text = this.GuiStackedBooster.Quantity.ToString();
		this.AgeTransform.AgeTooltip.Class = this.GuiStackedBooster.BoosterDefinition.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = this.GuiStackedBooster.BoosterDefinition.Name;
		this.AgeTransform.AgeTooltip.ClientData = this.GuiStackedBooster;
		if (this.ActivateButton != null)
		{
			this.ActivateButton.AgeTransform.Enable = this.CanActivate();
		}
	}

	private bool CanActivate()
	{
		return this.empire != null && this.GuiStackedBooster != null && this.GuiStackedBooster.Quantity > 0 && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, this.GuiStackedBooster.BoosterDefinition, new string[]
		{
			ConstructionFlags.Prerequisite
		});
	}

	/// <summary>
	/// Sets off the first booster of the stack that the vault holds, for the active player's empire.
	/// </summary>
	private void OnActivateBoosterCB(GameObject obj)
	{
		if (!this.CanActivate())
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return;
		}
		VaultItem vaultItem = this.GuiStackedBooster.GetFirstAvailableVaultBooster();
		if (vaultItem == null)
		{
			return;
		}
		OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.GuiStackedBooster.BoosterDefinition.Name, (ulong)vaultItem.GUID, false);
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		if (audioEventService != null)
		{
			audioEventService.Play2DEvent("Gui/Interface/BoosterStrat");
		}
	}
}

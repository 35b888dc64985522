/// <summary>
/// Plays a floating health-change indicator. Show formats the old-to-new health text and picks a
/// heal or hit layout from the sign of the difference. It then starts the position, fade and flash
/// animations, and looks up an icon element to set the matching image and background tint. Load
/// must run before Show, because Show reads the panel helper that Load fetches and Unload clears.
/// Hide snaps both alpha modifiers to their end state and hides the root transform.
/// </summary>
public class HealthChangeAnimation : UnityEngine.MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgePrimitiveImage HealthBackground;
	public AgePrimitiveLabel HealthLabel;
	public AgePrimitiveImage HitInfoImage;
	public AgePrimitiveImage HealInfoImage;
	public AgeModifierPosition GeneralPositionModifier;
	public AgeModifierAlpha GeneralAlphaModifier;
	public AgePrimitiveImage HealthChangeFlash;
	public AgePrimitiveImage HitInfoFlash;
	public AgePrimitiveImage HealInfoFlash;
	public AgeModifierAlpha FlashAlphaModifier;
	private Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper;
	public void Show(float healthValue, float healthDifference, int attackingHitInfo, Cyrotor.StaticString iconSize)
	{
		AgeTransform.Alpha = 1f;
		// Old health is recovered by subtracting the difference: healthValue 40 with
		// healthDifference -15 formats as a change from 55 to 40.
		HealthLabel.Text = BattleHealthStatus.HealthVariationAnimation.FormatHealthVariation(healthValue - healthDifference, healthValue);
		// A positive difference is a heal; zero or a negative value takes the hit layout.
		if (healthDifference > 0f)
		{
			HealthLabel.AgeTransform.AttachTop = false;
			HealthLabel.AgeTransform.AttachBottom = true;
			HealthBackground.FlipVertical = true;
			HealthChangeFlash.FlipVertical = true;
			HitInfoImage.AgeTransform.Visible = false;
			HealInfoImage.AgeTransform.Visible = true;
		}
		else
		{
			HealthLabel.AgeTransform.AttachTop = true;
			HealthLabel.AgeTransform.AttachBottom = false;
			HealthBackground.FlipVertical = false;
			HealthChangeFlash.FlipVertical = false;
			HitInfoImage.AgeTransform.Visible = true;
			HealInfoImage.AgeTransform.Visible = false;
		}
		if (healthDifference > 0f)
		{
			GeneralPositionModifier.AgeTransform.Y = GeneralPositionModifier.EndY;
			GeneralPositionModifier.StartAnimationReverse();
		}
		else
		{
			GeneralPositionModifier.AgeTransform.X = GeneralPositionModifier.StartX;
			GeneralPositionModifier.StartAnimation();
		}
		GeneralAlphaModifier.AgeTransform.Alpha = 0f;
		GeneralAlphaModifier.StartAnimation();
		FlashAlphaModifier.AgeTransform.Alpha = 1f;
		FlashAlphaModifier.StartAnimation();
		Cyrotor.Unity.Gui.GuiElement element = null;
		// The icon lookup runs after the animations have started, so a failed lookup below still
		// leaves the indicator animating with its previous image and tint.
		if (HitInfoImage.AgeTransform.Visible)
		{
			// Hit icons are keyed by index, so attackingHitInfo 2 looks up "HitInfo2"; heals
			// always use the single "HealInfo0" element.
			if (!guiPanelHelper.TryGetGuiElement("HitInfo" + attackingHitInfo, out element))
			{
				return;
			}
		}
		else if (HealInfoImage.AgeTransform.Visible)
		{
			if (!guiPanelHelper.TryGetGuiElement("HealInfo0", out element))
			{
				return;
			}
		}
		else
		{
			return;
		}
		UnityEngine.Texture2D texture;
		if (!guiPanelHelper.TryGetTextureFromIcon(element, iconSize, out texture))
		{
			return;
		}
		Cyrotor.Unity.Gui.ExtendedGuiElement hitInfo = element as Cyrotor.Unity.Gui.ExtendedGuiElement;
		if (hitInfo == null)
		{
			return;
		}
		HealthBackground.TintColor = hitInfo.Color;
		if (HitInfoImage.AgeTransform.Visible)
		{
			HitInfoImage.Image = texture;
			HitInfoFlash.Image = texture;
		}
		else if (HealInfoImage.AgeTransform.Visible)
		{
			HealInfoImage.Image = texture;
			HealInfoFlash.Image = texture;
		}
	}
	public void Hide()
	{
		GeneralAlphaModifier.ResetToEnd();
		FlashAlphaModifier.ResetToEnd();
		AgeTransform.Alpha = 0f;
	}
	public void Load()
	{
		this.guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GuiPanelHelper;
		Cyrotor.Diagnostics.Assert(this.guiPanelHelper != null);
	}
	public void Unload()
	{
		this.guiPanelHelper = null;
	}
}

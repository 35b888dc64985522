/*
 * Once at Start, tints whichever of Icon and Title are assigned with a fixed 0.95 grey at full
 * alpha.
 */
using UnityEngine;

public class TitleTinter : MonoBehaviour
{
	public const float IconIntensity = 0.95f;

	public const float TitleIntensity = 0.95f;

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	private void Start()
	{
		if (this.Icon != null)
		{
			this.Icon.TintColor = new Color(0.95f, 0.95f, 0.95f, 1f);
		}
		if (this.Title != null)
		{
			this.Title.TintColor = new Color(0.95f, 0.95f, 0.95f, 1f);
		}
	}
}

/*
 * Turns mouse wheel steps into zoom callbacks: a step of at least IncrementTrigger sends zoom-in,
 * one of at most -IncrementTrigger sends zoom-out, and smaller steps are ignored; with a trigger
 * of 1, a step of 0.5 does nothing and -2 zooms out.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlZoomArea : AgeControl
{
	public GameObject OnZoomInObject;
	public object OnZoomInDataObject;

	public GameObject OnZoomOutObject;
	public object OnZoomOutDataObject;

	public string OnZoomInMethod		= string.Empty;
	public string OnZoomInData			= string.Empty;
	public string OnZoomOutMethod		= string.Empty;
	public string OnZoomOutData			= string.Empty;

	[SerializeField]
	private float incrementTrigger		= 1f;
	public float IncrementTrigger
	{
		get
		{
			return incrementTrigger;
		}

		set
		{
			incrementTrigger			= value;
		}
	}

	public override void MouseWheel(float increment)
	{
		// With IncrementTrigger at 0, a zero step counts as zoom-in because this branch is tested
		// first.
		if (increment >= 0 && increment >= IncrementTrigger)
		{
			if (OnZoomInObject && !string.IsNullOrEmpty(OnZoomInMethod))
			{
				OnZoomInObject.SendMessage(OnZoomInMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		else if (increment <= 0 && increment <= -IncrementTrigger)
		{
			if (OnZoomOutObject && !string.IsNullOrEmpty(OnZoomOutMethod))
			{
				OnZoomOutObject.SendMessage(OnZoomOutMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
	}
}

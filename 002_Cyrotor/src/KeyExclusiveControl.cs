/*
 * Control that claims exclusive key input only while its transform is visible.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Style;
using Cyrotor.Unity.Gui.Widget;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class KeyExclusiveControl : AgeControl
{
	public override bool IsKeyExclusive
	{
		get
		{
			return base.AgeTransform.Visible;
		}
	}
}

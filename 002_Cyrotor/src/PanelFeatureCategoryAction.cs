/*
 * Declares a panel feature named CategoryAction with Icon and Text slots; showing it sets neither
 * slot and only runs the base OnShow.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;

public class PanelFeatureCategoryAction : GuiPanelFeature
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Text;

	public override StaticString InternalName
	{
		get
		{
			return new StaticString("CategoryAction");
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		yield break;
	}
}

/*
 * Expects its parent to hold a WorldArmy. It keeps itself only if some empire's simulation object
 * carries the FactionTraitMadFairiesTheSharing tag and the content service reports
 * DownloadableContent11 as shared; otherwise Start destroys the whole game object or just this
 * component. When kept, it subscribes to the army's CamouflageChange event, and each change
 * switches a pair of shader keywords on this object's renderer material. OnDestroy removes the
 * subscription.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class FactionTraitNyctalope : MonoBehaviour
{
	#region Shader Keywords

	private static readonly string KeywordCamouflageOff = "CAMOUFLAGE_OFF";
	private static readonly string KeywordCamouflageOn = "CAMOUFLAGE_ON";

	#endregion

	private Army army;
	private bool camouflaged;

	#region Unity Engine

	public IEnumerator Start()
	{
		// Check if any empise has that trait
		bool keepIt = false;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Game game = gameService.Game as Game;
			if (game != null && game.Empires != null)
			{
				for (int i = 0; i < game.Empires.Length; i++)
				{
					// The search stops at the first empire whose tags contain the trait name.
					if (game.Empires[i].SimulationObject.Tags.Contains(new StaticString("FactionTraitMadFairiesTheSharing")))
					{
						keepIt = true;
						break;
					}
				}
			}
		}

		if (keepIt == false)
		{
			// No empire has the tag, so the whole game object is removed, not just this component.
			DestroyImmediate(gameObject);
		}
		else
		{
			// Check if DLC allows the trait
			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
			if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
			{
				WorldArmy worldArmy = transform.parent.GetComponent<WorldArmy>();
				Diagnostics.Assert(worldArmy != null && worldArmy.Army != null);
				if (worldArmy != null && worldArmy.Army != null)
				{
					this.army = worldArmy.Army;
					this.army.CamouflageChange += this.Army_CamouflageChange;
					this.UpdateCamouflagedState();
				}
			}
			else
			{
				// remove trait if the dlc does not allow
				DestroyImmediate(this);
			}

		}

		yield break;
	}

	protected void OnDestroy()
	{
		if (this.army != null)
		{
			this.army.CamouflageChange -= this.Army_CamouflageChange;
			this.army = null;
		}
	}

	#endregion

	private void UpdateCamouflagedState()
	{
		Diagnostics.Assert(this.army != null);
		bool isCamouflaged = this.army.IsCamouflaged;
		// camouflaged starts false, so the first call changes keywords only when the army is
		// already camouflaged; later calls act only on a real change.
		if (this.camouflaged != isCamouflaged)
		{
			this.camouflaged = isCamouflaged;
			Renderer renderer = this.GetComponent<Renderer>();

			if (this.camouflaged)
			{
				// Each branch disables one keyword before enabling the other, leaving exactly one
				// of the pair on; Renderer.material gives this renderer its own material instance.
				renderer.material.DisableKeyword(FactionTraitNyctalope.KeywordCamouflageOff);
				renderer.material.EnableKeyword(FactionTraitNyctalope.KeywordCamouflageOn);
			}
			else
			{
				renderer.material.DisableKeyword(FactionTraitNyctalope.KeywordCamouflageOn);
				renderer.material.EnableKeyword(FactionTraitNyctalope.KeywordCamouflageOff);
			}
		}
	}

	#region Army Events

	private void Army_CamouflageChange(object sender, System.EventArgs e)
	{
		this.UpdateCamouflagedState();
	}

	#endregion
}

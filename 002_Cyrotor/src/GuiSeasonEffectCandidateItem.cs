/*
 * Fills one voting candidate row for a season effect. It parses the effect definition into
 * description lines, shows at most three of them, sizes and centres the list, and sets the vote
 * count, the winner or tie icon and whether the selection toggle can be used. The toggle reports
 * the client GameObject and this item, whose ItemIndex and SeasonEffect identify the choice.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class GuiSeasonEffectCandidateItem : MonoBehaviour
{
	public static readonly int MaxLineCountByItem = 3;

	public GuiEffectMapper EffectMapper;

	public AgeTransform EffectTransform;

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveLabel VoteCountLabel;

	public AgeTransform WinnerIcon;

	public AgeTransform TiedIcon;

	public int ItemIndex
	{
		get;
		private set;
	}

	public SeasonEffect SeasonEffect
	{
		get;
		private set;
	}

	public void RefreshContent(GameObject client, SeasonEffect seasonEffect, int voteCount, float orbAccount, int itemIndex, bool interactionsAllowed, bool votingEnabled, bool highlight = false, bool isTied = false)
	{
		IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		ItemIndex = itemIndex;
		SeasonEffect = seasonEffect;
		List<EffectDescription> list = new List<EffectDescription>();
		EffectMapper.UnloadEffects();
		EffectMapper.Initialize(guiService, true);
		guiService.GuiSimulationParser.ParseSimulationDescriptor(SeasonEffect.SeasonEffectDefinition, list, null, false, false);
		EffectMapper.OptimizeEffects(list);
		bool isTruncated = false;
		// With more lines than the limit, for example 5, only the first 3 are kept, the tooltip
		// gets the full definition, and the value of the last shown line becomes an ellipsis.
		if (list.Count > MaxLineCountByItem)
		{
			list = list.GetRange(0, MaxLineCountByItem);
			isTruncated = true;
			EffectTransform.AgeTooltip.Content = SeasonEffect.SeasonEffectDefinition.Name;
			EffectTransform.AgeTooltip.ClientData = SeasonEffect.SeasonEffectDefinition;
		}
		if (highlight)
		{
			EffectMapper.EffectDescriptionsToHighlight = list;
		}
		EffectMapper.LoadEffects(list, true);
		List<AgeTransform> children = EffectMapper.EffectsList.GetChildren();
		if (children.Count > 0)
		{
			AgeTransform ageTransform = children[children.Count - 1];
			if (isTruncated)
			{
				ageTransform.GetComponent<GuiEffectItem>().Value.Text = "...";
			}
			// The list height is the bottom of its last line, clamped to the mapper's height, and
			// the list is shifted up by half that height rounded up: a height of 45 gives an
			// offset of -23.
			EffectMapper.EffectsList.Height = Mathf.Clamp(ageTransform.Y + ageTransform.Height, 0f, EffectMapper.GetComponent<AgeTransform>().Height);
			EffectMapper.EffectsList.PixelOffsetTop = (float)Mathf.Ceil(EffectMapper.EffectsList.Height / 2f) * -1f;
		}
		if (SelectionToggle != null)
		{
			SelectionToggle.OnSwitchObject = client;
			SelectionToggle.OnSwitchDataObject = this;
			SelectionToggle.AgeTransform.Enable = interactionsAllowed && votingEnabled;
			if (!votingEnabled)
			{
				// With voting closed, the whole row stays enabled only for a highlighted result.
				this.GetComponent<AgeTransform>().Enable = highlight;
			}
			float prayerOrbCost = 0f;
			if (gameService != null)
			{
				ISeasonService seasonService = gameService.Game.Services.GetService<ISeasonService>();
				if (seasonService != null)
				{
					prayerOrbCost = seasonService.ComputePrayerOrbCost(playerControllerRepository.ActivePlayerController.Empire as Empire);
				}
			}
			// The toggle is also disabled when the orb account cannot pay the prayer cost, for
			// example 10 orbs against a cost of 12; with no season service the cost stays 0.
			if (orbAccount < prayerOrbCost)
			{
				SelectionToggle.AgeTransform.Enable = false;
			}
		}
		VoteCountLabel.Text = voteCount.ToString();
		WinnerIcon.Visible = (highlight && !isTied);
		TiedIcon.Visible = (highlight && isTied);
		EffectTransform.PixelMarginRight = 0f;
		if (WinnerIcon.Visible || TiedIcon.Visible)
		{
			// The winner icon's width is reserved whichever of the two icons is visible.
			EffectTransform.PixelMarginRight = WinnerIcon.Width;
		}
	}
}

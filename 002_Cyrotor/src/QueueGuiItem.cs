/*
 * Fills one row of a city's construction queue with the name and icon, the turns until completion,
 * a progress gauge, and the cancel and buyout buttons. Rows share two things: a running turn count
 * passed by ref, and a per-resource surplus list. GetConstructionTurnInfos reads and rewrites the
 * surplus list, so one row's leftover production feeds the next row it is passed to. In
 * RefreshContent, RefreshRemainingTurnContent adds the row's turns to the running count before
 * RefreshBuyout reads it. The buttons and tooltip keep references to the client and the
 * construction until OnDestroy clears them.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class QueueGuiItem : MonoBehaviour
{
	/// <summary>
	/// Range bounds for turn counts. FormatNumberOfTurns uses the same 1000 as the cutoff above
	/// which a count shows as infinite, and it shows zero or less as a dash.
	/// </summary>
	public const int MinimalNumberOfTurn = 0;

	public const int MaximalNumberOfTurn = 1000;

	public AgeTransform AgeTransform;

	public AgePrimitiveImage ItemImage;

	public AgePrimitiveLabel ItemName;

	public AgePrimitiveLabel TurnValue;

	public AgeTransform ConstructionGauge;

	public AgeControlButton CancelButton;

	public AgeTransform BuyoutIcon;

	public AgeControlButton BuyoutButton;

	/// <summary>
	/// Queue position set by RefreshContent; it also appears in the zero-cost warning.
	/// </summary>
	public int Rank;

	public GameEntityGUID ConstructionGUID;

	public static List<ConstructionResourceStock> EmptyList = new List<ConstructionResourceStock>();

	/// <summary>
	/// Finds the slowest non-instant resource cost and reports its turn count with that resource's
	/// stock and cost. All outputs stay -1 when the city has no empire. A turn count of
	/// int.MaxValue means the construction cannot finish: prerequisites fail, a solitary or
	/// seafaring element has no world position, net income is not positive, or an on-completion
	/// cost cannot be paid. A buyout reports 0 turns with a stock and cost of 1, so the gauge reads
	/// full.
	/// </summary>
	public static void GetConstructionTurnInfos(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, out int worstNumberOfTurn, out float worstStock, out float worstCost, out bool checkPrerequisistes)
	{
		worstNumberOfTurn = -1;
		worstStock = -1f;
		worstCost = -1f;
		if (city.Empire == null)
		{
			checkPrerequisistes = false;
			return;
		}
		checkPrerequisistes = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, construction.ConstructibleElement, ConstructionFlags.Prerequisite);
		if (!checkPrerequisistes)
		{
			worstNumberOfTurn = int.MaxValue;
		}
		else if (construction.WorldPosition == WorldPosition.Invalid && (construction.ConstructibleElement.Tags.Contains(DownloadableContent9.TagSolitary) || construction.ConstructibleElement.Tags.Contains(DownloadableContent16.TagSeafaring)))
		{
			worstNumberOfTurn = int.MaxValue;
		}
		else if (construction.IsBuyout)
		{
			worstNumberOfTurn = 0;
			worstCost = 1f;
			worstStock = 1f;
		}
		else if (construction.ConstructibleElement.Costs != null)
		{
			DepartmentOfTheTreasury agency = city.Empire.GetAgency<DepartmentOfTheTreasury>();
			Cyrotor.Diagnostics.Assert(agency != null);
			// Each resource is handled once, at its first non-instant cost. Later costs of the
			// same resource are folded into it, and this check skips them when the loop reaches
			// them.
			for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
			{
				if (construction.ConstructibleElement.Costs[i].Instant || construction.ConstructibleElement.Costs[i].InstantOnCompletion)
				{
					continue;
				}
				IConstructionCost constructionCost = construction.ConstructibleElement.Costs[i];
				if (i > 0)
				{
					bool alreadyCounted = false;
					for (int previousIndex = i - 1; previousIndex >= 0; previousIndex--)
					{
						if (!construction.ConstructibleElement.Costs[previousIndex].Instant && !construction.ConstructibleElement.Costs[previousIndex].InstantOnCompletion && construction.ConstructibleElement.Costs[previousIndex].ResourceName == constructionCost.ResourceName)
						{
							alreadyCounted = true;
							break;
						}
					}
					if (alreadyCounted)
					{
						continue;
					}
				}
				// Cost and stock are summed over every non-instant cost that shares this resource.
				// For example, two costs of 40 and 20 with stocks of 10 and 5 give a cost of 60
				// and a stock of 15.
				float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, constructionCost);
				float currentStock = construction.CurrentConstructionStock[i].Stock;
				for (int j = i + 1; j < construction.ConstructibleElement.Costs.Length; j++)
				{
					if (!construction.ConstructibleElement.Costs[j].Instant && !construction.ConstructibleElement.Costs[j].InstantOnCompletion && construction.ConstructibleElement.Costs[j].ResourceName == constructionCost.ResourceName)
					{
						productionCostWithBonus += DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, construction.ConstructibleElement.Costs[j]);
						currentStock += construction.CurrentConstructionStock[j].Stock;
					}
				}
				float carriedStock = 0f;
				ConstructionResourceStock constructionResourceStock = null;
				// With a list, the carried amount is an earlier row's leftover for this resource.
				// The first row that needs a resource starts from the city's stock value instead
				// and adds a fresh entry, which the code below fills with this row's leftover.
				// Without a list, carried stays 0.
				if (previousConstructionSurplus != null)
				{
					constructionResourceStock = previousConstructionSurplus.Find((ConstructionResourceStock match) => match.PropertyName == construction.ConstructibleElement.Costs[i].ResourceName);
					if (constructionResourceStock != null)
					{
						carriedStock = constructionResourceStock.Stock;
					}
					else
					{
						if (!agency.TryGetResourceStockValue(city.SimulationObject, construction.ConstructibleElement.Costs[i].ResourceName, out carriedStock))
						{
							Cyrotor.Diagnostics.LogError("Can't get resource stock value (resource name: '{0}') on simulation object (name: '{1}').", construction.ConstructibleElement.Costs[i].ResourceName, city.SimulationObject.Name);
						}
						constructionResourceStock = new ConstructionResourceStock(constructionCost.ResourceName, city.Empire);
						previousConstructionSurplus.Add(constructionResourceStock);
					}
				}
				int numberOfTurns = 0;
				float remainingCost = productionCostWithBonus - currentStock - carriedStock;
				if (remainingCost <= 0f)
				{
					numberOfTurns = 0;
					if (constructionResourceStock != null)
					{
						// Stock plus carried amount already cover the cost, so the excess carries
						// on in full.
						constructionResourceStock.Stock = 0f - remainingCost;
					}
				}
				else
				{
					agency.TryGetNetResourceValue(city.SimulationObject, construction.ConstructibleElement.Costs[i].ResourceName, out var netValue);
					if (netValue <= 0f)
					{
						numberOfTurns = int.MaxValue;
						if (constructionResourceStock != null)
						{
							constructionResourceStock.Stock = 0f;
						}
					}
					else
					{
						// Rounding the turns up overshoots, and the whole-unit overshoot carries
						// on. For example, a remaining 25 at a net of 10 gives 3 turns, 30
						// produced and a surplus of 5.
						numberOfTurns = Mathf.CeilToInt(remainingCost / netValue);
						if (constructionResourceStock != null)
						{
							float producedAmount = numberOfTurns * netValue;
							int surplus = (int)Math.Floor(producedAmount - remainingCost);
							constructionResourceStock.Stock = Mathf.Max(0, surplus);
						}
					}
				}
				// Starting from -1, the first counted cost always sets the worst values. The
				// strict comparison keeps the first resource that reaches the highest count.
				if (worstNumberOfTurn < numberOfTurns)
				{
					worstNumberOfTurn = numberOfTurns;
					worstStock = currentStock;
					worstCost = productionCostWithBonus;
				}
			}
			// On-completion costs are checked only when nothing is left to produce: the count is
			// 0, or -1 when no non-instant cost was counted.
			if (worstNumberOfTurn > 0)
			{
				return;
			}
			for (int k = 0; k < construction.ConstructibleElement.Costs.Length; k++)
			{
				IConstructionCost constructionCost = construction.ConstructibleElement.Costs[k];
				if (constructionCost.InstantOnCompletion)
				{
					// The transfer check receives the cost as a negative amount, as the buyout
					// check does.
					float instantCost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, constructionCost);
					if (!agency.IsTransferOfResourcePossible(city, constructionCost.ResourceName, ref instantCost))
					{
						worstNumberOfTurn = int.MaxValue;
						break;
					}
				}
			}
		}
	}

	public static string FormatNumberOfTurns(int numberOfTurn)
	{
		if (numberOfTurn > 1000)
		{
			return GuiFormater.Infinite.ToString();
		}
		if (numberOfTurn <= 0)
		{
			return "-";
		}
		return GuiFormater.FormatGui(numberOfTurn);
	}

	/// <summary>
	/// The checks run in order, and the first failing one disables the button with its own tooltip:
	/// a no-buyout tag, failed prerequisites, a finish within the first queued turn, then not
	/// enough buyout resource. Because alreadyPassedTurns already includes this row, a row whose
	/// running total is 1 or less cannot be bought unless it is blocked forever.
	/// </summary>
	public static void RefreshBuyout(AgeTransform buyoutIcon, AgeControlButton buyoutButton, City city, Construction construction, int alreadyPassedTurns, IGuiService guiService, int worstNumberOfTurn, bool checkPrerequisites)
	{
		if (construction.ConstructibleElement.Tags.Contains(ConstructibleElement.TagNoBuyout))
		{
			buyoutButton.AgeTransform.Enable = false;
			buyoutIcon.Alpha = 0.5f;
			buyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueNoBuyout");
			return;
		}
		if (!checkPrerequisites)
		{
			// Unlike the other disabled cases, this one leaves the icon alpha unchanged.
			buyoutButton.AgeTransform.Enable = false;
			buyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutPrerequisistes");
			return;
		}
		if (alreadyPassedTurns <= 1 && worstNumberOfTurn != int.MaxValue)
		{
			buyoutButton.AgeTransform.Enable = false;
			buyoutIcon.Alpha = 0.5f;
			buyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutNextTurnDescription");
			return;
		}
		DepartmentOfTheTreasury agency = city.Empire.GetAgency<DepartmentOfTheTreasury>();
		// The cost is negated for the transfer check, which can change it through ref. The tooltip
		// text is built beforehand from the positive amount.
		float buyoutCost = 0f - DepartmentOfTheTreasury.GetBuyoutCostWithBonus(city, construction);
		ResourceDefinition resourceDefinition = ResourceDefinition.GetResourceDefinition(DepartmentOfTheTreasury.Resources.Buyout);
		string formattedCost = GuiFormater.FormatInstantCost(city.Empire, 0f - buyoutCost, resourceDefinition.GetName(city.Empire));
		if (!agency.IsTransferOfResourcePossible(city.Empire, DepartmentOfTheTreasury.Resources.Buyout, ref buyoutCost))
		{
			buyoutButton.AgeTransform.Enable = false;
			buyoutIcon.Alpha = 0.5f;
			buyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutUnavailableFormat").Replace("$Cost", formattedCost);
		}
		else
		{
			buyoutButton.AgeTransform.Enable = true;
			buyoutIcon.Alpha = 1f;
			buyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutAvailableFormat").Replace("$Cost", formattedCost);
		}
		// In tutorial mode the tutorial value can only turn the button off, never on. It defaults
		// to true, and it also sets the icon's visibility.
		if (TutorialManager.IsActivated)
		{
			IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null && gameService.Game is Game)
			{
				ITutorialService service = gameService.Game.Services.GetService<ITutorialService>();
				if (service != null)
				{
					bool buyoutEnabled = service.GetValue<bool>(TutorialManager.EnableBuyoutKey, true);
					buyoutButton.AgeTransform.Enable &= buyoutEnabled;
					buyoutIcon.Enable = buyoutEnabled;
				}
			}
		}
	}

	/// <summary>
	/// alreadyPassedTurns arrives as the running count from earlier rows. It is updated before the
	/// buyout refresh, so the buyout check sees the total through this row.
	/// </summary>
	public void RefreshContent(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, ref int alreadyPassedTurns, int rank, IGuiService guiService, GameObject client)
	{
		ConstructionGUID = construction.GUID;
		// Unit designs take their title from GuiUnitDesign and their icon from the body
		// definition. Other elements look up both by name, so a missing GUI element leaves the
		// name empty and the image null.
		if (construction.ConstructibleElement is UnitDesign unitDesign)
		{
			ItemName.Text = GuiUnitDesign.GetTruncatedTitle(unitDesign, ItemName);
			ItemImage.Image = null;
			if (guiService.GuiPanelHelper.TryGetGuiElement(unitDesign.UnitBodyDefinitionReference, out var bodyElement) && guiService.GuiPanelHelper.TryGetTextureFromIcon(bodyElement, GuiPanel.IconSize.Small, out var image))
			{
				ItemImage.Image = image;
			}
		}
		else
		{
			ItemName.Text = string.Empty;
			ItemImage.Image = null;
			if (guiService.GuiPanelHelper.TryGetGuiElement(construction.ConstructibleElement.Name, out var element))
			{
				ItemName.Text = element.Title;
				if (guiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out var image))
				{
					ItemImage.Image = image;
				}
			}
		}
		Rank = rank;
		RefreshRemainingTurnContent(city, construction, previousConstructionSurplus, ref alreadyPassedTurns, out var worstNumberOfTurn, out var checkPrerequisites);
		RefreshBuyout(BuyoutIcon, BuyoutButton, city, construction, alreadyPassedTurns, guiService, worstNumberOfTurn, checkPrerequisites);
		// In tutorial mode a bought-out row is disabled; otherwise the row is enabled.
		if (TutorialManager.IsActivated)
		{
			AgeTransform.Enable = !construction.IsBuyout;
		}
		else
		{
			AgeTransform.Enable = true;
		}
		// Both buttons call the named method on client and pass the construction as data.
		CancelButton.OnActivateMethod = "OnCancelQueueItem";
		CancelButton.OnActivateObject = client;
		CancelButton.OnActivateDataObject = construction;
		BuyoutButton.OnActivateMethod = "OnBuyoutQueueItem";
		BuyoutButton.OnActivateObject = client;
		BuyoutButton.OnActivateDataObject = construction;
		if (AgeTransform.AgeTooltip != null)
		{
			AgeTransform.AgeTooltip.Anchor = client.GetComponent<AgeTransform>();
			AgeTransform.AgeTooltip.Class = construction.ConstructibleElement.TooltipClass;
			AgeTransform.AgeTooltip.Content = construction.ConstructibleElement.Name;
			AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, construction);
		}
	}

	/// <summary>
	/// Drops the references to the client and the construction held by the buttons and the tooltip.
	/// </summary>
	protected virtual void OnDestroy()
	{
		CancelButton.OnActivateObject = null;
		CancelButton.OnActivateDataObject = null;
		BuyoutButton.OnActivateObject = null;
		BuyoutButton.OnActivateDataObject = null;
		if (AgeTransform.AgeTooltip != null)
		{
			AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	/// <summary>
	/// The row shows cumulative turns, not its own. With 3 turns before this row and 2 here,
	/// alreadyPassedTurns becomes 5 and 5 is shown. Infinite and -1 results are not added. Finite
	/// results show at least 1, so the dash from FormatNumberOfTurns is never produced here.
	/// </summary>
	private void RefreshRemainingTurnContent(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, ref int alreadyPassedTurns, out int worstNumberOfTurn, out bool checkPrerequisites)
	{
		worstNumberOfTurn = -1;
		checkPrerequisites = false;
		float worstStock = -1f;
		float worstCost = -1f;
		GetConstructionTurnInfos(city, construction, previousConstructionSurplus, out worstNumberOfTurn, out worstStock, out worstCost, out checkPrerequisites);
		if (worstNumberOfTurn >= 0 && worstNumberOfTurn != int.MaxValue)
		{
			alreadyPassedTurns += worstNumberOfTurn;
		}
		if (worstNumberOfTurn == int.MaxValue)
		{
			TurnValue.Text = FormatNumberOfTurns(worstNumberOfTurn);
		}
		else if (worstNumberOfTurn == 0)
		{
			int displayedTurns = Mathf.Max(1, alreadyPassedTurns);
			TurnValue.Text = FormatNumberOfTurns(displayedTurns);
		}
		else
		{
			int displayedTurns = Mathf.Max(1, alreadyPassedTurns);
			TurnValue.Text = FormatNumberOfTurns(displayedTurns);
		}
		// Rows whose prerequisites fail are dimmed.
		AgeTransform.Alpha = ((!checkPrerequisites) ? 0.666f : 1f);
		if (worstCost == 0f)
		{
			Cyrotor.Diagnostics.LogWarning("The worst cost is 0. Construction = {0}, Rank = {1}.", construction.ConstructibleElement.Name, Rank);
			worstCost = 1f;
		}
		// Stock and cost come from the slowest resource. For example, 15 out of 60 gives 0.25, so
		// the gauge is a quarter full; zero progress hides the gauge.
		float progress = worstStock / worstCost;
		if (progress == 0f)
		{
			ConstructionGauge.Alpha = 0f;
			return;
		}
		ConstructionGauge.Alpha = 1f;
		ConstructionGauge.PercentRight = 100f * progress;
	}
}

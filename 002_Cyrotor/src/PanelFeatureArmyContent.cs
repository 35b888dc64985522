/*
 * Fills two labels of an army panel from the shown context once the base show step has finished.
 * When the context is an Army, the side label shows a dust upkeep title for the active player's
 * own army. For any other owner it shows an enemy or friendly title chosen from diplomatic state.
 * The count label then gets a singular or plural unit-count string, and any other context clears
 * both labels.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureArmyContent : GuiPanelFeature
{
	public PanelFeatureArmyContent()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "ArmyContent";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (context is Army)
		{
			Army army = context as Army;
			IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service != null);
			Empire empire = service.ActivePlayerController.Empire as Empire;
			if (army.Empire == empire)
			{
				// Upkeep is negated before formatting, so a MilitaryUpkeep of 12 reaches the
				// formatter as -12 and is shown beside the empire money upkeep symbol.
				ArmySideLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyOwnTitle"), AgeLocalizer.Instance.LocalizeString("%DustUpkeepTitle"), GuiFormater.FormatGui(-army.GetPropertyValue(SimulationProperties.MilitaryUpkeep), false, false, false, 1), base.GuiService.FormatSymbol(SimulationProperties.EmpireMoneyUpkeep));
			}
			else
			{
				// Only major empires are judged by diplomacy; an army of any other empire counts
				// as an enemy.
				bool isEnemy = false;
				if (army.Empire is MajorEmpire)
				{
					DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
					DiplomaticRelation relation = agency.GetDiplomaticRelation(army.Empire);
					// A missing relation or state leaves isEnemy false, so the army is shown as
					// friendly unless it is privateers.
					if (relation != null && relation.State != null)
					{
						// War, cold war and unknown relations count as hostile; any other state
						// counts as friendly.
						if (relation.State.Name == DiplomaticRelationState.Names.War || relation.State.Name == DiplomaticRelationState.Names.ColdWar || relation.State.Name == DiplomaticRelationState.Names.Unknown)
						{
							isEnemy = true;
						}
					}
				}
				else
				{
					isEnemy = true;
				}
				// Privateers are shown as enemies even when their owner is not hostile.
				if (isEnemy || army.IsPrivateers)
				{
					ArmySideLabel.Text = "%PanelFeatureArmyEnemyTitle";
				}
				else
				{
					ArmySideLabel.Text = "%PanelFeatureArmyFriendlyTitle";
				}
			}
			int count = army.StandardUnits.Count;
			// Counts above one use the plural string; zero and one both use the singular string,
			// with $Units replaced by the number.
			if (count > 1)
			{
				this.UnitsCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatPlural").Replace("$Units", count.ToString());
			}
			else
			{
				this.UnitsCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatSingle").Replace("$Units", count.ToString());
			}
		}
		else
		{
			ArmySideLabel.Text = string.Empty;
			this.UnitsCountLabel.Text = string.Empty;
		}
		yield break;
	}

	public AgePrimitiveLabel ArmySideLabel;

	public AgePrimitiveLabel UnitsCountLabel;
}

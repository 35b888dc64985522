using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Lets the player pick one of the empire's heroes, for a garrison (a city's governor, an army's
/// leader) or as a spy. Shown with the client that receives the choice ("ValidateHeroChoice"),
/// then, optionally, the garrison the hero goes to and whether a spy is picked. The heroes listed
/// are those that may go there: not captive, not healing, not already the garrison's, no garrison
/// under siege on either side, and, for a spy, none already infiltrating.
/// </summary>
public class HeroSelectionModalPanel : GuiPlayerControllerModalPanel
{
	public AgeTransform HeroesTable;

	public Transform HeroCardPrefab;

	public AgeControlButton SelectButton;

	private readonly List<Unit> heroes = new List<Unit>();

	private GameObject selectionValidatedClient;

	private DepartmentOfEducation departmentOfEducation;

	public IGarrison Garrison { get; private set; }

	public bool SpySelection { get; private set; }

	public Unit SelectedHero { get; private set; }

	/// <summary>
	/// The heroes the player may pick.
	/// </summary>
	public IList<Unit> Heroes
	{
		get
		{
			return this.heroes.AsReadOnly();
		}
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfEducation = (base.Empire != null) ? base.Empire.GetAgency<DepartmentOfEducation>() : null;
	}

	public override void Unbind()
	{
		this.departmentOfEducation = null;
		this.heroes.Clear();
		this.SelectedHero = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.heroes.Clear();
		if (this.departmentOfEducation != null)
		{
			this.heroes.AddRange(this.departmentOfEducation.Heroes.Where((Unit hero) => this.CanPick(hero)));
		}
		if (this.SelectedHero != null && !this.heroes.Contains(this.SelectedHero))
		{
			this.SelectedHero = null;
		}
		if (this.HeroesTable != null && this.HeroCardPrefab != null)
		{
			this.HeroesTable.ReserveChildren(this.heroes.Count, this.HeroCardPrefab, "Hero");
			this.HeroesTable.RefreshChildrenIList(this.heroes, this.RefreshHeroCard, true, false);
			this.HeroesTable.ArrangeChildren();
		}
		if (this.SelectButton != null)
		{
			this.SelectButton.AgeTransform.Enable = (this.SelectedHero != null);
		}
	}

	/// <summary>
	/// Picks the hero (one of those listed).
	/// </summary>
	public void SelectHero(Unit hero)
	{
		this.SelectedHero = this.heroes.Contains(hero) ? hero : null;
		if (this.SelectButton != null)
		{
			this.SelectButton.AgeTransform.Enable = (this.SelectedHero != null);
		}
	}

	/// <summary>
	/// Gives the hero picked to the client and closes.
	/// </summary>
	public void ValidateSelection()
	{
		if (this.SelectedHero == null)
		{
			return;
		}
		if (this.selectionValidatedClient != null)
		{
			this.selectionValidatedClient.SendMessage("ValidateHeroChoice", this.SelectedHero);
		}
		this.Hide(false);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.selectionValidatedClient = (parameters != null && parameters.Length > 0) ? (parameters[0] as GameObject) : null;
		this.Garrison = (parameters != null && parameters.Length > 1) ? (parameters[1] as IGarrison) : null;
		this.SpySelection = parameters != null && parameters.Length > 2 && parameters[2] is bool && (bool)parameters[2];
		this.SelectedHero = null;
		if (this.departmentOfEducation != null)
		{
			this.departmentOfEducation.HeroCollectionChange += this.DepartmentOfEducation_HeroCollectionChange;
		}
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (this.departmentOfEducation != null)
		{
			this.departmentOfEducation.HeroCollectionChange -= this.DepartmentOfEducation_HeroCollectionChange;
		}
		this.selectionValidatedClient = null;
		this.Garrison = null;
		yield return base.OnHide(instant);
	}

	private bool CanPick(Unit hero)
	{
		if (!DepartmentOfEducation.CanAssignHeroTo(hero, this.Garrison))
		{
			return false;
		}
		if (this.SpySelection)
		{
			DepartmentOfIntelligence departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
			if (departmentOfIntelligence != null && departmentOfIntelligence.GetHeroInfiltrationProcessusState(hero.GUID) != InfiltrationProcessus.InfiltrationState.None)
			{
				return false;
			}
		}
		return true;
	}

	private void RefreshHeroCard(AgeTransform tableitem, Unit hero, int index)
	{
		HeroCard heroCard = tableitem.GetComponent<HeroCard>();
		if (heroCard != null)
		{
			heroCard.Bind(new GuiHero(hero, null), base.Empire, base.gameObject);
			heroCard.RefreshContent(false);
		}
		AgeControlToggle toggle = tableitem.GetComponent<AgeControlToggle>();
		if (toggle != null)
		{
			toggle.OnSwitchObject = base.gameObject;
			toggle.OnSwitchMethod = "OnToggleHeroCB";
			toggle.OnSwitchDataObject = hero;
			toggle.State = (hero == this.SelectedHero);
		}
	}

	private void DepartmentOfEducation_HeroCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void OnToggleHeroCB(GameObject obj)
	{
		AgeControlToggle toggle = (obj != null) ? obj.GetComponent<AgeControlToggle>() : null;
		if (toggle != null)
		{
			this.SelectHero(toggle.State ? (toggle.OnSwitchDataObject as Unit) : null);
		}
	}

	private void OnSelectCB(GameObject obj)
	{
		this.ValidateSelection();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.Hide(false);
	}
}

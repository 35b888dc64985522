/*
 * Groups vault items that share one booster definition into a single GUI entry. The constructor
 * fixes the definition and a default class, and AddVaultBooster then collects items whose count is
 * the displayed Quantity. Category, icon, colour and name come from the definition and from a GUI
 * element that is looked up lazily by the definition name through the panel helper. Descriptors
 * come only from the effects whose prerequisites hold for the active player's empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class GuiStackedBooster : ICategoryProvider, IDescriptorEffectProvider
{
	public GuiStackedBooster(BoosterDefinition boosterDefinition)
	{
		this.BoosterDefinition = boosterDefinition;
		this.vaultBoosters = new List<VaultItem>();
		string boosterName = this.BoosterDefinition.Name.ToString();
		// A definition name containing Food or Industry gets ClassCity as its default class; every
		// other name gets ClassEmpire.
		if (boosterName.Contains("Food") || boosterName.Contains("Industry"))
		{
			this.defaultClass = "ClassCity";
			return;
		}
		this.defaultClass = "ClassEmpire";
	}

	Cyrotor.StaticString ICategoryProvider.Category
	{
		get
		{
			// Category and sub-category are forwarded from the definition through its explicit
			// ICategoryProvider implementation.
			return ((ICategoryProvider)this.BoosterDefinition).Category;
		}
	}

	Cyrotor.StaticString ICategoryProvider.SubCategory
	{
		get
		{
			return ((ICategoryProvider)this.BoosterDefinition).SubCategory;
		}
	}

	Cyrotor.StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return this.defaultClass;
		}
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(playerControllerRepositoryService != null);
		// Effects are checked against the active player's empire, so the returned descriptors can
		// differ between players viewing the same booster.
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		for (int i = 0; i < this.BoosterDefinition.Effects.Length; i++)
		{
			BoosterEffect boosterEffect = this.BoosterDefinition.Effects[i];
			if (Booster.CheckPrerequisites(boosterEffect, empire))
			{
				descriptors.AddRange(boosterEffect.SimulationDescriptors);
			}
		}
		return descriptors;
	}

	public BoosterDefinition BoosterDefinition { get; private set; }

	public int Quantity
	{
		get
		{
			// Each added vault item counts as one in the stack.
			return this.vaultBoosters.Count;
		}
	}

	public UnityEngine.Texture2D IconTexture
	{
		get
		{
			UnityEngine.Texture2D result;
			if (GuiPanelHelper.TryGetTextureFromIcon(this.BoosterGuiElement, GuiPanel.IconSize.LogoSmall, out result))
			{
				return result;
			}
			// Returns null when the element yields no small logo texture.
			return null;
		}
	}

	public UnityEngine.Color IconColor
	{
		get
		{
			ExtendedGuiElement extendedGuiElement = this.BoosterGuiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				return extendedGuiElement.Color;
			}
			return UnityEngine.Color.white;
		}
	}

	public string LocalizedName
	{
		get
		{
			return AgeLocalizer.Instance.LocalizeString(this.BoosterGuiElement.Title);
		}
	}

	private IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			// Resolved from the GUI service on first use, then reused for the lifetime of the
			// object.
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}

	private GuiElement BoosterGuiElement
	{
		get
		{
			// A failed lookup logs a warning and leaves the field null, so the lookup and the
			// warning repeat on every later access.
			if (this.boosterGuiElement == null && !this.GuiPanelHelper.TryGetGuiElement(this.BoosterDefinition.Name, out this.boosterGuiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the booster definition {0}", new object[]
				{
					this.BoosterDefinition.Name
				});
			}
			return this.boosterGuiElement;
		}
	}

	public void AddVaultBooster(VaultItem vaultBooster)
	{
		this.vaultBoosters.Add(vaultBooster);
	}

	/// <summary>
	/// Returns the earliest added item, or default(VaultItem) when the stack is empty.
	/// </summary>
	public VaultItem GetFirstAvailableVaultBooster()
	{
		if (this.vaultBoosters.Count > 0)
		{
			return this.vaultBoosters[0];
		}
		return default(VaultItem);
	}

	/// <summary>
	/// quantity must not exceed Quantity, because GetRange throws otherwise; an empty stack returns
	/// null rather than an empty list.
	/// </summary>
	public List<GameEntityGUID> GetFirstAvailableVaultBoostersGuids(int quantity)
	{
		if (this.vaultBoosters.Count > 0)
		{
			List<VaultItem> range = this.vaultBoosters.GetRange(0, quantity);
			return range.ConvertAll<GameEntityGUID>((VaultItem vaultItem) => vaultItem.GUID);
		}
		return null;
	}

	private List<VaultItem> vaultBoosters;

	private Cyrotor.StaticString defaultClass;

	private GuiElement boosterGuiElement;

	private IGuiPanelHelper guiPanelHelper;
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of the empire's heroes and of its vault: the heroes it has (assigned to a
/// garrison, locked after an injury, or captured), their skills, and the items kept in the vault
/// (boosters...).
/// </summary>
public class DepartmentOfEducation : Agency, IXmlSerializable
{
	private readonly List<VaultItem> vaultItems = new List<VaultItem>();

	public DepartmentOfEducation(global::Empire empire) : base(empire)
	{
	}

	public event CollectionChangeEventHandler VaultItemsCollectionChange;

	/// <summary>
	/// Puts the item in the vault (once) and tells it.
	/// </summary>
	public void AddVaultItem(VaultItem vaultItem)
	{
		if (vaultItem == null)
		{
			throw new ArgumentNullException("vaultItem");
		}
		if (this.vaultItems.Exists((VaultItem match) => match.GUID == vaultItem.GUID))
		{
			return;
		}
		this.vaultItems.Add(vaultItem);
		this.OnVaultItemsCollectionChange(CollectionChangeAction.Add, vaultItem);
	}

	/// <summary>
	/// The items of the vault that are of that kind (boosters...), in the order they came in.
	/// </summary>
	public List<VaultItem> GetVaultItems<T>() where T : ConstructibleElement
	{
		return this.vaultItems.Where((VaultItem vaultItem) => vaultItem.Constructible is T).ToList();
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.vaultItems.Clear();
	}

	private void OnVaultItemsCollectionChange(CollectionChangeAction action, VaultItem vaultItem)
	{
		if (this.VaultItemsCollectionChange != null)
		{
			this.VaultItemsCollectionChange(this, new CollectionChangeEventArgs(action, vaultItem));
		}
	}
}

/*
 * Keeps the ordered list of alteration components on one GameObject and routes named events
 * through it. AddAlteration looks the class name up in the AlterationData database and refuses a
 * duplicate or an incompatible entry. It then reuses or creates the component, copies public field
 * values from a configured prefab and removes any alterations the data annuls. Finally it inserts
 * the alteration, re-sorts by descending priority and calls OnAlterationAdded. NotifyEvent walks
 * that sorted list until an alteration answers Stop. RemoveAlteration takes one alteration out of
 * the list and destroys its component.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using UnityEngine;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using Cyrotor;

public class AlterationController : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Always kept sorted by CompareByPriority, which sets the order NotifyEvent uses.
    /// </summary>
    private List<Alteration> alterations = new List<Alteration>();
	/// <summary>
	/// Set once LoadAlterations has run, so later calls do nothing.
	/// </summary>
	protected bool alterationAlredyLoaded;

	internal class CompareByPriority : IComparer<Alteration>
	{
		public int Compare(Alteration a, Alteration b)
		{
			// Sorts by descending priority: with a at 100 and b at 10, Math.Sign(10 - 100) is -1,
			// so a comes first.
			return Math.Sign(b.Priority - a.Priority);
		}
	}

    public AlterationController()
    {
		alterationAlredyLoaded = false;
    }

    public ReadOnlyCollection<Alteration> Alterations
    {
        get
        {
            return this.alterations.AsReadOnly();
        }
    }

    /// <summary>
    /// The name must equal both the database key and the component's type name, because it is used
    /// for lookup, GetComponent and Type.GetType.
    /// </summary>
    public void AddAlteration(StaticString className)
    {
        IDatabase<AlterationData> dataBase = Databases.GetDatabase<AlterationData>(false);

        Diagnostics.Assert(dataBase != null);
        // Needed for AOE Callback don't add twice the same alteration.
        foreach (Alteration A in alterations)
	    {
            // Adding a name that is already registered only logs a warning and leaves the list
            // unchanged.
            if (A.Name == className)
            {
				Diagnostics.LogWarning("[Alteration] AddAlteration: alteration '" + (string)className + "' was added already.");
                return;
            }
	    }
        

        AlterationData alterationData;
        // When no entry is found, alterationData stays null and the alteration is still added, but
        // with its default priority and no prefab or annulation handling.
        if (dataBase.TryGetValue(className, out alterationData) && alterations != null)
        {
            /// Checking if some of the alterations already present are incompatible
            /// Not adding the alteration if class names match an entry in the alteration's Xml file "IncompatibleAlterations" list
            if (this.alterations != null)
            {
                foreach (Alteration A in alterations)
                {
                    if (alterationData.IncompatibleAlterations != null)
                    {
                        foreach (AlterationData.IncompatibleAlteration IA in alterationData.IncompatibleAlterations)
                        {
                            if (A.Name == IA.Name)
                            {
                                // An alteration that is already present and listed as incompatible
                                // blocks this one, silently.
                                return;
                            }

                        }
                    }
                }
            }
        }
        // Reuses a component already on the GameObject, which is how LoadAlterations registers
        // components placed in advance.
        Alteration alteration = this.gameObject.GetComponent(className.ToString()) as Alteration;

        if (alteration == null)
        {
            // Any exception while resolving or adding the type is swallowed; alteration then stays
            // null and nothing is registered.
            try
            {
                Type alterationType = Type.GetType(className.ToString());
                alteration = this.gameObject.AddComponent(alterationType) as Alteration;
            }
            catch
            {
            }
        }

        if (alteration != null)
        {
            alteration.AlterationData = alterationData;

            if (alterationData != null)
            {
                alteration.Priority = alteration.AlterationData.Priority;

                if (!string.IsNullOrEmpty(alterationData.PrefabPath))
                {
                    GameObject prefab = Resources.Load(alterationData.PrefabPath) as GameObject;

                    if (prefab != null)
                    {
                        Alteration prefabAlteration = prefab.GetComponent(typeof(Alteration)) as Alteration;

                        if (prefabAlteration != null)
                        {
                            // Copies each public instance field of the prefab's alteration onto
                            // the new one when it has a public field of the same name that can
                            // hold the value.
                            FieldInfo[] infos = prefabAlteration.GetType().GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);

                            for (int i = 0; i < infos.Length; i++)
                            {
                                FieldInfo targetInfo = alteration.GetType().GetField(infos[i].Name, BindingFlags.Public | BindingFlags.Instance);
                                if (targetInfo != null && targetInfo.FieldType.IsAssignableFrom(infos[i].FieldType))
                                {
                                    targetInfo.SetValue(alteration, infos[i].GetValue(prefabAlteration));
                                }
                            }
                        }
                    }
                }
                /// remove alteration if attribute annulationAlterations
                if (alterationData.AnnulationAlterations != null && alterationData.AnnulationAlterations.Length > 0)
                {
                    // Each annulled alteration is removed before this one joins the list.
                    for (int i = 0; i < alterationData.AnnulationAlterations.Length; i++)
                    {
                        RemoveAlteration((StaticString)alterationData.AnnulationAlterations[i].Name);
                    }
                }
            }

            this.alterations.Add(alteration);
            // Re-sorting after each insert keeps the list in priority order; equal priorities
            // compare as 0 and may end up in either order.
            this.alterations.Sort(new CompareByPriority());
            alteration.OnAlterationAdded();
        }

    }

	/// <summary>
	/// Registers the Alteration components already on the GameObject, going through AddAlteration
	/// so each gets its data and priority.
	/// </summary>
	public void LoadAlterations()
	{
		if (alterationAlredyLoaded == false)
		{
			Alteration[] AList = this.GetComponents<Alteration>();

			if (AList.Length > 0)
			{
				foreach (Alteration A in AList)
				{
					AddAlteration(A.Name);
				}
			}
			else
			{
				Diagnostics.Log("no alterations found");
			}

			alterationAlredyLoaded = true;
		}
	}

    /// <summary>
    /// Stops at the first alteration answering Stop; those later in the list do not receive the
    /// event.
    /// </summary>
    public void NotifyEvent(StaticString eventName, params object[] parameters)
    {
        if (alterations != null)
        {
            for (int index = 0; index < this.alterations.Count; index++)
            {
                if (this.alterations[index].HandleEvent(eventName, parameters) == Alteration.Response.Stop)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only the first entry with a matching name is removed; an unknown name does nothing.
    /// </summary>
    public void RemoveAlteration(StaticString className)
    {
        if (this.alterations != null)
        {
            for (int i = 0; i < this.alterations.Count; i++)
            {
                if (this.alterations[i].Name == className)
                {
                    // The alteration is notified before it leaves the list and before its
                    // component is destroyed.
                    this.alterations[i].OnAlterationRemoved();
                    this.alterations.RemoveAt(i);

                    // Looks up the component again by type name, and destroys it if found.
                    Alteration alteration = this.GetComponent(className.ToString()) as Alteration;

                    if (alteration != null)
                    {
                        Destroy(alteration);
                    }
                    return;
                }
            }
        }
    }

    public void Unload()
    {
    }
}

/*
 * Keeps the alterations on one GameObject in a list sorted by descending Priority and routes
 * events to them. AddAlteration looks up data by class name and rejects duplicates and
 * incompatible alterations. It then gets or adds the component of that type name, applies data and
 * prefab settings, removes the alterations the new one annuls, re-sorts the list and calls
 * OnAlterationAdded. LoadAlterations registers the alterations already attached, once.
 * RemoveAlteration drops one by name and destroys its component.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
using Object = UnityEngine.Object;

public class AlterationController : Cyrotor.Unity.Framework.Behaviour
{
	internal class CompareByPriority : IComparer<Alteration>
	{
		/// <summary>
		/// The reversed subtraction sorts high priority first. With a at 10 and b at 100,
		/// Math.Sign(90) is 1, so a goes after b.
		/// </summary>
		public int Compare(Alteration a, Alteration b)
		{
			return Math.Sign(b.Priority - a.Priority);
		}
	}

	private List<Alteration> alterations = new List<Alteration>();

	protected bool alterationAlredyLoaded;

	public ReadOnlyCollection<Alteration> Alterations
	{
		get
		{
			return this.alterations.AsReadOnly();
		}
	}

	public AlterationController()
	{
		this.alterationAlredyLoaded = false;
	}

	public void AddAlteration(StaticString className)
	{
		IDatabase<AlterationData> database = Databases.GetDatabase<AlterationData>(false);
		// A name already in the list makes the call a no-op, so the same alteration is not added
		// twice.
		foreach (Alteration existing in this.alterations)
		{
			if (existing.Name == className)
			{
				return;
			}
		}
		AlterationData alterationData;
		// Incompatibility is checked only when data exists; any listed name already present blocks
		// the add. Without data, alterationData stays null and the alteration is still added at
		// its default priority.
		if (database.TryGetValue(className, out alterationData) && this.alterations != null)
		{
			foreach (Alteration existing in this.alterations)
			{
				if (alterationData.IncompatibleAlterations != null)
				{
					AlterationData.IncompatibleAlteration[] incompatibleAlterations = alterationData.IncompatibleAlterations;
					for (int i = 0; i < incompatibleAlterations.Length; i++)
					{
						AlterationData.IncompatibleAlteration incompatibleAlteration = incompatibleAlterations[i];
						if (existing.Name == incompatibleAlteration.Name)
						{
							return;
						}
					}
				}
			}
		}
		// Unity finds the component by its type name, so an instance already attached is reused
		// rather than duplicated, as LoadAlterations relies on.
		Alteration alteration = base.gameObject.GetComponent(className.ToString()) as Alteration;
		if (alteration == null)
		{
			alteration = (base.gameObject.AddComponent(className.ToString()) as Alteration);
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
							// Copies every public instance field from the prefab's alteration onto
							// this instance. A field of the prefab's type that this instance's type
							// lacks is skipped.
							FieldInfo[] fields = prefabAlteration.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
							for (int i = 0; i < fields.Length; i++)
							{
								FieldInfo fieldInfo = fields[i];
								FieldInfo field = alteration.GetType().GetField(fieldInfo.Name, BindingFlags.Instance | BindingFlags.Public);
								if (field != null)
								{
									field.SetValue(alteration, fieldInfo.GetValue(prefabAlteration));
								}
							}
						}
					}
				}
				// Alterations annulled by the new one are removed by name before it is added to
				// the list.
				if (alterationData.AnnulationAlterations != null && alterationData.AnnulationAlterations.Length > 0)
				{
					for (int i = 0; i < alterationData.AnnulationAlterations.Length; i++)
					{
						this.RemoveAlteration(alterationData.AnnulationAlterations[i].Name);
					}
				}
			}
			this.alterations.Add(alteration);
			// Re-sorting after each add keeps NotifyEvent dispatching from the highest priority
			// down.
			this.alterations.Sort(new AlterationController.CompareByPriority());
			alteration.OnAlterationAdded();
		}
	}

	public void LoadAlterations()
	{
		if (this.alterationAlredyLoaded)
		{
			return;
		}
		Alteration[] components = base.GetComponents<Alteration>();
		if (components.Length > 0)
		{
			Alteration[] array = components;
			for (int i = 0; i < array.Length; i++)
			{
				Alteration alteration = array[i];
				this.AddAlteration(alteration.Name);
			}
		}
		this.alterationAlredyLoaded = true;
	}

	public void NotifyEvent(StaticString eventName, params object[] parameters)
	{
		if (this.alterations != null)
		{
			for (int i = 0; i < this.alterations.Count; i++)
			{
				// Dispatch follows list order, so a Stop from a higher-priority alteration hides
				// the event from all lower ones.
				if (this.alterations[i].HandleEvent(eventName, parameters) == Alteration.Response.Stop)
				{
					break;
				}
			}
		}
	}

	public void RemoveAlteration(StaticString className)
	{
		if (this.alterations != null)
		{
			for (int i = 0; i < this.alterations.Count; i++)
			{
				// Only the first match is removed. Unity defers Object.Destroy to the end of the
				// frame, and then the alteration's OnDestroy clears its services.
				if (this.alterations[i].Name == className)
				{
					this.alterations[i].OnAlterationRemoved();
					this.alterations.RemoveAt(i);
					Alteration alteration = base.GetComponent(className.ToString()) as Alteration;
					if (alteration != null)
					{
						Object.Destroy(alteration);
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

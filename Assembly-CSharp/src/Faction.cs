/*
 * Describes a faction: its name, its affinity, its affinity mapping and its trait references. It
 * is loaded either through XmlSerializer attributes or from a comma-joined string by Decode, and
 * Encode writes that string. EnumerableTraits collects the affinity, the mapping and the listed
 * traits, then repeatedly expands their sub-traits into one list with no duplicates. Clone
 * replaces a faction that carries the randomize marker trait with a copy of a randomly chosen
 * standard faction. GetDescriptors forwards each trait's simulation descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class Faction : IDisposable, IDatatableElement, ICloneable, IDescriptorEffectProvider
{
	[XmlIgnore]
	private FactionTrait[] traits;
	[XmlIgnore]
	private string localizedDescription = string.Empty;
	[XmlIgnore]
	private string localizedName = string.Empty;
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Affinity")]
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "FactionAffinity")]
	public XmlNamedReference Affinity {
		get;
		set;
	}
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "FactionAffinityMapping")]
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "AffinityMapping")]
	public XmlNamedReference AffinityMapping {
		get;
		set;
	}
	[XmlAttribute("Author")]
	public string Author {
		get;
		set;
	}
	/// <summary>
	/// These trait names act as markers inside TraitReferences: RandomFaction flags a faction that
	/// was picked at random, and RandomizeFaction flags one that Clone must replace.
	/// </summary>
	public static StaticString RandomFaction = new StaticString("TraitRandomFaction");
	public static StaticString RandomizeFaction = new StaticString("TraitRandomizeFaction");
	public StaticString DefaultClass {
		get {
			return "ClassEmpire";
		}
	}
	[XmlIgnore]
	public bool IsEditable {
		get;
		set;
	}
	[XmlAttribute("Hidden")]
	public bool IsHidden {
		get;
		set;
	}
	[XmlIgnore]
	public bool IsRandom {
		get {
			if (this.TraitReferences == null) {
				return false;
			}
			return Array.Exists<XmlNamedReference>(this.TraitReferences, (XmlNamedReference element) => {
				return element == Faction.RandomFaction;
			});
		}
		// The assigned value is ignored. Any assignment adds the RandomFaction marker if it is
		// missing, and nothing here removes it.
		protected set {
			bool hasRandomFaction = this.TraitReferences.Any((XmlNamedReference iterator) => iterator.Name == Faction.RandomFaction);
			if (!hasRandomFaction) {
				List<XmlNamedReference> references = new List<XmlNamedReference>();
				references.AddRange(this.TraitReferences);
				XmlNamedReference item = new XmlNamedReference(Faction.RandomFaction.ToString());
				references.Add(item);
				this.TraitReferences = references.ToArray();
			}
		}
	}
	[XmlAttribute("Standard")]
	public bool IsStandard {
		get;
		set;
	}
	[XmlIgnore]
	public string LocalizedDescription {
		get {
			// The description is looked up once and cached. An empty result, such as when there is
			// no GUI entry or no localization service, is looked up again on the next read.
			if (string.IsNullOrEmpty(this.localizedDescription)) {
				IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
				if (database != null) {
					GuiElement guiElement = null;
					if (database.TryGetValue(this.Name, out guiElement)) {
						this.localizedDescription = string.Empty;
						ILocalizationService service = Services.GetService<ILocalizationService>();
						if (service != null) {
							this.localizedDescription = service.Localize(guiElement.Description, string.Empty);
						}
					}
				}
			}
			return this.localizedDescription;
		}
		set {
			this.localizedDescription = value;
		}
	}
	[XmlIgnore]
	public string LocalizedName {
		get {
			// Same caching as LocalizedDescription, except the title goes through AgeLocalizer
			// instead of the localization service.
			if (string.IsNullOrEmpty(this.localizedName)) {
				IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
				if (database != null) {
					GuiElement guiElement = null;
					if (database.TryGetValue(this.Name, out guiElement)) {
						this.localizedName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
					}
				}
			}
			return this.localizedName;
		}
		set {
			this.localizedName = value;
		}
	}
	[XmlIgnore]
	public StaticString Name {
		get;
		set;
	}
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Trait")]
	public XmlNamedReference[] TraitReferences {
		get;
		set;
	}
	[XmlIgnore]
	public FactionTrait[] Traits {
		get {
			// Resolves the trait references into instances and caches them in the traits field.
			return XmlNamedReference.GetInstancesFromXmlReferences<FactionTrait>(this.TraitReferences, ref this.traits);
		}
	}
	[XmlAttribute("Name")]
	public string XmlSerializableName {
		get {
			return this.Name;
		}
		set {
			this.Name = value;
		}
	}
	[XmlIgnore]
	internal bool HasToBeRandomized {
		get {
			if (this.TraitReferences == null) {
				return false;
			}
			return Array.Exists<XmlNamedReference>(this.TraitReferences, (XmlNamedReference iterator) => iterator.Name == Faction.RandomizeFaction);
		}
	}
	public Faction()
	{
		this.IsEditable = false;
		this.IsHidden = false;
		this.IsStandard = true;
	}
	void IDisposable.Dispose()
	{
	}
	/// <summary>
	/// Fields are read by position: name, localized name, affinity, affinity mapping, then traits
	/// from index 4 onwards. For example, "A,B,C,D,T1" yields one trait, T1. With fewer than four
	/// fields the index error is caught and null is returned. Decoded factions are hidden and
	/// non-standard.
	/// </summary>
	public static Faction Decode(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullException("value");
		}
		Faction result;
		try
		{
			Faction faction = new Faction();
			faction.IsEditable = false;
			faction.IsHidden = true;
			faction.IsStandard = false;
			string[] fields = value.Split(Cyrotor.StringHelper.Separators, StringSplitOptions.None);
			faction.Name = fields[0];
			faction.LocalizedName = fields[1];
			faction.Affinity = new XmlNamedReference(fields[2]);
			faction.AffinityMapping = new XmlNamedReference(fields[3]);
			List<XmlNamedReference> references = new List<XmlNamedReference>();
			for (int i = 4; i < fields.Length; i++)
			{
				references.Add(new XmlNamedReference(fields[i]));
			}
			faction.TraitReferences = references.ToArray();
			result = faction;
		}
		catch
		{
			result = null;
		}
		return result;
	}
	/// <summary>
	/// Joins with a comma; Decode splits on Cyrotor.StringHelper.Separators, which must include the
	/// comma for the round trip to hold. Throws if Affinity or AffinityMapping is null.
	/// </summary>
	public static string Encode(Faction faction)
	{
		List<string> fields = new List<string>();
		fields.Add(faction.Name);
		fields.Add(faction.LocalizedName);
		fields.Add(faction.Affinity.Name);
		fields.Add(faction.AffinityMapping.Name);
		if (faction.TraitReferences != null)
		{
			fields.AddRange((from iterator in faction.TraitReferences
			select (string)iterator.Name).ToArray<string>());
		}
		return string.Join(",", fields.ToArray());
	}
	public static IEnumerable<FactionTrait> EnumerableTraits(Faction faction)
	{
		if (faction == null)
		{
			throw new ArgumentNullException("faction");
		}
		List<FactionTrait> list = new List<FactionTrait>();
		// The affinity and the affinity mapping are resolved and added to the trait list alongside
		// the listed traits.
		if (faction.Affinity != null)
		{
			IDatabase<FactionAffinity> database = Databases.GetDatabase<FactionAffinity>(true);
			FactionAffinity factionAffinity = null;
			if (database.TryGetValue(faction.Affinity, out factionAffinity))
			{
				list.Add(factionAffinity);
			}
		}
		if (faction.AffinityMapping != null)
		{
			IDatabase<FactionTrait> traitDatabase = Databases.GetDatabase<FactionTrait>(true);
			FactionTrait factionTrait = null;
			if (traitDatabase.TryGetValue(faction.AffinityMapping, out factionTrait))
			{
				list.Add(factionTrait);
			}
		}
		FactionTrait[] traits = faction.Traits;
		if (traits != null)
		{
			for (int i = 0; i < traits.Length; i++)
			{
				list.Add(traits[i]);
			}
		}
		// Duplicates are removed before expansion so each trait's sub-traits are gathered only
		// once.
		list = list.Distinct<FactionTrait>().ToList<FactionTrait>();
		int nextIndex = 0;
		List<FactionTrait> subTraits = new List<FactionTrait>();
		// nextIndex keeps its position across passes, so each pass expands only traits added by the
		// previous pass; the loop ends when a pass adds nothing, which also stops on cycles.
		do
		{
			subTraits.Clear();
			while (nextIndex < list.Count)
			{
				FactionTrait factionTrait = list[nextIndex];
				if (factionTrait != null)
				{
					if (factionTrait.SubTraitReferences != null && factionTrait.SubTraitReferences.Length > 0)
					{
						subTraits.AddRange(factionTrait.SubTraits);
					}
				}
				nextIndex++;
			}
			subTraits = subTraits.Distinct<FactionTrait>().ToList<FactionTrait>();
			list.AddRange(from iterator in subTraits
			where !list.Contains(iterator)
			select iterator);
		}
		while (subTraits.Count != 0);
		return list;
	}
	public virtual object Clone()
	{
		// A randomizing faction is swapped for a clone of a random standard, visible faction.
		// Candidates that randomize themselves are excluded, so the nested Clone never recurses
		// again. The candidate list must not be empty.
		if (this.HasToBeRandomized)
		{
			IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
			if (database != null)
			{
				List<Faction> candidates = new List<Faction>();
				foreach (Faction current in database.GetValues())
				{
					if (current.IsStandard && !current.IsHidden && !current.HasToBeRandomized)
					{
						candidates.Add(current);
					}
				}
				
				Faction result = candidates[UnityEngine.Random.Range(0, candidates.Count)].Clone() as Faction;
				result.IsRandom = true;
				return result;
			}
			return null;
		}
		// MemberwiseClone is shallow, so the copy shares TraitReferences and the cached traits
		// array with the original.
		return base.MemberwiseClone();
	}
	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		int num;
		// Traits is read again on every pass, and null entries are skipped.
		for (int index = 0; index < this.Traits.Length; index = num + 1)
		{
			FactionTrait faction = this.Traits[index];
			if (faction != null)
			{
				foreach (SimulationDescriptor descriptor in faction.GetDescriptors())
				{
					yield return descriptor;
				}
			}
			num = index;
		}
		yield break;
	}
}

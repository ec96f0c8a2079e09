/*
 * Holds a named set of numeric weights for one targeting strategy, together with a list of name
 * filters, read from XML as a data table element. XML attributes are mapped to StaticString
 * properties through string shadow properties. Weight values are read as text, divided by 100 when
 * parsed, and found by key with GetWeight. MatchStrategy tells whether an entry applies to a given
 * strategy, and an entry with the catch-all strategy name applies to every strategy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class BattleTargetingUnitBehaviorWeight : IDatatableElement
{
	public BattleTargetingUnitBehaviorWeight()
	{
		// Filters starts as an empty list because the XML setter appends to it rather than
		// assigning a new list.
		this.Filters = new List<StaticString>();
	}

	[XmlIgnore]
	public StaticString Name {
		get;
		set;
	}

	[XmlIgnore]
	public List<StaticString> Filters {
		get;
		set;
	}

	[XmlAttribute("Filter")]
	public string XmlSerializableFilter {
		get {
			if (this.Filters != null) {
				System.String str = System.String.Empty;
				foreach (StaticString s in this.Filters) {
					// Each filter is followed by a space, so filters A and B serialize as "A B "
					// with a trailing space; the setter skips empty pieces, so this reads back as
					// the same two filters.
					str += s.ToString () + " ";
				}
				return str;
			}
			return System.String.Empty;
		}
		set {
			// Splitting on single spaces turns runs of spaces into empty pieces, which are
			// skipped; setting the attribute twice adds to the existing filters instead of
			// replacing them.
			string[] split = value.Split (new char[]{ ' ' });
			foreach (string s in split) {
				if (String.IsNullOrEmpty (s))
					continue;
				this.Filters.Add (new StaticString (s));
			}
		}
	}

	[XmlElement("Weight")]
	public Weight[] Weights {
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			if (this.Name != null)
			{
				return this.Name.ToString();
			}
			return String.Empty;
		}
		set
		{
			this.Name = new StaticString(value);
		}
	}
		
	/// <summary>
	/// Strategy value that MatchStrategy treats as matching every requested strategy.
	/// </summary>
	protected static StaticString matchAllStartegy = new StaticString ("BattleTargetingStrategyAll");

	[XmlIgnore]
	public StaticString Strategy {
		get;
		set;
	}

	[XmlAttribute("Strategy")]
	public string XmlSerializableStrategy
	{
		get
		{
			if (this.Strategy != null)
			{
				return this.Strategy.ToString();
			}
			return String.Empty;
		}
		set
		{
			// The prefix is added on read, so the attribute "All" becomes
			// "BattleTargetingStrategyAll", the catch-all value; the getter returns the full
			// prefixed name.
			this.Strategy = new StaticString ("BattleTargetingStrategy"+value);
		}
	}

	public Weight[] GetWeights()
	{
		if (this.Weights == null)
		{
			// An empty array instead of null lets callers iterate without a null check.
			return new Weight[0];
		}
		return this.Weights;
	}

	public float GetWeight(string weightName)
	{
		// Linear scan in which the first matching key wins when keys repeat; an unknown key yields
		// 0.
		for (int i = 0; i < this.Weights.Length; i++)
		{
			if (this.Weights[i].Key == weightName)
			{
				return this.Weights[i].ValueAsFloat;
			}
		}
		return 0f;
	}

	public bool MatchStrategy(StaticString battleTargetingStrategy)
	{
		// An entry whose Strategy is the catch-all matches any argument; otherwise the names must
		// be equal.
		return battleTargetingStrategy == this.Strategy || this.Strategy == matchAllStartegy;
	}

	public override string ToString()
	{
		string str = System.String.Format ("BattleTargetingUnitBehaviorWeight Name={0}\n", this.XmlSerializableName);
		str += System.String.Format ("    Strategy={0}\n", this.XmlSerializableStrategy);
		foreach (Weight w in this.Weights)
		{
			str += System.String.Format ("    {0}\n", w.ToString ());
		}
		return str;
	}
		
	public class Weight
	{
		public Weight()
		{
		}
		public Weight(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string Key {
			get {
				if (this.Name != null) {
					return this.Name.ToString ();
				}
				return String.Empty;
			}
			set {
				this.Name = new StaticString (value);
			}
		}

		protected string stringValue;
		[XmlText]
		public string Value {
			get {
				return this.stringValue;
			}
			set {
				this.stringValue = value;
				if (String.IsNullOrEmpty (value)) {
					this.ValueAsFloat = 0;
				} else {
					try {
						// The text is read as a percentage: "50" becomes 0.5, while text that
						// cannot be parsed gives 0 and Value keeps the raw text.
						this.ValueAsFloat = float.Parse (this.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
					} catch {
						this.ValueAsFloat = 0;
					}
				}
			}
		}

		[XmlIgnore]
		public float ValueAsFloat { get; set; }

		public override string ToString ()
		{
			return String.Format ("{0}={1}", this.Key, this.Value);
		}
	}
}

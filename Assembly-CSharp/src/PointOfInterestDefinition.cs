/*
 * Holds one point of interest on the map: a template name, a grid position, and string properties
 * where per-instance overrides shadow the template's values. Binary loading sets the name,
 * position and overrides but not the PointOfInterestTemplate object, so that object must be
 * assigned before lookups can fall back to template values. ContainsKey, TryGetValue and
 * GetPropertiesAsEnumerator all check overrides first and the template second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.IO;

public class PointOfInterestDefinition : IBinarySerializable
{
	public StaticString PointOfInterestTemplateName {
		get;
		set;
	}

	public PointOfInterestTemplate PointOfInterestTemplate {
		get;
		set;
	}

	public WorldPosition WorldPosition {
		get;
		set;
	}

	public Dictionary<StaticString, string> Overrides {
		get {
			return this.overrides;
		}
	}

	public PointOfInterestDefinition()
	{
	}

	/// <summary>
	/// Reads the name, x, y, a count, then that many key/value string pairs. Overrides are cleared
	/// first so an instance can be reloaded, and a repeated key throws from Add.
	/// </summary>
	void IBinarySerializable.Deserialize(BinaryReader reader)
	{
		this.PointOfInterestTemplateName = (StaticString)reader.ReadString();
		int x = reader.ReadInt32();
		int y = reader.ReadInt32();
		this.WorldPosition = new WorldPosition(x, y);
		this.overrides.Clear();
		int overrideCount = reader.ReadInt32();
		for (int i = 0; i < overrideCount; i++)
		{
			string key = reader.ReadString();
			string value = reader.ReadString();
			this.overrides.Add((StaticString)key, value);
		}
	}

	void IBinarySerializable.Serialize(BinaryWriter writer)
	{
		throw new NotSupportedException("Serialization is not supported.");
	}

	public bool ContainsKey(StaticString key)
	{
		return this.overrides.ContainsKey(key) || (this.PointOfInterestTemplate != null && this.PointOfInterestTemplate.Properties.ContainsKey(key));
	}

	/// <summary>
	/// Lazily yields the overrides, then only those template entries whose keys are not overridden.
	/// With override Type=A and template Type=B, Level=1, it yields Type=A and Level=1.
	/// </summary>
	public IEnumerable<KeyValuePair<StaticString, string>> GetPropertiesAsEnumerator()
	{
		using (var enumerator = this.overrides.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<StaticString, string> kvp = enumerator.Current;
				yield return kvp;
			}
		}
		if (this.PointOfInterestTemplate != null)
		{
			using (Dictionary<StaticString, string>.Enumerator templateEnumerator = this.PointOfInterestTemplate.Properties.GetEnumerator())
			{
				while (templateEnumerator.MoveNext())
				{
					KeyValuePair<StaticString, string> templateProperty = templateEnumerator.Current;
					if (!this.overrides.ContainsKey(templateProperty.Key))
					{
						yield return templateProperty;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// A miss in the overrides leaves value null before the template is tried. With no template,
	/// value stays null and false is returned.
	/// </summary>
	public bool TryGetValue(StaticString key, out string value)
	{
		return this.overrides.TryGetValue(key, out value) || (this.PointOfInterestTemplate != null && this.PointOfInterestTemplate.Properties.TryGetValue(key, out value));
	}

	private Dictionary<StaticString, string> overrides = new Dictionary<StaticString, string>();
}

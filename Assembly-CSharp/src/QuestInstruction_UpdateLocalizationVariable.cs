/*
 * Sets one localization variable on a quest, travelling as two strings, key then value, in the
 * same order for Serialize and Deserialize.
 */
using Cyrotor.Unity.Localization;
using System.IO;

public class QuestInstruction_UpdateLocalizationVariable : QuestInstruction
{
	public string LocalizationKey
	{
		get;
		set;
	}

	public string Value
	{
		get;
		set;
	}

	public QuestInstruction_UpdateLocalizationVariable(string localizationKey, string value)
	{
		this.LocalizationKey = localizationKey;
		this.Value = value;
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.LocalizationKey = reader.ReadString();
		this.Value = reader.ReadString();
	}

	public override bool Execute(Quest quest)
	{
		string localizedValue = AgeLocalizer.Instance.LocalizeString(this.Value);
		// When localizing gives nothing, the raw value is stored, so a value with no translation
		// still shows as written.
		if (string.IsNullOrEmpty(localizedValue))
		{
			quest.LocalizationVariables[this.LocalizationKey] = this.Value;
		}
		else
		{
			quest.LocalizationVariables[this.LocalizationKey] = localizedValue;
		}
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.LocalizationKey);
		writer.Write(this.Value);
	}
}

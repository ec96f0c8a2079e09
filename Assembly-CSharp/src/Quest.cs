/*
 * Holds the runtime state of one quest: its definition, its rewards, its overall and per-step
 * states, its start and completion turns, integer quest variables and string localization
 * variables. The constructors build a quest from a definition and give it one step state per
 * defined step. ReadXml rebuilds the same state from the layout that WriteXml produces: attributes
 * on the quest element, then the StepStates, QuestVariables, QuestLocalizationVariables and
 * QuestRewards sections, each with a Count attribute that sizes the reading loop. Step lookups by
 * name go through the definition's Steps array, and quest variables take priority over the
 * definition's progression start values.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

public class Quest : IXmlSerializable, IGameEntity
{
	public int EmpireBits { get; set; }

	public GameEntityGUID GUID { get; private set; }

	public QuestDefinition QuestDefinition { get; set; }

	public QuestReward[] QuestRewards { get; set; }

	public QuestState QuestState { get; set; }

	public QuestState[] StepStates { get; private set; }

	public int TurnWhenCompleted { get; set; }

	public int TurnWhenStarted { get; set; }
	
	public Dictionary<StaticString, QuestRegisterVariable> QuestVariables { get; private set; }

	public Dictionary<string, string> LocalizationVariables { get; private set; }

	/// <summary>
	/// Leaves every collection empty rather than null, so the lookup and serialization loops never
	/// meet a null collection from this constructor. Both turn counters stay at -1 until they are
	/// assigned or read from XML.
	/// </summary>
	public Quest()
	{
		this.EmpireBits = 0;
		this.GUID = (GameEntityGUID)0UL;
		this.QuestDefinition = null;
		this.QuestRewards = new QuestReward[0];
		this.QuestState = QuestState.Unstarted;
		this.QuestVariables = new Dictionary<StaticString, QuestRegisterVariable>();
		this.LocalizationVariables = new Dictionary<string, string>();
		this.StepStates = new QuestState[0];
		this.TurnWhenStarted = -1;
		this.TurnWhenCompleted = -1;
	}

	/// <summary>
	/// Requires a non-null questDefinition, because its Steps array is read at once.
	/// </summary>
	public Quest(GameEntityGUID questGUID, QuestDefinition questDefinition) : this()
	{
		this.EmpireBits = 0;
		this.GUID = questGUID;
		this.QuestDefinition = questDefinition;
		// StepStates.Length matches the definition's step count, with every entry Unstarted; for
		// example, three steps give [Unstarted, Unstarted, Unstarted]. A definition whose Steps is
		// null gives an empty array.
		if (this.QuestDefinition.Steps != null)
		{
			this.StepStates = new QuestState[this.QuestDefinition.Steps.Length];
			for (int i = 0; i < this.QuestDefinition.Steps.Length; i++)
			{
				this.StepStates[i] = QuestState.Unstarted;
			}
		}
		else
		{
			this.StepStates = new QuestState[0];
		}
	}

    /// <summary>
    /// Stores the given reward array itself, after the two-argument constructor has sized the step
    /// states. A null array is later written as a QuestRewards section with Count 0.
    /// </summary>
    public Quest(GameEntityGUID questGUID, QuestDefinition questDefinition, QuestReward[] questRewards)
        : this(questGUID, questDefinition)
    {
        this.QuestRewards = questRewards;
    }

    /// <summary>
    /// Does a linear search over the definition's steps and returns the index of the first step
    /// whose name equals stepName. A null or empty name, or a definition without steps, returns -1
    /// at once, and so does a name with no match. Example: for steps named A, B and C, stepName B
    /// returns 1. QuestDefinition is dereferenced, so the quest needs a definition.
    /// </summary>
    public int GetStepIndexByName(StaticString stepName)
    {
        if (StaticString.IsNullOrEmpty(stepName) || this.QuestDefinition.Steps == null)
        {
            return -1;
        }
        for (int i = 0; i < this.QuestDefinition.Steps.Length; i++)
        {
            if (stepName == this.QuestDefinition.Steps[i].Name)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Resolves a step's current progression value in this order: a quest variable stored under the
    /// step's name, then the start value of that step's progression range, then -1. Example: if a
    /// variable named after the step holds 4 and the range starts at 0, the result is 4; without
    /// that variable it is 0; for an unknown step name it is -1.
    /// </summary>
    public int GetStepProgressionValueByName(StaticString stepName)
    {
        QuestRegisterVariable questRegisterVariable;
        if (this.QuestVariables.TryGetValue(stepName, out questRegisterVariable))
        {
            return questRegisterVariable.Value;
        }
        QuestStepProgressionRange stepProgressionRangeByName = this.GetStepProgressionRangeByName(stepName);
        // A step that exists but has no progression range also falls through to -1.
        if (stepProgressionRangeByName != null)
        {
            return stepProgressionRangeByName.StartValue;
        }
        return -1;
    }

    /// <summary>
    /// Returns the named step's ProgressionRange, or null when GetStepIndexByName reports -1. The
    /// step's own range may also be null.
    /// </summary>
    public QuestStepProgressionRange GetStepProgressionRangeByName(StaticString stepName)
    {
        int stepIndexByName = this.GetStepIndexByName(stepName);
        if (stepIndexByName != -1)
        {
            return this.QuestDefinition.Steps[stepIndexByName].ProgressionRange;
        }
        return null;
    }

	/// <summary>
	/// Reads back the layout WriteXml writes, in the same order. Every section is entered with
	/// ReadStartElement by name, so each must be present even when it is empty. The quest element's
	/// attributes are read first, while the reader is still on that element.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		this.GUID = reader.GetAttribute<ulong>("GUID");
		this.EmpireBits = reader.GetAttribute<int>("EmpireBits");
		this.QuestState = (QuestState)reader.GetAttribute<int>("QuestState");
		this.TurnWhenStarted = reader.GetAttribute<int>("TurnWhenStarted");
		this.TurnWhenCompleted = reader.GetAttribute<int>("TurnWhenCompleted");
		string questDefinitionName = reader.GetAttribute("QuestDefinitionName");
		// The definition is resolved by name through the QuestDefinition database. If no database
		// is available, QuestDefinition keeps whatever value it had before this call.
		IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(false);
		if (database != null)
		{
			this.QuestDefinition = database.GetValue(questDefinitionName);
		}
        // Moves past the quest element's start tag. Each section's Count attribute is then read
        // while the reader is on that section's start tag, before it is entered.
        reader.ReadStartElement();
        int stepStateCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("StepStates");
        // The array length comes from the saved count, not from QuestDefinition.Steps, so the two
        // lengths can differ.
        this.StepStates = new QuestState[stepStateCount];
        for (int i = 0; i < stepStateCount; i++)
        {
            this.StepStates[i] = (QuestState)reader.ReadElementString<int>("StepState");
        }
        reader.ReadEndElement("StepStates");
        int questVariableCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestVariables");
        // Clearing first lets ReadXml run on a quest that already holds variables. Dictionary.Add
        // still throws ArgumentException if the save holds the same name twice.
        this.QuestVariables.Clear();
        for (int j = 0; j < questVariableCount; j++)
        {
            string variableName = reader.GetAttribute("Name");
            int value = reader.ReadElementString<int>("QuestVariable");
            this.QuestVariables.Add(variableName, new QuestRegisterVariable(value));
        }
        reader.ReadEndElement("QuestVariables");
        int localizationVariableCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestLocalizationVariables");
        // As with quest variables, existing entries are cleared first, and a repeated name throws.
        this.LocalizationVariables.Clear();
        for (int k = 0; k < localizationVariableCount; k++)
        {
            string variableName = reader.GetAttribute("Name");
            string localizationValue = reader.ReadElementString("QuestLocalizationVariable");
            this.LocalizationVariables.Add(variableName, localizationValue);
        }
        reader.ReadEndElement("QuestLocalizationVariables");
        int rewardCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestRewards");
        this.QuestRewards = new QuestReward[rewardCount];
        for (int l = 0; l < rewardCount; l++)
        {
            // Every slot gets a QuestReward object, even when the saved element has no droppables.
            // Such a reward keeps its default StepNumber, Hidden and Droppables, because they are
            // assigned only when droppableCount is above zero.
            QuestReward questReward = null;
            int stepNumber = reader.GetAttribute<int>("StepNumber");
            int droppableCount = reader.GetAttribute<int>("Count");
            bool hidden = reader.GetAttribute<bool>("Hidden");
            reader.ReadStartElement("QuestReward");
            questReward = new QuestReward();
            if (droppableCount > 0)
            {
                questReward.StepNumber = stepNumber;
                questReward.Droppables = new IDroppable[droppableCount];
                questReward.Hidden = hidden;
                for (int m = 0; m < droppableCount; m++)
                {
                    // The element name is captured before the droppable reads its own content, so
                    // the matching end tag or skip can still name it afterwards.
                    string name = reader.Reader.Name;
                    Type type = null;
                    // Any failure while resolving the saved type name is swallowed and leaves type
                    // null. The element is then skipped and that Droppables slot stays null.
                    try
                    {
                        string assemblyQualifiedName = reader.GetAttribute("AssemblyQualifiedName");
                        type = Type.GetType(assemblyQualifiedName);
                    }
                    catch
                    {
                    }
                    // Only types that are both IDroppable and IXmlSerializable are created.
                    // Passing true lets CreateInstance also use a non-public parameterless
                    // constructor.
                    if (type != null && typeof(IDroppable).IsAssignableFrom(type) && typeof(IXmlSerializable).IsAssignableFrom(type))
                    {
                        IXmlSerializable xmlSerializable = Activator.CreateInstance(type, true) as IXmlSerializable;
                        if (xmlSerializable != null)
                        {
                            // The droppable reads its own content, and then the enclosing element
                            // is closed.
                            xmlSerializable.ReadXml(reader);
                            reader.ReadEndElement(name);
                        }
                        else
                        {
                            reader.Skip(name);
                        }
                        questReward.Droppables[m] = (xmlSerializable as IDroppable);
                    }
                    else
                    {
                        reader.Skip(name);
                    }
                }
            }
            reader.ReadEndElement("QuestReward");
            this.QuestRewards[l] = questReward;
        }
        reader.ReadEndElement("QuestRewards");
    }

	/// <summary>
	/// Writes every quest attribute before any child element, because attributes must sit on the
	/// start tag. QuestDefinition must be non-null, since its Name is written. A null collection
	/// still produces its section, with Count 0, so ReadXml finds every section it expects.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", this.GUID);
		writer.WriteAttributeString<int>("EmpireBits", this.EmpireBits);
		writer.WriteAttributeString<StaticString>("QuestDefinitionName", this.QuestDefinition.Name);
		writer.WriteAttributeString<int>("QuestState", (int)this.QuestState);
		writer.WriteAttributeString<int>("TurnWhenStarted", this.TurnWhenStarted);
		writer.WriteAttributeString<int>("TurnWhenCompleted", this.TurnWhenCompleted);
		writer.WriteStartElement("StepStates");
		if (this.StepStates != null)
		{
			writer.WriteAttributeString<int>("Count", this.StepStates.Length);
			for (int i = 0; i < this.StepStates.Length; i++)
			{
				writer.WriteElementString<int>("StepState", (int)this.StepStates[i]);
			}
		}
		else
		{
            writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("QuestVariables");
		if (this.QuestVariables != null)
		{
			writer.WriteAttributeString<int>("Count", this.QuestVariables.Count);
			foreach (KeyValuePair<StaticString, QuestRegisterVariable> questVariable in QuestVariables)
			{
				writer.WriteStartElement("QuestVariable");
				writer.WriteAttributeString<StaticString>("Name", questVariable.Key);
				writer.WriteString<int>(questVariable.Value.Value);
				writer.WriteEndElement();
			}
		}
		else
		{
            writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("QuestLocalizationVariables");
		if (this.LocalizationVariables != null)
		{
			writer.WriteAttributeString<int>("Count", this.LocalizationVariables.Count);
			foreach (KeyValuePair<string, string> localizationVariable in LocalizationVariables)
			{
				writer.WriteStartElement("QuestLocalizationVariable");
				writer.WriteAttributeString("Name", localizationVariable.Key);
				writer.WriteString(localizationVariable.Value);
				writer.WriteEndElement();
			}
		}
		else
		{
            writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("QuestRewards");
		if (this.QuestRewards != null)
		{
			writer.WriteAttributeString<int>("Count", this.QuestRewards.Length);
			for (int i = 0; i < this.QuestRewards.Length; i++)
			{
				// A reward without droppables is written as a bare QuestReward element with no
				// attributes, so its StepNumber and Hidden values are not saved.
				if (this.QuestRewards[i].Droppables == null || this.QuestRewards[i].Droppables.Length == 0)
				{
					writer.WriteStartElement("QuestReward");
					writer.WriteEndElement();
				}
				else
				{
					writer.WriteStartElement("QuestReward");
					writer.WriteAttributeString<int>("StepNumber", this.QuestRewards[i].StepNumber);
					writer.WriteAttributeString<int>("Count", this.QuestRewards[i].Droppables.Length);
					writer.WriteAttributeString<bool>("Hidden", this.QuestRewards[i].Hidden);
					for (int j = 0; j < this.QuestRewards[i].Droppables.Length; j++)
					{
						writer.WriteStartElement("Droppable");
						IDroppable droppable = this.QuestRewards[i].Droppables[j];
						// A null droppable keeps its place in the Count but is written with no
						// content.
						if (droppable == null)
						{
							writer.WriteAttributeString("AssemblyQualifiedName", string.Empty);
						}
						else
						{
							// The assembly-qualified type name lets ReadXml recreate the same
							// concrete type through Type.GetType. The droppable then writes its
							// own content, because IDroppable converts implicitly to
							// IXmlSerializable here.
							writer.WriteAttributeString("AssemblyQualifiedName", droppable.GetType().AssemblyQualifiedName);
							IXmlSerializable xmlSerializable = this.QuestRewards[i].Droppables[j];
							xmlSerializable.WriteXml(writer);
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
		}
		else
		{
            writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
	}

	public void OnStepProgressionChange(QuestStep step, int progressionValue)
	{
		QuestStepProgressionRange stepProgressionRangeByName = GetStepProgressionRangeByName(step.Name);
	}
}

using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Quest state held as a behaviour tree, with named variables and an instruction queue, saved to
/// and loaded from XML.
/// </summary>
public class QuestBehaviour : BehaviourTree, Cyrotor.Xml.Serialization.IXmlSerializable {
	/// <summary>
	/// Used for loading; Quest, Initiator and Root are not set here, so ReadXml or the internal
	/// setters must fill them before use.
	/// </summary>
	public QuestBehaviour() {
		this.QuestVariables = new List<QuestVariable>();
		this.PendingInstructions = new Queue<QuestInstruction>();
		this.State = State.Running;
	}

	/// <summary>
	/// The base call reads quest.QuestDefinition before the null check below runs, so a null quest
	/// fails there and not with ArgumentNullException.
	/// </summary>
	public QuestBehaviour(Quest quest, Empire initiator, QuestVariable[] questVariables, QuestInstruction[] pendingInstructions)
		: base(quest.QuestDefinition.Root, true) {
		if (quest == null) {
			throw new ArgumentNullException("quest");
		}
		this.Quest = quest;
		if (initiator == null) {
			throw new ArgumentNullException("initiator");
		}
		this.Initiator = initiator;
		if (questVariables == null) {
			throw new ArgumentNullException("questVariables");
		}
		this.QuestVariables = new List<QuestVariable>(questVariables);
		// pendingInstructions is not checked for null, unlike the other arguments.
		this.PendingInstructions = new Queue<QuestInstruction>(pendingInstructions);
		// Each step adds a counter variable named after the step, starting at its progression
		// range's StartValue, or 0 when the step has none.
		if (this.Quest.QuestDefinition.Steps != null) {
			for (int i = 0; i < this.Quest.QuestDefinition.Steps.Length; i++) {
				int value = 0;
				QuestStepProgressionRange questStepProgressionRangeByName = this.Quest.GetStepProgressionRangeByName(this.Quest.QuestDefinition.Steps[i].Name);
				if (questStepProgressionRangeByName != null) {
					value = questStepProgressionRangeByName.StartValue;
				}
				StaticString name = this.Quest.QuestDefinition.Steps[i].Name;
				QuestVariable item = new QuestVariable(name, new QuestRegisterVariable(value));
				this.QuestVariables.Add(item);
			}
		}
		this.State = State.Running;
	}

	public Empire Initiator {
		get;
		private set;
	}

	public Queue<QuestInstruction> PendingInstructions {
		get;
		private set;
	}

	public Quest Quest {
		get;
		internal set;
	}

	public List<QuestVariable> QuestVariables {
		get;
		internal set;
	}

	public State State {
		get;
		private set;
	}

	public static System.Xml.Serialization.XmlSerializer XmlSerializer {
		get;
		set;
	}

	/// <summary>
	/// Instructions queued during the last tick are dropped, so the queue only ever holds what this
	/// tick pushes. Once the tree leaves Running it is never run again and its final state keeps
	/// being returned.
	/// </summary>
	public override State Execute(params object[] parameters) {
		this.PendingInstructions.Clear();
		if (this.State == State.Running) {
			this.State = base.Root.Execute(this, parameters);
		}
		return this.State;
	}

	public QuestVariable GetQuestVariableByName(StaticString varName) {
		// With duplicate names the first match in list order wins.
		return this.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == varName);
	}

	/// <summary>
	/// Gives a direct T, or else the first element of a sequence of T or of objects castable to T.
	/// An empty sequence or a failed cast gives false and default(T).
	/// </summary>
	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out T varValue) {
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName != null) {
			if (questVariableByName.Object is T) {
				varValue = (T)((object)questVariableByName.Object);
				return true;
			}
			if (questVariableByName.Object is IEnumerable<T>) {
				IEnumerable<T> enumerable = questVariableByName.Object as IEnumerable<T>;
				if (enumerable != null) {
					IEnumerator<T> enumerator = enumerable.GetEnumerator();
					if (enumerator.MoveNext()) {
						varValue = enumerator.Current;
						return true;
					}
				}
			}
			if (questVariableByName.Object is IEnumerable<object>) {
				IEnumerable<object> enumerable2 = questVariableByName.Object as IEnumerable<object>;
				try {
					// Cast is lazy, so a bad element only throws on MoveNext, inside the try.
					IEnumerable<T> enumerable3 = enumerable2.Cast<T>();
					if (enumerable3 != null) {
						IEnumerator<T> enumerator2 = enumerable3.GetEnumerator();
						if (enumerator2.MoveNext()) {
							varValue = enumerator2.Current;
							return true;
						}
					}
				}
				catch {
					varValue = default(T);
					return false;
				}
			}
		}
		varValue = default(T);
		return false;
	}

	public override void Release() {
		base.Release();
		this.Initiator = null;
		this.Quest = null;
		this.QuestVariables.Clear();
		this.PendingInstructions.Clear();
	}

	/// <summary>
	/// Unlike the single-value overload, this one returns a sequence of T as it stands, even when
	/// it is empty.
	/// </summary>
	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out IEnumerable<T> varValue) {
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName == null) {
			varValue = null;
			return false;
		}
		if (questVariableByName.Object is IEnumerable<T>) {
			IEnumerable<T> enumerable = questVariableByName.Object as IEnumerable<T>;
			if (enumerable != null) {
				varValue = enumerable;
				return true;
			}
		}
		if (questVariableByName.Object is IEnumerable<object>) {
			IEnumerable<object> enumerable2 = questVariableByName.Object as IEnumerable<object>;
			try {
				IEnumerable<T> enumerable3 = enumerable2.Cast<T>();
				// Count forces the lazy cast to run over every element so that a bad element
				// throws here and not in the caller.
				if (enumerable3 != null && enumerable3.Count<T>() > 0) {
					varValue = enumerable3;
					return true;
				}
			}
			catch {
				varValue = null;
				return false;
			}
		}
		varValue = null;
		return false;
	}

	/// <summary>
	/// Returns the step's index in the definition, or -1 for a null, empty or unknown name.
	/// </summary>
	public int GetStepNumberByName(StaticString stepName) {
		if (StaticString.IsNullOrEmpty(stepName)) {
			return -1;
		}
		if (this.Quest.QuestDefinition.Steps == null) {
			return -1;
		}
		for (int i = 0; i < this.Quest.QuestDefinition.Steps.Length; i++) {
			if (stepName == this.Quest.QuestDefinition.Steps[i].Name) {
				return i;
			}
		}
		return -1;
	}

	public void Push(QuestInstruction questInstruction) {
		if (questInstruction == null) {
			throw new ArgumentNullException("questInstruction");
		}
		this.PendingInstructions.Enqueue(questInstruction);
	}

	/// <summary>
	/// Reads in the order WriteXml writes. QuestGUID is not read, and variables are rebuilt as
	/// integer registers only, so step counters survive a save and other variable kinds do not.
	/// </summary>
	public virtual void ReadXml(XmlReader reader) {
		IGameService service = Services.GetService<IGameService>();
		string attribute = reader.GetAttribute("State");
		// Parses the name that WriteXml writes for the State enum.
		this.State = (State)((int)Enum.Parse(typeof(State), attribute));
		int attribute2 = reader.GetAttribute<int>("InitiatorIndex");
		// The initiator is looked up by its empire index, so the saved game needs the same empire
		// ordering.
		this.Initiator = (service.Game as Game).Empires[attribute2];
		reader.ReadStartElement();
		// Root is only restored when a serializer is set; otherwise the empty Root element is
		// skipped, which keeps the tree built by the constructor.
		if (XmlSerializer != null) {
			base.Root = (BehaviourTreeNode)XmlSerializer.Deserialize(reader.Reader);
		}
		else {
			reader.Skip("Root");
		}
		// Count is read from QuestVariables before its start element is consumed.
		int attribute3 = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("QuestVariables");
		this.QuestVariables.Clear();
		for (int i = 0; i < attribute3; i++) {
			string attribute4 = reader.GetAttribute("Name");
			int element_ = reader.ReadElementString<int>("QuestVariable");
			this.QuestVariables.Add(new QuestVariable(attribute4, new QuestRegisterVariable(element_)));
		}
		reader.ReadEndElement("QuestVariables");
	}

	public string ToStringVariables() {
		string text = string.Empty;
		for (int i = 0; i < this.QuestVariables.Count; i++) {
			text = text + this.QuestVariables[i].Name + " = " + this.QuestVariables[i].Object + "\n";
		}
		return text;
	}

	/// <summary>
	/// Only variables holding a QuestRegisterVariable are saved, and Count matches that filtered
	/// number so ReadXml loops the right number of times.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer) {
		writer.WriteAttributeString<ulong>("QuestGUID", (ulong)this.Quest.GUID);
		writer.WriteAttributeString<State>("State", this.State);
		writer.WriteAttributeString<int>("InitiatorIndex", this.Initiator.Index);
		if (XmlSerializer != null) {
			XmlSerializer.Serialize(writer.Writer, base.Root);
		}
		else {
			writer.WriteStartElement("Root");
			writer.WriteEndElement();
		}
		writer.WriteStartElement("QuestVariables");
		if (this.QuestVariables != null) {
			QuestVariable[] array = (from iterator in this.QuestVariables
									 where iterator.Object != null && iterator.Object is QuestRegisterVariable
									 select iterator).ToArray<QuestVariable>();
			writer.WriteAttributeString<int>("Count", array.Length);
			for (int i = 0; i < array.Length; i++) {
				writer.WriteStartElement("QuestVariable");
				QuestRegisterVariable questRegisterVariable = array[i].Object as QuestRegisterVariable;
				writer.WriteAttributeString("Name", array[i].Name);
				writer.WriteString<int>(questRegisterVariable.Value);
				writer.WriteEndElement();
			}
		}
		else {
			writer.WriteAttributeString<int>("Count", 0);
		}
		writer.WriteEndElement();
	}
}

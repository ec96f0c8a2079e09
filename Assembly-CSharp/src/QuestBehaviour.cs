/*
 * Runs a quest's behaviour tree and holds the data its nodes work on: named quest variables, the
 * empire that started the quest, and a queue of instructions pushed during a run. Execute empties
 * the queue and runs the root only while State is Running, so the tree stops once it returns
 * Success or Failure. The typed lookups read a variable by name and unwrap single values or
 * sequences. ReadXml and WriteXml save and restore State, the initiator's index, the root node
 * when the static XmlSerializer is set, and only the register-valued variables.
 */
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

public class QuestBehaviour : BehaviourTree, Cyrotor.Xml.Serialization.IXmlSerializable {
	/// <summary>
	/// Leaves Quest and Initiator unset; ReadXml fills Initiator, State and the variables, but
	/// Quest stays null until set through its internal setter.
	/// </summary>
	public QuestBehaviour() {
		this.QuestVariables = new List<QuestVariable>();
		this.PendingInstructions = new Queue<QuestInstruction>();
		this.State = State.Running;
	}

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
		this.PendingInstructions = new Queue<QuestInstruction>(pendingInstructions);
		// Adds one register variable per step, named after the step. It holds the step's
		// progression StartValue, or 0 when the quest has no range for it; for example, a step
		// whose range starts at 3 begins with the value 3.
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

	public override State Execute(params object[] parameters) {
		// Instructions from the previous run are discarded first, so after this call the queue
		// holds only what this run pushed.
		this.PendingInstructions.Clear();
		if (this.State == State.Running) {
			// The result is stored, so a finished quest returns its final state without executing
			// the tree again.
			this.State = base.Root.Execute(this, parameters);
		}
		return this.State;
	}

	public QuestVariable GetQuestVariableByName(StaticString varName) {
		// The first match wins; the result is null when no variable has that name.
		return this.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == varName);
	}

	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out T varValue) {
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName != null) {
			// Attempts go in this order: the value itself as T, then the first element of a
			// sequence of T, then the first element of an object sequence cast to T. For example,
			// a List<object> holding one Empire yields that Empire for T = Empire.
			if (questVariableByName.Object is T) {
				varValue = (T)((object)questVariableByName.Object);
				return true;
			}
			if (questVariableByName.Object is IEnumerable<T>) {
				IEnumerable<T> sequence = questVariableByName.Object as IEnumerable<T>;
				if (sequence != null) {
					IEnumerator<T> enumerator = sequence.GetEnumerator();
					if (enumerator.MoveNext()) {
						varValue = enumerator.Current;
						return true;
					}
				}
			}
			// Cast is lazy, so an element of the wrong type throws at MoveNext, inside the try,
			// and the method then returns false.
			if (questVariableByName.Object is IEnumerable<object>) {
				IEnumerable<object> objectSequence = questVariableByName.Object as IEnumerable<object>;
				try {
					IEnumerable<T> castSequence = objectSequence.Cast<T>();
					if (castSequence != null) {
						IEnumerator<T> castEnumerator = castSequence.GetEnumerator();
						if (castEnumerator.MoveNext()) {
							varValue = castEnumerator.Current;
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
	/// Unlike the single-value overload, this returns the whole sequence. A direct
	/// IEnumerable&lt;T&gt; is returned even when empty, but a cast object sequence is accepted
	/// only when it has at least one element.
	/// </summary>
	public bool TryGetQuestVariableValueByName<T>(StaticString varName, out IEnumerable<T> varValue) {
		QuestVariable questVariableByName = this.GetQuestVariableByName(varName);
		if (questVariableByName == null) {
			varValue = null;
			return false;
		}
		if (questVariableByName.Object is IEnumerable<T>) {
			IEnumerable<T> sequence = questVariableByName.Object as IEnumerable<T>;
			if (sequence != null) {
				varValue = sequence;
				return true;
			}
		}
		if (questVariableByName.Object is IEnumerable<object>) {
			IEnumerable<object> objectSequence = questVariableByName.Object as IEnumerable<object>;
			try {
				IEnumerable<T> castSequence = objectSequence.Cast<T>();
				// Count enumerates the cast sequence, so an element that is not a T throws here
				// and is caught below.
				if (castSequence != null && castSequence.Count<T>() > 0) {
					varValue = castSequence;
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
	/// Returns the step's index in the definition's Steps array, or -1 for an empty name, a quest
	/// without steps, or an unknown name.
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

	public virtual void ReadXml(XmlReader reader) {
		IGameService gameService = Services.GetService<IGameService>();
		// The attributes are read before ReadStartElement moves past the element that carries
		// them.
		string stateName = reader.GetAttribute("State");
		// Parses the state name that WriteXml wrote; an unrecognized name makes Enum.Parse throw.
		this.State = (State)((int)Enum.Parse(typeof(State), stateName));
		int initiatorIndex = reader.GetAttribute<int>("InitiatorIndex");
		// The saved index must be valid in the current game's Empires array.
		this.Initiator = (gameService.Game as Game).Empires[initiatorIndex];
		reader.ReadStartElement();
		if (XmlSerializer != null) {
			// Without a serializer, the Root element is skipped and the tree's current root is
			// kept.
			base.Root = (BehaviourTreeNode)XmlSerializer.Deserialize(reader.Reader);
		}
		else {
			reader.Skip("Root");
		}
		// Count is read from the QuestVariables start tag before that element is entered. Each
		// entry is rebuilt as a register variable, matching WriteXml, which saves only register
		// values.
		int variableCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("QuestVariables");
		this.QuestVariables.Clear();
		for (int i = 0; i < variableCount; i++) {
			string variableName = reader.GetAttribute("Name");
			int value = reader.ReadElementString<int>("QuestVariable");
			this.QuestVariables.Add(new QuestVariable(variableName, new QuestRegisterVariable(value)));
		}
		reader.ReadEndElement("QuestVariables");
	}

	public string ToStringVariables() {
		string variablesText = string.Empty;
		for (int i = 0; i < this.QuestVariables.Count; i++) {
			// Each entry becomes a "name = value" line ending in a newline; an empty list gives an
			// empty string.
			variablesText = variablesText + this.QuestVariables[i].Name + " = " + this.QuestVariables[i].Object + "\n";
		}
		return variablesText;
	}

	public virtual void WriteXml(XmlWriter writer) {
		// ReadXml does not read QuestGUID back; it restores only State and InitiatorIndex from
		// these attributes.
		writer.WriteAttributeString<ulong>("QuestGUID", (ulong)this.Quest.GUID);
		writer.WriteAttributeString<State>("State", this.State);
		writer.WriteAttributeString<int>("InitiatorIndex", this.Initiator.Index);
		if (XmlSerializer != null) {
			XmlSerializer.Serialize(writer.Writer, base.Root);
		}
		else {
			// An empty Root element keeps the layout in place for ReadXml to skip.
			writer.WriteStartElement("Root");
			writer.WriteEndElement();
		}
		writer.WriteStartElement("QuestVariables");
		if (this.QuestVariables != null) {
			// Only variables whose object is a QuestRegisterVariable are saved, so variables of
			// any other kind are not written and are not restored by ReadXml.
			QuestVariable[] registerVariables = (from iterator in this.QuestVariables
									 where iterator.Object != null && iterator.Object is QuestRegisterVariable
									 select iterator).ToArray<QuestVariable>();
			writer.WriteAttributeString<int>("Count", registerVariables.Length);
			for (int i = 0; i < registerVariables.Length; i++) {
				writer.WriteStartElement("QuestVariable");
				QuestRegisterVariable questRegisterVariable = registerVariables[i].Object as QuestRegisterVariable;
				writer.WriteAttributeString("Name", registerVariables[i].Name);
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

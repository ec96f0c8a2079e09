using Cyrotor;

/// <summary>
/// A named value of a running quest: what a definition's query selected, what a node stored (a city, an army, a
/// list of villages) or a <see cref="QuestRegisterVariable"/>.
/// </summary>
public class QuestVariable
{
	public QuestVariable(StaticString name)
	{
		this.Name = name;
	}

	public QuestVariable(StaticString name, object value) : this(name)
	{
		this.Object = value;
	}

	public StaticString Name { get; private set; }

	public object Object { get; set; }
}

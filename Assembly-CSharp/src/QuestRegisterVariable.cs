/// <summary>
/// An integer register of a quest (a step's progression, a timer), the one kind of quest variable that is saved.
/// </summary>
public class QuestRegisterVariable
{
	public QuestRegisterVariable(int value)
	{
		this.Value = value;
	}

	public int Value { get; set; }

	public override string ToString()
	{
		return this.Value.ToString();
	}
}

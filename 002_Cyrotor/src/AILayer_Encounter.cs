/// <summary>
/// The layer of the minor and lesser empires' entities that stands for their part in the encounters (battles).
/// It registers no needs: the encounter's members (contenders, phases) that such needs read come with the battles.
/// </summary>
public class AILayer_Encounter : AILayer
{
}

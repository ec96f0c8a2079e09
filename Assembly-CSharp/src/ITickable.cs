/// <summary>
/// Object advanced by Tick that carries a settable TickableState.
/// </summary>
public interface ITickable
{
    TickableState State { get; set; }

    void Tick();
}

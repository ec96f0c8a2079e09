/// <summary>
/// Feature provider that exposes a read-only title string.
/// </summary>
public interface ITitleFeatureProvider
{
    string Title { get; }
}

/// <summary>
/// Exposes a description string.
/// </summary>
public interface IDescriptionFeatureProvider
{
    string Description { get; }
}

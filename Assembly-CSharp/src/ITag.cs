/// <summary>
/// Object carrying a readable and writable Tag.
/// </summary>
public interface ITag
{
    Tag Tag { get; set; }
}

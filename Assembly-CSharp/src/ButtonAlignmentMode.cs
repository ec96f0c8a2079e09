/// <summary>
/// Three button alignment options; RIGHT has value 0 and is the default.
/// </summary>
public enum ButtonAlignmentMode
{
    RIGHT,
    CENTER,
    LEFT
}

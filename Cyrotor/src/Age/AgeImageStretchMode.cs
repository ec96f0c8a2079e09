/// <summary>
/// How an image fills its element.
/// </summary>
public enum AgeImageStretchMode
{
    Fill,
    Dynamic,
}

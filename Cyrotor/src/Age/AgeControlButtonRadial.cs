/// <summary>
/// A button whose shape is a ring sector; it activates as a button does.
/// </summary>
public class AgeControlButtonRadial : AgeControlButton
{
}

public enum ButtonAlignmentMode
{
    RIGHT,
    CENTER
}

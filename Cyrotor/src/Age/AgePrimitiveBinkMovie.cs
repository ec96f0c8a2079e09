// The movie codec (Bink) is not rebuilt here: this primitive stands in for the element that plays a movie and
// shows nothing.

/// <summary>
/// A movie shown in its element; the codec is not rebuilt, so it shows nothing.
/// </summary>
public class AgePrimitiveBinkMovie : AgePrimitive
{
}

/// <summary>
/// A battle between contenders on the world (battle issue). Only declared here: the world's Encounters map
/// (WorldAtlas) holds one a tile; its members come with the battles.
/// </summary>
public class Encounter
{
}

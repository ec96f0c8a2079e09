/*
 * Wraps a 64-bit identifier as a value type whose ordering, hashing and equality follow the
 * underlying ulong, with implicit conversions both ways; zero marks an entity as not valid.
 */
using System;

public struct GameEntityGUID : IComparable<GameEntityGUID>
{
    private readonly ulong guid;

    public GameEntityGUID(ulong guid) { this.guid = guid; }
    public GameEntityGUID(GameEntityGUID guid) { this.guid = guid.guid; }

    public static GameEntityGUID Zero = (GameEntityGUID) 0ul;
    public bool IsValid { 
      // Only a zero identifier reports false.
      get { return (GameEntityGUID) guid != Zero; }
    }

    public int CompareTo(GameEntityGUID x) { return guid.CompareTo(x.guid); }

    public override bool Equals(object x)
    {
        if (object.ReferenceEquals(x, null))
            return false;
        // Exact type checks: for guid 5, a boxed 5ul or a boxed GameEntityGUID(5) gives true, but
        // a boxed int 5 gives false.
        if (x.GetType() == typeof(GameEntityGUID))
            return ((GameEntityGUID) x).guid == guid;
        if (x.GetType() == typeof(ulong))
            return (ulong) x == guid;
        return false;
    }

    public override int GetHashCode() { return guid.GetHashCode(); }
    public override string ToString() { return guid.ToString(); }
  
    // CONVERSIONS :
    public static implicit operator ulong(GameEntityGUID guid) { return guid.guid; }
    public static implicit operator GameEntityGUID(ulong x) { return new GameEntityGUID(x); }

    // COMPARAISONS :
    public static bool operator==(GameEntityGUID x, GameEntityGUID y) { return x.guid == y.guid; }
    public static bool operator!=(GameEntityGUID x, GameEntityGUID y) { return x.guid != y.guid; }
}

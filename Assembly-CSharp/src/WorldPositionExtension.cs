/*
 * Extension methods let a GridMap be read or written with a WorldPosition instead of a row and a
 * column. A null map or an invalid position is rejected with an exception before the map is
 * touched.
 */
using Cyrotor.Utilities.Maps;
using System;

public static class WorldPositionExtension
{
    // Methods
    public static T GetValue<T>(this GridMap<T> map, WorldPosition worldPosition)
    {
        if (map == null)
        {
            throw new ArgumentNullException("map");
        }
        if (!worldPosition.IsValid)
        {
            throw new ArgumentException("worldPosition " + worldPosition.ToString());
        }
        // The position's Row is passed first, then its Column.
        return map.GetValue(worldPosition.Row, worldPosition.Column);
    }

    public static void SetValue<T>(this GridMap<T> map, WorldPosition worldPosition, T value)
    {
        if (map == null)
        {
            throw new ArgumentNullException("map");
        }
        if (!worldPosition.IsValid)
        {
            throw new ArgumentException("worldPosition " + worldPosition.ToString());
        }
        map.SetValue(worldPosition.Row, worldPosition.Column, value);
    }
}

/*
 * Declares an attribute with no members, arguments or usage restrictions.
 */
using System;

public class ToutePourriteAttribute : Attribute
{
	public ToutePourriteAttribute()
	{
	}

}

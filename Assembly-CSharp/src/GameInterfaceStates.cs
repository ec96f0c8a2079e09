using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// The states of a game client or server: one of each concrete subclass of the base state type, made with the game
/// interface.
/// </summary>
public static class GameInterfaceStates
{
	public static IEnumerable<FiniteState> Create(GameInterface gameInterface, Type baseStateType)
	{
		foreach (Type type in baseStateType.Assembly.GetTypes())
		{
			if (!type.IsAbstract && !type.ContainsGenericParameters && baseStateType.IsAssignableFrom(type))
			{
				System.Reflection.ConstructorInfo constructor = type.GetConstructor(new Type[] { gameInterface.GetType() });
				if (constructor != null)
				{
					yield return (FiniteState)constructor.Invoke(new object[] { gameInterface });
				}
			}
		}
	}
}

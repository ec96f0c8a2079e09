/*
 * Hero event under its own fixed name; EventHeroBase rejects a null unit and keeps its GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventHeroRecovered : EventHeroBase
{
	public static StaticString Name = "EventHeroRecovered";

	public EventHeroRecovered(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, Name)
	{
	}
}

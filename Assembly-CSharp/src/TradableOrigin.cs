/// <summary>
/// A signed byte holding eight empire slots from 0 to 7, with negative values for origins that are
/// not an empire.
/// </summary>
public enum TradableOrigin : sbyte
{
    Undefined = -1,
    UndefinedEmpire = -2,
	World = -3,
	Empire0 = 0,
	Empire1,
	Empire2,
	Empire3,
	Empire4,
	Empire5,
	Empire6,
	Empire7
}

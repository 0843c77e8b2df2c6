/// <summary>
/// Race length; Game turns these into 402.336, 804.672 and 1609.344 metres.
/// </summary>
public enum RaceLength
{
	MILE_1_4,
	MILE_1_2,
	MILE_1
}

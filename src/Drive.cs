/// <summary>
/// How a car is driven; Scenes gives Rookie and Coupe RWD and Rally AWD.
/// </summary>
public enum Drive
{
	FWD,
	RWD,
	AWD
}

/// <summary>
/// The five upgrade kinds, in the order CarItem keeps their levels.
/// </summary>
public enum UpgradeType
{
	ENGINE,
	GEARBOX,
	NITRO,
	TYRES,
	WEIGHT
}

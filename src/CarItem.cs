using System;

// The player's state of one car, saved by CommonScript.SaveCar.
[Serializable]
public class CarItem
{
	public bool owned;
	// The name of a CarMaterial.
	public string color;

	// Best times for a quarter, half and one mile; -1 while there is none.
	public float record1 = -1;
	public float record2 = -1;
	public float record3 = -1;

	// Bought levels (0 to 5) and the levels equipped.
	public int engineUpgrade;
	public int engineUpgradeEquipped;
	public int gearboxUpgrade;
	public int gearboxUpgradeEquipped;
	public int nitroUpgrade;
	public int nitroUpgradeEquipped;
	public int tyresUpgrade;
	public int tyresUpgradeEquipped;
	public int weightUpgrade;
	public int weightUpgradeEquipped;
}

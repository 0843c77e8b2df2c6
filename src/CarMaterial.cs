using UnityEngine;

// A car colour, loaded from Resources/CarMaterials.
public class CarMaterial : ScriptableObject
{
	public Color diffuse;
	public Color gloss1;
	public Color gloss2;
	public float glossValue;
	public float mattValue;
	public ColorType colorType;
}

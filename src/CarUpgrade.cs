using System;

// One level of an upgrade: what it adds (or takes off) and what it costs.
[Serializable]
public class CarUpgrade
{
	public float value;
	public int price;
}

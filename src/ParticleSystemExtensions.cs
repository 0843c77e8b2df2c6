/*
 * Extension methods that set and read a ParticleSystem's emission rate through its emissionRate
 * field.
 */
using UnityEngine;

public static class ParticleSystemExtensions
{
	public static void SetEmissionRate (this ParticleSystem particleSystem, float emissionRate)
	{
		particleSystem.emissionRate = emissionRate;
	}

	public static float GetEmissionRate (this ParticleSystem particleSystem)
	{
		return particleSystem.emissionRate;
	}
}

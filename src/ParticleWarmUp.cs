/*
 * At Start, advances the attached particle emitter by iterations steps of stepSize seconds; the
 * defaults give 500 × 0.1 = 50 seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class ParticleWarmUp : MonoBehaviour
{
	public int iterations;

	public float stepSize;

	public ParticleWarmUp()
	{
		iterations = 500;
		stepSize = 0.1f;
	}

	public virtual void Start()
	{
		int i = 0;
		while (i < iterations)
		{
			particleEmitter.Simulate(stepSize);
			i++;
		}
	}

	public virtual void Main()
	{
	}
}

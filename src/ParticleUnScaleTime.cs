/*
 * Steps the particle system by unscaled frame time every frame, so it animates whatever
 * Time.timeScale is.
 */
using UnityEngine;

public class ParticleUnScaleTime : MonoBehaviour
{
	private ParticleSystem _particleSystem;

	void Update()
	{
		if (_particleSystem == null)
		{
			_particleSystem = GetComponent<ParticleSystem>();
		}

		_particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
	}
}

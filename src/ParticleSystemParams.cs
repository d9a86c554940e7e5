/*
 * Copies the start settings of the ParticleSystem on this object into public fields at Awake.
 * Without a ParticleSystem every field keeps its default, and renderQOfffset is never set here.
 */
using UnityEngine;

public class ParticleSystemParams : MonoBehaviour
{
	public float Original_Duration;
	public float Original_StartDelay;
	public float Original_StartLifetime;
	public float Original_StartSpeed;
	public float Original_StartSize;
	public float Original_StartRotation;
	public Color Original_StartColor;
	public int renderQOfffset;

	void Awake()
	{
		ParticleSystem ps = this.gameObject.GetComponent<ParticleSystem>();
		if (ps == null)
		{
			return;
		}

		Original_Duration = ps.duration;
		Original_StartColor = ps.startColor;
		Original_StartDelay = ps.startDelay;
		Original_StartLifetime = ps.startLifetime;
		Original_StartSpeed = ps.startSpeed;
		Original_StartSize = ps.startSize;
		Original_StartRotation = ps.startRotation;
	}
}

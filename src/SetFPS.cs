/*
 * Asks Unity for a 60 frames-per-second target when this component awakes.
 */
using UnityEngine;

public class SetFPS : MonoBehaviour 
{
	void Awake () 
	{
		Application.targetFrameRate = 60;
	}
}

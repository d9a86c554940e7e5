/*
 * Keeps the GameObject carrying this component alive across scene loads by marking it in Awake.
 */
using UnityEngine;

public class DonDestroyMe : MonoBehaviour {
    private void Awake()
    {
        GameObject.DontDestroyOnLoad(gameObject);
    }
}

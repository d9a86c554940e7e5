/*
 * Plays one of the AudioSource components on this object, picked by its position in the array
 * GetComponents returned at Awake.
 */
using UnityEngine;

public class AnimationPlayMusic : MonoBehaviour {

    private AudioSource[] _audioList;

	// Use this for initialization
    private void Awake()
    {
        _audioList = GetComponents<AudioSource>();
    }

    public void PlaySound(int index)
    {
        // An index at or past the array length is ignored.
        if (_audioList != null && index < _audioList.Length)
        {
            _audioList[index].Play();
        }
    }
}

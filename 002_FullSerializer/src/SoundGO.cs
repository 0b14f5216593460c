/*
 * Plain component holding a sound id, an audio clip and a playback volume.
 */
using UnityEngine;

public class SoundGO : MonoBehaviour {
    public string id;
    public AudioClip audioClip;
    public float volume = 1f;
}

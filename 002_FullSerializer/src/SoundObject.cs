/*
 * Asset type holding a sound id, clip and volume that SoundManager caches and plays.
 */
using UnityEngine;

[System.Serializable]
public class SoundObject : ScriptableObject {
    public string id;
    public AudioClip audioClip;
    public float volume = 1f;
}

/*
 * Pairs a string id with an AudioClip as component data.
 */
using UnityEngine;

public class AudioPrefab : MonoBehaviour {
	public string audioId;
	public AudioClip audioClip;
}

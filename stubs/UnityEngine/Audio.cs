// Stand-in for the Unity engine's audio (engine not rebuilt): sources keep their clip, volume and play state
// and sound nothing.
namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Play(ulong delay) => Play();
		public void Stop() => isPlaying = false;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}

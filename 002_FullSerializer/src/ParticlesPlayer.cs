/*
 * Plays or stops a set of particle systems together, collecting child systems when none are
 * assigned; a flag turns repeated calls into no-ops.
 */
using UnityEngine;

public class ParticlesPlayer : MonoBehaviour {

	public ParticleSystem[] pss;
	
	/// <summary>
	/// Starts true so the StopAll call in Awake gets past its guard and really stops the systems.
	/// </summary>
	protected bool isPlaying = true;
	public void PlayAll()
	{
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		
		if(isPlaying) return;
		isPlaying = true;
		
		if(pss == null) return;
		
		foreach(ParticleSystem ps in pss)
		{
			ps.Play();
		}
	}
	
	public void StopAll()
	{
		if(!isPlaying) return;
		isPlaying = false;
		
		if(pss == null) return;
		
		foreach(ParticleSystem ps in pss)
		{
			ps.Stop();
		}
		
	}
	
	void Awake()
	{
		if(pss == null || pss.Length == 0)
			pss = gameObject.GetComponentsInChildren<ParticleSystem>();
		
		StopAll();
	}
}

/*
 * Turns emission on or off for every listed particle system, or sets each one's rate to its own
 * maxRate times scale/maxScale.
 */
using UnityEngine;

public class ParticlesEmmisionRate : MonoBehaviour {
	public PSes[] pses;
	public float maxScale = 1000;

	[System.Serializable]
	public class PSes{
		public ParticleSystem ps;
		public int maxRate = 4;
	}
	
	void Start(){
		if(pses == null || pses.Length == 0){
			enabled = false;
		}
	}
	
	public void SetEmission(bool val){
		ParticleSystem.EmissionModule em;
		foreach(PSes ps in pses){
			// EmissionModule is a struct handle whose property setters write through to the
			// system, so the copy needn't be assigned back.
			em = ps.ps.emission;
			em.enabled = val;
		}
	}
	
	public void SetEmissionScale(float scale){
		// Example: scale 500 with maxScale 1000 and maxRate 4 gives a rate of 2.
		float frac = scale / maxScale;
		ParticleSystem.EmissionModule em;
		foreach(PSes ps in pses){
			em = ps.ps.emission;
			em.rate = new ParticleSystem.MinMaxCurve(ps.maxRate * frac);
		}
	}
}

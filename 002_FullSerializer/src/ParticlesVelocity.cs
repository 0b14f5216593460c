/*
 * Every LateUpdate copies out the live particles, sets each one's velocity to vel and writes them
 * back. Start falls back to the ParticleSystem on this object and disables the component if there
 * is none.
 */
using UnityEngine;

public class ParticlesVelocity : MonoBehaviour {
	public ParticleSystem ps;
	public Vector3 vel;
	
	protected Vector3 prevVel = Vector3.zero;

	void Start(){
		if(ps == null){
			ps = GetComponent<ParticleSystem>();
		}
		if(ps == null){
			enabled = false;
		}
	}
	
	void LateUpdate () {
		ParticleSystem.Particle[] parts = new ParticleSystem.Particle[ps.particleCount];
		int numPart = ps.GetParticles(parts);
		for(int i=0; i<numPart; i++){
			parts[i].velocity = vel;
		}
		ps.SetParticles(parts, numPart);
	}
}

/*
 * Drives a Particle Playground system's emission flag and particle mask from inspector values;
 * ExecuteInEditMode makes it run in the editor too. Start turns masking on, taking the component
 * from this object if none is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PPEmitMasker : MonoBehaviour
{
    public ParticlePlayground.PlaygroundParticlesC particles;
    public bool emit = true;
    public float maskingPercentage = 0;
    public bool maskingPercentageReversed;

	void Start()
	{
		if (particles == null)
		{
			particles = GetComponent<ParticlePlayground.PlaygroundParticlesC>();
		}
		
		particles.applyParticleMask = true;
	}

	void Update()
	{
        // While emit is off, emission is disabled and the mask is left unchanged.
        if (!emit)
        {
            particles.emit = emit;
            return;
        } else if (particles.emit == false) {
            particles.emit = true;
        }

		//Mathf.Clamp the masking percentage:
		maskingPercentage = Mathf.Clamp(maskingPercentage, 0f, 100f);
		
		//simply either a particle count up to count-percentage or percentage-count (reversed):
		if (!maskingPercentageReversed) {
			// Example: 200 particles at 25 percent mask 50, or 150 when reversed.
			particles.particleMask = Mathf.RoundToInt(particles.particleCount * (maskingPercentage * 0.01f));
		} else {
			particles.particleMask = Mathf.RoundToInt(particles.particleCount * (1f - maskingPercentage * 0.01f));
		}
	}
}

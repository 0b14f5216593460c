// Stand-in for the Particle Playground plug-in (plug-in not rebuilt): a particle system keeps its
// emission and masking settings and draws nothing; its manipulators carry the particle collision event.
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundEventParticle { }

	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

	public class ManipulatorObjectC
	{
		public event OnPlaygroundParticle particleEventCollision;
	}

	public class PlaygroundParticlesC : MonoBehaviour
	{
		public int particleCount;
		public int particleMask;
		public bool applyParticleMask;
		public bool emit = true;
		internal readonly List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();

		// Turns continuous emission on or off.
		public void Emit(bool setEmission) { emit = setEmission; }

		// A burst of quantity particles at position with random velocities in the given box, in color: nothing is drawn.
		public void Emit(int quantity, Vector3 position, Vector3 randomVelocityMin, Vector3 randomVelocityMax, Color color) { }
	}

	public static class PlaygroundC
	{
		// The particle system's manipulator at index (the scene's manipulators are not rebuilt: made when first asked for).
		public static ManipulatorObjectC GetManipulator(int index, PlaygroundParticlesC playgroundParticles)
		{
			var list = playgroundParticles.manipulators;
			while (list.Count <= index) list.Add(new ManipulatorObjectC());
			return list[index];
		}
	}
}

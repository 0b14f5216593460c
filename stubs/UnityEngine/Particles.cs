// Stand-in for the Unity engine's ParticleSystem (engine not rebuilt): keeps the module values set on it;
// emits no particles.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public MinMaxCurve(float constant) { this.constant = constant; }
		}

		public struct Particle
		{
			public Vector3 velocity { get; set; }
		}

		public struct EmissionModule
		{
			internal ParticleSystem m_ps;
			public bool enabled { get => m_ps.m_emissionEnabled; set => m_ps.m_emissionEnabled = value; }
			public MinMaxCurve rate { get => m_ps.m_rate; set => m_ps.m_rate = value; }
		}

		internal bool m_emissionEnabled = true;
		internal MinMaxCurve m_rate;

		public EmissionModule emission => new EmissionModule { m_ps = this };
		public float emissionRate { get => m_rate.constant; set => m_rate = new MinMaxCurve(value); }
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		/// <summary>
		/// Always 0, and Play, Stop and SetParticles do nothing; Unity simulates, counts and
		/// returns real particles.
		/// </summary>
		public int particleCount => 0;
		public void Play() { }
		public void Stop() { }
		public int GetParticles(Particle[] particles) => 0;
		public void SetParticles(Particle[] particles, int size) { }
	}
}

// Stand-in for the Unity engine's animation types (engine not rebuilt): Animator and Animation keep the
// parameters, states and speed set on them and animate nothing; AnimationCurve evaluates its keys.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		string m_state;
		int m_layer;
		float m_normalizedTime;

		public void SetTrigger(string name) => m_params[name] = true;
		public void ResetTrigger(string name) => m_params[name] = false;
		public void SetBool(string name, bool value) => m_params[name] = value;
		public bool GetBool(string name) => m_params.TryGetValue(name, out var v) && v is bool b && b;
		public void SetInteger(string name, int value) => m_params[name] = value;
		public int GetInteger(string name) => m_params.TryGetValue(name, out var v) && v is int i ? i : 0;
		public void SetFloat(string name, float value) => m_params[name] = value;
		public float GetFloat(string name) => m_params.TryGetValue(name, out var v) && v is float f ? f : 0f;
		public void Play(string stateName) => Play(stateName, -1, 0f);
		public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; m_layer = layer; m_normalizedTime = normalizedTime; }
		public void Play(int stateNameHash, int layer, float normalizedTime) => Play(stateNameHash.ToString(), layer, normalizedTime);
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) => Play(stateNameHash, layer, normalizedTime);
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		string m_clip;
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string animation) { m_clip = animation; isPlaying = true; return true; }
		public void Stop() => isPlaying = false;
	}
}

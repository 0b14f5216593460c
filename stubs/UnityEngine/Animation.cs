// Stand-in for the Unity engine's Animator (engine not rebuilt): keeps the parameters, the state asked for
// and the speed set on it, and animates nothing.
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
		public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; m_layer = layer; m_normalizedTime = normalizedTime; }
		public void Play(int stateNameHash, int layer, float normalizedTime) => Play(stateNameHash.ToString(), layer, normalizedTime);
		/// <summary>
		/// CrossFade here ignores transitionDuration and switches state at once, where Unity blends
		/// over that duration.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) => Play(stateNameHash, layer, normalizedTime);
	}
}

// Stand-in for the Unity engine's Transform and RectTransform (engine not rebuilt): a real hierarchy
// with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public bool hasChanged { get; set; }
		public Transform parent { get => m_parent; set => SetParent(value); }
		public Transform root => m_parent == null ? this : m_parent.root;
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

		public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; hasChanged = true; } }
		public Vector3 localScale { get => m_localScale; set { m_localScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 up => rotation * Vector3.up;
		// Setting right turns the object the shortest way from the world x axis to the value.
		public Vector3 right
		{
			get => rotation * Vector3.right;
			set
			{
				Vector3 axis = Vector3.Cross(Vector3.right, value);
				rotation = Quaternion.AngleAxis(Vector3.Angle(Vector3.right, value), axis == Vector3.zero ? Vector3.up : axis);
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? local : m_parent.TransformPoint(local);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
		public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 worldPosition) { if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			var live = gameObject.AllComponentsInHierarchy().OfType<Behaviour>().Where(b => b.IsLive).ToList();
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (!wasActive && gameObject.activeInHierarchy) Player.Activate(gameObject.AllComponentsInHierarchy());
			else if (wasActive && !gameObject.activeInHierarchy)
				foreach (var b in live) { Player.SendTo(b, "OnDisable"); (b as MonoBehaviour)?.StopAllCoroutines(); }
		}
		internal void SetParentRaw(Transform p)
		{
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			if (p != null) gameObject.m_scene = p.gameObject.m_scene;
		}
		internal void CopyLocal(Transform t)
		{
			m_localPosition = t.m_localPosition; m_localRotation = t.m_localRotation; m_localScale = t.m_localScale;
			if (this is RectTransform r && t is RectTransform s) r.CopyRect(s);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.m_children.FirstOrDefault(c => c.name == part || c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string n) => Find(n);
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (var c in m_children.ToList()) c.SetParent(null); }
		public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(System.Math.Clamp(index, 0, m_parent.m_children.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		internal void CopyRect(RectTransform s) { sizeDelta = s.sizeDelta; }
	}
}

// Stand-in for the Vectrosity plug-in's VectorLine (plug-in not rebuilt): a line keeps its points and
// looks; MakeSpline fills the line's points with a Catmull-Rom curve through the given points, and
// GetLength / SetDistances / GetPoint* measure along the points by arc length. Draw draws nothing: it
// only puts the line's object (named after the line) under the shared canvas, as the first draw does.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous }
	public enum Joins { Fill, Weld }

	public class VectorLine
	{
		static Canvas s_canvas;
		GameObject m_go;
		float[] m_distances;

		// The one canvas every 2D line is drawn on, made on first use and kept across scenes.
		public static Canvas canvas
		{
			get
			{
				if (s_canvas == null)
				{
					var go = new GameObject("VectorCanvas");
					s_canvas = go.AddComponent<Canvas>();
					Object.DontDestroyOnLoad(go);
				}
				return s_canvas;
			}
		}

		public string name { get; set; }
		public List<Vector2> points2 { get; set; }
		public List<Vector3> points3 { get; set; }
		public float lineWidth { get; set; }
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
		public float textureScale { get; set; }
		public bool continuousTexture { get; set; }
		public float maxWeldDistance { get; set; }

		public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
		{
			this.name = name; points2 = points; lineWidth = width;
		}

		public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType)
		{
			this.name = name; points3 = points; lineWidth = width;
		}

		int Count => points2 != null ? points2.Count : points3.Count;
		Vector3 Point(int i) => points2 != null ? (Vector3)points2[i] : points3[i];
		void SetPoint(int i, Vector3 p) { if (points2 != null) points2[i] = p; else points3[i] = p; }

		public void MakeSpline(Vector2[] splinePoints) => MakeSpline(System.Array.ConvertAll(splinePoints, p => (Vector3)p));

		// Catmull-Rom through splinePoints (ends held by repeating the end points), sampled evenly over
		// the line's own point count.
		public void MakeSpline(Vector3[] splinePoints)
		{
			int n = splinePoints.Length, segments = Count - 1;
			for (int j = 0; j <= segments; j++)
			{
				float t = (float)j * (n - 1) / segments;
				int k = Mathf.Min((int)t, n - 2);
				float u = t - k;
				Vector3 p0 = splinePoints[Mathf.Max(k - 1, 0)], p1 = splinePoints[k], p2 = splinePoints[k + 1], p3 = splinePoints[Mathf.Min(k + 2, n - 1)];
				SetPoint(j, (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (u * u) + (p1 * 3f - p0 - p2 * 3f + p3) * (u * u * u)) * 0.5f);
			}
		}

		// Distance along the line from its first point to each point.
		public void SetDistances()
		{
			m_distances = new float[Count];
			for (int i = 1; i < m_distances.Length; i++) m_distances[i] = m_distances[i - 1] + (Point(i) - Point(i - 1)).magnitude;
		}

		public float GetLength()
		{
			SetDistances();
			return m_distances.Length == 0 ? 0f : m_distances[m_distances.Length - 1];
		}

		// The point at the given distance along the line, held to its ends.
		public Vector3 GetPoint3D(float distance)
		{
			SetDistances();
			int i = 1;
			while (i < m_distances.Length - 1 && m_distances[i] < distance) i++;
			float seg = m_distances[i] - m_distances[i - 1];
			return Vector3.Lerp(Point(i - 1), Point(i), seg <= 0f ? 0f : (distance - m_distances[i - 1]) / seg);
		}

		public Vector3 GetPoint3D01(float fraction) => GetPoint3D(fraction * GetLength());
		public Vector2 GetPoint01(float fraction) => GetPoint3D01(fraction);

		public void Draw()
		{
			if (m_go == null)
			{
				m_go = new GameObject(name);
				m_go.transform.SetParent(canvas.transform, false);
			}
		}
	}
}

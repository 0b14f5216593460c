// Stand-in for the Unity engine's immediate-mode GUI (engine not rebuilt): the calls draw nothing and no
// button is ever pressed; styles and skins keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle
	{
		public string name { get; set; } = "";
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { name = other.name; fontSize = other.fontSize; alignment = other.alignment; }
		public Vector2 CalcSize(GUIContent content) => Vector2.zero;
		public float CalcHeight(GUIContent content, float width) => 0f;
	}

	public class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle GetStyle(string styleName)
		{
			if (!m_styles.TryGetValue(styleName, out var s)) m_styles[styleName] = s = new GUIStyle { name = styleName };
			return s;
		}
		public GUIStyle FindStyle(string styleName) => GetStyle(styleName);
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
		public static Color color { get; set; } = Color.white;
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static void Box(Rect position, string text) { }
		public static string TextField(Rect position, string text, int maxLength) => text;
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
	}

	public static class GUILayout { }

	public static class Gizmos
	{
		public static Color color { get; set; }
	}
}

// Stand-in for the Unity engine's immediate-mode GUI (engine not rebuilt): the calls draw and lay out nothing
// (sizes measure zero) and no button is ever pressed; a skin hands out one style per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public GUIContent(string text) { }
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public Vector2 CalcSize(GUIContent content) => Vector2.zero;
		public float CalcHeight(GUIContent content, float width) => 0f;
	}

	public class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string styleName)
		{
			if (!m_styles.TryGetValue(styleName, out var s)) m_styles[styleName] = s = new GUIStyle();
			return s;
		}
		public GUIStyle FindStyle(string styleName) => GetStyle(styleName);
	}

	public static class GUI
	{
		public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) => false;
		public static void Box(Rect position, string text) { }
		public static string TextField(Rect position, string text, int maxLength) => text;
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
	}
}

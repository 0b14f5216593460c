// Stand-in for the Unity engine's Rect (engine not rebuilt): a screen rectangle by position and size.
namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}

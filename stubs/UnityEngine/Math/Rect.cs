// Stand-in for the Unity engine's Rect (engine not rebuilt): a screen rectangle by position and size; the GUI
// calls that take one draw nothing, so it keeps neither.
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }
}

/*
 * Shows a 0 to 1 fraction by setting the bar's local x scale; values outside that range are
 * clamped.
 */
using UnityEngine;

public class Lifebar : MonoBehaviour
{
    public GameObject bar;

	public void SetFrac(float val)
	{
        val = Mathf.Max(0f, Mathf.Min(1f, val));
        Vector3 curr = bar.transform.localScale;
        curr.x = val;
        bar.transform.localScale = curr;
    }
}

/*
 * Eases localScale toward targetScale every frame. Awake seeds the target with the current scale,
 * so nothing moves until LerpToScale is called or Start applies scaleToOnStart. Each step is
 * proportional at first, then switches to a fixed 0.1-per-second step that lands exactly.
 */
using UnityEngine;

public class LerpScaler : MonoBehaviour
{
    protected Vector3 targetScale;
	public float lerpSpeed = 2f;
    public float minSpeed = 0.1f;
	public bool scaleAtStart = false;
    public Vector3 scaleToOnStart;

    /// <summary>
    /// Scales x and y uniformly and keeps the current z, so 2 on a (1,1,1) object aims at (2,2,1).
    /// </summary>
    public void LerpToScale(float scale)
    {
        targetScale = Vector3.one * scale;
        targetScale.z = transform.localScale.z;
    }

    public void LerpToScale(Vector3 target)
    {
        targetScale = target;
    }

    void Awake()
	{
        targetScale = transform.localScale;
    }

    void Start()
    {
        if (scaleAtStart)
        {
            LerpToScale(scaleToOnStart);
        }
    }

	void Update()
	{
        UpdateScale();
    }

    protected void UpdateScale()
    {
        if (targetScale == transform.localScale)
        {
            return;
        }

        Vector3 diff = Vector3.Lerp(transform.localScale, targetScale, lerpSpeed * Time.deltaTime);
        float neatRound = 0.1f * Time.deltaTime;

        if (neatRound > Vector3.Distance(diff, transform.localScale))
        {
            diff = Vector3.MoveTowards(transform.localScale, targetScale, neatRound);
        }

        transform.localScale = diff;
    }
}

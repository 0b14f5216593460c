/*
 * Shows a fraction on a needle and as particle emission, plus optional score text. At frac 1 the
 * emission reaches 1.5 times the rate the particle system had at Start.
 */
using UnityEngine;

public class MSMeterOnly : MonoBehaviour 
{
	public ParticleSystem ps;
	public NeedleMeter needle;
	public UnityEngine.UI.Text scoreText;

	protected float particleEmmissionMax;

	protected float currFrac = 0f;
	public void SetFrac(float frac)
	{
		currFrac = frac;

		if (needle != null)
			needle.SetFrac (currFrac);
		
		if(ps != null)
			ps.emissionRate = particleEmmissionMax * currFrac;
	}

	public void SetText(string val)
	{
		if (scoreText != null)
			scoreText.text = val;
	}

	void Start () 
	{
		if(scoreText != null)
			scoreText.text = string.Empty;
			
		if(ps != null)
			particleEmmissionMax = ps.emissionRate * 1.5f;
	}
}

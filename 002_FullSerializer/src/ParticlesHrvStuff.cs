/*
 * Each frame, reads HRV from the sibling HRVWrapper and sorts it into one of four bands, which
 * picks the line and glow start colours. Start sizes are then scaled linearly between the small
 * and big values. The particle systems change only when the band changes. Start disables the
 * component if either system is missing or either colour array has fewer than four entries.
 */
using UnityEngine;

public class ParticlesHrvStuff : MonoBehaviour
{
  public ParticleSystem linePs;
  public ParticleSystem glowPs;
  public Color[] lineCol;
  public Color[] glowCol;

  public float glowSizeSmall;
  public float glowSizeBig;
  public float lineSizeSmall;
  public float lineSizeBig;

  
  HRVWrapper hrvWrapper;
  protected float currHrv;
  /// <summary>
  /// Starts at -1 so the first DoUpdates call always applies colours.
  /// </summary>
  protected int colIdx = -1;

	// Use this for initialization
	void Start ()
	{
    hrvWrapper = GetComponent<HRVWrapper>();

		if(linePs == null || glowPs == null)
    {
      enabled = false;
    }

    if(lineCol.Length < 4 || glowCol.Length < 4)
    {
      enabled = false;
    }

    if (enabled)
    {
      DoUpdates(hrvWrapper.HRV);
    }
  }
	
	// Update is called once per frame
	void Update ()
	{
    DoUpdates(hrvWrapper.HRV);
  }

  protected void DoUpdates(float hrv)
  {
    currHrv = hrv;

    int newIdx = -1;
    // Bands: up to 0.2 gives 0, up to 0.5 gives 1, up to 0.8 gives 2, and above that gives 3.
    if (currHrv <= 0.2f)
    {
      newIdx = 0;
    }
    else if (currHrv <= 0.5f)
    {
      newIdx = 1;
    }
    else if (currHrv <= 0.8f)
    {
      newIdx = 2;
    }
    else
    {
      newIdx = 3;
    }

    if (newIdx == colIdx)
      return;

    colIdx = newIdx;

    linePs.startColor = lineCol[colIdx];
    glowPs.startColor = glowCol[colIdx];

    // Example: HRV 0.5 with small 1 and big 3 gives 2. The size is set only on a band change, so
    // it keeps the value from the moment the band was entered.
    linePs.startSize = currHrv * (lineSizeBig - lineSizeSmall) + lineSizeSmall;
    glowPs.startSize = currHrv * (glowSizeBig - glowSizeSmall) + glowSizeSmall;
  }
}

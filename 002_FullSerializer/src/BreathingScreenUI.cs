using UnityEngine;

/// <summary>
/// A wrapper for the basic ideas in the breathing UI.
/// </summary>
public class BreathingScreenUI : MonoBehaviour
{
    // if we have a background behind the laser thing and text beside
    public GameObject blackQuad;

    protected float timer;
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected GlobalConsts.DelegateVoid doneOutroCB;

    protected int playerPow;
    protected int oppPow;

    public virtual void OnIntroStart()
    {
        if (blackQuad != null)
            blackQuad.SetActive(false);
    }

    public virtual void StartBreathing(float duration)
    {
        if (blackQuad != null)
            blackQuad.SetActive(true);

        timer = duration;
    }

	/// <summary>
	/// pow2 defaults to -1 when there is no opponent score.
	/// </summary>
	public virtual void OnDoneBreath(GlobalConsts.DelegateVoid doneOutroCB, int pow, int pow2 = -1)
	{
		this.doneOutroCB = doneOutroCB;

        playerPow = pow;
        oppPow = pow2;

		DoOutro();
	}

    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
        if (updateDelegate != null)
            updateDelegate();

        if (timer > 0)
            timer -= Time.deltaTime;
    }

    protected virtual void DoOutro()
    {
        OnOutroDone();
    }

    protected void OnOutroDone()
    {
        if (doneOutroCB != null)
            doneOutroCB();

        // Cleared after the call, so the callback runs once per OnDoneBreath.
        doneOutroCB = null;
    }
}

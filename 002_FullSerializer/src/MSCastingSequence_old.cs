/*
 * Older casting screen that splits a breathing score into per-breath fireball bonuses. Start wires
 * the callbacks: the end of the indicator animation shows the screen, and each half breath
 * computes the cumulative bonus and fires a pooled projectile whose impact displays it. The
 * countdown drives the breath indicator, and finishing the breath shows the full score.
 * prevFireballScore is the shared running total, which OnHalfBreath sets, OnFireballHit shows and
 * UpdateBIText subtracts to preview the next share.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MSCastingSequence_old : MMMeterBase
{
    public BreathIndicator breathIndicator;
    public Text countdownTxt;
    public Text fireballTxt;
    public TargetFollower fireballTxtFollower;
    public GameObject projectilePrefab;
    public CardGOController fbTarget;
    public Transform fbSource;

    public TextMesh scoreTextMesh;
    public TextMesh biTextMesh;

    public AnimEventController cardAnim;
    public AnimEventController biAnim;
    public AnimController cardAnimCon;
    public AnimController biGLow;

    public MSMeterOnly meterDisp;

    protected float bufferScore;
    /// <summary>
    /// Half breaths seen so far, used as the numerator of the bonus share.
    /// </summary>
    protected int breathCountFB;

    /// <summary>
    /// Cumulative bonus already awarded, rounded to one decimal.
    /// </summary>
    protected float prevFireballScore;
    protected bool started;

    /// <summary>
    /// Resets the bonus counters for a new screen and starts the per-frame bonus preview.
    /// </summary>
    public override void ShowScreen(int breathNum = -1)
    {
        base.ShowScreen(breathNum);

        if (breathIndicator != null)
        {
            breathIndicator.ResetAnim();
        }

        bufferScore = 0f;
        breathCountFB = 0;
        prevFireballScore = 0f;

        otherUpdates += UpdateBIText;
    }

    public override void StartCast()
    {
        started = true;

        cardAnim.TriggerStart();
        biAnim.TriggerStart();
    }

    /// <summary>
    /// Runs when the breath indicator animation ends, after which its speed is scaled from the BPM
    /// constant.
    /// </summary>
    protected void OnCardInEnd()
    {
        ShowScreen();

        biAnim.SetSpeed(GlobalConsts.BPM / 6f);
    }

    protected void OnDoneBreath(int score)
    {
        biAnim.SetSpeed(1f);
        cardAnim.TriggerEnd();
        biAnim.TriggerEnd();

        biAnim.gameObject.SetActive(false);
    }

    void Start()
    {
        if (biAnim != null)
        {
            biAnim.AddOnEndCB(OnCardInEnd);
        }
        SetOnDoneBreath(OnDoneBreath);
        onHalfBreath += OnHalfBreath;
        onFinishBreathDels += OnDoneCast;
        updateCountdownDels += CountdownDel;
        otherUpdates += UpdateMeter;
    }

    protected void OnHalfBreath()
    {
        ++breathCountFB;

        // Running bonus share so far, rounded to one decimal, set before any hit reads it. For
        // example, score 50 after 2 of 5 breaths gives 20.0.
        float val = (score * breathCountFB) / (float)breathNum * 10f;
        val = Mathf.RoundToInt(val) / 10f;
        prevFireballScore = val;

        // Without a prefab the bonus is shown at once instead of after a projectile impact.
        if (projectilePrefab == null)
        {
            OnFireballHit();
            return;
        }

        ShootFB();
    }

    /// <summary>
    /// Takes a ball from the pool and launches it at the card target with a random sideways and
    /// forward tilt, deferring OnFireballHit until impact. The text follower rides on the ball to
    /// show the bonus in flight until the hit hides it.
    /// </summary>
    public void ShootFB()
    {
        ProjectileController projScript;
        GameObject ball = ObjectPooling.S_GetObjFromPool(projectilePrefab, false);
        projScript = ball.GetComponent<ProjectileController>();

        ball.transform.position = fbSource.position;

        if (projScript == null)
        {
            OnFireballHit();
            return;
        }
        projScript.Reset();
        projScript.AddOnImpact(OnFireballHit);
        projScript.Init(fbTarget.transform, new Vector3(UnityEngine.Random.Range(-1f, 1f), 1, UnityEngine.Random.Range(0.5f, 1f)));

        if (biGLow != null)
        {
            // Halves the glow each time a ball leaves.
            biGLow.SetCurrPos(biGLow.currPos * 0.5f, false);
        }

        if (fireballTxt != null && biTextMesh != null)
        {
            fireballTxt.text = biTextMesh.text;
        }

        if (fireballTxtFollower != null)
        {
            fireballTxtFollower.target = ball;
            fireballTxtFollower.gameObject.SetActive(true);
        }
    }

    protected void UpdateBIText()
    {
        if (biTextMesh == null) return;

        if(!biTextMesh.gameObject.activeSelf) {
            biTextMesh.gameObject.SetActive(true);
        }

        // After the last breath no further share is previewed.
        if(breathCount < 1)
        {
            if (!string.IsNullOrEmpty(biTextMesh.text))
                biTextMesh.text = string.Empty;

            return;
        }

        // Previews the next share as the cumulative value one breath ahead minus what was already
        // awarded: with score 50, breathNum 5 and 2 half breaths, 30.0 - 20.0 gives 10.0.
        float val = score * (breathCountFB + 1f) / breathNum * 10f;
        val = Mathf.RoundToInt(val) / 10f;
        val -= prevFireballScore;
        biTextMesh.text = string.Format("{0:N1}", val);
    }

    protected void OnFireballHit()
    {
        float val = prevFireballScore;

        string siBonus = string.Format("{0:N1}", val);

        if (scoreTextMesh != null)
            scoreTextMesh.text = "+" + siBonus;

        if (cardAnim != null)
        {
            cardAnim.TriggerStart();
        }

        if (cardAnimCon != null)
        {
            cardAnimCon.SetPlaying(true);
            // The card animation target is the bonus divided back by hrvMultiplier.
            cardAnimCon.SetTarget(val / hrvMultiplier);
        }

        if (fireballTxtFollower != null)
        {
            fireballTxtFollower.gameObject.SetActive(false);
        }

        fbTarget.SetBonus(val);
    }

    protected void CountdownDel()
    {
        // Shows whole seconds rounded up, so 2.1 reads 3; at zero the text clears and the
        // indicator runs for one breath.
        if (timer > 0)
        {
            if (countdownTxt != null)
                countdownTxt.text = Mathf.CeilToInt(timer).ToString();
        }
        else
        {
            if (countdownTxt != null)
                countdownTxt.text = string.Empty;

            if (breathIndicator != null)
            {
                breathIndicator.StartBreath(timePerBreath);
            }
        }
    }

    /// <summary>
    /// Shows the whole score at the end instead of a per-breath share.
    /// </summary>
    protected void OnDoneCast()
    {
        string siBonus = score.ToString();

        if (scoreTextMesh != null)
            scoreTextMesh.text = "+" + siBonus;

        if (cardAnim != null)
        {
            cardAnim.TriggerStart();
        }

        if (cardAnimCon != null)
        {
            cardAnimCon.SetPlaying(true);
            cardAnimCon.SetTarget(score / hrvMultiplier);
        }

        if (breathIndicator != null)
        {
            breathIndicator.gameObject.SetActive(false);
        }
    }

    protected void UpdateMeter()
    {
        if (meterDisp == null) return;

        // The meter reads the HRV reader directly, while the text shows the scored value.
        meterDisp.SetFrac(HRVReader.GetHRVScore());
        meterDisp.SetText(score.ToString());
    }

}

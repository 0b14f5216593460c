/*
 * Shows a spinning flicker on a minion card that comes to rest on a chosen card. Init takes the
 * card's attack and defence texts and its minion mesh, and SetRandomizeCards gives the final card
 * and the pool to flicker through. While active, Update swaps in random pool cards at currInterval
 * and slows the swaps after easeTime. When totalTimer runs out it shows the final card, holds it
 * for stillTime, then calls OnDone and Reset.
 */
using UnityEngine;

public class EFXRandomMinion : EffectsFX
{
    // Ref ---------------------------------------------
    protected TextBouncer atk = null;
    protected TextBouncer def = null;
    protected MeshRenderer minionMesh = null;
    // /Ref --------------------------------------------

    public float totalTimer = 2f;
    public float easeTime = 1f;
    public float stillTime = 0.5f;
    public float startFlickerFreq = 0.1f;

    protected float timer = 0f;
    protected float timeLeft = 0f;
    protected float currInterval = 0f;
    protected bool active = false;
    protected bool finishing = false;

    // the final card
    protected CardBase endCard = null;

    /// <summary>
    /// Reset leaves this pool in place but clears endCard, so SetRandomizeCards must be called
    /// again before the next run ends.
    /// </summary>
    protected CardBase[] cardPool = null;

    public override void Reset()
    {
        base.Reset();
        finishing = active = false;
        timeLeft = timer = 0f;

        atk = def = null;
        minionMesh = null;

        endCard = null;
    }

    // Takes the final card and a pool of cards to flicker through
    public void SetRandomizeCards(CardBase cb, CardBase[] pool)
    {
        endCard = cb;
        cardPool = pool;
    }

    public override void Init(CardGOController cgo, MinionStatusBase msb, GlobalConsts.DelegateVoid cb)
    {
        base.Init(cgo, msb, cb);

        if (cgo != null)
        {
            atk = cgo.txtAtk;
            def = cgo.txtDef;
            MinionTokenPrefabManager mtoken = cgo.GetMinionToken();
            if (mtoken != null)
            {
                minionMesh = mtoken.minionMesh;
            }
        }

        timer = 0f;
        timeLeft = totalTimer;
        currInterval = startFlickerFreq;
    }

    void Update()
    {
        if (active)
        {
            timer -= Time.deltaTime;
            timeLeft -= Time.deltaTime;

            if (!finishing)
            {
                // ease out
                if (timeLeft < totalTimer - easeTime)
                {
                    // Moves the interval a share of the way toward one second each frame. At 60
                    // fps the share is about 0.083, so an interval of 0.1 becomes about 0.175
                    // after one frame. With totalTimer 2 and easeTime 1, this slowdown starts once
                    // one second has passed.
                    currInterval = Mathf.Lerp(currInterval, 1f, Time.deltaTime * 5f);
                }

                if (timeLeft <= 0)
                {
                    // set to card and stop still
                    ChangeTo(endCard);
                    finishing = true;
                    timer = stillTime;
                    return;
                }

                if (timer <= 0)
                {
                    // Adding to timer, rather than setting it, carries over any overshoot so the
                    // swaps keep their spacing.
                    timer += currInterval;

                    if (cardPool != null && cardPool.Length > 0)
                        ChangeTo(cardPool[Random.Range(0, cardPool.Length)]);
                }
            }
            else
            {
                if (timer <= 0)
                {
                    // All done
                    active = false;
                    OnDone();
                    Reset();
                }
            }
        }
    }

    protected void ChangeTo(CardBase cb)
    {
        if (atk != null) atk.text = cb.GetATKStr();
        if (def != null) def.text = cb.GetDEFStr();
        if (minionMesh != null) 
        {
            // The emission map is set to the same texture so the glow matches the shown minion.
            minionMesh.material.mainTexture = cb.GetMinionTexture();
            minionMesh.material.SetTexture("_EmissionMap", cb.GetMinionTexture());
        }
    }
}
